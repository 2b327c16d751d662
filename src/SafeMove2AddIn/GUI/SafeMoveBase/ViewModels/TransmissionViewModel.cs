/*
 * Holds the transmission and safe brake ramp data of one joint, read from the controller's MOC
 * configuration and then editable with undo. The constructor is private, so instances come only
 * from CreateTransmission, which awaits ReadCFGValues before it returns the object. ReadCFGValues
 * writes the fields directly, not through the setters, so loading creates no undo step. Values
 * that cannot be read are reported to one of two shared validators: transmission data goes to
 * errors, and mechanical unit brake data goes to warnings. When the user later sets one of those
 * brake values, its warning is removed.
 */
using System;
using System.Threading.Tasks;
using RobotStudio.API.Internal;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.Utilities;
using SafeMove2AddIn.GUI.Translation;
using SafeMoveCommon.Extensions;
using SafeMoveCommon.UndoRedo;
using SafeMoveCommon;
using RobotStudio.Services.RobApi;
using ABB.Robotics.RobotStudio.Diagnostics;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    class TransmissionViewModel : UndoableViewModelBase
    {
        /// <summary>
        /// Every field marked Undoable is in the snapshot that Backup takes in the setters.
        /// </summary>
        [RobotStudio.API.Core.Undoable]
        double transm_Joint;
        [RobotStudio.API.Core.Undoable]
        bool rotatingMove;
        [RobotStudio.API.Core.Undoable]
        double delay;
        [RobotStudio.API.Core.Undoable]
        double decelerationRate;
        [RobotStudio.API.Core.Undoable]
        bool sbrDeactivate;
        [RobotStudio.API.Core.Undoable]
        double startSpeedOffset;

        /// <summary>
        /// Shared with the caller, which collects these read messages. This class only adds
        /// messages to them or removes them.
        /// </summary>
        ParameterValidator errors;
        ParameterValidator warnings;
        
        public double Transm_Joint
        {
            get
            {
                return transm_Joint;
            }
            set
            {
                Backup(TranslatableStrings.Instance.UNDO_TransmissionGearRatio);
                // User input is clamped to the range -100000 to 100000. For example, 250000 is
                // stored as 100000.
                transm_Joint = SafeMoveCommon.Utilities.LimitValue(
                    -100000.0,
                    100000.0,
                    value);
                RaisePropertyChanged("Transm_Joint");
            }
        }

        public double Delay
        {
            get
            {
                return delay;
            }
            set
            {
                Backup(TranslatableStrings.Instance.UNDO_BrakeDataRampDelay);
                delay = SafeMoveCommon.Utilities.LimitValue(
                    0.0,
                    1000.0,
                    value);
                // The user has now given a delay, so the warning about failing to read it no
                // longer applies.
                warnings.RemoveMessage(TranslatableStrings.Instance.Text_CFGParameter_TransmissionDelay);
                RaisePropertyChanged("Delay");
            }
        }

        public double DecelerationRate
        {
            get
            {
                return decelerationRate;
            }
            set
            {
                Backup(TranslatableStrings.Instance.UNDO_BrakeDataDecelerationRate);
                decelerationRate = SafeMoveCommon.Utilities.LimitValue(
                    0.0,
                    10000.0,
                    value);
                RaisePropertyChanged("DecelerationRate");
            }
        }

        public bool SBRDeactivate
        {
            get
            {
                return sbrDeactivate;
            }
            set
            {
                Backup(TranslatableStrings.Instance.UNDO_SafeBrakeRampDeactivate);
                sbrDeactivate = value;
                RaisePropertyChanged("SBRDeactivate");
            }
        }

        public double StartSpeedOffset
        {
            get
            {
                return startSpeedOffset;
            }
            set
            {
                Backup(TranslatableStrings.Instance.UNDO_SafeBrakeRampStartSpeedOffset);
                // Clamped to 0 to 1 here, while ReadCFGValues can store larger values such as
                // 100.0 directly, because it bypasses this setter.
                startSpeedOffset = SafeMoveCommon.Utilities.LimitValue(
                    0.0,
                    1.0,
                    value);
                warnings.RemoveMessage(TranslatableStrings.Instance.Text_CFGParameter_TransmissionStartSpeedOffset);
                RaisePropertyChanged("StartSpeedOffset");
            }

        }

        /// <summary>
        /// Read-only, because it comes only from the controller's rotating_move attribute. It
        /// selects the velocity quantity and the acceleration unit string below.
        /// </summary>
        public bool RotatingMove
        {
            get
            {
                return rotatingMove;
            }
        }

        public QuantityEx VelocityQuantity
        {
            get
            {
                if (RotatingMove)
                {
                    return QuantityEx.AngularVelocity;
                }
                return QuantityEx.Velocity;
            }
        }

        public string AccelerationQuantityString
        {
            get
            {
                if (RotatingMove)
                {
                    return "*/s^2";
                }
                return "mm/s^2";
            }
        }

        /// <summary>
        /// The only way to get an instance. The object is returned fully loaded, or with default
        /// values when no controller connection exists.
        /// </summary>
        public static async Task<TransmissionViewModel> CreateTransmission(IUndoableObject undoRedoParent,
            MechanismViewModel mechanism,
            int jointId,
            ParameterValidator errors,
            ParameterValidator warnings)
        {
            var transmission = new TransmissionViewModel(undoRedoParent,
                                                         errors,
                                                         warnings);

            await transmission.ReadCFGValues(mechanism, jointId);
            return transmission;
        }

        TransmissionViewModel(IUndoableObject undoRedoParent,
            ParameterValidator errors,
            ParameterValidator warnings) : base(undoRedoParent)
        {
            this.errors = errors;
            this.warnings = warnings;
        }

        async Task ReadCFGValues(MechanismViewModel mechanism, int jointId)
        {
            // Set before the connection check, so both the default path and the loaded path start
            // with the ramp deactivated.
            sbrDeactivate = true;

            // With no controller connection, every field gets a fixed default and no message is
            // added.
            if (!mechanism.MechanicalUnitGroup.Controller.TryGetRobControllerConnection(out RobControllerConnection connection))
            {
                // Unable to connect to controller. Not much to do but to return.

                SetDefaultValues();
                return;
            }

            // Linear defaults, applied before the joint lookup. They remain in place if no joint
            // name is found.
            decelerationRate = 1000.0;
            startSpeedOffset = 100.0;
            transm_Joint = 1.0f;

            // The group-level jointId is turned into the mechanism's own joint ID before the joint
            // name is looked up in the configuration.
            var jointName = await connection.Configuration.GetJointName(mechanism.CFGType, mechanism.Name, mechanism.GetMechanismJointId(jointId));

            if (!string.IsNullOrEmpty(jointName))
            {
                string transmName;
                try
                {
                    // The JOINT instance may name the TRANSMISSION instance it uses. A read error
                    // is logged and treated as no name.
                    transmName = await connection.Configuration.TryGetAttributeValue<string>("MOC",
                        "JOINT",
                        jointName,
                        "use_transmission");
                }
                catch (RobApiException ex)
                {
                    ApplicationLogger.LogException(ex, false);
                    transmName = null;
                }

                // With no use_transmission value, the TRANSMISSION instance is looked up under the
                // joint's own name.
                if (string.IsNullOrEmpty(transmName))
                {
                    transmName = jointName;
                }

                rotatingMove = await errors.TryGetAttributeValueWithErrorHandling(
                    connection,
                    "MOC",
                    "TRANSMISSION",
                    transmName,
                    "rotating_move",
                    false,
                    TranslatableStrings.Instance.Text_CFGParameter_TransmissionRotatingMove);

                // For a rotating axis the fallbacks change to 50 and 10. The new startSpeedOffset
                // is then passed as the fallback of its own read below.
                if (rotatingMove)
                {
                    decelerationRate = 50.0;
                    startSpeedOffset = 10.0;
                }

                transm_Joint = await errors.TryGetAttributeValueWithErrorHandling(
                    connection,
                    "MOC",
                    "TRANSMISSION",
                    transmName,
                    "transm_joint",
                    1.0,
                    TranslatableStrings.Instance.Text_CFGParameter_TransmissionGearRatio);

                // The controller stores this delay in seconds. The fallback is 0.2.
                delay = await warnings.TryGetAttributeValueWithErrorHandling(
                    connection,
                    "MOC",
                    "MECHANICAL_UNIT",
                    mechanism.MechanicalUnitName,
                    "safe_move_sbr_delay",
                    0.2,
                    TranslatableStrings.Instance.Text_CFGParameter_TransmissionDelay);
                
                // Converted to milliseconds: 0.2 s becomes 200, which matches the 200.0 that
                // SetDefaultValues uses.
                delay = delay * 1000;

                startSpeedOffset = await warnings.TryGetAttributeValueWithErrorHandling(
                    connection,
                    "MOC",
                    "MECHANICAL_UNIT",
                    mechanism.MechanicalUnitName,
                    "safe_move_sbr_start_spd_offset",
                    startSpeedOffset,
                    TranslatableStrings.Instance.Text_CFGParameter_TransmissionStartSpeedOffset);
            }
            else
            {
                // No joint name was found, so the transmission data cannot be located. The values
                // set above remain, and an error is recorded.
                errors.AddMessage(TranslatableStrings.Instance.Text_CFGParameter_Transmission,
                    TranslatableStrings.Instance.ERROR_CFGParameter_UnableToReadTransmissionData);
            }

        }

        /// <summary>
        /// Used only when there is no controller connection. It gives linear motion, gear ratio 1,
        /// and a 200 ms delay, matching the connected path's fallbacks.
        /// </summary>
        void SetDefaultValues()
        {
            rotatingMove = false;
            transm_Joint = 1.0f;
            decelerationRate = 1000.0;
            startSpeedOffset = 100.0;
            delay = 200.0;
        }

    }
}
