/*
 * Version 1.1 synchronization view model that adds software synchronization as an extra method.
 * The softwareSynchronize flag overrides whatever the 1.0 base would report. LoadConfig restores
 * the flag from SwSynchronize, and GetDataModel turns it back into the SwSynchronize fields.
 */
namespace SafeMove2AddIn.GUI.SafeMove_1._1.ViewModels
{
    using SafeMove2AddIn.GUI.Translation;
    using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels;
    using SafeMoveConfigurations.Versions._1;

    internal class SynchronizationViewModel : SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.SynchronizationViewModel
    {
        /// <summary>
        /// True while software synchronization is selected; the base keeps its own selection
        /// underneath.
        /// </summary>
        protected bool softwareSynchronize;
        public override SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.SynchronizationMethodItem SynchronizationMethod
        {
            get
            {
                // When the flag is set, it takes precedence over the base selection.
                if (softwareSynchronize)
                {
                    return SynchronizationMethodItem.SoftwareSynchronization;
                }
                else
                {
                    return base.SynchronizationMethod;
                }
            }
            set
            {
                // Matches the shared SoftwareSynchronization instance by reference.
                if (value == SynchronizationMethodItem.SoftwareSynchronization)
                {
                    // Do not call BackupSynchronization; we don't want to backup dualChannel, since we want to set it to false.
                    Backup(TranslatableStrings.Instance.UNDO_SynchronizationMethod);
                    dualChannel = false;
                    softwareSynchronize = true;
                }
                else
                {
                    // Any other choice is handed to the base setter and clears the software flag.
                    base.SynchronizationMethod = value;
                    softwareSynchronize = false;
                }
                OnPropertyChanged("SynchronizationMethod");
            }
        }

        /// <summary>
        /// Create a new <see cref="SynchronizationViewModel"/> to be used in the GUI.
        /// Does not sync with robot automatically.
        /// </summary>
        /// <param name="mechanicalUnitGroup">The mechanical unit group this belongs to.</param>
        public SynchronizationViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup)
        : base(mechanicalUnitGroup)
        {
            softwareSynchronize = false;
            // Appended to the base list of available methods.
            synchronizationMethods.Add(SynchronizationMethodItem.SoftwareSynchronization);
        }

        internal override void LoadConfig(SyncCheck syncCheck)
        {
            // A missing SyncCheck leaves both the base state and the software flag unchanged.
            if (syncCheck == null)
            {
                return;
            }

            base.LoadConfig(syncCheck);
            softwareSynchronize = syncCheck.SwSynchronize;
        }

        internal override SafeMoveConfigurations.Versions._1.SyncCheck GetDataModel()
        {
            SyncCheck syncCheck = base.GetDataModel();

            // Only when software synchronization is on: SwSynchronize is written as true and
            // specified, Cycle is set to 0, and PreWarning is left out. Otherwise the base result
            // is returned unchanged.
            if (softwareSynchronize)
            {
                syncCheck.SwSynchronize = softwareSynchronize;
                syncCheck.SwSynchronizeSpecified = softwareSynchronize;

                syncCheck.Cycle = 0;
                syncCheck.PreWarningSpecified = false;
            }
            return syncCheck;
        }
    }
}
