/*
 * Task frame that tracks the mechanical unit group chosen in the selection manager, reinitializing
 * the base task frame item on every selection change.
 */
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;

namespace SafeMove2AddIn
{
    class SelectedMechanismTaskFrameRefCoordSystemItem : TaskFrameRefCoordSystemItem
    {
        public static SelectedMechanismTaskFrameRefCoordSystemItem Instance
        {
            get;
            private set;
        }

        static SelectedMechanismTaskFrameRefCoordSystemItem()
        {
            SelectedMechanismTaskFrameRefCoordSystemItem.Instance = new SelectedMechanismTaskFrameRefCoordSystemItem();
        }

        /// <summary>
        /// Each instance, not just the static one, subscribes to the selection manager and syncs
        /// immediately with the current selection.
        /// </summary>
        public SelectedMechanismTaskFrameRefCoordSystemItem() :
            base()
        {
            MechanicalUnitGroupSelectionManager<MechanicalUnitGroupViewModel>.Instance.SelectedMechanicalUnitGroupChanged += Instance_SelectedMechanicalUnitGroupChanged;
            Instance_SelectedMechanicalUnitGroupChanged(null, null);
        }

        private void Instance_SelectedMechanicalUnitGroupChanged(object sender, MechanicalUnitGroupChangedEventArgs e)
        {
            // A null selection is passed through; the base then stays unbound and reports the
            // identity matrix.
            Initialize(MechanicalUnitGroupSelectionManager<MechanicalUnitGroupViewModel>.Instance.SelectedMechanicalUnitGroup);
        }

        public override void Dispose()
        {
            base.Dispose();
            MechanicalUnitGroupSelectionManager<MechanicalUnitGroupViewModel>.Instance.SelectedMechanicalUnitGroupChanged -= Instance_SelectedMechanicalUnitGroupChanged;
        }
    }
}
