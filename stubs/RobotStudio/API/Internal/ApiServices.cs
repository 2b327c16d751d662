// Stand-in for RobotStudio's SDK: access to RobotStudio's internal services.
using ABB.Robotics.RobotStudio.Stations.Forms;

namespace RobotStudio.API.Internal
{
    public static class ApiServices
    {
        /// <summary>The graphics service: available (non-null) once a graphic control is active.</summary>
        public static object Graphics => GraphicControl.ActiveGraphicControl;
    }
}
