/*
 * Single shared flange frame that follows the mechanical unit group chosen in the selection
 * manager: each selection change clears the old hookup and, when a group is selected,
 * reinitializes on that group's robot.
 */
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;

namespace SafeMove2AddIn
{
    internal class SelectedMechanismFlangeRefCoordSystemItem : FlangeRefCoordSystemItem
    {
        public static SelectedMechanismFlangeRefCoordSystemItem Instance { get; private set; }

        static SelectedMechanismFlangeRefCoordSystemItem()
        {
            SelectedMechanismFlangeRefCoordSystemItem.Instance = new SelectedMechanismFlangeRefCoordSystemItem();
        }

        private SelectedMechanismFlangeRefCoordSystemItem() :
            base()
        {
            MechanicalUnitGroupSelectionManager<MechanicalUnitGroupViewModel>.Instance.SelectedMechanicalUnitGroupChanged += Instance_SelectedMechanicalUnitGroupChanged;
            // Syncs with a group selected before this instance was created.
            Instance_SelectedMechanicalUnitGroupChanged(null, null);
        }

        private void Instance_SelectedMechanicalUnitGroupChanged(object sender, MechanicalUnitGroupChangedEventArgs e)
        {
            // With no group selected the item stays reset, with no mechanism attached.
            Reset();
            var mechUnitGroup = MechanicalUnitGroupSelectionManager<MechanicalUnitGroupViewModel>.Instance.SelectedMechanicalUnitGroup;
            if (mechUnitGroup != null)
            {
                Initialize(mechUnitGroup.Controller.SystemId, mechUnitGroup.Robot);
            }
        }

        public override void Dispose()
        {
            // Releases the mechanism subscriptions before dropping the selection handler.
            base.Dispose();
            MechanicalUnitGroupSelectionManager<MechanicalUnitGroupViewModel>.Instance.SelectedMechanicalUnitGroupChanged -= Instance_SelectedMechanicalUnitGroupChanged;
        }
    }
}
