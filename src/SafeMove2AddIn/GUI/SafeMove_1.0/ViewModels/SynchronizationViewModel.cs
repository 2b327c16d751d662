/*
 * Holds the synchronization check settings of a mechanical unit group and maps them to and from
 * SyncCheck. The method is stored as a dualChannel flag and offered as two shared
 * SynchronizationMethodItem instances. The SynchronizationMethod property translates between those
 * instances and the flag by reference. Numeric settings are bounded in their setters, loading goes
 * through those setters under suspended undo, and sync positions are converted between SI and
 * configuration units in both directions.
 */
using System.Collections.Generic;
using System.Linq;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.Translation;
using SafeMove2AddIn.GUI.Utilitites;
using SafeMove2AddIn.GUI.SafeMove_1.Utilities;
using SafeMoveCommon;
using SafeMoveCommon.Collections;
using SafeMoveCommon.UndoRedo;
using SafeMoveConfigurations.Versions._1;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels
{
    /// <summary>
    /// Display item for a synchronization method. ToString returns the translated name, and
    /// SettingsEnabled stays true for both shared instances.
    /// </summary>
    internal class SynchronizationMethodItem
    {
        string name;
        public bool SettingsEnabled { get; private set; }

        /// <summary>
        /// The constructor is protected, so the two static fields below, or subclasses, supply the
        /// instances. The setter of SynchronizationMethod compares against them by reference.
        /// </summary>
        protected SynchronizationMethodItem(string name, bool settingsEnabled = true)
        {
            SettingsEnabled = settingsEnabled;
            this.name = name;
        }

        public override string ToString()
        {
            return name;
        }

        public static readonly SynchronizationMethodItem SingleChannel =
            new SynchronizationMethodItem(TranslatableStrings.Instance.NAME_SynchronizationSingleChannel);
        public static readonly SynchronizationMethodItem DualChannel =
            new SynchronizationMethodItem(TranslatableStrings.Instance.NAME_SynchronizationDualChannel);
    }

    internal class SynchronizationViewModel : SafeMoveBase.ViewModels.SynchronizationViewModel
    {
        [RobotStudio.API.Core.Undoable]
        double cycle;
        [RobotStudio.API.Core.Undoable]
        protected bool dualChannel;
        [RobotStudio.API.Core.Undoable]
        double maxTimeLimit;
        [RobotStudio.API.Core.Undoable]
        double prewarningTime;
        protected NotificationList<SynchronizationMethodItem> synchronizationMethods;


        /// <summary>
        /// Each of these setters backs up for undo, then bounds the value through LimitValue: 12
        /// and 720 for Cycle, 60 and 3600 for MaxTimeLimit, and 1 and 11 for PrewarningTime.
        /// </summary>
        public double Cycle
        {
            get => cycle;
            set
            {
                Backup(TranslatableStrings.Instance.UNDO_SynchronizationCycle);
                cycle = SafeMoveCommon.Utilities.LimitValue(12, 720, value);
                OnPropertyChanged("Cycle");
            }
        }
        public double MaxTimeLimit
        {
            get => maxTimeLimit;
            set
            {
                Backup(TranslatableStrings.Instance.UNDO_SynchronizationMaxTimeLimit);
                maxTimeLimit = SafeMoveCommon.Utilities.LimitValue(60, 3600, value);
                OnPropertyChanged("MaxTimeLimit");
            }
        }
        public double PrewarningTime
        {
            get => prewarningTime;
            set
            {
                Backup(TranslatableStrings.Instance.UNDO_SynchronizationPrewarningTime);
                prewarningTime = SafeMoveCommon.Utilities.LimitValue(1, 11, value);
                OnPropertyChanged("PrewarningTime");
            }
        }

        public NotificationEnumerable<SynchronizationMethodItem> SynchronizationMethods => synchronizationMethods;
        public virtual SynchronizationMethodItem SynchronizationMethod
        {
            get
            {
                if (dualChannel)
                {
                    return SynchronizationMethodItem.DualChannel;
                }

                return SynchronizationMethodItem.SingleChannel;
            }
            // An item other than the two shared instances leaves dualChannel unchanged, but an
            // undo step is still recorded and a change is still raised.
            set
            {
                Backup(TranslatableStrings.Instance.UNDO_SynchronizationMethod);

                if (value == SynchronizationMethodItem.SingleChannel)
                {
                    dualChannel = false;
                }
                else if (value == SynchronizationMethodItem.DualChannel)
                {
                    dualChannel = true;
                }

                OnPropertyChanged("SynchronizationMethod");
            }
        }

        public SynchronizationViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup)
            : base(mechanicalUnitGroup)
        {
            // Defaults go straight to the fields, so no undo step is recorded. Dual channel is on
            // by default and is listed first.
            cycle = 12;
            prewarningTime = 1;
            maxTimeLimit = 600;
            dualChannel = true;

            synchronizationMethods = new NotificationList<SynchronizationMethodItem>(int.MaxValue);

            synchronizationMethods.Add(SynchronizationMethodItem.DualChannel);
            synchronizationMethods.Add(SynchronizationMethodItem.SingleChannel);
        }

        internal virtual void LoadConfig(SyncCheck syncCheck)
        {
            if (syncCheck == null)
            {
                return;
            }

            // Values pass through the setters, so out-of-range loaded values are bounded the same
            // way as edits. dualChannel is set on the field, so no SynchronizationMethod change is
            // raised.
            using (new SuspendUndoRedoGuard(this))
            {
                Cycle = syncCheck.Cycle;
                dualChannel = syncCheck.DualChannel;
                MaxTimeLimit = syncCheck.MaxTimeLimit;
                PrewarningTime = syncCheck.PreWarning;

                // Load sync positions
                if (syncCheck.SyncPosition != null)
                {
                    // Positions are collected first and handed to UpdateJoints together. A
                    // position is kept only if its JointID resolves to a mechanism; the others are
                    // dropped silently. Its bounds come from that mechanism's joint limit with the
                    // same id.
                    var positions = new List<SynchronizationJointPositionViewModel>();
                    foreach (var syncPos in syncCheck.SyncPosition)
                    {
                        if (MechanicalUnitGroup.TryGetMechanism(syncPos.JointID, out var mechanism))
                        {
                            var jointPos = SafeMoveToSIUnitsConverter.ConvertJointValueToSI(MechanicalUnitGroup, syncPos.JointID, syncPos.JointValue);

                            var jointLim = mechanism.JointLimits.FirstOrDefault(j => j.JointId == syncPos.JointID);
                            var pViewModel = new SynchronizationJointPositionViewModel(this, syncPos.JointID, jointPos, jointLim.LowerBound, jointLim.UpperBound);
                            positions.Add(pViewModel);
                        }
                    }
                    // This runs only when SyncPosition is present. When it is null, the existing
                    // positions stay as they are.
                    UpdateJoints(positions);
                }
            }
        }

        internal virtual SyncCheck GetDataModel()
        {
            // PreWarning is marked as specified, while SwSynchronize is written as false and
            // marked as not specified. Sync positions go back through
            // ConvertSIJointValueToSafeMove.
            return new SyncCheck()
            {
                Cycle = Cycle,
                DualChannel = dualChannel,
                MaxTimeLimit = MaxTimeLimit,

                SyncPosition = SynchronizationPositions.Select(p => new SyncPosition()
                {
                    JointID = p.JointId,
                    JointValue = SafeMoveToSIUnitsConverter.ConvertSIJointValueToSafeMove(MechanicalUnitGroup, p.JointId, p.JointPosition, true)
                }).ToArray(),

                PreWarning = PrewarningTime,
                PreWarningSpecified = true,

                SwSynchronize = false,
                SwSynchronizeSpecified = false
            };
        }
    }
}
