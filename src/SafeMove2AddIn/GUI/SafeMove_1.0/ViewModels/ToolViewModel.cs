/*
 * Models a version 1 tool as an orientation plus a list of point geometries attached to the
 * mechanism flange, and converts it to and from the Flange_Super_Pose record. Construction
 * installs handlers on the point list before adding points, so every point is watched for property
 * changes, the first two included. Any addition, removal or point property change raises
 * PointsChanged. The record stores the TCP in millimetres, while the view model holds metres.
 */
using System;
using System.ComponentModel;
using System.Linq;

using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;


using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;


using SafeMoveCommon.Collections;
using SafeMoveCommon.Events;

using TranslationStrings = SafeMove2AddIn.GUI.Translation.TranslatableStrings;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels
{
    /// <summary>
    /// Represents a tool object.
    /// </summary>
    internal class ToolViewModel : SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.ToolViewModel
    {
        /// <summary>
        /// Starts as an empty delegate, so it can be raised without a null check.
        /// </summary>
        public event EventHandler PointsChanged = delegate { };

        protected NotificationList<PointGeometryViewModel> points;

        private bool isGeometryVisible = true;
        private bool isLabelVisible = true;

        public override string Description { get; set; }

        /// <summary>
        /// Maps q_1 to q_4 in order onto the quaternion components.
        /// </summary>
        protected static Quaternion ParseQuaternion(SafeMoveConfigurations.Versions._1.Flange_Super_Pose tool)
        {
            return new Quaternion(tool.q_1, tool.q_2, tool.q_3, tool.q_4);
        }

        protected static Vector3 ParseVector3(SafeMoveConfigurations.Versions._1.Flange_Super_Pose tool)
        {
            // Converts each axis from millimetres to metres, so x_0 = 150 gives 0.15.
            return new Vector3(UnitConverter.ConvertMilliMeterToMeter(tool.x_0), UnitConverter.ConvertMilliMeterToMeter(tool.y_0), UnitConverter.ConvertMilliMeterToMeter(tool.z_0));
        }

        public NotificationEnumerable<PointGeometryViewModel> Points { get { return this.points; } }
        
        public override bool IsGeometryVisible
        {
            get { return isGeometryVisible; }
            // Raises the visibility event on every assignment, even when the value is unchanged.
            set
            {
                this.isGeometryVisible = value;
                this.RaiseGeometryVisibilityChanged();
            }
        }

        public override bool IsLabelVisible
        {
            get { return isLabelVisible; }
            set
            {
                this.isLabelVisible = value;
                this.RaiseLabelVisibilityChanged();
            }
        }

        static ToolViewModel()
        {
            // Runs once per type and adds cut, copy and paste buttons to the context menu looked
            // up by the type name.
            ContextMenuCreator.CreateCutCopyPasteButtons(UIEnvironment.GetContextMenu(typeof(ToolViewModel).Name));
        }

        public ToolViewModel(SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.MechanicalUnitGroupViewModel mechanicalUnitGroup, int id) : this(mechanicalUnitGroup, id, Quaternion.Identity, new Vector3()){}

        public ToolViewModel(SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.MechanicalUnitGroupViewModel mechanicalUnitGroup, int id, Quaternion orientation, Vector3 tcp)
            :base(mechanicalUnitGroup, id, orientation)
        {
            points = new NotificationList<PointGeometryViewModel>(int.MaxValue, true);
            // The handlers are attached before the first Add, so the points added below are
            // subscribed too.
            points.Added += (o, a) =>
            {
                foreach(PointGeometryViewModel point in a.Items)
                    point.PropertyChanged += point_propertyChanged;

                PointsChanged(this, EventArgs.Empty);
            };
            points.Removed += (o, a) =>
            {
                foreach(PointGeometryViewModel point in a.Items)
                    point.PropertyChanged -= point_propertyChanged;

                PointsChanged(this, EventArgs.Empty);
            };
            // The first point is the TCP, attached to the flange of the associated mechanism and
            // captioned from the translation strings. TCP is then read from this point's position.
            points.Add(new PointGeometryViewModel(this, mechanicalUnitGroup, JointAttachmentInfo.Flange(this.AssociatedMechanism),
                tcp, TranslationStrings.Instance.CAPTION_TCP));
            this.TCP = Points.First().Position;
            // A second flange-attached point starts at the origin with no caption.
            points.Add(new PointGeometryViewModel(this, mechanicalUnitGroup, JointAttachmentInfo.Flange(this.AssociatedMechanism), new Vector3(), null));

            Text = TranslationStrings.Instance.CAPTION_TreeNode_Tool;
        }



        public ToolViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, SafeMoveConfigurations.Versions._1.Flange_Super_Pose flange_Super_Pose)
            : this(mechanicalUnitGroup, 1, ParseQuaternion(flange_Super_Pose), ParseVector3(flange_Super_Pose)) { }

        /// <summary>
        /// Reverses the parsing constructor: orientation components are copied unchanged and the
        /// TCP is converted from metres back to millimetres, so 0.15 gives 150. The record carries
        /// ToolID "1" and no positions.
        /// </summary>
        internal virtual SafeMoveConfigurations.Versions._1.Flange_Super_Pose GetDataModel()
        {
            return new SafeMoveConfigurations.Versions._1.Flange_Super_Pose
            {
                q_1 = this.Orientation.Q1,
                q_2 = this.Orientation.Q2,
                q_3 = this.Orientation.Q3,
                q_4 = this.Orientation.Q4,

                x_0 = UnitConverter.ConvertMeterToMilliMeter(TCP.X),
                y_0 = UnitConverter.ConvertMeterToMilliMeter(TCP.Y),
                z_0 = UnitConverter.ConvertMeterToMilliMeter(TCP.Z),

                ToolID = "1",
                PosCount = 0,
                PosCountSpecified = false,
                Pos = null
            };
        }

        private void point_propertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Passes on any change to a watched point as a PointsChanged event from the tool.
            PointsChanged(this, EventArgs.Empty);
        }

    }
}
