/*
 * Compares the motor calibration stored on the safety controller with the offsets found in the
 * controller's MOC configuration. When they differ, the tree node shows a warning-overlay icon.
 * The constructor starts a background check, and CheckCalibration sets IsLoading, stores
 * AreCalibrationsEqual and swaps the icon. The UpdateMotorCalibration command reads the
 * configuration values, uploads them as the safety controller's calibration file, runs the check
 * again and then tells the user a restart is required. Both sides are built into Motor objects
 * whose entries are keyed by safety joint id, so they can be compared entry by entry.
 */
using ABB.Robotics;
using ABB.Robotics.Controllers;
using ABB.Robotics.Controllers.RapidDomain;
using ABB.Robotics.RobotStudio.Diagnostics;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.Translation;
using SafeMoveCommon.Extensions;
using SafeMoveCommon.GUI;
using SafeMoveConfigurations.Versions._1;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using SafeMove2AddIn.Images;
using System.IO;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels
{
    class MotorCalibrationViewModel : MechanicalUnitGroupPartWpfTreeNode
    {
        private const string motorCalibrationFileBaseName = "psc_calib_";
        private const string motorCalibrationFileExtension = ".xml";

        /// <summary>
        /// Static, so all instances share the two icons. The first instance constructed loads them.
        /// </summary>
        private static ImageSource imageCalibEquals;
        private static ImageSource imageCalibNotEquals;

        public bool IsLoading
        {
            get { return isLoading; }
            private set { isLoading = value; OnPropertyChanged(nameof(IsLoading)); }
        }
        private bool isLoading;

        public bool AreCalibrationsEqual
        {
            get { return areCalibrationsEqual; }
            private set { areCalibrationsEqual = value; OnPropertyChanged(nameof(AreCalibrationsEqual)); }
        }
        private bool areCalibrationsEqual;


        public Command UpdateMotorCalibration { get; private set; }

        public MotorCalibrationViewModel( MechanicalUnitGroupViewModel mechanicalUnitGroup) :
            base(mechanicalUnitGroup, mechanicalUnitGroup)
        {
            // Only imageCalibEquals is tested because both icons are always assigned together.
            if (imageCalibEquals == null)
            {
                imageCalibEquals = ImageHelper.LoadWPFImage("MotorCalibration_16.png");
                imageCalibNotEquals = ImageHelper.LoadWPFImage("MotorCalibration_16.png", ValleTia.GUISupport.TreeImageOverlay.Warning);
            }

            Text = TranslatableStrings.Instance.CAPTION_MotorCalibration;
            Image = imageCalibEquals;
            Tag = this;

            UpdateMotorCalibration = new Command(async o => await UpdateMotorCalibrationFromCFG());

            // The check runs without the constructor waiting for it. Until it completes, the node
            // shows the equal-state icon set just above.
            Task.Factory.StartNew(async () => await CheckCalibration());
        }


        /// <summary>
        /// Any exception from the comparison is logged, and AreCalibrationsEqual and the icon then
        /// keep their previous values. IsLoading is cleared in finally, so it cannot stay true
        /// after a failure.
        /// </summary>
        private async Task CheckCalibration()
        {
            try
            {
                IsLoading = true;
                AreCalibrationsEqual = await CheckCalibrationsEqual();
                UpdateImage();
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(ex);
            }
            finally
            {
                IsLoading = false;
            }
        }

        private void UpdateImage()
        {
            if (!AreCalibrationsEqual)
            {
                this.Image = imageCalibNotEquals;
            }
            else
            {
                this.Image = imageCalibEquals;
            }
        }
        /// <summary>
        /// Reads the configuration calibration and writes it to the safety controller. Each failure
        /// shows its own error and returns before the re-check, so the restart notice appears only
        /// after a successful write.
        /// </summary>
        private async Task UpdateMotorCalibrationFromCFG()
        {
            RobotStudio.Services.RobApi.RobControllerConnection connection;
            if (MechanicalUnitGroup.Controller.TryGetRobControllerConnection(out connection))
            {
                Motor configMotorCalib = await ReadMotorCalibrationFromCFG(connection);
                if (configMotorCalib == null)
                {
                    MockableMessageBox.ShowError(
                        TranslatableStrings.Instance.ERROR_UnableToReadCFGMotorCalibration,
                        TranslatableStrings.Instance.CAPTION_ERROR,
                        MessageBoxButton.OK);
                    return;
                }

                bool writeOkay = await WriteMotorCalibrationToSafetyController(MechanicalUnitGroup.Controller, configMotorCalib);
                if (!writeOkay)
                {
                    MockableMessageBox.ShowError(
                        TranslatableStrings.Instance.ERROR_UnableToWriteMotorCalibration,
                        TranslatableStrings.Instance.CAPTION_ERROR,
                        MessageBoxButton.OK);
                    return;
                }
            }
            else
            {
                MockableMessageBox.ShowError(
                    TranslatableStrings.Instance.ERROR_UnableToGetControllerConnection,
                    TranslatableStrings.Instance.CAPTION_ERROR,
                    MessageBoxButton.OK);
                return;
            }

            // Refresh the calibration state
            await CheckCalibration();

            MockableMessageBox.ShowInfo(
                TranslatableStrings.Instance.MESSAGE_Info_RestartRequired,
                TranslatableStrings.Instance.MESSAGE_Info_RestartRequired_Caption,
                MessageBoxButton.OK);
        }

        /// <summary>
        /// Returns false when no controller connection is available. The safety-controller side is
        /// fetched through the controller view model, and the configuration side through the
        /// connection.
        /// </summary>
        private async Task<bool> CheckCalibrationsEqual()
        {
            // read the motor calibration values from the connected safety controller
            RobotStudio.Services.RobApi.RobControllerConnection connection;
            if (MechanicalUnitGroup.Controller.TryGetRobControllerConnection(out connection))
            {
                Motor controllerCalibration = await ReadMotorCalibrationFromSafetyController(MechanicalUnitGroup.Controller);

                // read the motor calibration values from the controller configuration
                Motor configCalibration = await ReadMotorCalibrationFromCFG(connection);

                // Start comparison
                if (controllerCalibration == null && configCalibration == null)
                    return true;
                // Comparison order: both Motors null counts as equal and only one null as
                // different. The same rule is then applied to the lists, and finally to their
                // counts.
                if (controllerCalibration == null || configCalibration == null)
                    return false;
                if (controllerCalibration.MotorCalibrations == null && configCalibration.MotorCalibrations == null)
                    return true;
                if (controllerCalibration.MotorCalibrations == null || configCalibration.MotorCalibrations == null)
                    return false;
                if (controllerCalibration.MotorCalibrations.Count != configCalibration.MotorCalibrations.Count)
                    return false;

                foreach (var controllerJointCalib in controllerCalibration.MotorCalibrations)
                {
                    // Each controller entry must find a configuration entry with the same JointID,
                    // with exactly equal AbsoluteAccuracy and CalibrationOffset. For example,
                    // controller joints {7, 8} against configuration joints {7, 9} have equal
                    // counts but still fail at joint 8.
                    var rapidJointCalib = configCalibration.MotorCalibrations.FirstOrDefault(c => c.JointID == controllerJointCalib.JointID);
                    if (rapidJointCalib == null)
                        return false;

                    if (rapidJointCalib.AbsoluteAccuracy != controllerJointCalib.AbsoluteAccuracy ||
                        rapidJointCalib.CalibrationOffset != controllerJointCalib.CalibrationOffset)
                        return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// For example, DriveModuleId 2 gives "psc_calib_2.xml", so each drive module has its own
        /// calibration file.
        /// </summary>
        private string GetCalibrationFileName()
        {
            return $"{motorCalibrationFileBaseName}{MechanicalUnitGroup.DriveModuleId}{motorCalibrationFileExtension}";
        }

        /// <summary>
        /// Returns null when the file is absent, and also after a logged WebException or
        /// IOException. Other exceptions, for example from Deserialize, propagate to
        /// CheckCalibration's catch.
        /// </summary>
        private async Task<Motor> ReadMotorCalibrationFromSafetyController(SafeMoveBase.ViewModels.SafetyControllerConfigurationViewModel controller)
        {
            var calibsFileName = GetCalibrationFileName();
            if (await SafetyControllerFileTransfer.FileExists(controller, calibsFileName))
            {
                Motor loadedMotor = null;
                try
                {
                    using (var stream = await SafetyControllerFileTransfer.GetStream(controller, calibsFileName))
                    {
                        loadedMotor = Motor.Deserialize(stream);
                    }
                }
                catch (System.Net.WebException webEx)
                {
                    ApplicationLogger.LogException(webEx);
                }
                catch (IOException ioEx)
                {
                    ApplicationLogger.LogException(ioEx);
                }
                return loadedMotor;
            }
            return null;
        }

        /// <summary>
        /// The Motor is serialized to a temporary local file, which is then uploaded under the
        /// calibration file name. Any exception is logged and yields false. The temporary file is
        /// deleted in finally on both the success and failure paths.
        /// </summary>
        private async Task<bool> WriteMotorCalibrationToSafetyController(SafeMoveBase.ViewModels.SafetyControllerConfigurationViewModel controller, Motor motor)
        {
            var tempPath = System.IO.Path.GetTempFileName();
            try
            {
                var calibsFileName = GetCalibrationFileName();
                using (var fileStream = new FileStream(tempPath, FileMode.Create))
                {
                    motor.Serialize(fileStream);
                }
                await SafetyControllerFileTransfer.PutFile(controller, tempPath, calibsFileName);
            }
            catch (Exception e)
            {
                ApplicationLogger.LogException(e);
                return false;
            }
            finally
            {
                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                }
            }

            return true;
        }

        /// <summary>
        /// Builds a Motor from every mechanism in the group. Any exception is logged and gives
        /// null, which the update command reports as unreadable configuration.
        /// </summary>
        private async Task<Motor> ReadMotorCalibrationFromCFG(RobotStudio.Services.RobApi.RobControllerConnection connection)
        {
            try
            {
                var motor = new Motor();
                foreach (var mechanism in MechanicalUnitGroup.AllMechanisms)
                {
                    var absoluteAccuracy = await GetUsesAbsoluteAccuracy(connection, mechanism);
                    var jointNames = await connection.Configuration.GetJointNames(mechanism.Name, false);
                    // Configuration joints are indexed from 0, while safety joint ids continue
                    // from the mechanism's smallest JointLimits id. For example, with a minimum of
                    // 7, index 0 becomes JointID 7 and index 2 becomes 9. Min throws on an empty
                    // JointLimits, and that exception lands in the catch below.
                    var safetyJointIdStart = mechanism.JointLimits.Min(j => j.JointId);
                    for (int jointId = 0; jointId < jointNames.Count(); jointId++)
                    {
                        var jointName = await connection.Configuration.GetJointName(mechanism.CFGType, mechanism.Name, jointId, false);
                        double offset = await TryGetMotorCalibOffsetForJoint(connection, jointName, double.NaN);
                        // Joints with no offset in the configuration are skipped, so the resulting
                        // list can be shorter than the joint count.
                        if (!double.IsNaN(offset))
                        {
                            var motorCalib = new MotorCalib
                            {
                                JointID = jointId + safetyJointIdStart,
                                CalibrationOffset = offset,
                                AbsoluteAccuracy = absoluteAccuracy
                            };
                            motor.MotorCalibrations.Add(motorCalib);
                        }
                    }
                }
                // Sorting by JointID gives a stable order for the file that gets written.
                motor.MotorCalibrations.Sort((x, y) => x.JointID.CompareTo(y.JointID));
                return motor;
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(ex);
            }
            return null;
        }

        /// <summary>
        /// Follows ROBOT.use_robot_calib to a ROBOT_CALIB instance and reads its absacc flag. The
        /// DevNet and TaskIO mechanism types skip the query. A missing name, a missing flag or any
        /// exception all yield false.
        /// </summary>
        private static async Task<bool> GetUsesAbsoluteAccuracy(RobotStudio.Services.RobApi.RobControllerConnection connection, MechanismViewModel mechanism)
        {
            // Get use_robot_calib -> absacc
            if (mechanism.MechanismType == RobotStudio.Services.RobApi.RobMechUnitType.DevNet || mechanism.MechanismType == RobotStudio.Services.RobApi.RobMechUnitType.TaskIO)
                return false;

            try
            {
                var robotCalibName = await connection.Configuration.TryGetAttributeValue("MOC", "ROBOT", mechanism.Name, "use_robot_calib", (string)null);
                if (!string.IsNullOrEmpty(robotCalibName))
                {
                    return await connection.Configuration.TryGetAttributeValue("MOC", "ROBOT_CALIB", robotCalibName, "absacc", false);
                }
            }
            catch
            {
                return false;
            }
            return false;
        }
        /// <summary>
        /// Follows the chain JOINT.use_drive_system, then DRIVE_SYSTEM.use_motor, then
        /// MOTOR.use_motor_calib, then MOTOR_CALIB.cal_offset. If the drive system names no motor,
        /// the name attribute of the MOTOR instance named after the joint is used instead. Any
        /// empty link, a NaN offset or an exception returns missingValue.
        /// </summary>
        private static async Task<double> TryGetMotorCalibOffsetForJoint(RobotStudio.Services.RobApi.RobControllerConnection connection, string jointName, double missingValue)
        {
            // Try to query CFG for motor calib offset. Return missing value if not found.
            try
            {
                var driveSystemName = await connection.Configuration.TryGetAttributeValue("MOC", "JOINT", jointName, "use_drive_system", (string)null);
                if (!string.IsNullOrEmpty(driveSystemName))
                {
                    var useMotorName = await connection.Configuration.TryGetAttributeValue("MOC", "DRIVE_SYSTEM", driveSystemName, "use_motor", (string)null);
                    if (string.IsNullOrEmpty(useMotorName))
                        useMotorName = await connection.Configuration.TryGetAttributeValue("MOC", "MOTOR", jointName, "name", (string)null);

                    if (!string.IsNullOrEmpty(useMotorName))
                    {
                        var useMotorCalibName = await connection.Configuration.TryGetAttributeValue("MOC", "MOTOR", useMotorName, "use_motor_calib", (string)null);
                        if (!string.IsNullOrEmpty(useMotorCalibName))
                        {
                            var value = await connection.Configuration.TryGetAttributeValue("MOC", "MOTOR_CALIB", useMotorCalibName, "cal_offset", double.NaN);
                            if (double.IsNaN(value))
                                return missingValue;
                            return value;
                        }

                    }
                }
            }
            catch
            { }

            return missingValue;
        }
    }
}
