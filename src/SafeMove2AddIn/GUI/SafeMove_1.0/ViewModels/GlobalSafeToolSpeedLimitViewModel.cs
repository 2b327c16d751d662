/*
 * Represents the global tool speed supervision of one mechanical unit group as a tree node. It
 * holds a maximum speed in SI units, an activation signal that can exclude the function, and a
 * stop mode that applies on violation. LoadConfig fills the node from a Speed_Supervision record,
 * and falls back to defaults when that record or its Flange_Supervision part is null. GetDataModel
 * builds a Flange_Supervision again and converts the speed back to configuration units. The
 * constructor creates ActivationFunction before it applies the defaults, because GetDataModel
 * reads it whichever path set the other values.
 */
using System.Drawing;
using System.Xml.Serialization;

using ABB.Robotics.RobotStudio.UI;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Core;

using SafeMoveCommon;
using SafeMoveCommon.UndoRedo;
using SafeMove2AddIn.Images;

using SafeMoveConfigurations.Versions._1;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.SafeMove_1.Utilities;
using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.Activation;
using SafeMove2AddIn.GUI.Translation;


namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels
{
    class GlobalSafeToolSpeedLimitViewModel : MechanicalUnitGroupPartWpfTreeNode
    {
        /// <summary>
        /// Held in SI units; the conversion to and from configuration units happens only in
        /// LoadConfig and GetDataModel.
        /// </summary>
        [Undoable]
        private double maxSpeed;

        public ActivationSignalConnectionWithExcludeViewModel ActivationFunction { get; private set; }
        public StopViolationViewModel ViolationFunction { get; private set; }

        public double MaxSpeed
        {
            get { return maxSpeed; }
            set
            {
                // Backup is taken before the field changes, so the value it captures is the old
                // one. The new value is then limited to the bounds 0 and 10.
                this.Backup(TranslatableStrings.Instance.UNDO_Edit_MaxSpeed);
                maxSpeed = SafeMoveCommon.Utilities.LimitValue(0, 10, value);
                OnPropertyChanged("MaxSpeed");
            }
        }

        public GlobalSafeToolSpeedLimitViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup)
            : base(mechanicalUnitGroup, mechanicalUnitGroup)
        {
            Header = Headers.SupervisionHeader;
            Text = TranslatableStrings.Instance.CAPTION_Ribbon_GlobalToolSpeedSupervision;
            Tag = this;
            Image = ImageHelper.LoadWPFImage("ToolSpeed_16.png");

            // Supervision id 0 is used because there is a single global function per group, unlike
            // the numbered axes ranges and standstills.
            ActivationFunction = new ActivationSignalConnectionWithExcludeViewModel(this, mechanicalUnitGroup, new SafetyFunctionInfo(SafetyFunctionType.STS,0,"STS"));


            // While the guard is alive, the MaxSpeed setter still runs its Backup. The guard is
            // disposed when the block ends, so only the construction-time defaults happen under
            // it.
            using(new SuspendUndoRedoGuard(this))
            {
                SetDefaultValues();
            }
        }

        internal void LoadConfig(Speed_Supervision speed_Supervision)
        {
            if(speed_Supervision == null || speed_Supervision.Flange_Supervision == null)
            {
                this.SetDefaultValues();
                return;
            }

            // Going through the property means the converted speed is clamped by the same 0 to 10
            // limit as a user edit.
            MaxSpeed = speed_Supervision.Flange_Supervision.MaxSpeed.ConvertSafeMoveSpeedToSI();
            // The violation function is replaced by a new object built from the stored Stop value,
            // not updated in place.
            ViolationFunction = new StopViolationViewModel(this, speed_Supervision.Flange_Supervision.Stop);

            using(new SuspendUndoRedoGuard(ActivationFunction))
            {
                // The guard is placed on ActivationFunction, not on this node, because that object
                // owns the signal being set.
                ActivationFunction.TrySetSignal(speed_Supervision.Flange_Supervision.Input_ID);
            }
        }

        private void SetDefaultValues()
        {
            // The default of 0.25 is in SI units, the same units the MaxSpeed setter stores.
            MaxSpeed = 0.25;
            ViolationFunction = new StopViolationViewModel(this, StopModeType.Protective);
        }

        internal Flange_Supervision GetDataModel()
        {
            // An excluded function returns null, so the caller gets no Flange_Supervision at all
            // instead of one with an empty signal.
            if(this.ActivationFunction.IsExcluded)
            {
                return null;
            }

            return new Flange_Supervision()
            {
                Input_ID = this.ActivationFunction.Signal.SignalId,
                MaxSpeed = MaxSpeed.ConvertSISpeedToSafeMove(),
                Stop = ViolationFunction.StopMode.ToString()
            };
        }
    }
}
