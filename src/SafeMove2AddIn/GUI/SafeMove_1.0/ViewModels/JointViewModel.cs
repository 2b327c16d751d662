/*
 * Extends the shared joint view model with the per-joint values this configuration version stores,
 * and maps them to and from the Joint data model. LoadConfig copies the servo and standstill
 * values and part of the transmission into the view model under suspended undo. The values it does
 * not copy are only compared with the loaded ones through the warnings validator. GetDataModel
 * writes everything back. The view model keeps the transmission start speed offset in SI units and
 * converts it from and to configuration units at each boundary.
 */
using System;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.Utilities;
using SafeMove2AddIn.GUI.Translation;
using SafeMove2AddIn.GUI.SafeMove_1.Utilities;
using SafeMoveCommon.UndoRedo;
using SafeMoveConfigurations.Versions._1;
using SafeMoveCommon;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels
{
    internal class JointViewModel : SafeMoveBase.ViewModels.JointViewModel
    {
        [RobotStudio.API.Core.Undoable]
        double standstillTolerance;
        /// <summary>
        /// Each set records an undo step, then stores the value bounded through LimitValue with 0
        /// and 6.283186, then notifies.
        /// </summary>
        public double StandstillTolerance
        {
            get => standstillTolerance;
            set
            {
                Backup(TranslatableStrings.Instance.UNDO_JointStandstillTolerance);
                standstillTolerance = SafeMoveCommon.Utilities.LimitValue(0, 6.283186, value);
                OnPropertyChanged("StandstillTolerance");
            }
        }

        public JointViewModel(SafeMoveBase.ViewModels.MechanicalUnitGroupViewModel mechanicalUnitGroup, SafeMoveBase.ViewModels.MechanismViewModel associatedMechanism, SafeMoveBase.ViewModels.JointLimitViewModel jointLimit, ParameterValidator errors, ParameterValidator warnings)
            : base(mechanicalUnitGroup, associatedMechanism, jointLimit, errors, warnings)
        {
            // The default is written straight to the field, bypassing Backup, so construction
            // leaves no undo entry.
            standstillTolerance = 0.01;
        }

        /// <summary>
        /// After the base read, StartSpeedOffset is converted to SI. The warning entry for that
        /// parameter is captured beforehand and written back afterwards. Whatever the entry holds
        /// after the assignment is replaced by the earlier value, or by null when there was none.
        /// </summary>
        internal override void PostReadCFGValues()
        {
            base.PostReadCFGValues();

            string warning = null;
            if (warnings.HasParameterMessage(TranslatableStrings.Instance.Text_CFGParameter_TransmissionStartSpeedOffset))
            {
                warning = warnings[TranslatableStrings.Instance.Text_CFGParameter_TransmissionStartSpeedOffset];
            }

            Transmission.StartSpeedOffset = SafeMoveToSIUnitsConverter.ConvertSafeMoveJointSpeedToSI(MechanicalUnitGroup, JointId, Transmission.StartSpeedOffset);
            warnings[TranslatableStrings.Instance.Text_CFGParameter_TransmissionStartSpeedOffset] = warning;
        }

        internal void LoadConfig(Joint joint)
        {
            // A missing joint leaves the view model unchanged. A joint with a different id is
            // rejected with an ArgumentException.
            if (joint == null)
            {
                return;
            }

            if (joint.JointID != JointId)
            {
                throw new ArgumentException("JointId's do not match!");
            }

            using (new SuspendUndoRedoGuard(this))
            {
                // The comm offset is only compared with the loaded value; the field itself is not
                // assigned here.
                warnings.ValidateParameter(TranslatableStrings.Instance.Text_CFGParameter_MotorCommOffset, commOffset, joint.Comm_Offset);
                
                ServoLag = joint.Servo_Lag;
                ServoDelay = joint.Servo_Delay;
                StandstillTolerance = joint.Standstill_Tol;

                StandstillTolerance = joint.Standstill_Tol;
            }

            // Transmission
            if (joint.Transmission != null)
            {
                // Transmission changes are made under a separate SuspendUndoRedoGuard on
                // Transmission itself.
                using (new SuspendUndoRedoGuard(Transmission))
                {
                    var offset = SafeMoveToSIUnitsConverter.ConvertSafeMoveJointSpeedToSI(MechanicalUnitGroup, JointId, joint.Transmission.StartSpdOffset);

                    // The gear ratio is validated against the loaded value but not copied. The
                    // start speed offset, already converted to SI above, is assigned.
                    warnings.ValidateParameter(TranslatableStrings.Instance.Text_CFGParameter_TransmissionGearRatio, Transmission.Transm_Joint, joint.Transmission.Transm_Joint);

                    Transmission.SBRDeactivate = joint.Transmission.SBRDeactivate;
                    Transmission.DecelerationRate = joint.Transmission.Decel;
                    Transmission.Delay = joint.Transmission.Delay;
                    Transmission.StartSpeedOffset = offset;
                }
            }

            // Measurement_Channel
            if (joint.Measurement_Channel != null)
            {
                // The measurement channel values are only validated and never assigned, so no undo
                // guard surrounds them.
                warnings.ValidateParameter(TranslatableStrings.Instance.Text_CFGParameter_MeasurementChannelBoardPosition, MeasurementChannel.BoardPosition, joint.Measurement_Channel.Board_Position);

                warnings.ValidateParameter(TranslatableStrings.Instance.Text_CFGParameter_MeasurementChannelLink, MeasurementChannel.Link, joint.Measurement_Channel.Measurement_Link);

                warnings.ValidateParameter(TranslatableStrings.Instance.Text_CFGParameter_MeasurementChannelNode, MeasurementChannel.Node, joint.Measurement_Channel.Measurement_Node);
            }
        }

        internal Joint GetDataModel()
        {
            // Transmission and Measurement_Channel are always written, even when the loaded joint
            // had neither. Min_Soft_Dec is fixed at 0 and Logical_Axis repeats JointId.
            return new Joint()
            {
                JointID = JointId,
                Servo_Lag = ServoLag,
                Servo_Delay = ServoDelay,
                Standstill_Tol = StandstillTolerance,

                Transmission = new Transmission()
                {
                    Decel = Transmission.DecelerationRate,
                    Delay = Transmission.Delay,
                    Rotating_Move = Transmission.RotatingMove,
                    SBRDeactivate = Transmission.SBRDeactivate,
                    StartSpdOffset = SafeMoveToSIUnitsConverter.ConvertSIJointSpeedToSafeMove(MechanicalUnitGroup, JointId, Transmission.StartSpeedOffset, true),
                    Transm_Joint = Transmission.Transm_Joint
                },
                Measurement_Channel = new Measurement_Channel()
                {
                    Board_Position = MeasurementChannel.BoardPosition,
                    Measurement_Link = MeasurementChannel.Link,
                    Measurement_Node = MeasurementChannel.Node
                },

                Comm_Offset = commOffset,
                Min_Soft_Dec = 0,
                Logical_Axis = JointId
            };
        }
    }
}
