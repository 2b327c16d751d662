/*
 * Lists where a decal is placed: at the center or at one of the four corners.
 */
namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries
{
    enum DecalPosition
    {
        Center,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
    }
}
