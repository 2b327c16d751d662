// Stand-in for RobotStudio's SDK: the controller registry (ControllerManager) and its controller references.
using System;
using System.Collections.Generic;
using RobotStudio.Services.RobApi;

namespace ABB.Robotics.RobotStudio.Controllers
{
    public enum ControllerType
    {
        Virtual,
        RemoteController
    }

    public class ControllerObjectReference
    {
        public ControllerObjectReference(RobControllerConnection connection, ControllerType controllerType = ControllerType.Virtual, bool isStationController = true)
        {
            RobControllerConnection = connection;
            ControllerType = controllerType;
            IsStationController = isStationController;
        }

        public Guid SystemId => Guid.Parse(RobControllerConnection.ControllerInfo.SystemId);
        public ControllerType ControllerType { get; }
        public bool IsStationController { get; }
        public RobControllerConnection RobControllerConnection { get; }
    }

    public class ControllerReferenceChangedEventArgs : EventArgs
    {
        public ControllerReferenceChangedEventArgs(ControllerObjectReference controller) { Controller = controller; }

        public ControllerObjectReference Controller { get; }
    }

    public static class ControllerManager
    {
        private static readonly List<ControllerObjectReference> references = new List<ControllerObjectReference>();

        public static event EventHandler<ControllerReferenceChangedEventArgs> ControllerAdded;
        public static event EventHandler<ControllerReferenceChangedEventArgs> ControllerRemoved;

        public static IEnumerable<ControllerObjectReference> ControllerReferences => references.ToArray();

        /// <summary>Host side: registers a controller and raises ControllerAdded.</summary>
        public static void Add(ControllerObjectReference controller)
        {
            references.Add(controller);
            ControllerAdded?.Invoke(null, new ControllerReferenceChangedEventArgs(controller));
        }

        /// <summary>Host side: unregisters a controller and raises ControllerRemoved.</summary>
        public static void Remove(ControllerObjectReference controller)
        {
            if (references.Remove(controller))
                ControllerRemoved?.Invoke(null, new ControllerReferenceChangedEventArgs(controller));
        }
    }
}
