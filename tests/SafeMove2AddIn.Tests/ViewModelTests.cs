/*
 * Checks that a joint tolerance view model returns the joint, tolerance and supervision values it
 * was built from.
 */
using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels;
using SafeMoveConfigurations.Versions._1;
using Xunit;

namespace SafeMove2AddIn.Tests
{
    public class ViewModelTests
    {
        [Fact]
        public void MonitoredStandstillJointToleranceIsSavedAsLoaded()
        {
            var joint = new JointToleranceViewModel(null, new MLowspeed { JointID = 2, Tolerance = 0.25, Supervision = "enabled" });

            var saved = joint.GetMonitoredDataModel();

            // The tuple comparison checks all three fields in one assertion.
            Assert.Equal((2, 0.25, "enabled"), (saved.JointID, saved.Tolerance, saved.Supervision));
        }
    }
}
