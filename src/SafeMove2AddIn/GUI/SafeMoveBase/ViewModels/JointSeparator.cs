/*
 * Keeps a sorted list of per-mechanism joint collections in step with a set of joint items.
 * Handlers on the set's Added and Removed events send each batch through AddOrRemoveJointRange.
 * That method looks up the owning mechanism in the unit group, creates the mechanism's collection
 * when it is first needed, and files the item under rotating or linear joints. The list is
 * re-sorted whenever a mechanism entry is created, so robots come first and the rest follow by
 * name. Dispose detaches the handlers from the set.
 */
using System;
using System.Collections.Generic;
using ABB.Robotics.RobotStudio.Diagnostics;
using RobotStudio.API.Internal;
using RobotStudio.Services.RobApi;
using SafeMoveCommon;
using SafeMoveCommon.Collections;
using SafeMoveCommon.Events;
using System.Xaml;
using System.Linq;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    internal class JointSeparator<T> : IDisposable where T : class, ISafeFunctionSetItem, IJointInfo
    {
        private NotificationList<MechanismJointCollections<T>> mechanismJointCollections;
        public NotificationEnumerable<MechanismJointCollections<T>> MechanismJointCollections { get { return this.mechanismJointCollections; } }

        private SafeFunctionSet<T> jointSet;

        private MechanicalUnitGroupViewModel mechanicalUnitGroup;

        private QuantityEx rotatingQuantity;
        private QuantityEx linearQuantity;

        public JointSeparator(MechanicalUnitGroupViewModel mechanicalUnitGroup, SafeFunctionSet<T> jointSet, QuantityEx rotatingQuantity, QuantityEx linearQuantity)
        {
            this.mechanismJointCollections = new NotificationList<MechanismJointCollections<T>>(int.MaxValue, true);

            this.rotatingQuantity = rotatingQuantity;
            this.linearQuantity = linearQuantity;

            this.mechanicalUnitGroup = mechanicalUnitGroup;
            this.jointSet = jointSet;            
            this.jointSet.Added += jointSet_Added;
            this.jointSet.Removed += jointSet_Removed;
        }

        public void Dispose()
        {
            this.jointSet.Added -= jointSet_Added;
            this.jointSet.Removed -= jointSet_Removed;
        }

        void jointSet_Removed(object sender, ListEventArgs<T> e)
        {
            AddOrRemoveJointRange(e.Items, false);
        }

        void jointSet_Added(object sender, ListEventArgs<T> e)
        {
            AddOrRemoveJointRange(e.Items, true);
        }

        /// <summary>
        /// A single static comparer instance is shared by every separator of the same T, because it
        /// holds no state.
        /// </summary>
        private static readonly MechanismJointCollectionComparer mechanismJointCollectionComparer = new MechanismJointCollectionComparer();

        private class MechanismJointCollectionComparer : IComparer<MechanismJointCollections<T>>
        {
            /// <summary>
            /// A robot against an external axis is decided by the first two branches, whatever the
            /// names. For example, robot "B" against axis "A" returns -1, so the robot still sorts
            /// first.
            /// </summary>
            public int Compare(MechanismJointCollections<T> x, MechanismJointCollections<T> y)
            {
                //Sort robot before external axes, and then sort by mechanism name.

                if (x.IsRobot && !y.IsRobot)
                {
                    return -1;
                }
                else if (!x.IsRobot && y.IsRobot)
                {
                    return 1;
                }

                // Only reached when both entries are robots or both are not. String.Compare with
                // two arguments is culture-sensitive and case-sensitive.
                return String.Compare(x.MechanismName, y.MechanismName);
            }
        }

        private void AddOrRemoveJointRange(IEnumerable<T> joints, bool add)
        {
            // Null entries in an event batch are skipped silently.
            foreach (var safetyJointInfo in joints.Where(j => j != null))
            {
                MechanismViewModel mechanism;
                // A joint id that no mechanism in the group claims is logged and skipped, and the
                // rest of the batch is still processed.
                if (this.mechanicalUnitGroup.TryGetMechanism(safetyJointInfo.JointId, out mechanism))
                {
                    //Find or creat mechanism
                    var mechanismCollections = this.mechanismJointCollections.FirstOrDefault(m => m.MechanismName.Equals(mechanism.Name, StringComparison.InvariantCultureIgnoreCase));

                    // This branch runs for removals as well as additions. A removal for a
                    // mechanism with no entry yet therefore leaves an empty entry in the list.
                    if (mechanismCollections == null)
                    {
                        //Create new mechanism
                        mechanismCollections = new MechanismJointCollections<T>(mechanism.Name, mechanism.MechanismType == RobMechUnitType.Robot,
                            this.rotatingQuantity, this.linearQuantity, mechanicalUnitGroup.NumberingSystem.JointNumbering.Count, mechanicalUnitGroup.NumberingSystem.JointNumbering.Offset);

                        this.mechanismJointCollections.Add(mechanismCollections);
                        // Re-sorting after each insertion keeps the robots-first, then-by-name
                        // order for anything bound to MechanismJointCollections.
                        this.mechanismJointCollections.Sort(mechanismJointCollectionComparer);
                    }
                    
                    //Find out if the joint is a rotating or linear joint and add or remove it to the mechanism collections.
                    if (add)
                    {
                        // The mechanism decides whether the joint is rotating, and adding stores
                        // the item under its JointId key. Adding a second item with the same
                        // JointId replaces the first rather than duplicating it.
                        if (mechanism.IsRotatingJoint(safetyJointInfo.JointId))
                            mechanismCollections.RotatingJoints.Joints[safetyJointInfo.JointId] = safetyJointInfo;
                        else
                            mechanismCollections.LinearJoints.Joints[safetyJointInfo.JointId] = safetyJointInfo;
                    }
                    else
                    {
                        // Removal is by item, not by JointId, and uses the same rotating test as
                        // adding, so the item is looked for in the same collection it was filed
                        // in.
                        if (mechanism.IsRotatingJoint(safetyJointInfo.JointId))
                            mechanismCollections.RotatingJoints.Joints.Remove(safetyJointInfo);
                        else
                            mechanismCollections.LinearJoints.Joints.Remove(safetyJointInfo);
                    }
                }
                else
                {
                    ApplicationLogger.LogError("Could not find mechanism for joint range, jointId: " + safetyJointInfo.JointId);
                }
            }
        }
    }
}
