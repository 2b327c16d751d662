// Stand-in for RobotStudio's SDK: the controller's motion domain (mechanical units, joint values, positions).
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ABB.Robotics.Math;

namespace RobotStudio.Services.RobApi
{
    /// <summary>Mechanical unit types (spellings from different SDK versions); a single external axis is EAX, also spelled SINGLE.</summary>
    public enum RobMechUnitType
    {
        ROB,
        ROBOT,
        Robot,
        EAX,
        SINGLE = EAX,
        LOCAL,
        DevNet,
        TaskIO
    }

    public enum RobCoordSystem
    {
        RobCoordSystemTool
    }

    /// <summary>A mechanical unit; name and driveModule are read by clients, the other fields are the host's data for it.</summary>
    public class RobMechUnitData
    {
        public string name;
        public int driveModule;
        public RobMechUnitType type;
        public string task;
        public string tool;
        public RobTypeJoint joints = new RobTypeJoint();
        public RobCartesian position = new RobCartesian();
    }

    public class RobTypeJoint
    {
        public double rax_1;
        public double rax_2;
        public double rax_3;
        public double rax_4;
        public double rax_5;
        public double rax_6;
    }

    public class RobCartesian
    {
        public Vector3 trans;
        public Quaternion rot = new Quaternion(1, 0, 0, 0);
    }

    public class RobMotionDomain
    {
        public List<RobMechUnitData> MechanicalUnits { get; } = new List<RobMechUnitData>();

        public Task<RobMechUnitData[]> GetMechanicalUnitsData() => Task.FromResult(MechanicalUnits.ToArray());

        public Task<RobMechUnitType> GetMechUnitType(string mechUnit) => Task.FromResult(Find(mechUnit).type);

        public Task<string> GetTask(string mechUnit) => Task.FromResult(Find(mechUnit).task);

        public Task<string> GetTool(string mechUnit) => Task.FromResult(Find(mechUnit).tool);

        public Task<RobTypeJoint> GetJointValues(string mechUnit) => Task.FromResult(Find(mechUnit).joints);

        /// <summary>Returns the unit's stored position (tool, work object and coordinate system are not applied).</summary>
        public Task<RobCartesian> GetCartesianPosition(string mechUnit, string tool, string wobj, RobCoordSystem coordSystem, bool b)
            => Task.FromResult(Find(mechUnit).position);

        private RobMechUnitData Find(string mechUnit)
        {
            return MechanicalUnits.FirstOrDefault(m => string.Equals(m.name, mechUnit, System.StringComparison.OrdinalIgnoreCase))
                ?? throw new RobApiException($"Mechanical unit '{mechUnit}' not found.");
        }
    }
}
