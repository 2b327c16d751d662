/*
 * Single shared reference frame for the active station's user coordinate system. It supplies the
 * station's UCS transform to the base class and keeps its UCSChanged subscription on whichever
 * station is active, moving it each time the active project changes; UCS changes are reported as
 * GlobalMatrixChanged.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using SafeMove2AddIn.GUI.Translation;
using System;

namespace SafeMove2AddIn
{
    public class UCSRefCoordSystemItem : TransformRefCoordSysItemEx
    {
        private Station currentStation;

        public static UCSRefCoordSystemItem Instance { get; private set; }

        static UCSRefCoordSystemItem()
        {
            UCSRefCoordSystemItem.Instance = new UCSRefCoordSystemItem(TranslatableStrings.Instance.Text_RefCoordSys_UCS);
        }

        protected override Transform Transform
        {
            get
            {
                // No active station gives a null transform.
                if (currentStation == null)
                    return null;

                return currentStation.UCS;
            }
        }

        private UCSRefCoordSystemItem(string text) :
            base(text)
        {
            Project.ActiveProjectChanged += new EventHandler(Station_ActiveProjectChanged);
            // Binds to the station active at creation.
            UpdateStationEvents();
        }

        public override void Dispose()
        {
            Project.ActiveProjectChanged -= new EventHandler(Station_ActiveProjectChanged);

            if (currentStation != null)
            {
                currentStation.UCSChanged -= new EventHandler(ActiveStation_UCSChanged);
            }
        }

        void Station_ActiveProjectChanged(object sender, EventArgs e)
        {
            UpdateStationEvents();
        }

        private void UpdateStationEvents()
        {
            // Unsubscribing from the previous station first keeps at most one station subscribed.
            if (currentStation != null)
            {
                currentStation.UCSChanged -= new EventHandler(ActiveStation_UCSChanged);
            }

            // When there is no active station, nothing is subscribed until the next project
            // change.
            currentStation = Station.ActiveStation;

            if (currentStation != null)
            {
                currentStation.UCSChanged += new EventHandler(ActiveStation_UCSChanged);
            }
        }

        void ActiveStation_UCSChanged(object sender, EventArgs e)
        {
            RaiseGlobalMatrixChanged();
        }
    }
}
