// Stand-in for RobotStudio's SDK: PC SDK RAPID modules and data with parsing of RAPID pos/robtarget literals.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ABB.Robotics.Controllers.RapidDomain
{
    /// <summary>A RAPID module; Data maps a data name (path elements joined by '/') to its RAPID value literal.</summary>
    public class Module
    {
        public Module(string taskName, string name)
        {
            TaskName = taskName;
            Name = name;
        }

        public string TaskName { get; }
        public string Name { get; }
        public Dictionary<string, string> Data { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public RapidData GetRapidData(string[] path)
        {
            string name = string.Join("/", path);
            if (!Data.TryGetValue(name, out string value))
                throw new ArgumentException($"RAPID data '{name}' not found in module '{Name}'.");
            return new RapidData(value);
        }
    }

    public class RapidData
    {
        internal RapidData(string value) { StringValue = value; }

        public string StringValue { get; }
    }

    public struct Pos
    {
        public float X;
        public float Y;
        public float Z;

        /// <summary>Parses "[x,y,z]".</summary>
        public static bool TryParse(string value, out Pos result)
        {
            result = default(Pos);
            if (!RapidLiteral.TryParseNumbers(value, 3, out float[] v))
                return false;
            result = new Pos { X = v[0], Y = v[1], Z = v[2] };
            return true;
        }
    }

    public struct RobTarget
    {
        public Pos Trans { get; private set; }

        /// <summary>Parses "[[x,y,z],[q1,q2,q3,q4],[cf1,cf4,cf6,cfx],[eax_a,...,eax_f]]".</summary>
        public static bool TryParse(string value, out RobTarget result)
        {
            result = default(RobTarget);
            if (!RapidLiteral.TrySplit(value, out string[] parts) || parts.Length != 4
                || !Pos.TryParse(parts[0], out Pos trans)
                || !RapidLiteral.TryParseNumbers(parts[1], 4, out _)
                || !RapidLiteral.TryParseNumbers(parts[2], 4, out _)
                || !RapidLiteral.TryParseNumbers(parts[3], 6, out _))
                return false;
            result.Trans = trans;
            return true;
        }
    }

    internal static class RapidLiteral
    {
        /// <summary>Splits a RAPID aggregate "[a,[b,c],d]" into its top-level components.</summary>
        public static bool TrySplit(string s, out string[] parts)
        {
            parts = null;
            s = s?.Trim();
            if (string.IsNullOrEmpty(s) || s.Length < 2 || s[0] != '[' || s[s.Length - 1] != ']')
                return false;
            var list = new List<string>();
            int depth = 0, start = 1;
            for (int i = 1; i < s.Length - 1; i++)
            {
                if (s[i] == '[')
                    depth++;
                else if (s[i] == ']' && --depth < 0)
                    return false;
                else if (s[i] == ',' && depth == 0)
                {
                    list.Add(s.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            if (depth != 0)
                return false;
            list.Add(s.Substring(start, s.Length - 1 - start).Trim());
            parts = list.ToArray();
            return true;
        }

        public static bool TryParseNumbers(string s, int count, out float[] values)
        {
            values = new float[count];
            if (!TrySplit(s, out string[] parts) || parts.Length != count)
                return false;
            for (int i = 0; i < count; i++)
                if (!float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                    return false;
            return true;
        }
    }
}
