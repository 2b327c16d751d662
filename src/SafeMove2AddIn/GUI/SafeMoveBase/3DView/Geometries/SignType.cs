/*
 * Tells maximum-speed signs apart from minimum-speed signs.
 */
namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries
{
    internal enum SignType
    {
        MaximumSpeed,
        MinimumSpeed
    }
}
