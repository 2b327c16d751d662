/*
 * Fills the reference-frame choices for a mechanical unit group in a fixed order. The task frame
 * comes first, then world and UCS except at feature level A, then the robot base frame, then one
 * base frame per external axis. The task frame is the initial selection.
 */
using ABB.Robotics.RobotStudio.UI;
using ValleTia.GUISupport;
using System.Linq;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;

namespace SafeMove2AddIn
{
    internal class SafeMoveRefCoordSysEx : RefCoordSysEx
    {
        public SafeMoveRefCoordSysEx(MechanicalUnitGroupViewModel mechanicalUnitGroup)
        {
            Items.Add(mechanicalUnitGroup.TaskFrameRefCoordSys);

            if (AppConfiguration.FeatureLevel != FeatureLevel.LevelA)
            {
                Items.Add(WorldRefCoordSystemItem.Instance);
                Items.Add(UCSRefCoordSystemItem.Instance);
            }
            Items.Add(new RobotBaseFrameRefCoordSystemItem(mechanicalUnitGroup));
            foreach (var item in mechanicalUnitGroup.ExternalAxes)
            {
                Items.Add(new ExternalAxisBaseFrameRefCoordSystemItem(item));
            }

            Current = Items.First();
        }
    }
}
