/*
 * Frame selector that always adds the selected group's task frame and, outside the Basic feature
 * level, puts the local frame first and appends world, UCS and flange frames.
 */
using ABB.Robotics.RobotStudio;
using ValleTia.GUISupport;
using System.Linq;

namespace SafeMove2AddIn
{
    class ToolRefCoordSysEx : RefCoordSysEx
    {
        public ToolRefCoordSysEx() :
            base()
        {
            Items.Add(SelectedMechanismTaskFrameRefCoordSystemItem.Instance);
            if (AppConfiguration.FeatureLevel != FeatureLevel.Basic)
            {
                Items.Insert(0, LocalRefCoordSystemItem.Instance);
                Items.Add(WorldRefCoordSystemItem.Instance);
                Items.Add(UCSRefCoordSystemItem.Instance);
                Items.Add(SelectedMechanismFlangeRefCoordSystemItem.Instance);
            }

            // Outside Basic the current item is therefore the local frame.
            Current = Items.First();
        }
    }
}
