// Stand-in for RobotStudio's SDK: the 3D view control (GraphicControl) and its picker.
using System;
using System.Windows.Forms;
using ABB.Robotics.Math;

namespace ABB.Robotics.RobotStudio.Stations.Forms
{
    /// <summary>
    /// A 3D view. The host sets <see cref="ActiveGraphicControl"/> and <see cref="Camera"/>; mouse and key
    /// events are the Windows Forms ones of the control.
    /// </summary>
    public class GraphicControl : Control
    {
        private static GraphicControl activeGraphicControl;

        public static event EventHandler ActiveGraphicControlChanged;

        /// <summary>The focused 3D view; setting another one raises <see cref="ActiveGraphicControlChanged"/>.</summary>
        public static GraphicControl ActiveGraphicControl
        {
            get => activeGraphicControl;
            set
            {
                if (activeGraphicControl == value) return;
                activeGraphicControl = value;
                ActiveGraphicControlChanged?.Invoke(value, EventArgs.Empty);
            }
        }

        public TemporaryGraphicCollection TemporaryGraphics { get; } = new TemporaryGraphicCollection();

        public GraphicPicker Picker { get; } = new GraphicPicker();

        /// <summary>
        /// The camera frame in world coordinates: it looks along its Z axis, X is the view's right, Y its down;
        /// the vertical field of view is 45 degrees.
        /// </summary>
        public Matrix4 Camera { get; set; } = Matrix4.Identity;

        /// <summary>The world ray through the view pixel (x, y).</summary>
        public Ray RayFromPoint(int x, int y)
        {
            double width = System.Math.Max(1, ClientSize.Width), height = System.Math.Max(1, ClientSize.Height);
            var direction = new Vector3(x - width / 2, y - height / 2, height / 2 / System.Math.Tan(System.Math.PI / 8));
            direction.Normalize();
            return new Ray(Camera.Translation, Camera.MultiplyVector(direction));
        }
    }

    public delegate void GraphicPickEventHandler(object sender, GraphicPickEventArgs e);

    public class GraphicPickEventArgs : EventArgs
    {
        public GraphicPickEventArgs(TemporaryGraphic pickedTemporaryGraphic) { PickedTemporaryGraphic = pickedTemporaryGraphic; }

        /// <summary>The temporary graphic clicked on, or null.</summary>
        public TemporaryGraphic PickedTemporaryGraphic { get; }
    }

    /// <summary>
    /// Nothing in this stub raises GraphicPick and EnableSelection is only stored; RobotStudio
    /// raises GraphicPick when the user clicks in a 3D view.
    /// </summary>
    public class GraphicPicker
    {
        /// <summary>Raised for every click in any 3D view.</summary>
        public static event GraphicPickEventHandler GraphicPick;

        public bool EnableSelection { get; set; } = true;
    }
}
