/*
 * Checks ParameterValidator, which collects one message per parameter label when reading
 * controller configuration fails or its values differ from SafeMove's. Labels that have no problem
 * get no message, and a later message for a label replaces the earlier one.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ABB.Robotics.Math;
using RobotStudio.Services.RobApi;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.Utilities;
using Xunit;

namespace SafeMove2AddIn.Tests
{
    public class ParameterValidatorTests
    {
        [Fact]
        public async Task UnreadableAndDifferingCfgParametersAreFlagged()
        {
            var connection = new RobControllerConnection(Path.GetTempPath());
            // Only use_joint_2 is given a value. The ARM_CHECK_POINT read below fails, so the
            // fallback is returned and an unreadable message is recorded for that label.
            connection.Configuration.Values["MOC/ROBOT/ROB_1/use_joint_2"] = "rob1_3";
            var errors = new ParameterValidator();

            Assert.Equal("rob1_3", await errors.TryGetAttributeValueWithErrorHandling(connection, "MOC", "ROBOT", "ROB_1", "use_joint_2", (string)null, "Elbow joint"));
            Assert.Equal(new Vector3(1, 2, 3), await errors.ReadCFGWithErrorHandling(
                () => connection.Configuration.GetVector3("ARM_CHECK_POINT", "rob1_3", "position_"), new Vector3(1, 2, 3), "Elbow offset"));
            // Strings compare case-insensitively, and -180 against -180.0000001 is within
            // tolerance, so neither gets a message. The 180 vs 170 bound and the base frame with a
            // 0.001 offset are both flagged.
            errors.ValidateParameter("Serial number", "Ab-12", "aB-12");
            errors.ValidateParameter("Lower bound", -180.0, -180.0000001);
            errors.ValidateParameter("Upper bound", 180.0, 170.0);
            errors.ValidateParameter("Base frame", Matrix4.Identity, new Matrix4(new Vector3(0, 0, 0.001), new Quaternion(1, 0, 0, 0)));

            Assert.Equal(new[] { false, true, false, false, true, true },
                new[] { "Elbow joint", "Elbow offset", "Serial number", "Lower bound", "Upper bound", "Base frame" }.Select(errors.HasParameterMessage));
            Assert.Equal("Unable to read the configuration parameter Elbow offset.", errors["Elbow offset"]);
            // The message puts the controller value first and the SafeMove value second.
            Assert.Equal("Upper bound: the controller configuration value 180 differs from the SafeMove value 170.", errors["Upper bound"]);
        }

        [Fact]
        public void LaterMessageForTheSameParameterReplacesTheEarlierOne()
        {
            var errors = new ParameterValidator();
            errors.AddMessage("Elbow offset", "Unable to read the configuration parameter Elbow offset.");
            // The mismatch message replaces the unreadable message recorded for the same label.
            errors.ValidateParameter("Elbow offset", 0.5, 0.25);

            Assert.Equal("Elbow offset: the controller configuration value 0.5 differs from the SafeMove value 0.25.", errors["Elbow offset"]);
        }
    }
}
