using ABB.Robotics.Controllers.RapidDomain;
using RobotStudio.Services.RobApi;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using System;
using System.Linq;

namespace SafeMove2AddIn
{
    internal static partial class SafeMoveRAPIDImporter
    {
        /// <summary>
        /// Data names starting with one of these, in any letter case, mark a module as the SafeMove
        /// module.
        /// </summary>
        private static readonly string[] safeMoveDataPrefixes = { "pSTZ_Set_", "pMTZ_Set_", "posPSCTool" };

        /// <summary>
        /// Picks the first module in the robot's task that declares such data. Returns false when
        /// there is no robot, no connection, or no matching module.
        /// </summary>
        private static bool TryGetSafeMoveModule(MechanicalUnitGroupViewModel mechanicalUnitGroup, out Module module)
        {
            module = null;

            RobControllerConnection connection;
            if (mechanicalUnitGroup.Robot != null && mechanicalUnitGroup.Controller.TryGetRobControllerConnection(out connection))
            {
                module = connection.Rapid.Modules.FirstOrDefault(m => m.TaskName == mechanicalUnitGroup.Robot.TaskName
                    && m.Data.Keys.Any(name => safeMoveDataPrefixes.Any(prefix => name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))));
            }

            return module != null;
        }
    }
}
