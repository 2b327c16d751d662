/*
 * Keeps a joint collection for one mechanical unit group that holds only the joints of mechanisms
 * currently marked as supervised. The constructor first builds allJoints, one item per joint ID of
 * the robot and every external axis, using the subclass's CreateJoint. It then creates an empty
 * joints set and hooks the mechanisms' PropertyChanged events, and UpdateSupervisedJoints moves
 * the cached items in and out of joints. Because items are reused from allJoints, a joint that
 * leaves supervision and comes back keeps its edited values. UpdateJoints swaps in new items for
 * IDs already shown, in both sets, so the cache and the visible set stay in step.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using ABB.Robotics.RobotStudio;
using RobotStudio.API.Internal;
using SafeMove2AddIn.GUI.ViewModels;
using SafeMoveCommon.Collections;
using SafeMoveCommon.UndoRedo;
using SafeMoveCommon;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    /// <summary>
    /// T must be a reference type that carries both a set ID (ISafeFunctionSetItem) and joint data
    /// (IJointInfo), because items are looked up and stored by Id.
    /// </summary>
    abstract class AxesViewModelBase<T> : MechanicalUnitGroupPartWpfTreeNode, ISafeFunctionSetItem, IUndoableCollectionItem where T : class, ISafeFunctionSetItem, IJointInfo
    {
        /// <summary>
        /// Decides whether the robot's supervision state adds or removes joints in
        /// UpdateSupervisedJoints and whether the robot is listened to.
        /// </summary>
        bool includeRobot;
        /// <summary>
        /// Same as includeRobot, but for every external axis in the group.
        /// </summary>
        bool includeExternalAxes;

        /// <summary>
        /// The visible subset: only joints of supervised mechanisms that the flags include.
        /// JointSeparator works over this set.
        /// </summary>
        protected SafeFunctionSet<T> joints;
        /// <summary>
        /// Cache of one item per joint ID for all mechanisms in the group, filled once in the
        /// constructor whatever the flags say. It is the source for items added back to joints.
        /// </summary>
        SafeFunctionSet<T> allJoints;

        protected JointSeparator<T> separatedJoints;

        #region Constructor

        public AxesViewModelBase(IUndoableObject undoRedoParent,
                                MechanicalUnitGroupViewModel mechanicalUnitGroup,
                                bool includeRobot,
                                bool includeExternalAxes,
                                QuantityEx rotatingQuantity,
                                QuantityEx linearQuantity)
            : base(undoRedoParent, mechanicalUnitGroup)
        {
            this.includeRobot = includeRobot;
            this.includeExternalAxes = includeExternalAxes;

            // Both sets are sized from the same joint numbering Count and Offset, so a joint ID
            // addresses the same slot in either set.
            allJoints = new SafeFunctionSet<T>(mechanicalUnitGroup.NumberingSystem.JointNumbering.Count,
                 mechanicalUnitGroup.NumberingSystem.JointNumbering.Offset);

            // Must run before UpdateSupervisedJoints below, which indexes allJoints by joint ID
            // when it adds items.
            PopulateAllJoint();

            joints = new SafeFunctionSet<T>(mechanicalUnitGroup.NumberingSystem.JointNumbering.Count,
                mechanicalUnitGroup.NumberingSystem.JointNumbering.Offset);

            // The separator gets the filtered joints set, so it sees supervision changes made
            // later on that set.
            separatedJoints = new JointSeparator<T>(MechanicalUnitGroup, joints, rotatingQuantity, linearQuantity);

            if (includeRobot)
            {
                MechanicalUnitGroup.Robot.PropertyChanged += Mechanism_PropertyChanged;
            }
            if (includeExternalAxes)
            {
                foreach (ExternalAxisViewModel mech in MechanicalUnitGroup.ExternalAxes)
                {
                    mech.PropertyChanged += Mechanism_PropertyChanged;
                }
            }

            // joints is still empty here, so this first pass fills it with the joints of the
            // supervised, included mechanisms.
            UpdateSupervisedJoints();
        }

        void Mechanism_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change of IsSupervised rebuilds the set. Any other property change of a
            // mechanism is ignored.
            if (e.PropertyName.Equals("IsSupervised"))
            {
                UpdateSupervisedJoints();
            }
        }

        #endregion

        #region Disposing

        public override void Dispose()
        {
            base.Dispose();

            // Runs whether or not the constructor subscribed; removing a handler that was never
            // added leaves a C# event unchanged.
            MechanicalUnitGroup.Robot.PropertyChanged -= Mechanism_PropertyChanged;

            foreach (ExternalAxisViewModel mech in MechanicalUnitGroup.ExternalAxes)
            {
                mech.PropertyChanged -= Mechanism_PropertyChanged;
            }

            // dispose child elements that are IDisposable
            if (joints != null)
            {
                // Joints are disposed only when their runtime type implements IDisposable. The
                // others are left alone.
                foreach (T type in joints)
                {
                    if (type is IDisposable)
                    {
                        (type as IDisposable).Dispose();
                    }
                }
            }

            if (separatedJoints != null)
            {
                separatedJoints.Dispose();
                // Setting the field to null makes a second Dispose call skip the separator.
                separatedJoints = null;
            }
        }

        #endregion

        #region Update joints

        /// <summary>
        /// Replaces items by ID, but only for IDs now in joints; a new value for an unsupervised
        /// joint is dropped and its cached item in allJoints is kept.
        /// </summary>
        protected void UpdateJoints(IEnumerable<T> newValues)
        {
            foreach (T newValue in newValues)
            {
                if (joints.Contains(newValue.Id))
                {
                    joints[newValue.Id] = newValue;
                    allJoints[newValue.Id] = newValue;
                }
            }
        }

        #endregion

        #region Populate allJoints with all possible joints

        /// <summary>
        /// Reads the robot and all external axes even when includeRobot or includeExternalAxes is
        /// false, so allJoints always covers every joint of the group.
        /// </summary>
        void PopulateAllJoint()
        {
            AddJoints(MechanicalUnitGroup.Robot.JointLimits);

            foreach (ExternalAxisViewModel mech in MechanicalUnitGroup.ExternalAxes)
            {
                AddJoints(mech.JointLimits);
            }
        }

        void AddJoints(IEnumerable<JointLimitViewModel> jointLimits)
        {
            foreach (JointLimitViewModel limit in jointLimits)
            {
                // If two limits share a joint ID, the first one read creates the item and later
                // ones are skipped.
                if (!allJoints.Contains(limit.JointId))
                {
                    // New items start with allowInside true and isEnabled false, with the bounds
                    // taken from the mechanism's joint limit.
                    allJoints.Add(CreateJoint(limit.JointId, limit.LowerBound, limit.UpperBound, true, false));
                }
            }
        }

        #endregion

        #region Update joints that are supervised on updateSupervisedJoints-event in mechanism

        /// <summary>
        /// Sorts the included mechanisms' joint limits into supervised and not supervised, removes
        /// the second group's IDs from joints, then adds the first group's cached items that are
        /// not yet present.
        /// </summary>
        void UpdateSupervisedJoints()
        {
            List<JointLimitViewModel> supervisedJointLimits = new List<JointLimitViewModel>();
            List<JointLimitViewModel> notSupervisedJointLimits = new List<JointLimitViewModel>();

            if (includeRobot)
            {
                if (MechanicalUnitGroup.Robot.IsSupervised)
                {
                    supervisedJointLimits.AddRange(MechanicalUnitGroup.Robot.JointLimits);
                }
                else
                {
                    notSupervisedJointLimits.AddRange(MechanicalUnitGroup.Robot.JointLimits);
                }
            }
            if (includeExternalAxes)
            {
                foreach (ExternalAxisViewModel mech in MechanicalUnitGroup.ExternalAxes)
                {
                    if (mech.IsSupervised)
                    {
                        supervisedJointLimits.AddRange(mech.JointLimits);
                    }
                    else
                    {
                        notSupervisedJointLimits.AddRange(mech.JointLimits);
                    }
                }
            }

            foreach (JointLimitViewModel removeLimit in notSupervisedJointLimits)
            {
                joints.Remove(removeLimit.JointId);
            }
            foreach (JointLimitViewModel addLimit in supervisedJointLimits)
            {
                // The Contains check keeps an item already shown in place, with its state, instead
                // of adding it again.
                if (!joints.Contains(addLimit.JointId))
                {
                    // Reuses the cached item from allJoints, so earlier edits to this joint
                    // reappear when its mechanism is supervised again.
                    joints.Add(allJoints[addLimit.JointId]);
                }
            }
        }

        #endregion

        #region Abstract methods

        /// <summary>
        /// Subclasses build the concrete joint item. It is called once per distinct joint ID while
        /// allJoints is filled, during the base constructor.
        /// </summary>
        protected abstract T CreateJoint(int jointId, double lowerLimit, double upperLimit, bool allowInside, bool isEnabled);

        #endregion

        #region ISafeFunctionSetItem members

        public virtual int Id { get; set; }

        #endregion

        #region IUndoable members

        /// <summary>
        /// The collection that holds this view model, kept for the undo/redo system. Nothing here
        /// reads or writes it.
        /// </summary>
        public System.Collections.Specialized.INotifyCollectionChanged ContainingCollection { get; set; }


        #endregion
    }
}
