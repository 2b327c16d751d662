/*
 * Keeps one temporary-graphics generator per safety controller SystemId and hands it out on
 * request. A generator is created when the SafetyControllerManager reports a controller added, on
 * the first request for an id, or when a controller instance is replaced. It is disposed and
 * dropped when its controller is removed or replaced. Whether the controller reference belongs to
 * a station decides the kind of generator, and at the free feature level a null entry is stored
 * instead.
 */
using System;
using System.Collections.Generic;
using ABB.Robotics.RobotStudio.Controllers;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMoveCommon.Events;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView
{
    internal sealed class TemporaryGraphicsGeneratorFactory
    {
        /// <summary>
        /// Keyed by controller SystemId; a value is null when created at the free feature level,
        /// and GetTemporaryGraphicsGenerator returns that null as is.
        /// </summary>
        private Dictionary<Guid, TemporaryGraphicsGenerator> graphicsGenerators;

        public TemporaryGraphicsGeneratorFactory()
        {
            graphicsGenerators = new Dictionary<Guid, TemporaryGraphicsGenerator>();

            // Controllers added later get their generator at once; AddController ignores ids that
            // already have an entry.
            SafetyControllerManager.Instance.Added += (o, a) =>
            {
                AddController(a.Value.SystemId);
            };

            SafetyControllerManager.Instance.Removed += Controller_Removed;

            SafetyControllerManager.Instance.NewControllerInstance += Instance_NewControllerInstance;
        }

        public TemporaryGraphicsGenerator GetTemporaryGraphicsGenerator(Guid systemId)
        {
            // Lazy creation covers controllers that existed before this factory subscribed to the
            // manager's events.
            if (!graphicsGenerators.ContainsKey(systemId))
            {
                AddController(systemId);
            }

            TemporaryGraphicsGenerator ret;
            // The id is still absent when the manager has no controller reference for it, and in
            // that case an ArgumentException follows.
            if (graphicsGenerators.TryGetValue(systemId, out ret))
            {
                return ret;
            }
            else
            {
                throw new ArgumentException("Could not find any TemporaryGraphicGenerator for the controller: " + systemId);
            }
        }

        private void Instance_NewControllerInstance(object sender, ValueEventArgs<Tuple<Guid, Guid>> e)
        {
            // Item1 is the SystemId being replaced and Item2 the one replacing it; removing first
            // disposes the old generator before the new one is built.
            var oldSystemId = e.Value.Item1;
            var newSystemId = e.Value.Item2;

            RemoveController(oldSystemId);
            AddController(newSystemId);
        }

        private void Controller_Removed(object sender, ValueEventArgs<SafetyControllerConfigurationViewModel> e)
        {
            RemoveController(e.Value.SystemId);
        }

        private void RemoveController(Guid systemId)
        {
            if (graphicsGenerators.ContainsKey(systemId))
            {
                // Null-conditional because entries created at the free feature level hold null.
                graphicsGenerators[systemId]?.Dispose();
                graphicsGenerators.Remove(systemId);
            }
        }

        private void AddController(Guid systemId)
        {
            ControllerObjectReference controllerRef;
            // Unknown SystemIds are skipped without error and get no dictionary entry.
            if (SafetyControllerManager.Instance.TryGetControllerObjectReference(systemId, out controllerRef))
            {
                AddController(controllerRef);
            }
        }

        private void AddController(ControllerObjectReference controllerRef)
        {
            TemporaryGraphicsGenerator graphicsGenerator = null;
            if (!graphicsGenerators.ContainsKey(controllerRef.SystemId))
            {
                // At the free feature level no generator is built, but the null entry is still
                // added, so the id counts as handled.
                if (ValleTia.GUISupport.AppConfiguration.FeatureLevel != ValleTia.GUISupport.FeatureLevel.Free)
                {
                    // Station controllers draw into the active station; other controllers need an
                    // open online monitor.
                    if (controllerRef.IsStationController)
                    {
                        graphicsGenerator = new StationTemporaryGraphicsGenerator(controllerRef.SystemId);
                    }
                    else
                    {
                        graphicsGenerator = new OnlineMonitorTemporaryGraphicsGenerator(controllerRef.SystemId);
                    }
                }
                graphicsGenerators.Add(controllerRef.SystemId, graphicsGenerator);
            }
        }
    }
}
