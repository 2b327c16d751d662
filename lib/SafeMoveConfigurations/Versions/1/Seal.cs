using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace SafeMoveConfigurations.Versions._1
{
    /// <summary>
    /// Root of a SafeMove 1 configuration file (psc_user_&lt;drive module&gt;.sxml).
    /// </summary>
    public class Seal
    {
        public SafetyControllerUserData SafetyControllerUserData { get; set; }

        /// <summary>
        /// Numeric signature of the configuration: the CRC32 of its serialized user data. Written by
        /// <see cref="Serialize"/>; computed on reading when the file has none.
        /// </summary>
        public string CheckSumReadBack { get; set; }

        /// <summary>
        /// Reads a configuration. Throws <see cref="IOException"/> when the stream holds no valid configuration.
        /// </summary>
        public static Seal Deserialize(Stream s)
        {
            Seal seal = XmlFile.Read<Seal>(s);
            if (seal.SafetyControllerUserData == null)
            {
                throw new IOException("The file holds no SafetyControllerUserData.");
            }
            seal.CheckSumReadBack = seal.CheckSumReadBack ?? CheckSum(seal.SafetyControllerUserData);
            return seal;
        }

        /// <summary>
        /// Writes the configuration with its checksum.
        /// </summary>
        public void Serialize(Stream s)
        {
            XmlFile.Write(s, new Seal { SafetyControllerUserData = SafetyControllerUserData, CheckSumReadBack = CheckSum(SafetyControllerUserData) });
        }

        internal static string ToXml(SafetyControllerUserData data)
        {
            if (data == null)
            {
                return string.Empty;
            }
            var text = new StringBuilder();
            using (XmlWriter w = XmlWriter.Create(text))
            {
                new XmlSerializer(typeof(SafetyControllerUserData)).Serialize(w, data, XmlFile.NoNamespaces);
            }
            return text.ToString();
        }

        internal static string CheckSum(SafetyControllerUserData data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(ToXml(data)))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
            }
            return (~crc).ToString();
        }
    }

    public class SafetyControllerUserData
    {
        public string PSC_ConfigVersion { get; set; }
        public string PSC_HWVersion { get; set; }
        public Robot Robot { get; set; }
        public Single[] Single { get; set; }
        public Flange_Super_Pose[] Flange_Super_Pose { get; set; }
        public ToolChange ToolChange { get; set; }
        public Override Override { get; set; }
        public Speed_Supervision Speed_Supervision { get; set; }
        public ToolZone_Supervision ToolZone_Supervision { get; set; }
        public ToolZone_Monitor ToolZone_Monitor { get; set; }
        public JointRange_Supervision JointRange_Supervision { get; set; }
        public JointRange_Monitor JointRange_Monitor { get; set; }
        public Standstill_Supervision Standstill_Supervision { get; set; }
        public Lowspeed_Monitor Lowspeed_Monitor { get; set; }
        public OSR_Definition OSR_Definition { get; set; }
        public SyncCheck SyncCheck { get; set; }
        public BrakeCheck BrakeCheck { get; set; }
        public uint PIN { get; set; }

        /// <summary>The report PIN is written only when there is one.</summary>
        public bool ShouldSerializePIN() => PIN > 0;
    }

    /// <summary>
    /// Motor calibration file of the safety controller (psc_calib_&lt;drive module&gt;.xml).
    /// </summary>
    public class Motor
    {
        public List<MotorCalib> MotorCalibrations { get; set; } = new List<MotorCalib>();

        /// <summary>
        /// Reads a calibration file. Throws <see cref="IOException"/> when the stream holds no valid one.
        /// </summary>
        public static Motor Deserialize(Stream s) => XmlFile.Read<Motor>(s);

        public void Serialize(Stream s) => XmlFile.Write(s, this);
    }

    public class MotorCalib
    {
        public int JointID { get; set; }
        public double CalibrationOffset { get; set; }
        public bool AbsoluteAccuracy { get; set; }
    }

    internal static class XmlFile
    {
        internal static readonly XmlSerializerNamespaces NoNamespaces = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });

        internal static T Read<T>(Stream s)
        {
            try
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(s);
            }
            catch (Exception e) when (e is InvalidOperationException || e is XmlException)
            {
                throw new IOException($"Not a valid {typeof(T).Name} file: {e.Message}", e);
            }
        }

        internal static void Write(Stream s, object o)
        {
            using (XmlWriter w = XmlWriter.Create(s, new XmlWriterSettings { Indent = true }))
            {
                new XmlSerializer(o.GetType()).Serialize(w, o, NoNamespaces);
            }
        }
    }
}
