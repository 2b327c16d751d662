/*
 * View models for the SafeMove 1.0 configuration tree: a monitored tool zone, the collection nodes
 * for supervised axis ranges and supervised tool zones, a supervised standstill and a supervised
 * axis range. Each item view model is built either from default values or from a configuration
 * data object. It wires up a signal connection view model and converts itself back through
 * GetDataModel, turning SI values into millimetres or SafeMove units. The collection nodes keep an
 * UndoableSafeFunctionSet sized from the group's numbering system, rebuild it in LoadConfig, and
 * return null from GetDataModel while it is empty. AvailableIds on each item lists the ids in its
 * numbering range that no sibling uses, plus the item's own id.
 */
using ABB.Robotics.RobotStudio.Environment;
using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.Activation;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.SafeMove_1.Utilities;
using SafeMove2AddIn.GUI.SafeMove_1.Visualization;
using SafeMove2AddIn.GUI.Translation;
using SafeMove2AddIn.GUI.Translation.Headers;
using SafeMove2AddIn.Images;
using SafeMoveCommon.Collections;
using SafeMoveCommon.UndoRedo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using ToolZoneSet = SafeMoveConfigurations.Versions._1.ToolZoneSet;
using ToolZoneValueSet_Monitored = SafeMoveConfigurations.Versions._1.ToolZoneValueSet_Monitored;
using Vector = SafeMoveCommon.Math.Vector2D;
using StaticSafeMove1ContextMenu = SafeMove2AddIn.GUI.SafeMove_1.StaticSafeMove1ContextMenu;
using ABB.Robotics.RobotStudio.UI;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels
{
    internal partial class MonitoredToolZoneViewModel 
        : ZoneViewModel
    {
        /// <summary>
        /// Runs once per type, before the first instance is created or any static member is used,
        /// so the context menu registered under the type name is built only once.
        /// </summary>
        static MonitoredToolZoneViewModel()
        {
            BuildContextMenu(UIEnvironment.GetContextMenu(typeof(MonitoredToolZoneViewModel).Name));
        }

        /// <summary>
        /// Shared by every monitored tool zone and loaded lazily by the first instance constructor,
        /// so all zones reuse the same two image objects.
        /// </summary>
        private static ImageSource imageNormal;
        private static ImageSource imageError;

        protected override string RAPIDImportVariablePrefix
        {
            // Fixed prefix returned for this zone kind's RAPID import variables.
            get { return "pMTZ_Set_"; }
        }

        public IEnumerable<int> AvailableIds
        {
            get
            {
                // Lazily filtered, so the result is recomputed on each enumeration. Example:
                // Offset 1 and Count 8 give candidates 1..8. If the group's zones use ids 1 and 3
                // and this zone is 3, the result is 2, 3, 4, 5, 6, 7, 8. The sibling list contains
                // this zone too, so the "|| x == Id" test keeps the current id selectable.
                return Enumerable.Range(MechanicalUnitGroup.NumberingSystem.ZoneNumbering.Offset, MechanicalUnitGroup.NumberingSystem.ZoneNumbering.Count)
                                 .Where(x => !((MechanicalUnitGroupViewModel)MechanicalUnitGroup).MonitoredToolZones.Zones
                                                                                                .Select(zone => zone.Id).Contains(x) || x == Id);
            }
        }

        /// <summary>
        /// Main constructor; the public overload taking explicit geometry chains here with default
        /// safety values.
        /// </summary>
        protected MonitoredToolZoneViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, int id, double top, double bottom, IEnumerable<Vector> points,
                                             double maxSpeed, double? minSpeed, bool isMinSpeedVisible, bool allowInside, SafeMoveConfigurations.Versions._1.MRange[] zoneAxisRange,  SafeMoveConfigurations.Versions._1.MToolOrient toolOrientation)
            : base(mechanicalUnitGroup.MonitoredToolZones, mechanicalUnitGroup, id, top, bottom, points)
        {
            // Only imageNormal is tested because both images are assigned together in this block.
            if (imageNormal == null)
            {
                imageNormal =
                    ImageHelper.LoadWPFImage("ToolZone.png");
                imageError =
                    ImageHelper.LoadWPFImage("ToolZone.png", ValleTia.GUISupport.TreeImageOverlay.PointsViewDenied);
            }

            // Undo/redo recording is suspended so that creating the child view models is not
            // recorded as user edits.
            using (new SuspendUndoRedoGuard(this))
            {
                SafeToolZone = new SafeToolZoneViewModel(this, mechanicalUnitGroup, this, allowInside);
                
                SafeToolSpeed = new SafeToolSpeedViewModel(this, mechanicalUnitGroup, this, maxSpeed, minSpeed, isMinSpeedVisible);

                AxesRange = new ZoneAxisRangeViewModel(this, mechanicalUnitGroup, zoneAxisRange);

                // A null orientation from the caller selects the default orientation view model;
                // otherwise the given data seeds it.
                if (toolOrientation == null)
                {
                    this.ToolOrientation = new ToolOrientationViewModel(this, mechanicalUnitGroup);
                }
                else
                {
                    this.ToolOrientation = new ToolOrientationViewModel(this, mechanicalUnitGroup, toolOrientation);
                }
                                
                                
                // Only the orientation and axis range view models become tree children; the safe
                // tool zone and speed view models are held in properties only.
                base.Children.Add(ToolOrientation);
                base.Children.Add(AxesRange);

                // Text must be set before the violation connection is created, because base.Text
                // is copied into the SafetyFunctionInfo on the next line.
                UpdateText();
                UpdateImage();
                this.ViolationFunction = new ViolationSignalConnectionViewModel(this, mechanicalUnitGroup, new SafetyFunctionInfo(SafetyFunctionType.MTZ, id, base.Text), true);

            }
        }

        /// <summary>
        /// Defaults for a new zone: maximum speed 250, no minimum speed, inside allowed, no axis
        /// ranges and a default tool orientation.
        /// </summary>
        public MonitoredToolZoneViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, int id, double top, double bottom, IEnumerable<Vector> points, bool isMinSpeedVisible = false) :
            this(mechanicalUnitGroup, id, top, bottom, points, 250, null, isMinSpeedVisible, true, new SafeMoveConfigurations.Versions._1.MRange[0], null)
        {
        }

        public MonitoredToolZoneViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, SafeMoveConfigurations.Versions._1.MZone zone,
                bool isMinSpeedVisible = false)
                    : this(mechanicalUnitGroup, zone.ZoneID, zone, isMinSpeedVisible)
        {
        }

        public ViolationSignalConnectionViewModel ViolationFunction { get; private set; }

        /// <summary>
        /// Converts vertices from metres to millimetres and numbers them from 1. For example, a
        /// first vertex at (0.5, -0.25) m becomes Pos_X 500, Pos_Y -250, PosID 1. VertexCount is
        /// taken from the same Vertices list, so it always matches the length of MPos.
        /// </summary>
        internal virtual SafeMoveConfigurations.Versions._1.MZone GetDataModel()
        {
            SafeMoveConfigurations.Versions._1.MZonePos[] monitoredZonePoss = new SafeMoveConfigurations.Versions._1.MZonePos[Vertices.Count];
            for (int i = 0; i < Vertices.Count; i++)
            {
                monitoredZonePoss[i] =
                    new SafeMoveConfigurations.Versions._1.MZonePos
                        {
                            Pos_X = UnitConverter.ConvertMeterToMilliMeter(Vertices[i].X),
                            Pos_Y = UnitConverter.ConvertMeterToMilliMeter(Vertices[i].Y),
                            PosID = i + 1
                        };
            }

            // Minimum speed and elbow inclusion are always written as unspecified with zero or
            // false values, whatever the speed view model holds. Top and bottom become the upper
            // and lower Z bounds in millimetres. The violation signal id becomes Output_ID.
            return new SafeMoveConfigurations.Versions._1.MZone
                            {
                                AllowInside = SafeToolZone.AllowInside,
                                IncludeElbow = false,
                                IncludeElbowSpecified = false,
                                MinSpeedSpecified = false,
                                MinSpeed = 0,
                                MaxSpeed = SafeMoveToSIUnitsConverter.ConvertSISpeedToSafeMove(SafeToolSpeed.MaxSpeed),
                                MDimension_Z = new SafeMoveConfigurations.Versions._1.MDimension_Z { Pos_Z_lower = UnitConverter.ConvertMeterToMilliMeter(Bottom), Pos_Z_upper = UnitConverter.ConvertMeterToMilliMeter(Top) },
                                VertexCount = Vertices.Count,
                                MPos = monitoredZonePoss,
                                Output_ID = ViolationFunction.Signal.SignalId,
                                MRange = AxesRange.GetMonitoredDataModel(),
                                ZoneID = Id,
                                MToolOrient = ToolOrientation.GetMonitoredDataModel()
                            };
        }

        protected override void UpdateText()
        {
            // Produces the short translated caption followed by the id, for example the caption
            // plus " 3" for zone 3.
            base.Text = TranslatableStrings.Instance.SHORT_MonitoredToolZone + " " + Id.ToString();
        }

        /// <summary>
        /// Renumbering is delegated to the group's monitored tool zone set, which owns the ids of
        /// all sibling zones.
        /// </summary>
        protected override void ChangeId(int id, int value)
        {
            ((MechanicalUnitGroupViewModel)MechanicalUnitGroup).MonitoredToolZones.Zones.ChangeId(id, value);
        }

        /// <summary>
        /// The error image is the same icon with a denied overlay, chosen whenever the zone reports
        /// itself as invalid.
        /// </summary>
        protected override void UpdateImage()
        {
            if (this.IsValidZone)
            {
                this.Image = imageNormal;
                return;
            }

            this.Image = imageError;
        }
    }

    /// <summary>
    /// Tree node that owns all supervised axis ranges of one mechanical unit group together with
    /// their shared stop mode.
    /// </summary>
    internal class SupervisedAxesRangesViewModel
        : VisualGeometryTreeNodeCollectionViewModel<SupervisedAxesRangeViewModel>
    {
        static SupervisedAxesRangesViewModel()
        {
            ContextMenuCreator.CreatePasteButton(UIEnvironment.GetContextMenu(typeof(SupervisedAxesRangesViewModel).Name));
        }

        public SupervisedAxesRangesViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup)
            : base(mechanicalUnitGroup)
        {
            this.Header = Headers.SupervisionHeader;
            Text = (TranslatableStrings.Instance.CAPTION_Ribbon_SafeAxesRanges);
            this.Image = ImageHelper.LoadWPFImage("SafeAxisRange_16.png");
            this.Tag = this;
            // The set's capacity and first id come from the group's axis range numbering, the same
            // range that SupervisedAxesRangeViewModel.AvailableIds offers.
            AxesRanges = new UndoableSafeFunctionSet<SupervisedAxesRangeViewModel>(this, mechanicalUnitGroup.NumberingSystem.AxesRangeNumbering.Count,
                                                                                   mechanicalUnitGroup.NumberingSystem.AxesRangeNumbering.Offset, true);
            // Must run after AxesRanges is assigned because it clears that set. It also gives
            // ViolationFunction its protective-stop default before the category is initialised.
            SetDefaultValues();

            InitializeConfigurationCategory(mechanicalUnitGroup, AxesRanges);
        }

        public StopViolationViewModel ViolationFunction { get; private set; }

        public UndoableSafeFunctionSet<SupervisedAxesRangeViewModel> AxesRanges { get; private set; }

        /// <summary>
        /// A null section resets to a protective stop and an empty set. Otherwise the stop mode is
        /// taken from the data, the set is cleared, and each value set is added through the group's
        /// configuration factory. A null ValueSet leaves the set empty.
        /// </summary>
        public void LoadConfig(SafeMoveConfigurations.Versions._1.JointRange_Supervision jointRangeSupervision)
        {
            if (jointRangeSupervision == null)
            {
                SetDefaultValues();
                return;
            }

            ViolationFunction = new StopViolationViewModel(this, jointRangeSupervision.Stop);
         
            AxesRanges.Clear();

            if (jointRangeSupervision.ValueSet != null)
            {
                foreach (SafeMoveConfigurations.Versions._1.ToolZoneValueSet axesRange in jointRangeSupervision.ValueSet)
                {
                    AxesRanges.Add(((MechanicalUnitGroupViewModel)MechanicalUnitGroup).SafeMoveConfigurationFactory.CreateSupervisedAxesRange(axesRange));
                }
            }
        }

        private void SetDefaultValues()
        {
            ViolationFunction = new StopViolationViewModel(this, SafeMoveConfigurations.Versions._1.StopModeType.Protective_stop);

            AxesRanges.Clear();
        }


        /// <summary>
        /// Returning null when no range exists means the section is left out of the exported
        /// configuration. Otherwise BrakeEarly is always "disabled", and the stop mode is written
        /// as its enum name.
        /// </summary>
        internal SafeMoveConfigurations.Versions._1.JointRange_Supervision GetDataModel()
        {
            if (!AxesRanges.Any())
            {
                return null;
            }

            return new SafeMoveConfigurations.Versions._1.JointRange_Supervision
                    { BrakeEarly = "disabled", Stop = ViolationFunction.StopMode.ToString(), ValueSet = AxesRanges.Select(a => a.GetDataModel()).ToArray() };
        }
    }

    internal class SupervisedStandstillViewModel
        : StandstillToleranceViewModel
    {
        static SupervisedStandstillViewModel()
        {
            // Runs once per type and adds cut, copy and paste entries to the context menu
            // registered under this type's name.
            ContextMenuCreator.CreateCutCopyPasteButtons(UIEnvironment.GetContextMenu(typeof(SupervisedStandstillViewModel).Name));
        }
        /// <summary>
        /// Signal that activates this standstill supervision; it is created in the id-based
        /// constructor, so it is never null after construction.
        /// </summary>
        public ActivationSignalConnectionViewModel ActivationFunction { get; private set; }

        public IEnumerable<int> AvailableIds
        {
            get
            {
                // Same rule as the other AvailableIds: ids from the standstill numbering range
                // that no sibling standstill uses, with this item's own id kept.
                return Enumerable.Range(MechanicalUnitGroup.NumberingSystem.StandstillNumbering.Offset, MechanicalUnitGroup.NumberingSystem.StandstillNumbering.Count)
                                 .Where(x => !((MechanicalUnitGroupViewModel)MechanicalUnitGroup).SupervisedStandstills.SupervisedStandstills.Select(axesRange => axesRange.Id).Contains(x) || x == Id);
            }
        }

        public SupervisedStandstillViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, int id)
            : base(mechanicalUnitGroup.SupervisedStandstills, mechanicalUnitGroup, id)
        {
            // Text is set first because base.Text is passed into the SafetyFunctionInfo of the
            // activation signal.
            UpdateText();
            ActivationFunction = new ActivationSignalConnectionViewModel(this, mechanicalUnitGroup, new SafetyFunctionInfo(SafetyFunctionType.SST, id, base.Text), true);
        }

        public SupervisedStandstillViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, int id, SafeMoveConfigurations.Versions._1.StandstillSet set)
            : this(mechanicalUnitGroup, id)
        {
            // Restoring the stored input signal happens under a suspended undo guard so loading a
            // configuration adds no undo entries.
            using (new SuspendUndoRedoGuard(ActivationFunction))
            {
                ActivationFunction.TrySetSignal(set.Input_ID);
            }
            // set.Standstill must not be null here, since Select is called on it directly and
            // would throw ArgumentNullException.
            UpdateJoints(set.Standstill.Select(s => new JointToleranceViewModel(this, s)));
        }

        public SupervisedStandstillViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, SafeMoveConfigurations.Versions._1.StandstillSet set)
            : this(mechanicalUnitGroup, set.ValueSetID, set)
        {
        }

        /// <summary>
        /// Every joint created here gets tolerance 0.1 and false, whatever limits and flags the
        /// caller passes.
        /// </summary>
        protected override SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.JointToleranceViewModel CreateJoint(int jointId, double lowerLimit, double upperLimit, bool allowInside, bool isEnabled)
        {
            return new JointToleranceViewModel(this, jointId, 0.1, false);
        }

        /// <summary>
        /// Each joint tolerance is cast to the SafeMove 1.0 JointToleranceViewModel, so every entry
        /// must be of that type when exporting. The activation signal id becomes Input_ID.
        /// </summary>
        internal SafeMoveConfigurations.Versions._1.StandstillSet GetDataModel()
        {
            return new SafeMoveConfigurations.Versions._1.StandstillSet
                        {
                            Input_ID = ActivationFunction.Signal.SignalId,
                            ValueSetID = Id,
                            Standstill = JointTolerances.Select(j => ((JointToleranceViewModel)j).GetSupervisedDataModel()).ToArray(),
                        };
        }

        protected override void UpdateText()
        {
            // Produces the translated short standstill caption followed by the id.
            base.Text = TranslatableStrings.Instance.SHORT_SafeStandstill + " " + Id;
        }

        protected override void ChangeId(int i, int value)
        {
            ((MechanicalUnitGroupViewModel)MechanicalUnitGroup).SupervisedStandstills.SupervisedStandstills.ChangeId(Id, value);
        }
    }

    /// <summary>
    /// Tree node that owns all supervised tool zones of one mechanical unit group together with
    /// their shared stop mode.
    /// </summary>
    internal class SupervisedToolZonesViewModel
        : VisualGeometryTreeNodeCollectionViewModel<SupervisedToolZoneViewModel>
    {
        static SupervisedToolZonesViewModel()
        {
            ContextMenuCreator.CreatePasteButton(UIEnvironment.GetContextMenu(typeof(SupervisedToolZonesViewModel).Name));
        }
        
        public SupervisedToolZonesViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup)
            : base(mechanicalUnitGroup)
        {
            this.Header = Headers.SupervisionHeader;
            Text = (TranslatableStrings.Instance.CAPTION_TreeNode_SafeToolZones);
            this.Image = ImageHelper.LoadWPFImage("SafeToolZone_16.png");
            this.Tag = this;
            // Capacity and first id come from the group's zone numbering range.
            Zones = new UndoableSafeFunctionSet<SupervisedToolZoneViewModel>(this, mechanicalUnitGroup.NumberingSystem.ZoneNumbering.Count,
                                                                             mechanicalUnitGroup.NumberingSystem.ZoneNumbering.Offset, true);
            // Runs after Zones is assigned because it clears that set.
            SetDefaultValues();

            InitializeConfigurationCategory(mechanicalUnitGroup, Zones);
        }

        public StopViolationViewModel ViolationFunction { get; private set; }

        public UndoableSafeFunctionSet<SupervisedToolZoneViewModel> Zones { get; private set; }

        /// <summary>
        /// Mirrors the axis range LoadConfig: a null section resets to defaults, otherwise the stop
        /// mode is replaced and the zones are rebuilt through the factory. A null Zone array yields
        /// no zones.
        /// </summary>
        internal void LoadConfig(SafeMoveConfigurations.Versions._1.ToolZone_Supervision toolZone_Supervision)
        {
            if (toolZone_Supervision == null)
            {
                SetDefaultValues();
                return;
            }

            ViolationFunction = new StopViolationViewModel(this, toolZone_Supervision.Stop);

            Zones.Clear();
            if (toolZone_Supervision.Zone != null)
            {
                foreach (SafeMoveConfigurations.Versions._1.Zone zone in toolZone_Supervision.Zone)
                {
                    Zones.Add(((MechanicalUnitGroupViewModel)MechanicalUnitGroup).SafeMoveConfigurationFactory.CreateSupervisedToolZone(zone));
                }
            }
        }

        private void SetDefaultValues()
        {
            ViolationFunction = new StopViolationViewModel(this, SafeMoveConfigurations.Versions._1.StopModeType.Protective_stop);
            // The property has a private setter, so bindings are told explicitly that a new
            // violation view model replaced the old one.
            OnPropertyChanged("ViolationFunction");
            Zones.Clear();
        }

        /// <summary>
        /// Null for an empty collection, so the section is dropped from the export. BrakeEarly is
        /// always "disabled", and Stop is the enum name of the current stop mode.
        /// </summary>
        internal SafeMoveConfigurations.Versions._1.ToolZone_Supervision GetDataModel()
        {
            if (!Zones.Any())
            {
                return null;
            }

            return new SafeMoveConfigurations.Versions._1.ToolZone_Supervision
                    { BrakeEarly = "disabled", Stop = ViolationFunction.StopMode.ToString(), Zone = Zones.Select(z => z.GetDataModel()).ToArray() };
        }
    }


    internal class SupervisedAxesRangeViewModel
        : AxesRangeViewModel
    {
        static SupervisedAxesRangeViewModel()
        {
            ContextMenuCreator.CreateCutCopyPasteButtons(UIEnvironment.GetContextMenu(typeof(SupervisedAxesRangeViewModel).Name));
        }

        /// <summary>
        /// Signal that activates this axis range supervision; it is created in the id-based
        /// constructor before any signal is restored from data.
        /// </summary>
        public ActivationSignalConnectionViewModel ActivationFunction { get; protected set; }

        public IEnumerable<int> AvailableIds
        {
            get
            {
                return Enumerable.Range(MechanicalUnitGroup.NumberingSystem.AxesRangeNumbering.Offset, MechanicalUnitGroup.NumberingSystem.AxesRangeNumbering.Count)
                                 .Where(x => !((MechanicalUnitGroupViewModel)MechanicalUnitGroup).SupervisedAxesRanges.AxesRanges.Select(axesRange => axesRange.Id).Contains(x) || x == Id);
            }
        }

        /// <summary>
        /// Text is set before the activation signal is built because base.Text is passed into its
        /// SafetyFunctionInfo. The icon is loaded per instance here, unlike the shared images of
        /// the monitored tool zone.
        /// </summary>
        public SupervisedAxesRangeViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, int id, bool allowInside = true)
            : base(mechanicalUnitGroup.SupervisedAxesRanges, mechanicalUnitGroup, id, allowInside)
        {
            UpdateText();
            base.Image = ImageHelper.LoadWPFImage("SafeAxisRange_16.png");
            ActivationFunction = new ActivationSignalConnectionViewModel(this, mechanicalUnitGroup, new SafetyFunctionInfo(SafetyFunctionType.SAR, id, base.Text), true);
        }

        /// <summary>
        /// AllowInside from the data is passed to the base constructor, so the whole range's
        /// inside/outside rule is fixed before joints are loaded.
        /// </summary>
        public SupervisedAxesRangeViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, int id, SafeMoveConfigurations.Versions._1.ToolZoneValueSet axesRange)
            : this(mechanicalUnitGroup, id, axesRange.AllowInside)
        {
            // Restores the stored input signal without recording an undo step.
            using (new SuspendUndoRedoGuard(ActivationFunction))
            {
                ActivationFunction.TrySetSignal(axesRange.Input_ID);
            }

            // With no JointRange in the data, the joints set up by the base constructor stay as
            // they are.
            if (axesRange.JointRange != null)
            {
                UpdateJoints(axesRange.JointRange.Select(r => new JointRangeViewModel(this, MechanicalUnitGroup, r)));
            }
        }

        public SupervisedAxesRangeViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, SafeMoveConfigurations.Versions._1.ToolZoneValueSet axesRange)
            : this(mechanicalUnitGroup, axesRange.ValueSetID, axesRange)
        {
            
        }

        /// <summary>
        /// Unlike the standstill version, this passes every limit and flag through to the new joint
        /// range.
        /// </summary>
        protected override SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.JointRangeViewModel CreateJoint(int jointId, double lowerLimit, double upperLimit, bool allowInside, bool isEnabled)
        {
            return new JointRangeViewModel(this, MechanicalUnitGroup, jointId, lowerLimit, upperLimit, allowInside, isEnabled);
        }

        /// <summary>
        /// Only enabled joints are exported. Each limit is converted from SI to SafeMove units
        /// using the group and the joint id, so the conversion can differ per joint. Disabled
        /// joints are omitted from JointRange, not written with empty limits.
        /// </summary>
        internal SafeMoveConfigurations.Versions._1.ToolZoneValueSet GetDataModel()
        {
            return new SafeMoveConfigurations.Versions._1.ToolZoneValueSet
                        {
                            AllowInside = AllowInside,
                            Input_ID = ActivationFunction.Signal.SignalId,
                            ValueSetID = Id,
                            JointRange =
                                JointRanges.Where(j => j.IsEnabled).Select(
                                    j =>
                                    new SafeMoveConfigurations.Versions._1.JointRange
                                        {
                                            JointID = j.JointId,
                                            LowerLimit = SafeMoveToSIUnitsConverter.ConvertSIJointValueToSafeMove(MechanicalUnitGroup, j.JointId, j.LowerLimit, true),
                                            UpperLimit = SafeMoveToSIUnitsConverter.ConvertSIJointValueToSafeMove(MechanicalUnitGroup, j.JointId, j.UpperLimit, true),
                                            AllowInside = j.AllowInside
                                        }).ToArray()
                        };
        }

        protected override void UpdateText()
        {
            // Produces the translated short axis range caption followed by the id.
            base.Text =
                TranslatableStrings.Instance.SHORT_SafeAxesRange + " " + Id;
        }

        /// <summary>
        /// Renumbering is delegated to the group's axis range set, which keeps the ids of all
        /// sibling ranges consistent.
        /// </summary>
        protected override void ChangeId(int id, int value)
        {
            ((MechanicalUnitGroupViewModel)MechanicalUnitGroup).SupervisedAxesRanges.AxesRanges.ChangeId(id, value);
        }
    }
}
