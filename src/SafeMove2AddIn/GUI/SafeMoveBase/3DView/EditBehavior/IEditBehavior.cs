using System;
using System.Windows.Forms;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.EditBehavior
{
    /// <summary>
    /// Interface for an edit behaviour
    /// </summary>
    internal interface IEditBehavior : IDisposable
    {
        /// <summary>
        /// Gets the current selection transformation
        /// </summary>
        object SelectionObject { get; }

        /// <summary>
        /// KeyUp in the graphicscontrol - from WinForms
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Key event arguments</param>
        void KeyUp(object sender, KeyEventArgs e);

        /// <summary>
        /// KeyDown in the graphicscontrol - from WinForms
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Key event arguments</param>
        void KeyDown(object sender, KeyEventArgs e);

        /// <summary>
        /// MouseMove in the graphicscontrol - from WinForms
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Mouse event arguments</param>
        void MouseMove(object sender, MouseEventArgs e);

        /// <summary>
        /// MouseUp in the graphicscontrol - from WinForms
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Mouse event arguments</param>
        void MouseUp(object sender, MouseEventArgs e);

        /// <summary>
        /// MouseDoubleClick in the graphicscontrol - from WinForms
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Mouse event arguments</param>
        void MouseDoubleClick(object sender, MouseEventArgs e);

        /// <summary>
        /// GraphicPick in the graphicscontrol - from RobotStudio
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">GraphicPick event arguments</param>
        /// <returns></returns>
        bool GraphicPick(object sender, ABB.Robotics.RobotStudio.Stations.Forms.GraphicPickEventArgs e);
    }
}
