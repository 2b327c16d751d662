/*
 * Builds and holds the tree-node view model for one drive module's mechanical unit group in a
 * safety configuration: one robot, its external axes, optional synchronization settings, tools and
 * the task tool data read from RAPID. Subclasses supply the robot, the axes and extra children
 * through abstract factory and initialization hooks. ReadCFGValues queries the controller
 * connection for this drive module's units, creates the robot and axes, gives the axes consecutive
 * joint ids after the robot's, and then builds the joint-id lookup used by the joint queries.
 * Initialize expects Robot to be set and adds the children to the tree in a fixed order. Dispose
 * disposes every child node once.
 */
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.UI;
using ValleTia.GUISupport;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.Utilities;
using SafeMove2AddIn.GUI.ViewModels;
using SafeMoveAlgorithms;
using SafeMoveCommon;
using SafeMoveCommon.Collections;
using RobotStudio.Services.RobApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RobotStudio.Services.RobApi.Desktop;
using WpfTreeNode = ABB.Robotics.RobotStudio.UI.WpfTreeNode;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    /// <summary>
    /// ViewModel class for the GUIs mechanical unit group supervision part of the controller configuration.
    /// This is where the tree related to the controller's mechanical unit group a displayed.
    /// </summary>
    internal abstract class MechanicalUnitGroupViewModel : VisualGeometryChildrenWpfTreeNode, IDisposable, ISafeFunctionSetItem
    {
        /// <summary>
        /// Property returning the related IConfigurationFactory.
        /// This will be used to create the corresponding IConfiguration for supervision.
        /// </summary>
        public abstract IConfigurationFactory ConfigurationFactory { get; }

        /// <summary>
        /// The the numbering system used in the configuration.
        /// </summary>
        public NumberingSystem NumberingSystem 
        { 
            // Assigned only in the constructor; ReadCFGValues uses its joint numbering to choose
            // the first external axis joint id.
            get; 
            private set; 
        }

        /// <summary>
        /// The drive module ID.
        /// </summary>
        public int DriveModuleId
        {
            get
            {
                return driveModuleId;
            }
        }

        /// <summary>
        /// Wraps DriveModuleId.
        /// </summary>
        public int Id
        {
            // Returns the same backing field as DriveModuleId, so the two properties always agree.
            get
            {
                return driveModuleId;
            }
        }

        /// <summary>
        /// The controller that this mechanical unit group belongs to.
        /// </summary>
        public SafetyControllerConfigurationViewModel Controller 
        { 
            get; 
            private set; 
        }

        /// <summary>
        /// The robot controlled by this mechanical unit group.
        /// </summary>
        public RobotViewModel Robot 
        { 
            get; 
            protected set; 
        }

        /// <summary>
        /// Synchronization settings.
        /// </summary>
        public SynchronizationViewModel Synchronization
        {
            get;
            protected set;
        }

        /// <summary>
        /// Tools in this mechanical unit group.
        /// </summary>
        public ToolCollectionViewModel Tools
        {
            get;
            protected set;
        }

        /// <summary>
        /// Read-only collection containing the external axes in this mechanical unit group.
        /// </summary>
        public NotificationEnumerable<ExternalAxisViewModel> ExternalAxes
        {
            get
            {
                return externalAxes;
            }
        }

        /// <summary>
        /// Read-only collection containing the defined Task Tools in this mechanical unit group.
        /// Task Tool Data can be defined both on the TP and as rapid data in other modules.
        /// </summary>
        public NotificationEnumerable<ToolDataViewModel> TaskToolDataList
        {
            get
            {
                return taskToolDataList;
            }
        }

        /// <summary>
        /// The task frame defined for this mechanical unit group.
        /// </summary>
        public RefCoordSysItemEx TaskFrameRefCoordSys
        {
            get
            {
                return taskFrameRefCoordSys;
            }
        }

        /// <summary>
        /// The identify frame, i.e. world coordinates.
        /// </summary>
        public RefCoordSysEx RefCoordSys
        {
            get;
            private set;
        }

        /// <summary>
        /// Null until Initialize runs, like RefCoordSys, and then set to a frame built for this
        /// group.
        /// </summary>
        public RefCoordSysEx ZonesRefCoordSys
        {
            get;
            private set;
        }

        /// <summary>
        /// These are the keys of the joint lookup, so they are empty until
        /// BuildJointToMechanismDict has run; Dictionary key order is not specified.
        /// </summary>
        public IEnumerable<int> JointIds
        {
            get
            {
                return jointIdToMechanism.Keys;
            }
        }

        /// <summary>
        /// Union yields the external axes followed by the robot and drops duplicates by default
        /// equality; the robot is captured when the property is read, while the axes list is read
        /// on each enumeration.
        /// </summary>
        public IEnumerable<MechanismViewModel> AllMechanisms 
        {
            get
            {
                return externalAxes.Union(new MechanismViewModel[] { Robot });
            }
        }

        /// <summary>
        /// Built on AllMechanisms, so the robot is included only when its IsSupervised is true.
        /// </summary>
        public IEnumerable<MechanismViewModel> SupervisedMechanisms
        {
            get
            {
                return AllMechanisms.Where(m => m.IsSupervised);
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="controller">The parent controller.</param>
        protected MechanicalUnitGroupViewModel(SafetyControllerConfigurationViewModel controller, int driveModuleId, NumberingSystem numberingSystem) 
            : base(null)
        {
            this.NumberingSystem = numberingSystem;

            this.driveModuleId = driveModuleId;
            Controller = controller;
            // Only drive module ids 1 to 4 get an icon; any other id leaves Image unset.
            switch(driveModuleId)
            {
                case 1:
                    Image = Images.ImageHelper.LoadWPFImage("DriveModule1_16.png");
                    break;
                case 2:
                    Image = Images.ImageHelper.LoadWPFImage("DriveModule2_16.png");
                    break;
                case 3:
                    Image = Images.ImageHelper.LoadWPFImage("DriveModule3_16.png");
                    break;
                case 4:
                    Image = Images.ImageHelper.LoadWPFImage("DriveModule4_16.png");
                    break;
            }
                
            
            // The tree node's Tag points back to this view model.
            Tag = this;

            StartExpanded = true;

            // The TaskFrameRefCoordSys field is in normal cases a generator
            if (AppConfiguration.FeatureLevel != FeatureLevel.User)
            {
                taskFrameRefCoordSys = new TaskFrameRefCoordSystemItem(this);
            }
            else
            {
                taskFrameRefCoordSys = new IdentityRefCoordSystemItem(Translation.TranslatableStrings.Instance.NAME_TaskFrame);
            }

            jointIdToMechanism = new Dictionary<int, MechanismViewModel>();
            taskToolDataList = new NotificationList<ToolDataViewModel>(int.MaxValue, true);
            externalAxes = new NotificationList<ExternalAxisViewModel>(int.MaxValue, true);
        }



        /// <summary>
        /// Dispose all resources used by this view model.
        /// </summary>
        public virtual void Dispose()
        {
            // Repeated calls return here, so the children are disposed only once.
            if (isDisposed)
            {
                return;
            }

            if (Children != null)
            {
                // Every child node must implement IDisposable, since the cast throws otherwise.
                foreach (WpfTreeNode child in Children)
                {
                    ((IDisposable)child).Dispose();
                }

                Children.Clear();
            }
            
            // Set only after the children are disposed and cleared; AssertIsDisposed reads this
            // flag.
            isDisposed = true;
        }

        public bool ContainsJoint(int jointId)
        {
            return jointIdToMechanism.ContainsKey(jointId);
        }

        public bool IsRobot(string mechanismName)
        {
            // Requires Robot to be set; the comparison ignores case under the invariant culture.
            return Robot.Name.Equals(mechanismName, StringComparison.InvariantCultureIgnoreCase);
        }

        public bool TryGetMechanism(int jointId, out MechanismViewModel mechanismViewModel)
        {
            return jointIdToMechanism.TryGetValue(jointId, out mechanismViewModel);                
        }

        public bool TryGetMechanism(string mechanismName, out MechanismViewModel mechanismViewModel)
        {
            // The robot is checked first, so an external axis with the robot's name is never
            // returned; otherwise the first axis whose name matches case-insensitively is used,
            // and the result is null and false when none matches.
            if(IsRobot(mechanismName))
            {
                mechanismViewModel = Robot;
                return true;
            }

            mechanismViewModel = externalAxes.Where(e => e.Name.Equals(mechanismName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
            return mechanismViewModel != null;
        }

        public MechanismViewModel GetMechanism(int jointId)
        {
            MechanismViewModel mechanismViewModel;

            // Throws for any joint id missing from the lookup, including every id before
            // BuildJointToMechanismDict has filled it.
            if(!TryGetMechanism(jointId, out mechanismViewModel))
            {
                throw new ArgumentException("Could not find mechanism for joint " + jointId);                
            }

            return mechanismViewModel;
        }

        public MechanismViewModel GetMechanism(string mechanismName)
        {
            MechanismViewModel mechanismViewModel;

            // A null name matches neither the robot nor any axis, so it reaches this branch and
            // the message prints NULL in place of the name.
            if(!TryGetMechanism(mechanismName, out mechanismViewModel))
            { 
                // Should not happen!
                throw new ArgumentException("Mechanical unit group does not contain a mechanism with the name: " + ((mechanismName == null) ? "NULL" : mechanismName));
            }

            return mechanismViewModel;
        }

        internal MechanismViewModel GetMechanism(JointAttachmentInfo attachedToJoint)
        {
            // Base and flange attachments both resolve to the robot; only other attachments are
            // looked up by joint id, which throws for unknown ids.
            if (attachedToJoint.AttachToBase)
            {
                return Robot;
            }

            if (attachedToJoint.AttachToFlange)
            {
                return Robot;
            }

            return GetMechanism(attachedToJoint.JointId);
        }

        /// <summary>
        /// Method used to determine if the control group is valid.
        /// </summary>
        public virtual bool IsValid(out string error)
        {
            // Robot errors always fail validation, but external axis errors count only when that
            // axis is supervised; error stays null on success.
            error = null;
            if (Robot.Errors.Any || ExternalAxes.Where(e => e.IsSupervised).Any(e => e.Errors.Any))
            {
                error = Translation.TranslatableStrings.Instance.HELPTEXT_ErrorsInConfiguration;
                return false;
            }

            return true;
        }

        public abstract void SetAsActiveMechanicalUnitGroup();

        /// <summary>
        /// Intialization methods shared by specialized descendants.
        /// </summary>
        protected void Initialize()
        {
            // A NullReferenceException in any step below stops the remaining steps with no report,
            // so the node can be left with only some of its children.
            try
            {
                RefCoordSys = new SafeMoveRefCoordSysEx(this);

                // The zones should always be defined relative to world, so we need a special refcoordsys generator for this
                ZonesRefCoordSys = new ZoneRefCoordSysEx(this);

                Robot.Initialize();

                // For example, a robot named ROB_1 on drive module 2 gives the node text "ROB_1
                // (2)".
                Text = Robot.Name + " (" + driveModuleId + ")";

                // InitializeInternal runs before any child is added, so a Synchronization that a
                // subclass sets there is picked up by the null check below.
                InitializeInternal();
                // Children are added in this order: robot, external axes node, synchronization
                // when present, and then whatever InitializeChildrenInternal adds.
                Children.Add(Robot);
                Children.Add(new ExternalAxesTreeNodeCollectionViewModel(this));

                if(Synchronization != null)
                {
                    Children.Add(Synchronization);
                }

                InitializeChildrenInternal();
                // Called last, so it sees every child added above.
                this.AttachChildrenVisualGeometryListeners();
            }
            catch (NullReferenceException)
            {
                // Not quite sure how this can happen but lets catch it anyway and do nothing.
            }
        }

        protected abstract void InitializeInternal();
        protected abstract void InitializeChildrenInternal();

        protected virtual async Task ReadCFGValues(RobControllerConnection connection)
        {
            // Cleared first, so a second read replaces the axes rather than adding to them.
            externalAxes.Clear();

            RobMechUnitData[] mechUnitsData = await connection.Motion.GetMechanicalUnitsData();
            // Controller drive module numbers are shifted by the controller's offset; with an
            // offset of 1, DriveModuleId 2 selects the units whose driveModule is 1.
            IEnumerable<RobMechUnitData> mechUnitsForThisDriveModule = mechUnitsData.Where(m => m.driveModule == DriveModuleId - Controller.DriveModuleNumbering.Offset);

            List<Tuple<RobMechUnitData, RobMechUnitType>> mechUnitsDataAndType = new List<Tuple<RobMechUnitData, RobMechUnitType>>();
            foreach (RobMechUnitData mechUnitData in mechUnitsForThisDriveModule)
            {
                // The type of each unit is fetched one at a time, in the order the controller
                // returned the units.
                mechUnitsDataAndType.Add(new Tuple<RobMechUnitData, RobMechUnitType>(mechUnitData, await connection.Motion.GetMechUnitType(mechUnitData.name)));
            }

            // Only the first unit of type ROB becomes the robot; when there is none, Robot keeps
            // its earlier value, and the joint numbering below still needs a non-null Robot.
            Tuple<RobMechUnitData, RobMechUnitType> robotMechUnitTuple = mechUnitsDataAndType.FirstOrDefault(m => m.Item2 == RobMechUnitType.ROB);
            if(robotMechUnitTuple != null)
            {
                RobMechUnitData robotMechUnitData = robotMechUnitTuple.Item1;
                // The robot unit's use_robot attribute gives the robot name passed to
                // CreateEmptyRobot, together with the mechanical unit name.
                string use_robot = await connection.Configuration.GetAttributeValue< string >("MOC", "MECHANICAL_UNIT", robotMechUnitData.name, "use_robot");
                Robot = await CreateEmptyRobot(connection, use_robot, robotMechUnitData.name);
            }
            
            // Lets start by build up a list of all joint id's for the robot
            int curExternalAxisJointIdStart;
            // Robot must have at least one joint limit, because Max throws on an empty sequence.
            // With locked joints included, robot joint ids 1 to 6 make the first external axis id
            // 7; otherwise the highest id is mapped through GetMechanismJointId and the numbering
            // offset is added before the +1.
            if(NumberingSystem.JointNumbering.IncludeLockedJoints)
            {
                curExternalAxisJointIdStart = Robot.JointLimits.Max(j => j.JointId) + 1;
            } 
            else
            {
                curExternalAxisJointIdStart = Robot.GetMechanismJointId(Robot.JointLimits.Max(j => j.JointId)) + NumberingSystem.JointNumbering.Offset + 1;
            }

            foreach(Tuple<RobMechUnitData, RobMechUnitType> mechUnitTuple in mechUnitsDataAndType)
            {
                RobMechUnitData mechUnitData = mechUnitTuple.Item1;
                RobMechUnitType mechUnitType = mechUnitTuple.Item2;

                // Each added axis moves the counter forward by its NoOfAxes; a start of 7 and a
                // two-axis unit make the next axis start at 9.
                if(mechUnitType == RobMechUnitType.EAX)
                {
                    string use_robot = await connection.Configuration.GetAttributeValue<string>("MOC", "MECHANICAL_UNIT", mechUnitData.name, "use_robot");

                    ExternalAxisViewModel externalAxisViewModel = await AddExternalAxis(connection, use_robot, mechUnitData.name, curExternalAxisJointIdStart);
                    if(externalAxisViewModel != null)
                    {
                        curExternalAxisJointIdStart += externalAxisViewModel.NoOfAxes;
                    }
                }
                else if(mechUnitType == RobMechUnitType.LOCAL)
                {
                    // Slots use_single_0 to use_single_5 are tried; a missing slot yields null,
                    // AddExternalAxis then returns null, and the counter stays where it is. Unit
                    // types other than EAX and LOCAL are skipped.
                    for (int i = 0; i < 6; i ++)
                    {
                        string use_single = await connection.Configuration.TryGetAttributeValue<string>("MOC", "MECHANICAL_UNIT", mechUnitData.name, "use_single_" + i, null);

                        ExternalAxisViewModel externalAxisViewModel = await AddExternalAxis(connection, use_single, mechUnitData.name, curExternalAxisJointIdStart);
                        if (externalAxisViewModel != null)
                        {
                            curExternalAxisJointIdStart += externalAxisViewModel.NoOfAxes;
                        }
                    }
                }
            }

            // Runs only after every axis has been added, so the lookup covers the robot and all
            // axes.
            BuildJointToMechanismDict();

            foreach (ExternalAxisViewModel axis in externalAxes)
            {
                // Each axis's PostReadCFGValues runs inside its own SuspendUndoRedoGuard, which is
                // disposed when the using block ends.
                using (new SafeMoveCommon.UndoRedo.SuspendUndoRedoGuard(axis))
                {
                    axis.PostReadCFGValues();
                }
            }

            // Each call to ReadCFGValues adds a RAPID change subscription that reloads the task
            // tool data.
            await connection.Rapid.SubscribeOnChange((con, data) => RapidChanged(con, data));

            // Loads the tool list once now, without waiting for a RAPID change.
            await UpdateToolDataList();
        }

        /// <summary>
        /// Because this is async void, any exception that UpdateToolDataList does not catch cannot
        /// be observed by a caller.
        /// </summary>
        private async void RapidChanged(RobControllerConnection arg1, RobRapidChangeData arg2)
        {
            await UpdateToolDataList();
        }

        private async Task UpdateToolDataList()
        {
            try
            {
                // The tools are fetched before the list is cleared, so a RobApiException leaves
                // the previous list unchanged and is only logged.
                var tools = await ToolDataViewModel.GetTools(this);
                taskToolDataList.Clear();
                taskToolDataList.AddRange(tools);
            }
            catch(RobApiException e)
            {
                ABB.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(e);
            }
        }

        /// <summary>
        /// Used to build up a lookup-table between joints and mechanisms/robots, so that we easily can track down from a joint which mechanisms it is in.
        /// </summary>
        protected void BuildJointToMechanismDict()
        {
            // Dictionary.Add throws on a repeated key, so joint ids must be unique across the
            // robot and every external axis.
            jointIdToMechanism.Clear();

            foreach (JointLimitViewModel joint in Robot.JointLimits)
            {
                jointIdToMechanism.Add(joint.JointId, Robot);
            }

            foreach (ExternalAxisViewModel eaxis in ExternalAxes)
            {
                foreach (JointLimitViewModel joint in eaxis.JointLimits)
                {
                    jointIdToMechanism.Add(joint.JointId, eaxis);
                }
            }

            // JointIds has no setter, so listeners are told here that the key set has changed.
            OnPropertyChanged("JointIds");
        }

        protected void AssertIsDisposed()
        {
            // Throws only after Dispose has run; otherwise it returns without doing anything.
            if(isDisposed)
            {
                throw new InvalidOperationException("This class has been disposed!");
            }
        }

        private async Task<ExternalAxisViewModel> AddExternalAxis(RobControllerConnection connection, string name, string mechanicalUnitName, int jointIdStart)
        {
            // A null or empty name means no unit is configured for that attribute, so nothing is
            // created and the caller does not advance its joint id counter.
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            ExternalAxisViewModel externalAxisViewModel = await CreateEmptyExternalAxis(connection, name, mechanicalUnitName, jointIdStart);
            if(externalAxisViewModel != null)
            {
                externalAxes.Add(externalAxisViewModel);
            }

            return externalAxisViewModel;
        }

        /// <summary>
        /// jointIdStart is the first joint id the new axis takes; returning null means no axis is
        /// added.
        /// </summary>
        protected abstract Task<ExternalAxisViewModel> CreateEmptyExternalAxis(RobControllerConnection connection, string name, string mechanicalUnitName, int jointIdStart);
        protected abstract Task<RobotViewModel> CreateEmptyRobot(RobControllerConnection connection, string name, string mechanicalUnitName);

        private bool isDisposed;
        
        private readonly int driveModuleId;
        private readonly RefCoordSysItemEx taskFrameRefCoordSys;

        /// <summary>
        /// Maps each joint id to the robot or the external axis that owns it; refilled only by
        /// BuildJointToMechanismDict.
        /// </summary>
        private Dictionary<int, MechanismViewModel> jointIdToMechanism;

        private NotificationList<ToolDataViewModel> taskToolDataList;
        /// <summary>
        /// Protected so subclasses can reach the axis list that ExternalAxes exposes.
        /// </summary>
        protected NotificationList<ExternalAxisViewModel> externalAxes;
    }
}
