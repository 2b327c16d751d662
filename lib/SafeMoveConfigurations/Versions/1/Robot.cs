/*
 * Plain property classes describe a robot safety configuration: the robot, its external axes,
 * tools, a tool change input, an override flag and speed supervision. They are shaped so that
 * XmlSerializer can read and write them. None of the classes holds logic. Each public property
 * maps to an XML element of the same name, and nested class properties and arrays become nested
 * elements. Units, ranges and allowed strings are not enforced, so every value is stored exactly
 * as read or set.
 */
using System.Xml.Serialization;

namespace SafeMoveConfigurations.Versions._1
{
    /// <summary>
    /// The robot: lengths in mm, joint values in degrees (rotating) or mm (linear), speeds in mm/s.
    /// </summary>
    public class Robot
    {
        public int NoOfAxis { get; set; }
        public string Mechanical_Unit_Name { get; set; }
        public double StartSpdOffset { get; set; }
        /// <summary>
        /// The serial number is kept as two separate strings, and nothing here combines or
        /// validates them.
        /// </summary>
        public Robot_Serial_Number Robot_Serial_Number { get; set; }
        public Robot_Baseframe Robot_Baseframe { get; set; }
        public Robot_ElbowOffset Robot_ElbowOffset { get; set; }
        /// <summary>
        /// Joint limits are grouped in a wrapper class so the XML gets one Joint_Limits element
        /// holding the individual limits.
        /// </summary>
        public Joint_Limits Joint_Limits { get; set; }
    }

    public class Robot_Serial_Number
    {
        public string Robot_Serial_Number_High_Part { get; set; }
        public string Robot_Serial_Number_Low_Part { get; set; }
    }

    public class Robot_Baseframe
    {
        public bool Base { get; set; }
        public double Pos_X { get; set; }
        public double Pos_Y { get; set; }
        public double Pos_Z { get; set; }
        public double Orient_U0 { get; set; }
        public double Orient_U1 { get; set; }
        public double Orient_U2 { get; set; }
        public double Orient_U3 { get; set; }
    }

    public class Robot_ElbowOffset
    {
        public double Pos_X { get; set; }
        public double Pos_Y { get; set; }
        public double Pos_Z { get; set; }
    }

    public class Joint_Limits
    {
        /// <summary>
        /// With no XmlArray attributes, XmlSerializer writes this as an element named after the
        /// property, holding one child element per entry named after the item type.
        /// </summary>
        public Joint_Limit[] Joint_Limit { get; set; }
    }

    public class Joint_Limit
    {
        public int JointID { get; set; }
        /// <summary>
        /// Lower_Bound is not checked against Upper_Bound, and JointID is not checked for
        /// duplicates or range.
        /// </summary>
        public double Lower_Bound { get; set; }
        public double Upper_Bound { get; set; }
    }

    /// <summary>
    /// An external axis; Type is "FREE_ROT" or "TRACK".
    /// </summary>
    public class Single
    {
        public string SingleName { get; set; }
        /// <summary>
        /// Type is a plain string, so any value deserializes without error, not only the two names
        /// in the summary.
        /// </summary>
        public string Type { get; set; }
        public int NoOfAxis { get; set; }
        public Single_Baseframe Single_Baseframe { get; set; }
        /// <summary>
        /// Per-axis settings are listed separately from Joint_Limits, and no code here matches
        /// entries across the two arrays.
        /// </summary>
        public Joint[] Joint { get; set; }
        public Joint_Limits Joint_Limits { get; set; }
    }

    public class Single_Baseframe
    {
        public double Pos_X { get; set; }
        public double Pos_Y { get; set; }
        public double Pos_Z { get; set; }
        public double Orient_U0 { get; set; }
        public double Orient_U1 { get; set; }
        public double Orient_U2 { get; set; }
        public double Orient_U3 { get; set; }
    }

    public class Joint
    {
        public int JointID { get; set; }
        public int Logical_Axis { get; set; }
        public double Comm_Offset { get; set; }
        public double Servo_Lag { get; set; }
        public double Servo_Delay { get; set; }
        public double Standstill_Tol { get; set; }
        public double Min_Soft_Dec { get; set; }
        public Transmission Transmission { get; set; }
        public Measurement_Channel Measurement_Channel { get; set; }
    }

    public class Transmission
    {
        public double Transm_Joint { get; set; }
        public bool Rotating_Move { get; set; }
        public double StartSpdOffset { get; set; }
        public double Decel { get; set; }
        public double Delay { get; set; }
        public bool SBRDeactivate { get; set; }
    }

    public class Measurement_Channel
    {
        public int Board_Position { get; set; }
        public int Measurement_Link { get; set; }
        public int Measurement_Node { get; set; }
    }

    /// <summary>
    /// A tool: TCP in mm on the flange, orientation quaternion q_1..q_4, optional extra points.
    /// </summary>
    public class Flange_Super_Pose
    {
        public string ToolID { get; set; }
        public double x_0 { get; set; }
        public double y_0 { get; set; }
        public double z_0 { get; set; }
        public double q_1 { get; set; }
        public double q_2 { get; set; }
        public double q_3 { get; set; }
        public double q_4 { get; set; }
        /// <summary>
        /// PosCount is not checked against the length of Pos.
        /// </summary>
        public int PosCount { get; set; }
        /// <summary>
        /// XmlSerializer treats PosCountSpecified as the presence flag for PosCount. When it is
        /// false, PosCount is left out on write, and on read it becomes true only if the element
        /// exists. XmlIgnore keeps the flag itself out of the XML.
        /// </summary>
        [XmlIgnore]
        public bool PosCountSpecified { get; set; }
        public Pos[] Pos { get; set; }
    }

    public class Pos
    {
        public int PosID { get; set; }
        public double Pos_X { get; set; }
        public double Pos_Y { get; set; }
        public double Pos_Z { get; set; }
    }

    public class ToolChange
    {
        public int Input_ID { get; set; }
        /// <summary>
        /// Same Specified pattern: Input_ID is written only when this flag is true, so a default 0
        /// can be told apart from an absent element.
        /// </summary>
        [XmlIgnore]
        public bool Input_IDSpecified { get; set; }
    }

    public class Override
    {
        public bool Allowed { get; set; }
    }

    public class Speed_Supervision
    {
        public JointSpeed_Supervision JointSpeed_Supervision { get; set; }
        public Flange_Supervision Flange_Supervision { get; set; }
    }

    /// <summary>
    /// Safe axes speed; Stop is a <see cref="StopModeType"/> name.
    /// </summary>
    public class JointSpeed_Supervision
    {
        public int Input_ID { get; set; }
        /// <summary>
        /// Stop stays a string rather than the enum, so an unknown stop name is read without error.
        /// </summary>
        public string Stop { get; set; }
        public JointSpeed[] JointSpeed { get; set; }
    }

    /// <summary>
    /// Maximum joint speed (deg/s or mm/s); Supervision is "enabled" or "disabled".
    /// </summary>
    public class JointSpeed
    {
        public int JointID { get; set; }
        public double MaxSpeed { get; set; }
        /// <summary>
        /// Supervision is free text; any value other than the expected two still deserializes.
        /// </summary>
        public string Supervision { get; set; }
    }

    /// <summary>
    /// Safe tool speed on the flange (mm/s).
    /// </summary>
    public class Flange_Supervision
    {
        public int Input_ID { get; set; }
        /// <summary>
        /// A single MaxSpeed applies to the whole flange, unlike the per-joint list in
        /// JointSpeed_Supervision.
        /// </summary>
        public double MaxSpeed { get; set; }
        public string Stop { get; set; }
    }
}
