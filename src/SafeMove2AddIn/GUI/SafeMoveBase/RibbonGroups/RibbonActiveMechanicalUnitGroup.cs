/*
 * Builds the ribbon group that shows the active robot on the given tab and hands that group to a
 * control that is created here but not stored.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using SafeMove2AddIn.GUI.SafeMoveBase.RibbonGroups.RibbonGroupsUnit;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.Translation;

namespace SafeMove2AddIn.GUI.SafeMoveBase.RibbonGroups
{
    class RibbonActiveMechanicalUnitGroup<TMechanicalUnitGroup> : RibbonGroupBase<TMechanicalUnitGroup> where TMechanicalUnitGroup : MechanicalUnitGroupViewModel
    {
        public RibbonActiveMechanicalUnitGroup(RibbonTab ribbonTab)
        {
            // The tab id is part of the group id, so each tab gets its own group id; a tab with id
            // T gives "SafeMove_ActiveRobotGroup_T".
            RibbonGroup ribbonGroup = new RibbonGroup("SafeMove_ActiveRobotGroup_" + ribbonTab.Id, TranslatableStrings.Instance.CAPTION_RibbonGroup_AktiveRobot);
            ribbonGroup.LargeImage = SafeMove2AddIn.Images.ImageHelper.LoadImage("ActiveRobot.png");
            new RibbonActiveMechanicalUnitGroupControl<TMechanicalUnitGroup>(ribbonGroup);

            ribbonTab.Groups.Add(ribbonGroup);
        }
    }
}
