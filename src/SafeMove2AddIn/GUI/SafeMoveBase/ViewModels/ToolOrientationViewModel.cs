/*
 * View models for tool tree nodes in the safety configuration UI: a vector-with-angle-tolerance
 * node, an orientation node that owns an X and a Z vector node, a speed-limit node, and a base
 * tool node with id, orientation and visibility events. Edits to [Undoable] fields call Backup
 * with an undo caption before the field changes, then raise OnPropertyChanged so bindings refresh.
 * The orientation node can copy the active tool's X and Z axes from a station mechanism or a
 * controller connection into its two child nodes. Each child normalizes the axis and briefly shows
 * a message saying so.
 */
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.UI;
using ValleTia.GUISupport;
using RobotStudio.API.Core;
using RobotStudio.Services.RobApi;
using System;
using System.Linq;
using System.Threading.Tasks;
using SafeMoveCommon;
using SafeMoveCommon.Collections;
using SafeMoveCommon.Drawables;
using SafeMoveCommon.GUI;
using SafeMoveCommon.UndoRedo;
using System.Collections.Specialized;
using System.Windows.Threading;

using SafeMoveCommon.Drawables.PickingObjects;
using SafeMove2AddIn.Images;
using SafeMove2AddIn.GUI.Translation;
using SafeMove2AddIn.Collections;
using SafeMove2AddIn.GUI.ViewModels;
using SafeMove2AddIn.GUI.ViewModels.Math;
using SafeMove2AddIn.GUI.SafeMoveBase._3DView;
using SafeMove2AddIn.GUI.SafeMoveBase.Commands;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    /// <summary>
    /// Tree node for one direction vector and its allowed angular deviation; the vector is
    /// normalized on every assignment.
    /// </summary>
    internal class ToolOrientationVectorToleranceViewModel : MechanicalUnitGroupPartGeometryWpfTreeNode
    {
        /// <summary>
        /// The Tolerance setter limits this to 0..π radians, but the constructor stores its
        /// argument here without that limit.
        /// </summary>
        [Undoable]
        protected double tolerance;
        [Undoable]
        protected Vector3 vector;

        public string ChangeMessage
        {
            get
            {
                return TranslatableStrings.Instance.MESSAGE_ToolOrientation_VectorNormalized;
            }
        }

        /// <summary>
        /// True for about four seconds after each Vector assignment, so the view can say the
        /// entered vector was normalized.
        /// </summary>
        public bool ShowChangeMessage
        {
            get;
            private set;
        }

        public virtual Vector3 Vector
        {
            get
            {
                return vector;
            }

            set
            {
                // Backup runs before the field changes so the undo step holds the previous vector;
                // unlike Tolerance, there is no equality check, so assigning the same value still
                // records a step.
                Backup(TranslatableStrings.Instance.UNDO_Edit_Vector);
                vector = value;
                // Normalizing makes the stored value differ from what was typed, e.g. (3, 0, 4) is
                // stored as (0.6, 0, 0.8).
                vector.Normalize();
                OnPropertyChanged("Vector");

                // This also runs from the constructor, because it assigns through this setter, so
                // a newly created node shows the message too.
                ShowChangeMessage = true;
                OnPropertyChanged("ShowChangeMessage");

                // Show message namely Vector will be normalized
                System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
                // Each assignment starts its own timer; its first tick after 4000 ms clears the
                // flag and stops that timer.
                t.Interval = 4000;
                t.Tick += (o, e) =>
                {
                    ShowChangeMessage = false;
                    OnPropertyChanged("ShowChangeMessage");
                    t.Stop();
                };
                t.Start();
            }
        }

        public double Tolerance
        {
            get
            {
                return tolerance;
            }

            set
            {
                // Skipping equal values avoids an undo step and a notification when nothing
                // changes.
                if (tolerance != value)
                {
                    Backup(TranslatableStrings.Instance.UNDO_Edit_Tolerance);
                    // Angles beyond half a turn would not be meaningful as a cone deviation, hence
                    // the 0..π limit.
                    tolerance = SafeMoveCommon.Utilities.LimitValue(0, Math.PI, value);
                    OnPropertyChanged("Tolerance");
                }
            }
        }

        public ToolOrientationVectorToleranceViewModel(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup, Vector3 vector, double tolerance, string text)
            : base(undoRedoParent, mechanicalUnitGroup)
        {
            ShowChangeMessage = false;
            // Tolerance goes straight into the field, while the vector goes through the Vector
            // setter so it is normalized from the start.
            this.tolerance = tolerance;
            Vector = vector;

            Tag = this;
            Image = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/SafeMove2AddIn;component/Images/ToolOrientation.png"));

            Text = text;
        }
    }

    /// <summary>
    /// Groups an X-axis and a Z-axis vector tolerance node and lets the user refresh both from the
    /// controller's active tool.
    /// </summary>
    internal abstract class ToolOrientationViewModel : MechanicalUnitGroupPartGeometryChildrenWpfTreeNode
    {
        public ToolOrientationVectorToleranceViewModel VectorToleranceX
        {
            get;
            protected set;
        }

        public ToolOrientationVectorToleranceViewModel VectorToleranceZ
        {
            get;
            protected set;
        }

        /// <summary>
        /// The command behind the Refresh button which simply makes the vectors equal to the current active tool coordinate system.
        /// </summary>
        public Command ReadVectorsFromRobotCommand
        {
            get;
            private set;
        }

        public Command ToolTipOpenedCommand
        {
            get;
            private set;
        }

        public string ReadVectorsFromRobotToolTip
        {
            get;
            private set;
        }

        /// <summary>
        /// Defaults are the tool X and Z axes (1,0,0) and (0,0,1), each with a π/4 (45°) tolerance.
        /// Outside Basic level the vectors are then overwritten from the robot, which throws
        /// InvalidOperationException if neither a controller connection nor a mechanism is found.
        /// </summary>
        protected ToolOrientationViewModel(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup)
            : this(undoRedoParent, mechanicalUnitGroup,
                   new Vector3(1, 0, 0),
                   new Vector3(0, 0, 1),
                   Math.PI / 4, Math.PI / 4)
        {
            if (AppConfiguration.FeatureLevel != FeatureLevel.Basic)
            {
                // Runs after the chained constructor, which creates the child nodes that
                // ReadVectorsFromRobot writes into.
                ReadVectorsFromRobot(); // Set current active tool
            }
        }
        
        protected ToolOrientationViewModel(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup, Vector3 vectorX, Vector3 vectorZ, double toleranceX, double toleranceZ)
            : base(undoRedoParent, mechanicalUnitGroup)
        {
            // Virtual call from the constructor: an override runs before the derived constructor
            // body, so it must not rely on derived fields. The children must exist before the two
            // Add calls.
            CreateVectorTolerances(mechanicalUnitGroup, ref vectorX, ref vectorZ, toleranceX, toleranceZ);
            Children.Add(VectorToleranceX);
            Children.Add(VectorToleranceZ);

            // Attached after both children are added so their geometry changes reach this node.
            IVisualGeometryViewModelExtensions.AttachChildrenVisualGeometryListeners(this);

            if (AppConfiguration.FeatureLevel != FeatureLevel.Basic)
            {
                ReadVectorsFromRobotCommand = new Command((a) =>
                {
                    ReadVectorsFromRobot();
                });
            }
            else
            {
                // At Basic level the second delegate always returns false, so the refresh button
                // is disabled instead of reading from the robot.
                ReadVectorsFromRobotCommand = new Command((a) => { }, (a) => { return false; });
            }

            // Create text value of refresh button tool tip
            ReadVectorsFromRobotToolTip = TranslatableStrings.Instance.TOOLTIP_ActiveTool_Format;
            // The tool name is looked up each time the tooltip opens, so it follows changes of the
            // active tool.
            ToolTipOpenedCommand = new Command(async (a) =>
                {
                    await SetReadVectorsFromRobotToolTip();
                }
            );

            Tag = this;
            Image = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/SafeMove2AddIn;component/Images/ToolOrientation.png"));
        }

        /// <summary>
        /// Create task and log exception if Tool name cannot be obtained
        /// </summary>
        private async Task SetReadVectorsFromRobotToolTip()
        {
            // Stays empty if no mechanism or connection is found or the lookup throws, and the
            // tooltip then shows the format with an empty name.
            string toolName = string.Empty;
            try
            {
                // If selected node is in VC mode, look for mechanism in graphics generator,
                // otherwise look for connection in controller.
                if (MechanicalUnitGroup.Controller.IsStationVC)
                {
                    // Virtual controller: the active tool comes from the station mechanism, not
                    // from the controller.
                    if (TemporaryGraphicsGenerator.TryGetMechanism(MechanicalUnitGroup.Controller.SystemId, this.AssociatedMechanism.MechanicalUnitName, out Mechanism mech))
                    {
                        toolName = mech.Task.ActiveTool.Name; // VC, an active tool must be in station always
                    }
                }
                else if (MechanicalUnitGroup.Controller.TryGetRobControllerConnection(out RobControllerConnection connection))
                {
                    // Real controller: the tool name is fetched asynchronously by mechanical unit
                    // name.
                    toolName = await connection.Motion.GetTool(MechanicalUnitGroup.Robot.MechanicalUnitName); // RC
                }
                
            }
            catch (Exception ex)
            {
                // Logged instead of rethrown, since the async command lambda has no caller that
                // would handle it.
                ApplicationLogger.LogException(ex);
            }

            ReadVectorsFromRobotToolTip = string.Format(TranslatableStrings.Instance.TOOLTIP_ActiveTool_Format, toolName);
            OnPropertyChanged("ReadVectorsFromRobotToolTip");
        }

        /// <summary>
        /// Both children get this node as undo parent, so their edits belong to this node's undo
        /// history.
        /// </summary>
        protected virtual void CreateVectorTolerances(MechanicalUnitGroupViewModel mechanicalUnitGroup, ref Vector3 vectorX, ref Vector3 vectorZ, double toleranceX, double toleranceZ)
        {
            VectorToleranceX = new ToolOrientationVectorToleranceViewModel(this, mechanicalUnitGroup, vectorX, toleranceX, TranslatableStrings.Instance.CAPTION_TreeNode_VectorX);
            VectorToleranceZ = new ToolOrientationVectorToleranceViewModel(this, mechanicalUnitGroup, vectorZ, toleranceZ, TranslatableStrings.Instance.CAPTION_TreeNode_VectorZ);
        }

        protected virtual void CreateToleranceVectors()
        {
        }

        // Read X, Z vectors of Active Tool Coordinate System from RC (RobApi) or VC (System object).
        // This function can be called in a context that it could not be handled by caller.
        private void ReadVectorsFromRobot()
        {
            // Both lookups are done first; the order of the checks below decides which source
            // wins.
            bool isRC = MechanicalUnitGroup.Controller.TryGetRobControllerConnection(out RobControllerConnection connection);
            bool isVC = TemporaryGraphicsGenerator.TryGetMechanism(MechanicalUnitGroup.Controller.SystemId, AssociatedMechanism.MechanicalUnitName, out Mechanism mech);
            
            // Priority: a connection whose controller reports type VC, then a station mechanism,
            // then any other connection, otherwise an exception.
            if (isRC && connection.ControllerInfo.Type == RobCtrlType.VC)
            {
                ReadVectorsFromRC(connection);
            }
            else if (isVC)
            {
                // With no active tool the vectors are left as they were.
                if (mech.Task.ActiveTool != null)
                {
                    Transform tcp = mech.Task.ActiveTool.Frame;
                    
                    // The task frame maps work object to world; inverting it gives world to work
                    // object, so the tool axes come out in work object coordinates.
                    Matrix4 workObjectInverse = mech.Task.Frame; // World -> Act WObj, or this will be out of tool tcp
                    workObjectInverse.InvertRigid();
                    // CleanRigid keeps the inverted matrix a proper rigid transform before it is
                    // multiplied.
                    workObjectInverse.CleanRigid();

                    // Column x and column z of the product are the tool's X and Z axes in the work
                    // object. Example: with an identity work object and a tool turned 90° about
                    // world Z, column x is (0,1,0).
                    Matrix4 wAcs = workObjectInverse * tcp.GlobalMatrix; // W -> Act WObj -> Tool
                                    
                    // Going through the Vector setter normalizes each axis, records an undo step
                    // and shows the normalization message.
                    VectorToleranceX.Vector = new Vector3(wAcs.x.x, wAcs.x.y, wAcs.x.z);
                    VectorToleranceZ.Vector = new Vector3(wAcs.z.x, wAcs.z.y, wAcs.z.z);

                }
            }
            else if (isRC)
            {
                ReadVectorsFromRC(connection);
            }
            else
            {
                throw new System.InvalidOperationException("Cannot find controller or mechanism");
            }
        }

        private void ReadVectorsFromRC(RobControllerConnection connection)
        {
            Task<RobCartesian> t = connection.Motion.GetCartesianPosition(MechanicalUnitGroup.Robot.Name, null, null, RobCoordSystem.RobCoordSystemTool, false);
            // Blocks the calling thread until the controller answers; a failure surfaces from Wait
            // as an AggregateException.
            t.Wait();
            RobCartesian cartesian = t.Result;
            // The translation is needed only to build the matrix; just its rotation columns are
            // read below.
            Matrix4 mat = new Matrix4(new Vector3(cartesian.trans.x, cartesian.trans.y, cartesian.trans.z), new Quaternion(cartesian.rot.q1, cartesian.rot.q2, cartesian.rot.q3, cartesian.rot.q4));
            
            VectorToleranceX.Vector = new Vector3(mat.x.x, mat.x.y, mat.x.z);
            VectorToleranceZ.Vector = new Vector3(mat.z.x, mat.z.y, mat.z.z);
        }
    }

    /// <summary>
    /// Tree node holding a tool speed limit with a required maximum and an optional minimum, both
    /// bounded by limits the derived class supplies.
    /// </summary>
    internal abstract class ToolSpeedLimitViewModel : MechanicalUnitGroupPartGeometryWpfTreeNode, IHasSpatialConstraint
    {
        [Undoable]
        private double maxSpeed;

        [Undoable]
        private double? minSpeed;

        public double MaxSpeed
        {
            get
            {
                return maxSpeed;
            }

            set
            {
                // Backup runs even when the value is unchanged, so every assignment adds an undo
                // step.
                Backup(TranslatableStrings.Instance.UNDO_Edit_MaxSpeed);
                // The bounds come from the abstract properties below, so each derived tool type
                // sets its own allowed range.
                maxSpeed = SafeMoveCommon.Utilities.LimitValue(LowerMaxSpeedBound, UpperMaxSpeedBound, value);
                OnPropertyChanged("MaxSpeed");
            }
        }

        public double? MinSpeed
        {
            get
            {
                return minSpeed;
            }

            set
            {
                Backup(TranslatableStrings.Instance.UNDO_Edit_MinSpeed);

                // Null means no minimum speed and is stored without bounding; any other value is
                // limited to the derived range.
                if (value != null)
                {
                    minSpeed = SafeMoveCommon.Utilities.LimitValue(LowerMinSpeedBound, UpperMinSpeedBound, (double)value);
                }
                else
                {
                    minSpeed = value;
                }
                OnPropertyChanged("MinSpeed");
            }
        }

        /// <summary>
        /// Set only once, in the constructor.
        /// </summary>
        public SpatialConstraint SpatialConstraint
        {
            get;
            private set;
        }

        protected abstract double UpperMaxSpeedBound
        {
            get;
        }

        protected abstract double LowerMaxSpeedBound
        {
            get;
        }

        protected abstract double UpperMinSpeedBound
        {
            get;
        }

        protected abstract double LowerMinSpeedBound
        {
            get;
        }

        /// <summary>
        /// Fixed at construction; when false, the minimum speed is not offered for editing.
        /// </summary>
        public bool IsMinSpeedVisible
        {
            get;
            private set;
        }


        /// <summary>
        /// Stored directly, without Backup or the speed bounds; only later edits through the
        /// properties are bounded.
        /// </summary>
        protected ToolSpeedLimitViewModel(
            IUndoableObject undoRedoParent,
            MechanicalUnitGroupViewModel mechanicalUnitGroup,
            SpatialConstraint spatialConstraint,
            double maxSpeed,
            double? minSpeed = null,
            bool isMinSpeedVisible = false)
            : base(undoRedoParent, mechanicalUnitGroup)
        {
            Tag = this;
            Image = Images.ImageHelper.LoadWPFImage("ToolSpeed.png");

            this.maxSpeed = maxSpeed;
            this.minSpeed = minSpeed;
            this.SpatialConstraint = spatialConstraint;

            this.IsMinSpeedVisible = isMinSpeedVisible;
        }
    }

    /// <summary>
    /// Base node for one tool: its id, orientation, TCP and the visibility of its geometry and
    /// label in the graphics.
    /// </summary>
    internal abstract class ToolViewModel : MechanicalUnitGroupPartWpfTreeNode, ISafeFunctionSetItem, IVisualGeometryViewModel
    {
        private int id;

        public abstract string Description { get; set; }

        /// <summary>
        /// Initialized with empty handlers so they can be raised without a null check.
        /// </summary>
        public event EventHandler GeometryVisibilityChanged = (o, a) => { };

        public event EventHandler LabelVisibilityChanged = (o, a) => { };

        /// <summary>
        /// The visibility of the tool's geometry in the graphics.
        /// </summary>
        public abstract bool IsGeometryVisible { get; set; }

        /// <summary>
        /// The visibility of the tool's label in the graphics.
        /// </summary>
        public abstract bool IsLabelVisible { get; set; }

        public int Id
        {
            get
            {
                return id;
            }

            // ChangeId gets the old id and then the new one before the field is updated, and
            // UpdateText then sees the new id.
            set
            {
                ChangeId(id, value);
                this.id = value;
                UpdateText();
            }
        }

        /// <summary>
        /// Updates the Text property from this object's state.
        /// </summary>
        protected virtual void UpdateText()
        {
        }

        /// <summary>
        /// This method is invoked when the value of the Id property changes. 
        /// </summary>
        protected virtual void ChangeId(int i, int value)
		{
        }

        public QuaternionViewModel Orientation
        {
            get;
            private set;
        }

        public Vector3ViewModel TCP
        {
            get;
            protected set;
        }

        public System.Collections.Specialized.INotifyCollectionChanged ContainingCollection
        {
            get;
            set;
        }

        /// <summary>
        /// Raises the property notification for bindings, then the event for listeners that redraw
        /// the graphics.
        /// </summary>
        public void RaiseGeometryVisibilityChanged()
        {
            OnPropertyChanged("IsGeometryVisible");
            GeometryVisibilityChanged(this, EventArgs.Empty);
        }

        public void RaiseLabelVisibilityChanged()
        {
            OnPropertyChanged("IsLabelVisible");
            LabelVisibilityChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// The orientation is wrapped in a QuaternionViewModel with this node as owner and the
        /// orientation undo caption.
        /// </summary>
        protected ToolViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, int id, Quaternion orientation)
            : base(mechanicalUnitGroup, mechanicalUnitGroup)
        {
            // Set on the field so construction does not call ChangeId or UpdateText.
            this.id = id;
            this.Orientation = new QuaternionViewModel(this, orientation, TranslatableStrings.Instance.UNDO_Edit_Orientation);

            Tag = this;
            Image = ImageHelper.LoadWPFImage("Tool.png");

            StartExpanded = true;
        }
    }
}
