using ABB.Robotics.RobotStudio.Stations.Forms;
using SafeMove2AddIn.GUI.ViewModels;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using System;
using System.Collections.Generic;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries
{
    /// <summary>
    /// Base class for safety geometries that are keept track of through associated view models.
    /// </summary>
    /// <seealso cref="SafetyGeometryBase" />
    internal abstract class TrackedSafetyGeometryBase : SafetyGeometryBase
    {
        /// <summary>
        /// Contains a mapping of view models to geometries
        /// </summary>
        private static Dictionary<IVisualGeometryViewModel, SafetyGeometryBase> viewModelToGeometriesDict = new Dictionary<IVisualGeometryViewModel, SafetyGeometryBase>();

        /// <summary>
        /// Occurs when a geometry is added.
        /// </summary>
        public static event EventHandler Added = (o, a) => { };
        /// <summary>
        /// Occurs when a geometry is removed.
        /// </summary>
        public static event EventHandler Removed = (o, a) => { };

        /// <summary>
        /// Tries to get the geometry for a specified view model.
        /// </summary>
        /// <typeparam name="TGeometry">The type of the geometry to get.</typeparam>
        /// <param name="viewModel">The view model.</param>
        /// <param name="geometry">When this method returns, the retrieved geometry if it exists, otherwise <c>null</c>.</param>
        /// <returns><c>true</c> if the geometry exists, otherwise <c>false</c>.</returns>
        public static bool TryGetGeometry<TGeometry>(IVisualGeometryViewModel viewModel, out TGeometry geometry) where TGeometry : SafetyGeometryBase
        {
            // A geometry that is missing or of another type leaves this at null.
            geometry = default(TGeometry);
            SafetyGeometryBase abstractGeometry;
            // An entry that exists but is not a TGeometry is reported as missing.
            if (viewModelToGeometriesDict.TryGetValue(viewModel, out abstractGeometry) && abstractGeometry is TGeometry)
            {
                geometry = abstractGeometry as TGeometry;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TrackedSafetyGeometryBase"/> class.
        /// </summary>
        /// <param name="mechanicalUnitGroup">The <see cref="MechanicalUnitGroupViewModel"/> that this geometry belongs to.</param>
        /// <param name="associatedSafetyMechanism">The safety mechanism that this geometry belongs to.</param>
        /// <param name="viewModel">The view model that this geometry should keep track of.</param>
        /// <param name="attachedToJoint">The information about to which joint the geometry is attached.</param>
        /// <param name="delayAddToTrackedDict">If <c>true</c> the geometry will be added to the tracked dictionary when
        /// the <see cref="InitializeTracking"/> method is called.</param>
        public TrackedSafetyGeometryBase(
            MechanicalUnitGroupViewModel mechanicalUnitGroup,
            MechanismViewModel associatedSafetyMechanism,
            IVisualGeometryViewModel viewModel,
            JointAttachmentInfo attachedToJoint,
            bool delayAddToTrackedDict = false)
            : base(mechanicalUnitGroup, associatedSafetyMechanism, viewModel, attachedToJoint)
        {
            // With a delayed add, the derived class must call InitializeTracking itself; until
            // then TryGetGeometry cannot find it and Dispose's removal finds nothing.
            if (!delayAddToTrackedDict)
            {
                InitializeTracking();
            }
        }

        /// <summary>
        /// Releases all resources used by this class.
        /// </summary>
        public override void Dispose()
        {
            // The entry is removed before Removed is raised, so handlers no longer find this
            // geometry through TryGetGeometry.
            viewModelToGeometriesDict.Remove(ViewModel);
            // The events start with an empty handler, so they can be raised without a null check.
            Removed(this, EventArgs.Empty);
            base.Dispose();
        }

        /// <summary>
        /// Initializes the tracking of the geometry.
        /// </summary>
        protected void InitializeTracking()
        {
            // The dictionary is static and shared by every tracked geometry, so each view model
            // can have only one; a second Add for the same view model throws ArgumentException.
            viewModelToGeometriesDict.Add(ViewModel, this);
            // Raised after registration so handlers can already look the geometry up.
            Added(this, EventArgs.Empty);
        }
    }
}
