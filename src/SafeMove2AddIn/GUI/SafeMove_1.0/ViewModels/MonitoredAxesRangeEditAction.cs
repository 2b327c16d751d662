/*
 * Turns a data model object into a new view model for one of a mechanical unit group's safety
 * collections: axis ranges, tool zones and tools. Each edit action passes the data model types it
 * accepts to SafeFunctionEditActionBase. It also tells the base how to reach a child's container
 * and the limited collection inside it, how to build a new view model and how to get a child's
 * data model back. The monitored and supervised variants accept both their own data type and the
 * other variant's type, copying the other type field by field. Creation first reserves a free id
 * in the target collection and returns null when no id is free or the object has no accepted type.
 */
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.Interfaces;
using SafeMove2AddIn.GUI.Translation;
using SafeMoveCommon;
using SafeMoveCommon.Collections;
using System;
using SafeMoveConfigurations.Versions._1;
using System.Linq;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels
{
    internal class MonitoredAxesRangeEditAction : SafeFunctionEditActionBase<MonitoredAxesRangesViewModel, MonitoredAxesRangeViewModel>
    {
        /// <summary>
        /// Accepts both value set types, so a supervised range (ToolZoneValueSet) can become a
        /// monitored range (MValueSet) as well as a monitored range itself.
        /// </summary>
        public MonitoredAxesRangeEditAction()
            : base(typeof(ToolZoneValueSet), typeof(MValueSet))
        {

        }

        protected override ILimitedCollection<MonitoredAxesRangeViewModel> GetCollection(MonitoredAxesRangesViewModel collection)
        {
            return collection.AxesRanges;
        }
        protected override MonitoredAxesRangesViewModel GetCollectionContainer(MonitoredAxesRangeViewModel child)
        {
            // Casts the child's group to the MechanicalUnitGroupViewModel of this namespace to
            // reach MonitoredAxesRanges; a group of any other type throws InvalidCastException
            // here.
            return ((MechanicalUnitGroupViewModel)child.MechanicalUnitGroup).MonitoredAxesRanges;
        }

        /// <summary>
        /// Returns null in three cases: the collection has no free id, the object is neither
        /// accepted type, or the factory returns null; otherwise the factory builds the view model
        /// under new_id.
        /// </summary>
        protected override MonitoredAxesRangeViewModel CreateViewModel(MonitoredAxesRangesViewModel targetCollection, ILimitedCollection<MonitoredAxesRangeViewModel> collection, object dataModel)
        {
            int new_id;
            // The id is reserved before the type check, so a full collection rejects any input,
            // including input of an accepted type.
            if (!targetCollection.AxesRanges.TryGetAvailableId(out new_id))
            {
                return null;
            }

            MValueSet mValueSet = dataModel as MValueSet;
            if (mValueSet != null)
            {
                // An MValueSet goes to the factory as it is, with new_id passed separately rather
                // than written into its ValueSetID.
                return ((ConfigurationFactory)targetCollection.MechanicalUnitGroup.ConfigurationFactory).CreateMonitoredAxesRange(new_id, mValueSet);
            }

            ToolZoneValueSet valueSet = dataModel as ToolZoneValueSet;
            if (valueSet != null)
            {
                // Converts the supervised form into a monitored one: Output_ID is fixed at 1,
                // ValueSetID takes new_id, and each JointRange becomes one MJointRange with the
                // same joint, limits and AllowInside, so three ranges give three entries.
                mValueSet = new MValueSet()
                {
                    AllowInside = valueSet.AllowInside,
                    Output_ID = 1,
                    ValueSetID = new_id,
                    MJointRange = valueSet.JointRange.Select(r => new MJointRange()
                    {
                        AllowInside = r.AllowInside,
                        JointID = r.JointID,
                        LowerLimit = r.LowerLimit,
                        UpperLimit = r.UpperLimit,
                    }).ToArray()
                };
                return ((ConfigurationFactory)targetCollection.MechanicalUnitGroup.ConfigurationFactory).CreateMonitoredAxesRange(new_id, mValueSet);
            }

            // Any other object, including null, yields no view model.
            return null;
        }

        protected override object GetDataModel(MonitoredAxesRangeViewModel child)
        {
            return child.GetDataModel();
        }
    }

    /// <summary>
    /// Mirror of the monitored range action, except that ToolZoneValueSet is the native type and
    /// MValueSet is the one converted.
    /// </summary>
    internal class SupervisedAxesRangeEditAction : SafeFunctionEditActionBase<SupervisedAxesRangesViewModel, SupervisedAxesRangeViewModel>
    {
        public SupervisedAxesRangeEditAction()
            : base(typeof(ToolZoneValueSet), typeof(MValueSet))
        {

        }

        protected override ILimitedCollection<SupervisedAxesRangeViewModel> GetCollection(SupervisedAxesRangesViewModel collection)
        {
            return collection.AxesRanges;
        }
        protected override SupervisedAxesRangesViewModel GetCollectionContainer(SupervisedAxesRangeViewModel child)
        {
            return ((MechanicalUnitGroupViewModel)child.MechanicalUnitGroup).SupervisedAxesRanges;
        }

        protected override SupervisedAxesRangeViewModel CreateViewModel(SupervisedAxesRangesViewModel targetCollection, ILimitedCollection<SupervisedAxesRangeViewModel> collection, object dataModel)
        {
            int new_id;
            if (!targetCollection.AxesRanges.TryGetAvailableId(out new_id))
            {
                return null;
            }
            ToolZoneValueSet valueSet = dataModel as ToolZoneValueSet;
            if (valueSet != null)
            {
                // A ToolZoneValueSet is passed to CreateSupervisedAxesRange unchanged, with new_id
                // given separately.
                return ((ConfigurationFactory)targetCollection.MechanicalUnitGroup.ConfigurationFactory).CreateSupervisedAxesRange(new_id, valueSet);
            }

            MValueSet mValueSet = dataModel as MValueSet;
            if (mValueSet != null)
            {
                // Reverse conversion: Input_ID is set to 1 in place of Output_ID, ValueSetID takes
                // new_id, and each MJointRange is copied into a JointRange.
                valueSet = new ToolZoneValueSet()
                {
                    AllowInside = mValueSet.AllowInside,
                    Input_ID = 1,
                    ValueSetID = new_id,
                    JointRange = mValueSet.MJointRange.Select(r => new JointRange()
                    {
                        AllowInside = r.AllowInside,
                        JointID = r.JointID,
                        LowerLimit = r.LowerLimit,
                        UpperLimit = r.UpperLimit,
                    }).ToArray()
                };
                return ((ConfigurationFactory)targetCollection.MechanicalUnitGroup.ConfigurationFactory).CreateSupervisedAxesRange(new_id, valueSet);
            }
            return null;
        }

        protected override object GetDataModel(SupervisedAxesRangeViewModel child)
        {
            return child.GetDataModel();
        }
    }

    /// <summary>
    /// Tool zone version of the monitored action, accepting both Zone and MZone.
    /// </summary>
    internal class MonitoredToolZonesEditAction : SafeFunctionEditActionBase<MonitoredToolZonesViewModel, MonitoredToolZoneViewModel>
    {
        public MonitoredToolZonesEditAction()
            : base(typeof(Zone), typeof(MZone))
        {

        }

        protected override ILimitedCollection<MonitoredToolZoneViewModel> GetCollection(MonitoredToolZonesViewModel collection)
        {
            return collection.Zones;
        }
        protected override MonitoredToolZonesViewModel GetCollectionContainer(MonitoredToolZoneViewModel child)
        {
            return ((MechanicalUnitGroupViewModel)child.MechanicalUnitGroup).MonitoredToolZones;
        }

        protected override MonitoredToolZoneViewModel CreateViewModel(MonitoredToolZonesViewModel targetCollection, ILimitedCollection<MonitoredToolZoneViewModel> collection, object dataModel)
        {
            int new_id;
            if (!targetCollection.Zones.TryGetAvailableId(out new_id))
            {
                return null;
            }

            MZone mZone = dataModel as MZone;
            if (mZone != null)
            {
                return ((ConfigurationFactory)targetCollection.MechanicalUnitGroup.ConfigurationFactory).CreateMonitoredToolZone(new_id, mZone);
            }
            Zone zone = dataModel as Zone;
            if (zone != null)
            {
                // Copies a supervised Zone into an MZone. MinSpeed is 0 and MinSpeedSpecified is
                // false, Output_ID is 1 and ZoneID is new_id. Each Pos entry becomes an MZonePos
                // and each Range entry an MRange, in order.
                mZone = new MZone()
                {
                    AllowInside = zone.AllowInside,
                    IncludeElbow = zone.IncludeElbow,
                    MaxSpeed = zone.MaxSpeed,
                    MDimension_Z = new MDimension_Z()
                    {
                        Pos_Z_lower = zone.Dimension_Z.Pos_Z_lower,
                        Pos_Z_upper = zone.Dimension_Z.Pos_Z_upper,
                    },
                    MinSpeed = 0,
                    MinSpeedSpecified = false,
                    MPos = zone.Pos.Select(p => new MZonePos()
                    {
                        PosID = p.PosID,
                        Pos_X = p.Pos_X,
                        Pos_Y = p.Pos_Y,
                    }).ToArray(),
                    MRange = zone.Range.Select(mr => new MRange()
                    {
                        JointID = mr.JointID,
                        LowerLimit = mr.LowerLimit,
                        UpperLimit = mr.UpperLimit,
                    }).ToArray(),
                    VertexCount = zone.VertexCount,
                    Output_ID = 1,
                    ZoneID = new_id,
                    MToolOrient = null
                };
                // Tool orientation is optional; it is copied only when present, with Vect_X and
                // Vect_Z mapped to MVect_X and MVect_Z, and otherwise MToolOrient stays null.
                if (zone.ToolOrient != null)
                {
                    mZone.MToolOrient = new MToolOrient()
                    {
                        Tol_X = zone.ToolOrient.Tol_X,
                        Tol_Z = zone.ToolOrient.Tol_Z,
                        MVect_X = zone.ToolOrient.Vect_X,
                        MVect_Z = zone.ToolOrient.Vect_Z,
                    };
                }
                return ((ConfigurationFactory)targetCollection.MechanicalUnitGroup.ConfigurationFactory).CreateMonitoredToolZone(new_id, mZone);
            }
            return null;
        }

        protected override object GetDataModel(MonitoredToolZoneViewModel child)
        {
            return child.GetDataModel();
        }
    }

    /// <summary>
    /// Tool zone version of the supervised action: Zone is native and MZone is converted.
    /// </summary>
    internal class SupervisedToolZonesEditAction : SafeFunctionEditActionBase<SupervisedToolZonesViewModel, SupervisedToolZoneViewModel>
    {
        public SupervisedToolZonesEditAction()
            : base(typeof(Zone), typeof(MZone))
        {

        }

        protected override ILimitedCollection<SupervisedToolZoneViewModel> GetCollection(SupervisedToolZonesViewModel collection)
        {
            return collection.Zones;
        }
        protected override SupervisedToolZonesViewModel GetCollectionContainer(SupervisedToolZoneViewModel child)
        {
            return ((MechanicalUnitGroupViewModel)child.MechanicalUnitGroup).SupervisedToolZones;
        }

        protected override SupervisedToolZoneViewModel CreateViewModel(SupervisedToolZonesViewModel targetCollection, ILimitedCollection<SupervisedToolZoneViewModel> collection, object dataModel)
        {
            int new_id;
            if (!targetCollection.Zones.TryGetAvailableId(out new_id))
            {
                return null;
            }

            Zone zone = dataModel as Zone;
            if (zone != null)
            {
                return ((ConfigurationFactory)targetCollection.MechanicalUnitGroup.ConfigurationFactory).CreateSupervisedToolZone(new_id, zone);
            }
            MZone mZone = dataModel as MZone;
            if (mZone != null)
            {
                // Builds a Zone from an MZone. Input_ID is 1, ZoneID is new_id, Stop is null, and
                // MinSpeed has no counterpart here. ToolOrient starts null and is filled below
                // only when the source has one.
                zone = new Zone()
                {
                    AllowInside = mZone.AllowInside,
                    Dimension_Z = new Dimension_Z()
                    {
                        Pos_Z_lower = mZone.MDimension_Z.Pos_Z_lower,
                        Pos_Z_upper = mZone.MDimension_Z.Pos_Z_upper,
                    },
                    IncludeElbow = mZone.IncludeElbow,
                    Input_ID = 1,
                    MaxSpeed = mZone.MaxSpeed,
                    Pos = mZone.MPos.Select(p => new ZonePos()
                    {
                        PosID = p.PosID,
                        Pos_X = p.Pos_X,
                        Pos_Y = p.Pos_Y,
                    }).ToArray(),
                    Range = mZone.MRange.Select(mr => new Range()
                    {
                        JointID = mr.JointID,
                        LowerLimit = mr.LowerLimit,
                        UpperLimit = mr.UpperLimit,
                    }).ToArray(),
                    ToolOrient = null,
                    VertexCount = mZone.VertexCount,
                    Stop = null,
                    ZoneID = new_id,
                };
                if (mZone.MToolOrient != null)
                {
                    zone.ToolOrient = new ToolOrient()
                    {
                        Tol_X = mZone.MToolOrient.Tol_X,
                        Tol_Z = mZone.MToolOrient.Tol_Z,
                        Vect_X = mZone.MToolOrient.MVect_X,
                        Vect_Z = mZone.MToolOrient.MVect_Z,
                    };
                }
                return ((ConfigurationFactory)targetCollection.MechanicalUnitGroup.ConfigurationFactory).CreateSupervisedToolZone(new_id, zone);
            }

            return null;
        }

        protected override object GetDataModel(SupervisedToolZoneViewModel child)
        {
            return child.GetDataModel();
        }
    }

    /// <summary>
    /// Accepts only Flange_Super_Pose, so anything else is rejected by CreateViewModel.
    /// </summary>
    internal class ToolsEditAction : SafeFunctionEditActionBase<ToolChangeViewModel, SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.ToolViewModel>
    {
        public ToolsEditAction()
            : base(typeof(Flange_Super_Pose))
        {
        }

        protected override ILimitedCollection<SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.ToolViewModel> GetCollection(ToolChangeViewModel collection)
        {
            // The collection is reached through the group's Tools rather than through the
            // ToolChangeViewModel passed in.
            return ((MechanicalUnitGroupViewModel)collection.MechanicalUnitGroup).Tools.Items;
        }

        protected override ToolChangeViewModel GetCollectionContainer(SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.ToolViewModel child)
        {
            // The group's Tools is cast to ToolChangeViewModel; a Tools object of another type
            // throws InvalidCastException.
            return (ToolChangeViewModel)((MechanicalUnitGroupViewModel)child.MechanicalUnitGroup).Tools;
        }

        protected override SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.ToolViewModel CreateViewModel(ToolChangeViewModel targetCollection, ILimitedCollection<SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.ToolViewModel> collection, object d)
        {
            // The tool-change limit is checked first, then the type, and only then is an id
            // reserved.
            if (!targetCollection.CanAddTool())
            {
                return null;
            }
            Flange_Super_Pose pose = d as Flange_Super_Pose;
            if (pose == null)
            {
                return null;
            }
            int new_id;
            // The free id comes from the group's Tools.Items, the same list that GetCollection
            // returns.
            if (targetCollection.MechanicalUnitGroup.Tools.Items.TryGetAvailableId(out new_id))
            {
                return ((ConfigurationFactory)targetCollection.MechanicalUnitGroup.ConfigurationFactory).CreateTool(new_id, pose);
            }
            else
            {
                return null;
            }
        }

        protected override object GetDataModel(SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.ToolViewModel child)
        {
            // The child is cast to ToolViewModel to reach GetDataModel, which the signature's
            // fully qualified type does not expose here.
            return ((ToolViewModel)child).GetDataModel();
        }
    }
}
