/*
 * Represents one monitored standstill: a set of tolerances per joint with an output signal raised
 * on violation. Its structure matches the monitored axes range. Constructors chain from the
 * MLowspeedSet overload, which takes the id from ValueSetID, down to the basic one, which sets the
 * text and creates the violation function. The signal and the MLowspeed tolerances are then copied
 * in. Ids are drawn from the group's standstill numbering, and GetDataModel writes every joint
 * with its enabled flag.
 */
using System.Linq;
using System.Collections.Generic;
using ABB.Robotics.RobotStudio.UI;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.SafeMove_1.Utilities;
using SafeMove2AddIn.Images;
using SafeMove2AddIn.GUI.Translation;
using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.Activation;
using SafeMoveCommon;
using SafeMoveCommon.UndoRedo;
using SafeMoveConfigurations.Versions._1;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels
{
    class MonitoredStandstillViewModel : StandstillToleranceViewModel
    {
        static MonitoredStandstillViewModel()
        {
            ContextMenuCreator.CreateCutCopyPasteButtons(UIEnvironment.GetContextMenu(typeof(MonitoredStandstillViewModel).Name));
        }

        public ViolationSignalConnectionViewModel ViolationFunction { get; private set; }
        
        /// <summary>
        /// Works like the axes-range version but over StandstillNumbering. With Offset 1 and Count
        /// 4, siblings 1 and 3, and this node being 3, the result is 2, 3 and 4.
        /// </summary>
        public IEnumerable<int> AvailableIds
        {
            get
            {
                return Enumerable.Range(MechanicalUnitGroup.NumberingSystem.StandstillNumbering.Offset, MechanicalUnitGroup.NumberingSystem.StandstillNumbering.Count)
                    .Where(x => !((MechanicalUnitGroupViewModel)MechanicalUnitGroup).MonitoredStandstills.MonitoredStandstills.Select(axesRange => axesRange.Id).Contains(x) || (x == this.Id));
            }
        }

        public MonitoredStandstillViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, int id)
            : base(mechanicalUnitGroup.MonitoredStandstills, mechanicalUnitGroup, id)
        {
            // The text is set first because SafetyFunctionInfo receives this.Text, which must
            // already contain the id.
            UpdateText();
            ViolationFunction = new ViolationSignalConnectionViewModel(this, mechanicalUnitGroup, new SafetyFunctionInfo(SafetyFunctionType.MST, id, this.Text), true);
        }

        public MonitoredStandstillViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, int id, SafeMoveConfigurations.Versions._1.MLowspeedSet set)
            : this(mechanicalUnitGroup, id)
        {
            // The stored Output_ID is applied under a guard on ViolationFunction, which owns the
            // signal.
            using (new SuspendUndoRedoGuard(this.ViolationFunction))
            {
                ViolationFunction.TrySetSignal(set.Output_ID);
            }
            // A set with no MLowspeed entries keeps the joints the base class created.
            if (set.MLowspeed != null)
            {
                UpdateJoints(set.MLowspeed.Select(s => new JointToleranceViewModel(this, s)));
            }
        }

        public MonitoredStandstillViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, MLowspeedSet set)
            : this(mechanicalUnitGroup, set.ValueSetID,set)
        {

        }

        /// <summary>
        /// The limit, side and enabled arguments do not affect the result: each new joint gets
        /// tolerance 0.1 and starts disabled.
        /// </summary>
        protected override SafeMoveBase.ViewModels.JointToleranceViewModel CreateJoint(int jointId, double lowerLimit, double upperLimit, bool allowInside, bool isEnabled)
        {
            return new JointToleranceViewModel(this, jointId, 0.1, false);
        }

        /// <summary>
        /// Every joint is written, enabled or not, and carries its state in the Supervision text.
        /// The cast assumes every entry in JointTolerances is the version 1 type, which CreateJoint
        /// and the record constructor produce.
        /// </summary>
        internal MLowspeedSet GetDataModel()
        {
            return new MLowspeedSet()
            {
                ValueSetID = this.Id,
                Output_ID = this.ViolationFunction.Signal.SignalId,
                MLowspeed = JointTolerances.Select(j => ((JointToleranceViewModel)j).GetMonitoredDataModel()).ToArray()
            };
        }

        protected override void UpdateText()
        {
            Text = TranslatableStrings.Instance.SHORT_MonitoredStandstill + " " + Id;
        }

        /// <summary>
        /// Forwards to the parent's set with this node's current Id as the old id and value as the
        /// new one.
        /// </summary>
        protected override void ChangeId(int i, int value)
        {
            ((MechanicalUnitGroupViewModel)this.MechanicalUnitGroup).MonitoredStandstills.MonitoredStandstills.ChangeId(this.Id, value);
        }
    }
}
