/*
 * Supplies temporary graphics and robot mechanisms for a controller through the open online
 * monitor window whose SystemId matches. The constructor subscribes to the static monitor-loaded
 * and monitor-closed events and looks up the window once. Each of these events repeats the lookup,
 * which stores the matching loaded monitor in a field and raises the base class's opened or closed
 * notification when availability changes. TryGetMechanism and Draw both read that field, so they
 * fail while no matching monitor is loaded. Dispose removes the static event subscriptions.
 */
using ABB.Robotics.RobotStudio.Environment;
using ValleTia.OnlineMonitor;
using System.Linq;
using ABB.Robotics.RobotStudio.Stations;
using Forms = ABB.Robotics.RobotStudio.Stations.Forms;
using System;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView
{
    internal class OnlineMonitorTemporaryGraphicsGenerator : TemporaryGraphicsGenerator
    {
        /// <summary>
        /// Loaded online monitor whose SystemId matches this generator's, or null when none is
        /// open; it is replaced on each UpdateOnlineMonitorCtrl call.
        /// </summary>
        private OnlineMonitorCtrl onlineMonitorCtrl;
        
        public OnlineMonitorTemporaryGraphicsGenerator(Guid systemId) : base(systemId)
        {
            // The events are static, so they keep a reference to this instance until Dispose
            // unsubscribes.
            OnlineMonitorCtrl.NewOnlineMonitorLoaded += OnlineMonitorCtrl_NewOnlineMonitorLoaded;
            OnlineMonitorCtrl.OnlineMonitorClosed += OnlineMonitorCtrl_OnlineMonitorClosed;
            // Picks up a monitor that was already open before this generator was created.
            UpdateOnlineMonitorCtrl();
        }
        
        public override bool TryGetMechanism(string mechanicalUnitName, out Mechanism mechanism)
        {
            mechanism = null;

            // With no loaded monitor the lookup reports failure with a null mechanism rather than
            // throwing.
            if (onlineMonitorCtrl == null)
                return false;

            return onlineMonitorCtrl.TryGetMechanism(mechanicalUnitName, out mechanism);

        }

        public override void Dispose()
        {
            OnlineMonitorCtrl.NewOnlineMonitorLoaded -= OnlineMonitorCtrl_NewOnlineMonitorLoaded;
            OnlineMonitorCtrl.OnlineMonitorClosed -= OnlineMonitorCtrl_OnlineMonitorClosed;
        }

        protected override Forms.TemporaryGraphic Draw(Func<Forms.TemporaryGraphicCollection, Forms.TemporaryGraphic> drawFunc)
        {
            // The callback receives the monitor's own temporary-graphics collection, so the shapes
            // appear in that monitor's graphic view.
            if (onlineMonitorCtrl != null)
                return drawFunc.Invoke(onlineMonitorCtrl.GraphicControl.TemporaryGraphics);
            else
                throw new InvalidOperationException("Cannot create temporary graphics, there are no OnlineMonitor opened for the controller");
        }

        private void OnlineMonitorCtrl_OnlineMonitorClosed(object sender, System.EventArgs e)
        {
            UpdateOnlineMonitorCtrl();
        }

        private void OnlineMonitorCtrl_NewOnlineMonitorLoaded(object sender, System.EventArgs e)
        {
            UpdateOnlineMonitorCtrl();
        }
        
        private void UpdateOnlineMonitorCtrl()
        {
            // Kept so that a change in availability can be detected after the new lookup.
            var prevOnlineMonitorCtrl = onlineMonitorCtrl;
            var onlineMonitorCtrls = from w in UIEnvironment.Windows
                                     where w.Control is OnlineMonitorCtrl
                                     select (OnlineMonitorCtrl)w.Control;

            // If several windows match the SystemId, only the first one is used.
            onlineMonitorCtrl =
                onlineMonitorCtrls.FirstOrDefault(om => om.SystemId == SystemId);

            // A matching window that is not yet loaded counts as absent.
            if (onlineMonitorCtrl != null && onlineMonitorCtrl.IsLoaded == false)
                onlineMonitorCtrl = null;

            // Examples: monitor A followed by none raises closed; none followed by A, or A
            // followed by another window B, raises opened; A followed by A raises nothing.
            if (onlineMonitorCtrl == null && prevOnlineMonitorCtrl != null)
                RaiseGraphicWindowClosed();
            else if (onlineMonitorCtrl != null && onlineMonitorCtrl != prevOnlineMonitorCtrl)
                RaiseGraphicWindowOpened();
        }
    }
}
