/*
 * Plain XML-serializable classes for the joint-based safety functions of a SafeMove 1
 * configuration: axis ranges, standstill, low speed, operational ranges, sync check and brake
 * check. XmlSerializer maps each public property to an element of the same name, so renaming a
 * property changes the file format. By default an array property becomes a wrapper element named
 * after the property, with one element per item named after its type. Supervision sets carry an
 * Input_ID and monitor sets an Output_ID.
 */
using System.Xml.Serialization;

namespace SafeMoveConfigurations.Versions._1
{
    /// <summary>
    /// Safe axes ranges; BrakeEarly is "disabled" or absent, Stop a <see cref="StopModeType"/> name.
    /// </summary>
    public class JointRange_Supervision
    {
        public string BrakeEarly { get; set; }
        /// <summary>
        /// A plain string, so reading does not reject a name that is not in StopModeType.
        /// </summary>
        public string Stop { get; set; }
        /// <summary>
        /// Written as &lt;ValueSet&gt; holding one &lt;ToolZoneValueSet&gt; per entry.
        /// </summary>
        public ToolZoneValueSet[] ValueSet { get; set; }
    }

    public class ToolZoneValueSet
    {
        public int ValueSetID { get; set; }
        public int Input_ID { get; set; }
        public bool AllowInside { get; set; }
        public JointRange[] JointRange { get; set; }
    }

    public class JointRange
    {
        public int JointID { get; set; }
        public double LowerLimit { get; set; }
        public double UpperLimit { get; set; }
        public bool AllowInside { get; set; }
    }

    public class JointRange_Monitor
    {
        public MValueSet[] MValueSet { get; set; }
    }

    public class MValueSet
    {
        public int ValueSetID { get; set; }
        public int Output_ID { get; set; }
        public bool AllowInside { get; set; }
        public MJointRange[] MJointRange { get; set; }
    }

    public class MJointRange
    {
        public int JointID { get; set; }
        public double LowerLimit { get; set; }
        public double UpperLimit { get; set; }
        public bool AllowInside { get; set; }
    }

    public class Standstill_Supervision
    {
        public string Stop { get; set; }
        public StandstillSet[] StandstillSet { get; set; }
    }

    public class StandstillSet
    {
        public int ValueSetID { get; set; }
        public int Input_ID { get; set; }
        public Standstill[] Standstill { get; set; }
    }

    /// <summary>
    /// Standstill tolerance of a joint; Supervision is "enabled" or "disabled".
    /// </summary>
    public class Standstill
    {
        public int JointID { get; set; }
        public double Tolerance { get; set; }
        public string Supervision { get; set; }
    }

    public class Lowspeed_Monitor
    {
        public MLowspeedSet[] MLowspeedSet { get; set; }
    }

    public class MLowspeedSet
    {
        public int ValueSetID { get; set; }
        public int Output_ID { get; set; }
        public MLowspeed[] MLowspeed { get; set; }
    }

    public class MLowspeed
    {
        public int JointID { get; set; }
        public double Tolerance { get; set; }
        public string Supervision { get; set; }
    }

    /// <summary>
    /// Operational safety range.
    /// </summary>
    public class OSR_Definition
    {
        /// <summary>
        /// The property and the item type share the name OSR, so the items appear as &lt;OSR&gt;
        /// elements inside an &lt;OSR&gt; wrapper.
        /// </summary>
        public OSR[] OSR { get; set; }
    }

    public class OSR
    {
        public int JointID { get; set; }
        public double LowerLimit { get; set; }
        public double UpperLimit { get; set; }
        public double Tolerance { get; set; }
    }

    /// <summary>
    /// Synchronization check: Cycle in hours.
    /// </summary>
    public class SyncCheck
    {
        public double Cycle { get; set; }
        public double MaxTimeLimit { get; set; }
        public double PreWarning { get; set; }
        /// <summary>
        /// XmlSerializer's Specified pattern: PreWarning is written only while this is true, and
        /// reading the element sets it to true. XmlIgnore keeps the flag itself out of the file.
        /// </summary>
        [XmlIgnore]
        public bool PreWarningSpecified { get; set; }
        /// <summary>
        /// A bool without a Specified partner, like this one, is always written, false included.
        /// </summary>
        public bool DualChannel { get; set; }
        public bool SwSynchronize { get; set; }
        /// <summary>
        /// With the default false, SwSynchronize is left out of the written file.
        /// </summary>
        [XmlIgnore]
        public bool SwSynchronizeSpecified { get; set; }
        public SyncPosition[] SyncPosition { get; set; }
    }

    public class SyncPosition
    {
        public int JointID { get; set; }
        public double JointValue { get; set; }
    }

    /// <summary>
    /// Cyclic brake check (MaxSpeed in mm/s); Joint tells per joint whether it is left out.
    /// </summary>
    public class BrakeCheck
    {
        public double Cycle { get; set; }
        public double PreWarning { get; set; }
        public double MaxSpeed { get; set; }
        public double MinExpectedControlError { get; set; }
        public double MaxAllowedTestTime { get; set; }
        public double Standstill_Tol_CBC { get; set; }
        public bool WarningOnly { get; set; }
        public BrakeCheckJoint[] Joint { get; set; }
    }

    public class BrakeCheckJoint
    {
        public int JointID { get; set; }
        public bool Deactivate { get; set; }
    }
}
