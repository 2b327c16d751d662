/*
 * Tree node that lists a mechanical unit group's external axes. The group is passed to the base
 * collection view model as undo parent, as owner and as the source of the axis list. The node
 * shows a translated caption and an axis icon, and its Tag refers to itself.
 */
using SafeMoveCommon.Collections;
using SafeMove2AddIn.Images;
using ABB.Robotics.RobotStudio.Stations;
using SafeMoveCommon.UndoRedo;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    internal class ExternalAxesTreeNodeCollectionViewModel : TreeNodeCollectionViewModel<ExternalAxisViewModel>
    {
        public ExternalAxesTreeNodeCollectionViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup)
            : base(mechanicalUnitGroup, mechanicalUnitGroup, mechanicalUnitGroup.ExternalAxes)
        {
            this.Text = GUI.Translation.TranslatableStrings.Instance.CAPTION_ExternalAxes;
            this.Image = ImageHelper.LoadWPFImage("AddtionalAxis_16.png");
            this.Tag = this;
        }
    }
}
