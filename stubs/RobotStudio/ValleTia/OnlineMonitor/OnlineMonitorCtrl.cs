// Stand-in for RobotStudio's SDK: the Online Monitor window's control (3D view of a real controller's mechanisms).
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;

namespace ValleTia.OnlineMonitor
{
    /// <summary>
    /// Shows the mechanisms of the controller SystemId in its own GraphicControl. Raises NewOnlineMonitorLoaded
    /// (sender: the control) when it is loaded and OnlineMonitorClosed when it is disposed.
    /// </summary>
    public class OnlineMonitorCtrl : UserControl
    {
        private readonly IDictionary<string, Mechanism> mechanisms;

        public OnlineMonitorCtrl(Guid systemId, GraphicControl graphicControl, IDictionary<string, Mechanism> mechanisms)
        {
            SystemId = systemId;
            GraphicControl = graphicControl;
            this.mechanisms = mechanisms;
            graphicControl.Dock = DockStyle.Fill;
            Controls.Add(graphicControl);
        }

        public static event EventHandler NewOnlineMonitorLoaded;
        public static event EventHandler OnlineMonitorClosed;

        public Guid SystemId { get; }
        public GraphicControl GraphicControl { get; }
        public bool IsLoaded { get; private set; }

        /// <summary>The mechanism shown for the mechanical unit, by name.</summary>
        public bool TryGetMechanism(string mechanicalUnitName, out Mechanism mechanism) => mechanisms.TryGetValue(mechanicalUnitName, out mechanism);

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            IsLoaded = true;
            NewOnlineMonitorLoaded?.Invoke(this, EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            var wasLoaded = IsLoaded;
            IsLoaded = false;
            base.Dispose(disposing);
            if (disposing && wasLoaded)
                OnlineMonitorClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
