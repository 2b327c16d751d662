// Stand-in for RobotStudio's SDK: checks before a command is sent to a controller.
using RobotStudio.Services.RobApi;

namespace RobotStudio.UI.Controller
{
    public static class ControllerCommandHelper
    {
        /// <summary>
        /// True if a command needing the grant can be sent: the controller is connected (the virtual controller grants
        /// every user grant). Otherwise false with the reason. The three flags are not evaluated here.
        /// </summary>
        public static bool CheckCtrlAvailability(RobControllerConnection connection, string grant, bool a, bool b, bool c, out string reason)
        {
            if (connection == null || !connection.IsConnected)
            {
                reason = "The controller is not connected.";
                return false;
            }
            reason = string.Empty;
            return true;
        }
    }
}
