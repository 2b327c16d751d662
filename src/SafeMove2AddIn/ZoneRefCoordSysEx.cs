/*
 * Offers the same frame choices as the SafeMove list, but wraps every frame except the task frame
 * in a 2D task-frame compatible wrapper. It also watches the selected item's IsValid and falls
 * back to the first item, the task frame, when that becomes false.
 */
using System.ComponentModel;
using System.Linq;
using ABB.Robotics.RobotStudio.UI;
using ValleTia.GUISupport;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;

namespace SafeMove2AddIn
{
    internal class ZoneRefCoordSysEx : RefCoordSysEx
    {
        public ZoneRefCoordSysEx(MechanicalUnitGroupViewModel mechanicalUnitGroup)
        {
            Items.Add(mechanicalUnitGroup.TaskFrameRefCoordSys);

            if (AppConfiguration.FeatureLevel != FeatureLevel.LevelA)
            {
                Items.Add(new TaskFrame2DCompatibleRefCoordSysWrapper(mechanicalUnitGroup, WorldRefCoordSystemItem.Instance));
                Items.Add(new TaskFrame2DCompatibleRefCoordSysWrapper(mechanicalUnitGroup, UCSRefCoordSystemItem.Instance));
            }
            Items.Add(new TaskFrame2DCompatibleRefCoordSysWrapper(mechanicalUnitGroup, new RobotBaseFrameRefCoordSystemItem(mechanicalUnitGroup)));
            foreach (var item in mechanicalUnitGroup.ExternalAxes)
            {
                Items.Add(new TaskFrame2DCompatibleRefCoordSysWrapper(mechanicalUnitGroup, new ExternalAxisBaseFrameRefCoordSystemItem(item)));
            }
            Current = Items.First();
        }

        /// <summary>
        /// Keeps this class's PropertyChanged subscription in step with the base registration, so
        /// only the selected item is watched.
        /// </summary>
        protected override void UnregisterCurrentItemEvents(RefCoordSysItemEx item)
        {
            base.UnregisterCurrentItemEvents(item);
            if (Current != null)
                Current.PropertyChanged -= Current_PropertyChanged;
        }

        protected override void RegisterCurrentItemEvents(RefCoordSysItemEx item)
        {
            base.RegisterCurrentItemEvents(item);
            if (Current != null)
                Current.PropertyChanged += Current_PropertyChanged;
        }

        private void Current_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsValid changes matter; any other property name is ignored.
            if (e.PropertyName.Equals("IsValid"))
            {
                // this is a bit crude, but since RS does not support switching sumsystem without detaching the Current item from the list...
                if (Current != null && !Current.IsValid)
                {
                    // base unregisters
                    Current = Items.First();
                }
            }

        }
    }
}
