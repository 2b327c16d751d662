/*
 * Represents one monitored axes range: an id, an allow-inside flag, limits per joint and an output
 * signal raised on violation. Constructors chain from the MValueSet overload, which takes the id
 * from ValueSetID, through the id-and-set overload to the basic one. The basic one sets the text
 * and creates the violation function; the signal and joints are then copied from the record.
 * GetDataModel reverses this and writes only enabled joints. Ids come from the group's axes-range
 * numbering, which is shared with MonitoredAxesRangesViewModel.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;

using ABB.Robotics.RobotStudio.UI;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Core;

using SafeMoveCommon;
using SafeMoveCommon.UndoRedo;
using SafeMove2AddIn.Images;
using SafeMove2AddIn.GUI.Translation;

using SafeMoveConfigurations.Versions._1;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.Activation;
using SafeMove2AddIn.GUI.SafeMove_1.Utilities;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels
{
    class MonitoredAxesRangeViewModel : AxesRangeViewModel
    {
        /// <summary>
        /// Registers cut, copy and paste on the context menu keyed by this type's name, once per
        /// type rather than once per instance.
        /// </summary>
        static MonitoredAxesRangeViewModel()
        {
            ContextMenuCreator.CreateCutCopyPasteButtons(UIEnvironment.GetContextMenu(typeof(MonitoredAxesRangeViewModel).Name));
        }

        public ViolationSignalConnectionViewModel ViolationFunction { get; private set; }
        

        /// <summary>
        /// Lists every id in the numbering window that no sibling range uses, plus this range's own
        /// id. With Offset 1 and Count 8, siblings 1, 2 and 5, and this range being 2, the result
        /// is 2, 3, 4, 6, 7 and 8.
        /// </summary>
        public IEnumerable<int> AvailableIds
        {
            get
            {
                return Enumerable.Range(MechanicalUnitGroup.NumberingSystem.AxesRangeNumbering.Offset, MechanicalUnitGroup.NumberingSystem.AxesRangeNumbering.Count)
                    .Where(x => !((MechanicalUnitGroupViewModel)MechanicalUnitGroup).MonitoredAxesRanges.AxesRanges.Select(axesRange => axesRange.Id).Contains(x) || (x == this.Id));
            }
        }

        public MonitoredAxesRangeViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, int id,bool allowInside = true)
            : base(mechanicalUnitGroup.MonitoredAxesRanges, mechanicalUnitGroup, id, allowInside)
        {
            // UpdateText runs before the violation function is created, so this.Text already
            // contains the id when it is passed to SafetyFunctionInfo.
            UpdateText();
            Image = ImageHelper.LoadWPFImage("AxisRange.png");
            ViolationFunction = new ViolationSignalConnectionViewModel(this, mechanicalUnitGroup, new SafetyFunctionInfo(SafetyFunctionType.MAR, id, this.Text), true);

        }

        public MonitoredAxesRangeViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, int id, MValueSet axesRange)
            : this(mechanicalUnitGroup,id,axesRange.AllowInside)
        {
            // The signal from the record is set under a guard on ViolationFunction, which owns
            // that signal.
            using(new SuspendUndoRedoGuard(this.ViolationFunction))
            {
                ViolationFunction.TrySetSignal(axesRange.Output_ID);
            }

            // A record with no MJointRange keeps whatever joints the base class set up.
            if(axesRange.MJointRange != null)
            {
                UpdateJoints(axesRange.MJointRange.Select(r => new JointRangeViewModel(this, MechanicalUnitGroup, r)));
            }
        }

        public MonitoredAxesRangeViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, MValueSet axesRange)
            : this(mechanicalUnitGroup, axesRange.ValueSetID, axesRange)
        {

        }

        /// <summary>
        /// Supplies the version 1 joint range type, with this node as its undo parent and the
        /// arguments passed through unchanged.
        /// </summary>
        protected override SafeMoveBase.ViewModels.JointRangeViewModel CreateJoint(int jointId, double lowerLimit, double upperLimit, bool allowInside, bool isEnabled)
        {
            return new JointRangeViewModel(this, MechanicalUnitGroup, jointId, lowerLimit, upperLimit, allowInside, isEnabled);
        }

        /// <summary>
        /// Only enabled joints are written. Their SI limits are converted back per joint, with true
        /// passed as the third argument.
        /// </summary>
        internal MValueSet GetDataModel()
        {
            return new MValueSet() 
            {
                AllowInside = this.AllowInside,
                Output_ID = this.ViolationFunction.Signal.SignalId,
                ValueSetID = this.Id,
                MJointRange = JointRanges.Where(j => j.IsEnabled).Select(j => new MJointRange()
                {
                    JointID = j.JointId,
                    LowerLimit = this.MechanicalUnitGroup.ConvertSIJointValueToSafeMove(j.JointId, j.LowerLimit, true),
                    UpperLimit = this.MechanicalUnitGroup.ConvertSIJointValueToSafeMove(j.JointId, j.UpperLimit, true),
                    AllowInside = j.AllowInside
                }).ToArray()
            };
            
        }

        protected override void UpdateText()
        {
            // The label is the short caption, a space and the id, so id 3 ends in " 3".
            Text = TranslatableStrings.Instance.SHORT_MonitoredAxesRange + " " + Id;
        }

        /// <summary>
        /// Renumbering goes through the parent's set, which holds all the sibling ids.
        /// </summary>
        protected override void ChangeId(int id ,int value)
        {
            ((MechanicalUnitGroupViewModel)this.MechanicalUnitGroup).MonitoredAxesRanges.AxesRanges.ChangeId(id, value);
        }
    }
}
