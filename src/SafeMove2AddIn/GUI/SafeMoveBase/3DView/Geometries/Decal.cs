/*
 * Holds a material together with a requested size and an integer requested position; the
 * constructor sets all three, and the private setters keep them fixed from then on.
 */
using ABB.Robotics.RobotStudio.Stations;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries
{
    internal class Decal
    {
        public double DesiredSize
        {
            get;
            private set;
        }

        public Material Material
        {
            get;
            private set;
        }

        public int DesiredPosition
        {
            get;
            private set;
        }

        /// <summary>
        /// Stores each argument as given, with no range or null check.
        /// </summary>
        public Decal(double desiredSize, Material material, int desiredPosition)
        {
            this.DesiredSize = desiredSize;
            this.Material = material;
            this.DesiredPosition = desiredPosition;
        }
    }
}
