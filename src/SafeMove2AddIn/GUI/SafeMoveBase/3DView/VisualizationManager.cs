/*
 * Keeps 3D safety geometries in step with the view models of safety controllers of type
 * TController. Setup waits until ApiServices.Graphics is available: the constructor checks once
 * and otherwise waits for ActiveGraphicControlChanged. It then subscribes to the
 * SafetyControllerManager's added and removed events and registers the existing controllers. The
 * mechanical unit group list of each matching controller is watched from then on, and group
 * changes are passed to abstract methods that a subclass implements. Subclasses call
 * ViewModelAdded and ViewModelRemoved, which share a dictionary from view model to created
 * geometry and dispose a geometry when its view model is removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries;
using SafeMove2AddIn.GUI.SafeMoveBase.ModelHandling;
using SafeMove2AddIn.GUI.SafeMoveBase.Properties;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMoveCommon.Events;
using RobotStudio.API.Internal;
using SafeMoveCommon;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView
{
    internal abstract class VisualizationManager<TController>
    {
        /// <summary>
        /// Maps each view model to the geometry built for it, using the view model's own equality
        /// for keys.
        /// </summary>
        private Dictionary<object, SafetyGeometryBase> viewModelToGeometryDict;

        protected VisualizationManager()
        {
            viewModelToGeometryDict = new Dictionary<object, SafetyGeometryBase>();

            GraphicControl.ActiveGraphicControlChanged += GraphicControl_ActiveGraphicControlChanged;
            // Called directly with null arguments so that setup runs at once if graphics already
            // exist.
            GraphicControl_ActiveGraphicControlChanged(null, null);
        }
        
        void GraphicControl_ActiveGraphicControlChanged(object sender, EventArgs e)
        {
            if (ApiServices.Graphics != null)
            {
                GraphicsInitialized();

                // Unsubscribing after the first success makes GraphicsInitialized run only once
                // per instance.
                GraphicControl.ActiveGraphicControlChanged -= GraphicControl_ActiveGraphicControlChanged;
            }
        }

        private void GraphicsInitialized()
        {
            SafetyControllerManager.Instance.Added += (o, a) =>
            {
                AddController(a.Value);
            };

            SafetyControllerManager.Instance.Removed += (o, a) =>
            {
                RemoveController(a.Value);
            };

            // ToArray takes a snapshot, so the loop does not enumerate the live collection while
            // controllers are being registered.
            foreach (var controller in SafetyControllerManager.Instance.Controllers.ToArray())
            {
                AddController(controller);
            }
        }

        private void RemoveController(SafetyControllerConfigurationViewModel controller)
        {
            // Controllers whose runtime type is not assignable to TController are ignored, so each
            // subclass reacts only to its own kind of controller.
            if (typeof(TController).IsAssignableFrom(controller.GetType()))
            {
                // Handlers are detached before the existing groups are reported as removed, so no
                // further group events reach this manager.
                controller.MechanicalUnitGroups.Added -= MechanicalUnitGroups_Added;
                controller.MechanicalUnitGroups.Removed -= MechanicalUnitGroups_Removed;

                MechanicalUnitGroups_Removed(controller.MechanicalUnitGroups);
            }
        }

        private void AddController(SafetyControllerConfigurationViewModel controller)
        {
            if (typeof(TController).IsAssignableFrom(controller.GetType()))
            {
                controller.MechanicalUnitGroups.Added += MechanicalUnitGroups_Added;
                controller.MechanicalUnitGroups.Removed += MechanicalUnitGroups_Removed;

                // Groups that already exist when the controller is registered are reported through
                // the same abstract method as later additions.
                MechanicalUnitGroups_Added(controller.MechanicalUnitGroups);
            }
        }

        private void MechanicalUnitGroups_Removed(object sender, ListEventArgs<MechanicalUnitGroupViewModel> e)
        {
            MechanicalUnitGroups_Removed(e.Items);
        }

        private void MechanicalUnitGroups_Added(object sender, ListEventArgs<MechanicalUnitGroupViewModel> e)
        {
            MechanicalUnitGroups_Added(e.Items);
        }

        protected abstract void MechanicalUnitGroups_Removed(IEnumerable<MechanicalUnitGroupViewModel> items);
        protected abstract void MechanicalUnitGroups_Added(IEnumerable<MechanicalUnitGroupViewModel> items);
        
        protected void ViewModelAdded<T>(IEnumerable<T> viewModels, Func<T, SafetyGeometryBase> geometryCreationFunction)
        {
            // Null view models are skipped, and the creation function runs once for each remaining
            // item.
            foreach (var viewModel in viewModels.Where(v => v != null))
            {
                var graphic = geometryCreationFunction.Invoke(viewModel);
                // Dictionary.Add throws if the same view model is added again without being
                // removed first.
                viewModelToGeometryDict.Add(viewModel, graphic);
            }
        }

        protected void ViewModelRemoved<T>(IEnumerable<T> viewModels)
        {
            foreach (var viewModel in viewModels.Where(v => v != null))
            {
                SafetyGeometryBase geometry;
                // View models that were never added are ignored; a found one is removed from the
                // map before its geometry is disposed.
                if (viewModelToGeometryDict.TryGetValue(viewModel, out geometry))
                {
                    viewModelToGeometryDict.Remove(viewModel);
                    geometry.Dispose();
                }
            }
        }
        
    }
}
