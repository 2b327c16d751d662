/*
 * Reference frame fixed at the world origin: its matrix is always identity and, holding no
 * subscriptions, Dispose has nothing to release.
 */
using ABB.Robotics.Math;

namespace SafeMove2AddIn
{
    class IdentityRefCoordSystemItem : RefCoordSysItemEx
    {
        public IdentityRefCoordSystemItem(string text) :
            base(text)
        {
        }

        public override Matrix4 GlobalMatrix
        {
            get
            {
                return Matrix4.Identity;
            }
        }

        public override void Dispose()
        {
        }
    }
}
