// Stand-in for RobotStudio's SDK: the application log (written to standard error).
using System;

namespace ABB.Robotics.RobotStudio.Diagnostics
{
    public static class ApplicationLogger
    {
        public static void LogException(Exception ex)
        {
            Console.Error.WriteLine("[ApplicationLogger] " + ex);
        }

        /// <param name="showMessage">Whether RobotStudio would also tell the user; nobody is told here.</param>
        public static void LogException(Exception ex, bool showMessage)
        {
            LogException(ex);
        }

        public static void LogError(string message)
        {
            Console.Error.WriteLine("[ApplicationLogger] " + message);
        }
    }
}
