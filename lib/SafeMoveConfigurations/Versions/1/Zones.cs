/*
 * XML-serializable classes for the tool zone functions of a SafeMove 1 configuration: supervised
 * zones with Stop and BrakeEarly settings, and monitored zones with an output. The monitored types
 * repeat the supervised ones under M-prefixed class and property names, so each section keeps
 * element names of its own. XmlSerializer maps each property to an element of the same name, and
 * each array to a wrapper element holding one element per item.
 */
using System.Xml.Serialization;

namespace SafeMoveConfigurations.Versions._1
{
    /// <summary>
    /// Safe tool zones; BrakeEarly is "disabled" or absent, Stop a <see cref="StopModeType"/> name.
    /// </summary>
    public class ToolZone_Supervision
    {
        public string BrakeEarly { get; set; }
        public string Stop { get; set; }
        public Zone[] Zone { get; set; }
    }

    /// <summary>
    /// A safe tool zone: a prism of a polygon (mm) between two heights, with speed limit (mm/s),
    /// axes ranges and tool orientation, activated by input Input_ID.
    /// </summary>
    public class Zone
    {
        public int ZoneID { get; set; }
        public int Input_ID { get; set; }
        public bool AllowInside { get; set; }
        public bool IncludeElbow { get; set; }
        /// <summary>
        /// IncludeElbow is written only while this is true; reading the element sets it.
        /// </summary>
        [XmlIgnore]
        public bool IncludeElbowSpecified { get; set; }
        public double MaxSpeed { get; set; }
        public string BrakeEarly { get; set; }
        public string Stop { get; set; }
        /// <summary>
        /// Pos_Z_lower and Pos_Z_upper hold the two heights between which the polygon's prism lies.
        /// </summary>
        public Dimension_Z Dimension_Z { get; set; }
        /// <summary>
        /// A value of its own, written as given; it is not derived from the length of Pos.
        /// </summary>
        public int VertexCount { get; set; }
        /// <summary>
        /// Written as &lt;Pos&gt; holding &lt;ZonePos&gt; items: the property names the wrapper,
        /// and the type names each item.
        /// </summary>
        public ZonePos[] Pos { get; set; }
        public Range[] Range { get; set; }
        public ToolOrient ToolOrient { get; set; }
    }

    public class Dimension_Z
    {
        public double Pos_Z_lower { get; set; }
        public double Pos_Z_upper { get; set; }
    }

    public class ZonePos
    {
        public int PosID { get; set; }
        public double Pos_X { get; set; }
        public double Pos_Y { get; set; }
    }

    public class Range
    {
        public int JointID { get; set; }
        public double LowerLimit { get; set; }
        public double UpperLimit { get; set; }
    }

    /// <summary>
    /// Tool orientation: allowed directions of the tool's x and z axes, tolerances in degrees.
    /// </summary>
    public class ToolOrient
    {
        public Vector Vect_X { get; set; }
        public Vector Vect_Z { get; set; }
        public double Tol_X { get; set; }
        public double Tol_Z { get; set; }
    }

    public class Vector
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    public class ToolZone_Monitor
    {
        public MZone[] MZone { get; set; }
    }

    /// <summary>
    /// A monitored tool zone; sets output Output_ID on violation.
    /// </summary>
    public class MZone
    {
        public int ZoneID { get; set; }
        public int Output_ID { get; set; }
        public bool AllowInside { get; set; }
        public bool IncludeElbow { get; set; }
        [XmlIgnore]
        public bool IncludeElbowSpecified { get; set; }
        public double MaxSpeed { get; set; }
        public double MinSpeed { get; set; }
        /// <summary>
        /// MinSpeed appears only on monitored zones, and it is written only while this flag is
        /// true.
        /// </summary>
        [XmlIgnore]
        public bool MinSpeedSpecified { get; set; }
        public MDimension_Z MDimension_Z { get; set; }
        public int VertexCount { get; set; }
        /// <summary>
        /// Mirrors Zone.Pos, but as &lt;MPos&gt; holding &lt;MZonePos&gt; items.
        /// </summary>
        public MZonePos[] MPos { get; set; }
        public MRange[] MRange { get; set; }
        public MToolOrient MToolOrient { get; set; }
    }

    public class MDimension_Z
    {
        public double Pos_Z_lower { get; set; }
        public double Pos_Z_upper { get; set; }
    }

    public class MZonePos
    {
        public int PosID { get; set; }
        public double Pos_X { get; set; }
        public double Pos_Y { get; set; }
    }

    public class MRange
    {
        public int JointID { get; set; }
        public double LowerLimit { get; set; }
        public double UpperLimit { get; set; }
    }

    public class MToolOrient
    {
        /// <summary>
        /// Uses the same Vector class as ToolOrient; only the element names MVect_X and MVect_Z
        /// differ.
        /// </summary>
        public Vector MVect_X { get; set; }
        public Vector MVect_Z { get; set; }
        public double Tol_X { get; set; }
        public double Tol_Z { get; set; }
    }

    public class ToolZoneSet
    {
    }

    public class ToolZoneValueSet_Monitored
    {
    }
}
