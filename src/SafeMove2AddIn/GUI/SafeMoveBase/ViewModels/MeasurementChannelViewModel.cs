/*
 * Holds the measurement channel settings (node, link and board position) for one joint of a
 * mechanism, read from the controller's MOC configuration. Instances come only from the async
 * factory, which builds the object and then awaits ReadCFGValues, so callers receive an
 * already-read view model. Every property setter records an undo step through Backup, clamps the
 * value into its allowed range and raises change notification. A read resets the defaults,
 * resolves the joint name, then the measurement channel name, and finally reads the three
 * attributes, reporting problems into the shared errors validator.
 */
using System;
using System.Threading.Tasks;
using RobotStudio.Services.RobApi;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.Utilities;
using SafeMove2AddIn.GUI.Translation;
using SafeMoveCommon.Extensions;
using SafeMoveCommon.UndoRedo;
using SafeMoveCommon;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    class MeasurementChannelViewModel : UndoableViewModelBase
    {
        /// <summary>
        /// mechanism and jointId identify the joint and are fixed after construction; only the
        /// three fields marked Undoable below are captured by the undo system.
        /// </summary>
        MechanismViewModel mechanism;
        int jointId;
        [RobotStudio.API.Core.Undoable]
        int node;
        [RobotStudio.API.Core.Undoable]
        int link;
        [RobotStudio.API.Core.Undoable]
        int boardPosition;

        /// <summary>
        /// Validators are supplied by the caller and shared with it, so messages added here appear
        /// in the caller's collections.
        /// </summary>
        ParameterValidator errors;
        ParameterValidator warnings;

        public int Node
        {
            get
            {
                return node;
            }
            set
            {
                Backup(TranslatableStrings.Instance.UNDO_MeasurementChannelNode);
                // Node is clamped to 1..7; for example, a value of 9 is stored as 7 and 0 is
                // stored as 1.
                node = SafeMoveCommon.Utilities.LimitValue(
                    1,
                    7,
                    value);
                RaisePropertyChanged("Node");
            }
        }

        public int Link
        {
            get
            {
                return link;
            }
            set
            {
                Backup(TranslatableStrings.Instance.UNDO_MeasurementChannelLink);
                // Link is clamped to 1..2, so a value of 3 becomes 2.
                link = SafeMoveCommon.Utilities.LimitValue(1,
                    2,
                    value);
                RaisePropertyChanged("Link");
            }
        }

        public int BoardPosition
        {
            get
            {
                return boardPosition;
            }
            set
            {
                Backup(TranslatableStrings.Instance.UNDO_MeasurementChannelBoardPosition);
                // Board position uses the same 1..2 clamp as Link.
                boardPosition = SafeMoveCommon.Utilities.LimitValue(1,
                    2,
                    value);
                RaisePropertyChanged("BoardPosition");
            }
        }

        /// <summary>
        /// A factory is used because the constructor is private and reading the configuration is
        /// asynchronous, which a constructor cannot await.
        /// </summary>
        public static async Task<MeasurementChannelViewModel> CreateMeasurementChannel(IUndoableObject undoRedoParent,
            MechanismViewModel mechanism,
            int jointId,
            ParameterValidator errors,
            ParameterValidator warnings)
        {
            var result = new MeasurementChannelViewModel(undoRedoParent,
                mechanism,
                jointId,
                errors,
                warnings);
            // If no controller connection exists, the InvalidOperationException from ReadCFGValues
            // propagates out of the factory and no instance is returned.
            await result.ReadCFGValues();
            return result;
        }
        
        private MeasurementChannelViewModel(IUndoableObject undoRedoParent,
            MechanismViewModel mechanism,
            int jointId,
            ParameterValidator errors,
            ParameterValidator warnings) :
            base(undoRedoParent)
        {
            this.mechanism = mechanism;
            this.jointId = jointId;
            this.errors = errors;
            this.warnings = warnings;
        }
        
        public async Task ReadCFGValues()
        {
            // Without a controller connection nothing can be read, so the method throws instead of
            // leaving stale values.
            if (!mechanism.MechanicalUnitGroup.Controller.TryGetRobControllerConnection(out RobControllerConnection connection))
            {
                throw new InvalidOperationException("Could not connect to controller");
            }

            // Defaults are assigned first through the setters, so each one records an undo step
            // and the values stay 7/1/1 if no joint name is found.
            Node = 7;
            Link = 1;
            BoardPosition = 1;

            // The view model's jointId is mapped through the mechanism before being used to look
            // up the configured joint name.
            var jointName = await connection.Configuration.GetJointName(mechanism.CFGType, mechanism.Name, mechanism.GetMechanismJointId(jointId));

            if (!string.IsNullOrEmpty(jointName))
            {
                string measurementName;
                try
                {
                    measurementName = await connection.Configuration.TryGetAttributeValue<string>("MOC",
                    "JOINT",
                    jointName,
                    "use_measurement_channel");
                }
                catch (Exception ex)
                {
                    // A failed lookup is logged and treated the same as a missing attribute.
                    ABB.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(ex, false);
                    measurementName = null;
                }

                // When the joint names no measurement channel, the channel instance is looked up
                // under the joint's own name.
                if (string.IsNullOrEmpty(measurementName))
                {
                    measurementName = jointName;
                }

                // The 7 is the fallback used by the error-handling read; its result still passes
                // through the Node setter's 1..7 clamp.
                Node = await errors.TryGetAttributeValueWithErrorHandling(
                    connection,
                    "MOC",
                    "MEASUREMENT_CHANNEL",
                    measurementName,
                    "measurement_node",
                    7,
                    TranslatableStrings.Instance.Text_CFGParameter_MeasurementChannelNode);

                Link = await errors.TryGetAttributeValueWithErrorHandling(
                    connection,
                    "MOC",
                    "MEASUREMENT_CHANNEL",
                    measurementName,
                    "measurement_link",
                    1,
                    TranslatableStrings.Instance.Text_CFGParameter_MeasurementChannelLink);

                BoardPosition = await errors.TryGetAttributeValueWithErrorHandling(
                    connection,
                    "MOC",
                    "MEASUREMENT_CHANNEL",
                    measurementName,
                    "board_position",
                    1,
                    TranslatableStrings.Instance.Text_CFGParameter_MeasurementChannelBoardPosition);

            }
            else
            {
                // With no joint name, one error is recorded and the defaults assigned above remain
                // in place.
                errors.AddMessage(TranslatableStrings.Instance.Text_CFGParameter_MeasurementChannel,
                    TranslatableStrings.Instance.ERROR_CFGParameter_UnableToReadMeasurementChannelData);
            }
        }

    }
}
