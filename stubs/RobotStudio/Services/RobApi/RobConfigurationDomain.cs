// Stand-in for RobotStudio's SDK: the controller's configuration (CFG) database.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using ABB.Robotics.Math;

namespace RobotStudio.Services.RobApi
{
    /// <summary>CFG values keyed "domain/type/instance/attribute" (e.g. "MOC/ROBOT/ROB_1/use_joint_0"), case-insensitive.</summary>
    public class RobConfigurationDomain
    {
        public Dictionary<string, string> Values { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public Task<string> GetAttributeValue(string domain, string type, string instance, string attribute)
            => GetAttributeValue<string>(domain, type, instance, attribute);

        public Task<T> GetAttributeValue<T>(string domain, string type, string instance, string attribute)
        {
            if (!Values.TryGetValue(Key(domain, type, instance, attribute), out string value))
                throw new RobApiException($"CFG attribute {Key(domain, type, instance, attribute)} not found.");
            return Task.FromResult(Convert<T>(value));
        }

        public Task<T> TryGetAttributeValue<T>(string domain, string type, string instance, string attribute, T defaultValue = default(T))
        {
            return Task.FromResult(Values.TryGetValue(Key(domain, type, instance, attribute), out string value) ? Convert<T>(value) : defaultValue);
        }

        /// <summary>Joints of a ROBOT instance (use_joint_0, use_joint_1, ...) or of a SINGLE instance (use_joint).</summary>
        public async Task<IEnumerable<string>> GetJointNames(string mechUnitName, bool b = false)
        {
            var names = new List<string>();
            for (int i = 0; ; i++)
            {
                string joint = await TryGetAttributeValue<string>("MOC", "ROBOT", mechUnitName, "use_joint_" + i);
                if (joint == null)
                    break;
                names.Add(joint);
            }
            if (names.Count == 0)
            {
                string single = await TryGetAttributeValue<string>("MOC", "SINGLE", mechUnitName, "use_joint");
                if (single != null)
                    names.Add(single);
            }
            return names;
        }

        /// <summary>Name of the joint with the 0-based index jointId of a ROBOT or SINGLE instance.</summary>
        public Task<string> GetJointName(string cfgType, string mechUnitName, int jointId, bool b = false)
        {
            return string.Equals(cfgType, "SINGLE", StringComparison.OrdinalIgnoreCase)
                ? TryGetAttributeValue<string>("MOC", cfgType, mechUnitName, "use_joint")
                : TryGetAttributeValue<string>("MOC", cfgType, mechUnitName, "use_joint_" + jointId);
        }

        /// <summary>(logical_axis, lower_joint_bound, upper_joint_bound) of a JOINT and its ARM.</summary>
        public async Task<Tuple<int, double, double>> GetJointLimit(string jointName)
        {
            int axis = await GetAttributeValue<int>("MOC", "JOINT", jointName, "logical_axis");
            string arm = await TryGetAttributeValue("MOC", "JOINT", jointName, "use_arm", jointName);
            return Tuple.Create(axis,
                await GetAttributeValue<double>("MOC", "ARM", arm, "lower_joint_bound"),
                await GetAttributeValue<double>("MOC", "ARM", arm, "upper_joint_bound"));
        }

        public async Task<Vector3> GetVector3(string type, string instance, string attributePrefix)
        {
            return new Vector3(await GetAttributeValue<double>("MOC", type, instance, attributePrefix + "x"),
                await GetAttributeValue<double>("MOC", type, instance, attributePrefix + "y"),
                await GetAttributeValue<double>("MOC", type, instance, attributePrefix + "z"));
        }

        public Task SetVector3(string type, string instance, string attributePrefix, Vector3 value)
        {
            Values[Key("MOC", type, instance, attributePrefix + "x")] = value.x.ToString("R", CultureInfo.InvariantCulture);
            Values[Key("MOC", type, instance, attributePrefix + "y")] = value.y.ToString("R", CultureInfo.InvariantCulture);
            Values[Key("MOC", type, instance, attributePrefix + "z")] = value.z.ToString("R", CultureInfo.InvariantCulture);
            return Task.CompletedTask;
        }

        /// <summary>Base frame (base_frame_pos_x/y/z, base_frame_orient_u0..u3; omitted attributes take their defaults).</summary>
        public async Task<Matrix4> GetMatrix4(string type, string instance)
        {
            Func<string, double, Task<double>> get = (attribute, d) => TryGetAttributeValue("MOC", type, instance, attribute, d);
            var translation = new Vector3(await get("base_frame_pos_x", 0), await get("base_frame_pos_y", 0), await get("base_frame_pos_z", 0));
            var rotation = new Quaternion(await get("base_frame_orient_u0", 1), await get("base_frame_orient_u1", 0),
                await get("base_frame_orient_u2", 0), await get("base_frame_orient_u3", 0));
            return new Matrix4(translation, rotation);
        }

        private static string Key(string domain, string type, string instance, string attribute) => $"{domain}/{type}/{instance}/{attribute}";

        private static T Convert<T>(string value) => (T)System.Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }
}
