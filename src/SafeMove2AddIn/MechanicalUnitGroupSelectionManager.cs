namespace SafeMove2AddIn
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    using ABB.Robotics.RobotStudio;
    using ABB.Robotics.RobotStudio.Stations;
    using ABB.Robotics.RobotStudio.Stations.Forms;

    using ValleTia.GUISupport;
    using ValleTia.OnlineMonitor;

    using SafeMove2AddIn.GUI.SafeMoveBase._3DView;
    using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;

    using SafeMoveCommon.Collections;
    using SafeMoveCommon.Events;

    internal class MechanicalUnitGroupChangedEventArgs : EventArgs
    {
        public MechanicalUnitGroupViewModel PreviousSelected { get; private set; }
        public MechanicalUnitGroupViewModel NewlySelected { get; private set; }

        public MechanicalUnitGroupChangedEventArgs(MechanicalUnitGroupViewModel previousSelected, MechanicalUnitGroupViewModel newlySelected)
        {
            this.PreviousSelected = previousSelected;
            this.NewlySelected = newlySelected;
        }
    }

    /// <summary>
    /// Class MechanicalUnitGroupSelectionManager is a singleton class used to keep track of which robot
    /// is currently selected in the station along with all available robots. It can (based on feature level)
    /// also try to find which robot should be selected from the active RobotStudio task.
    /// </summary>
    /// <typeparam name="TMechanicalUnitGroup">The type of robot that the class should keep track of.</typeparam>
    internal class MechanicalUnitGroupSelectionManager<TMechanicalUnitGroup> where TMechanicalUnitGroup : MechanicalUnitGroupViewModel
    {
        private bool isInternalSelection;
        private TMechanicalUnitGroup selectedMechanicalUnitGroup;
        private NotificationList<TMechanicalUnitGroup> mechanicalUnitGroups;
        private Dictionary<SafetyControllerConfigurationViewModel, TMechanicalUnitGroup> selectedMechanicalUnitGroupInRemoteControllerDict;

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        public static MechanicalUnitGroupSelectionManager<TMechanicalUnitGroup> Instance { get; private set; }

        /// <summary>
        /// Initializes static members of the <see cref="MechanicalUnitGroupSelectionManager{TMechanicalUnitGroup}"/> class.
        /// </summary>
        static MechanicalUnitGroupSelectionManager()
        {
            Instance = new MechanicalUnitGroupSelectionManager<TMechanicalUnitGroup>();
        }

        /// <summary>
        /// Gets a read only collection of all available robots.
        /// </summary>
        public NotificationEnumerable<TMechanicalUnitGroup> MechanicalUnitGroups
        {
            get
            {
                return this.mechanicalUnitGroups;
            }
        }

        /// <summary>
        /// Gets or sets the currently selected robot.
        /// </summary>
        public TMechanicalUnitGroup SelectedMechanicalUnitGroup
        {            
            get
            {
                return this.selectedMechanicalUnitGroup;
            }

            set
            {
                if (value == this.selectedMechanicalUnitGroup)
                {
                    return;
                }

                var previousSelected = this.selectedMechanicalUnitGroup;

                this.selectedMechanicalUnitGroup = value;

                if (!this.isInternalSelection && value != null)
                {
                    if (value.Controller.IsStationVC)
                    {
                        SetRSActiveTask(value);
                    }
                    else
                    {
                        this.selectedMechanicalUnitGroupInRemoteControllerDict[value.Controller] = value;
                    }
                }

                this.SelectedMechanicalUnitGroupChanged(this, new MechanicalUnitGroupChangedEventArgs(previousSelected, this.selectedMechanicalUnitGroup));
            }
        }

        /// <summary>
        /// Internal event. Called each time the currently selected robot changes.
        /// </summary>
        public event EventHandler<MechanicalUnitGroupChangedEventArgs> SelectedMechanicalUnitGroupChanged = delegate { };

        /// <summary>
        /// Initializes a new instance of the <see cref="MechanicalUnitGroupSelectionManager{TMechanicalUnitGroup}"/> class.
        /// </summary>
        private MechanicalUnitGroupSelectionManager()
        {
            this.mechanicalUnitGroups = new NotificationList<TMechanicalUnitGroup>(int.MaxValue, true);
            this.selectedMechanicalUnitGroupInRemoteControllerDict = new Dictionary<SafetyControllerConfigurationViewModel, TMechanicalUnitGroup>();

            SafetyControllerManager.Instance.Added += ControllerAdded;
            SafetyControllerManager.Instance.Removed += ControllerRemoved;

            foreach (var safetyController in SafetyControllerManager.Instance.Controllers)
            {
                AddController(safetyController);
            }

            if (AppConfiguration.FeatureLevel != FeatureLevel.EndUsers)
            {
                SetupStationEvents();
            }
        }

        /// <summary>
        /// Tries the find a safety controller based on the current active graphic control.
        /// Only works for internal feature levels.
        /// </summary>
        /// <param name="safetyController">Output variable which will contain the found safety controller. Will be null if not found.</param>
        /// <returns>True if safety controller was found else false.</returns>
        public static bool TryGetSafetyControllerByActiveGraphicControl(out SafetyControllerConfigurationViewModel safetyController)
        {
            if (AppConfiguration.FeatureLevel != FeatureLevel.EndUsers)
            {
                return TryGetSafetyControllerByActiveGraphicControl_Internal(out safetyController);
            }
            else
            {
                safetyController = null;
                return false;
            }
        }

        private void ControllerRemoved(object sender, ValueEventArgs<SafetyControllerConfigurationViewModel> e)
        {
            e.Value.MechanicalUnitGroups.Added -= this.MechanicalUnitGroups_Added;
            e.Value.MechanicalUnitGroups.Removed -= this.MechanicalUnitGroups_Removed;

            this.MechanicalUnitGroups_Removed(null, new ListEventArgs<MechanicalUnitGroupViewModel>(e.Value.MechanicalUnitGroups));
        }

        private void ControllerAdded(object sender, ValueEventArgs<SafetyControllerConfigurationViewModel> e)
        {
            this.AddController(e.Value);
        }

        /// <summary>
        /// Adds a safety controller.
        /// </summary>
        /// <param name="controller">The controller.</param>
        private void AddController(SafetyControllerConfigurationViewModel controller)
        {
            controller.MechanicalUnitGroups.Added += this.MechanicalUnitGroups_Added;
            controller.MechanicalUnitGroups.Removed += this.MechanicalUnitGroups_Removed;

            this.MechanicalUnitGroups_Added(null, new ListEventArgs<MechanicalUnitGroupViewModel>(controller.MechanicalUnitGroups));
        }

        /// <summary>
        /// Handles the Removed event of the mechanical unit groups of a controller.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="SafeMoveCommon.Events.ListEventArgs{MechanicalUnitGroupViewModel}"/> instance containing the event data.</param>
        private void MechanicalUnitGroups_Removed(object sender, ListEventArgs<MechanicalUnitGroupViewModel> e)
        {
            foreach (var mechanicalUnitGroup in e.Items.Where(m => m is TMechanicalUnitGroup))
            {
                var typedRobot = (TMechanicalUnitGroup)mechanicalUnitGroup;

                this.mechanicalUnitGroups.Remove(typedRobot);

                if (this.selectedMechanicalUnitGroupInRemoteControllerDict.ContainsKey(typedRobot.Controller)
                    && this.selectedMechanicalUnitGroupInRemoteControllerDict[typedRobot.Controller] == typedRobot)
                {
                    this.selectedMechanicalUnitGroupInRemoteControllerDict.Remove(typedRobot.Controller);
                }

                if (this.selectedMechanicalUnitGroup == typedRobot)
                {
                    this.SelectedMechanicalUnitGroup = null;
                }
            }
        }

        /// <summary>
        /// Handles the Added event of the mechanical unit groups of a controller.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="SafeMoveCommon.Events.ListEventArgs{MechanicalUnitGroupViewModel}"/> instance containing the event data.</param>
        private void MechanicalUnitGroups_Added(object sender, ListEventArgs<MechanicalUnitGroupViewModel> e)
        {
            this.mechanicalUnitGroups.AddRange(e.Items.Where(m => m is TMechanicalUnitGroup).Cast<TMechanicalUnitGroup>());

            if (AppConfiguration.FeatureLevel != FeatureLevel.EndUsers)
            {
                this.SetSelectionFromActiveGraphicControl();
            }
        }
        
        /// <summary>
        /// Implements the try get parent method. Tries to find a parent of the specified control of the specified type. 
        /// Searches up the parent tree until it finds a parent of the specified type. 
        /// </summary>
        /// <typeparam name="T">The type of control to search for. It must be a class.</typeparam>
        /// <param name="control">The control to find the parent matching the parent control type in the parent tree</param>
        /// <param name="result">If a parent is  found and is a typeof T, the found parameter will be of type T. 
        /// Else it will be null.</param>
        /// <returns>True if a parent of matching control type is found else false.</returns>
        private static bool TryGetParent<T>(Control control, out T result) where T : class
        {
            Control currentControl = control;
            while (currentControl != null && !(currentControl is T))
            {
                currentControl = currentControl.Parent;
            }

            result = currentControl as T;

            return (result != null);
        }

        /// <summary>
        /// Sets the robotstudio active task based on the passed robot.
        /// </summary>
        /// <param name="mechanicalUnitGroup">The robot whose mechanism should be set to current active station mechanism.</param>
        private void SetRSActiveTask(MechanicalUnitGroupViewModel mechanicalUnitGroup)
        {
            if (Station.ActiveStation != null)
            {
                var irc5 = Station.ActiveStation.Irc5Controllers.FirstOrDefault(
                    delegate(RsIrc5Controller c)
                    {
                        return Guid.Parse(c.SystemId) == mechanicalUnitGroup.Controller.SystemId;
                    });

                if (irc5 != null)
                {
                    var mechanicalUnit = irc5.MechanicalUnits.FirstOrDefault(delegate(RsMechanicalUnit m) { return m.Name.Equals(mechanicalUnitGroup.Robot.MechanicalUnitName); });

                    if (mechanicalUnit != null)
                    {
                        var task = irc5.Tasks.FirstOrDefault(delegate(RsTask t) { return t.Mechanism == mechanicalUnit.Mechanism; });

                        if (task != null)
                        {
                            Station.ActiveStation.ActiveTask = task;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Selects the active robot based on passed RobotStudio task.
        /// </summary>
        /// <param name="task">The RobotStudio task to base the robot on.</param>
        private void Select(RsTask task)
        {
            if (task == null)
            {
                return;
            }

            try
            {
                this.isInternalSelection = true;

                foreach (var mechanicalUnitGroup in this.MechanicalUnitGroups)
                {
                    ABB.Robotics.RobotStudio.Stations.Mechanism mechanism;

                    if (TemporaryGraphicsGenerator.TryGetMechanism(mechanicalUnitGroup.Controller.SystemId, mechanicalUnitGroup.Robot.MechanicalUnitName, out mechanism))
                    {
                        if (task.Mechanism == mechanism)
                        {
                            this.SelectedMechanicalUnitGroup = mechanicalUnitGroup;
                            return;
                        }
                    }
                }
            }
            finally
            {
                this.isInternalSelection = false;
            }
        }

        /// <summary>
        /// Adds the active station events.
        /// </summary>
        private void AddActiveStationEvents()
        {
            if (Station.ActiveStation != null)
            {
                Station.ActiveStation.ActiveTaskChanged += (o, a) =>
                    {
                        if (Station.ActiveStation != null)
                        {
                            this.Select(Station.ActiveStation.ActiveTask);
                        }
                    };

                this.Select(Station.ActiveStation.ActiveTask);
            }
        }

        /// <summary>
        /// Sets up station event handlers.
        /// </summary>
        private void SetupStationEvents()
        {
            // Initialize active station events
            Project.ActiveProjectChanged += (o, a) =>
            {
                this.AddActiveStationEvents();
            };

            // If a project is alerady open, active station events are not called above
            // Add them here if we know a project is already open
            this.AddActiveStationEvents();

            // Update selected graphics control on active graphics control change
            GraphicControl.ActiveGraphicControlChanged += this.GraphicControl_ActiveGraphicControlChanged;
        }

        /// <summary>
        /// Tries the get the safety controller based on the current active graphic control.
        /// </summary>
        /// <param name="safetyController">Output variable where the safety controller will be set if found.</param>
        /// <returns>True if safety controller was found by matching the active graphic control with an existing safety controller else false.</returns>
        private static bool TryGetSafetyControllerByActiveGraphicControl_Internal(out SafetyControllerConfigurationViewModel safetyController)
        {
            safetyController = null;

            OnlineMonitorCtrl onlineMonitorCtrl;
            
            if (GraphicControl.ActiveGraphicControl != null && TryGetParent(GraphicControl.ActiveGraphicControl, out onlineMonitorCtrl))
            {
                SafetyControllerManager.Instance.TryGetController(onlineMonitorCtrl.SystemId, out safetyController);
            }
            else if (Station.ActiveStation != null && Station.ActiveStation.ActiveTask != null)
            {
                var activeIRC5 = Station.ActiveStation.ActiveTask.Parent as RsIrc5Controller;

                if (activeIRC5 != null)
                {
                    SafetyControllerManager.Instance.TryGetController(Guid.Parse(activeIRC5.SystemId), out safetyController);
                }
            }

            return safetyController != null;
        }

        /// <summary>
        /// Gets the active robot by trying to match active RobotStudio task (non-remote vc) or saved robot selection (for remote vc) with an available robot.
        /// </summary>
        /// <param name="safetyController">The safety controller.</param>
        /// <returns>TRobot.</returns>
        private TMechanicalUnitGroup GetActiveMechanicalUnitGroup(SafetyControllerConfigurationViewModel safetyController)
        {
            if (safetyController.IsStationVC)
            {
                if (Station.ActiveStation != null && Station.ActiveStation.ActiveTask != null)
                {
                    var activeIRC5 = Station.ActiveStation.ActiveTask.Parent as RsIrc5Controller;

                    if (activeIRC5 != null)
                    {
                        var activeMechanicalUnit = activeIRC5.MechanicalUnits.FirstOrDefault(delegate(RsMechanicalUnit m) { return m.Mechanism == Station.ActiveStation.ActiveTask.Mechanism; });

                        if (activeMechanicalUnit != null)
                        {
                            return safetyController.MechanicalUnitGroups.Where(delegate(MechanicalUnitGroupViewModel r) { return r.Robot.MechanicalUnitName.Equals(activeMechanicalUnit.Name); }).FirstOrDefault() as TMechanicalUnitGroup;
                        }
                    }
                }
            }
            else
            {
                TMechanicalUnitGroup mechanicalUnitGroup = default(TMechanicalUnitGroup);

                if (!this.selectedMechanicalUnitGroupInRemoteControllerDict.TryGetValue(safetyController, out mechanicalUnitGroup))
                {
                    mechanicalUnitGroup = safetyController.MechanicalUnitGroups.FirstOrDefault() as TMechanicalUnitGroup;
                }

                return mechanicalUnitGroup;
            }

            return default(TMechanicalUnitGroup);
        }

        /// <summary>
        /// Handles the ActiveGraphicControlChanged event of the GraphicControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void GraphicControl_ActiveGraphicControlChanged(object sender, EventArgs e)
        {
            this.SetSelectionFromActiveGraphicControl();
        }

        /// <summary>
        /// Sets the selected robot based on active graphic control.
        /// </summary>
        private void SetSelectionFromActiveGraphicControl()
        {
            try
            {
                this.isInternalSelection = true;

                SafetyControllerConfigurationViewModel controller;

                if (TryGetSafetyControllerByActiveGraphicControl(out controller))
                {
                    var mechanicalUnitGroup = this.GetActiveMechanicalUnitGroup(controller);

                    if (mechanicalUnitGroup != null)
                    {
                       this.SelectedMechanicalUnitGroup = mechanicalUnitGroup;    
                    }
                }
            }
            finally
            {
                this.isInternalSelection = false;
            }
        }       
    }
}
