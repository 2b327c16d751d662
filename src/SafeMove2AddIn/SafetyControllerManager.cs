/*
 * Keeps one shared list of view models for connected robot controllers that have a SafeMove option
 * of an active version, and keeps it in step with RobotStudio's controller and connection events.
 * Controllers are added when RobotStudio reports a new controller or when ActivateSafeMoveVersion
 * rescans. Each add hooks the connection's state event, checks the connection and controller
 * state, probes options to find the version, loads the view model, and raises Added. Removals take
 * the opposite path: unhook, take out of the list, raise Removed, dispose. Only the controllers
 * list is guarded by the lock; the sets and dictionary are used without it.
 */
using ABB.Robotics.Controllers;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Diagnostics;
using RobotStudio.Services.RobApi;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMoveCommon.Events;
using SafeMoveCommon.Extensions;
using SafeMoveConfigurations.Versions._1;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SafeMove2AddIn
{
    internal class SafetyControllerManager
    {
        /// <summary>
        /// Created once by the static constructor; the private constructor keeps other code from
        /// making more.
        /// </summary>
        public static SafetyControllerManager Instance { get; private set; }

        /// <summary>
        /// Protects only the controllers list.
        /// </summary>
        private ReaderWriterLockSlim controllersLock;
        private List<SafetyControllerConfigurationViewModel> controllers;
        /// <summary>
        /// System ids last seen as not connected; when one of these reconnects, the state handler
        /// either restarts its view model or retries the add.
        /// </summary>
        private HashSet<Guid> disconnectedControllers;
        /// <summary>
        /// Versions for which view models are built; AddSafetyController skips any controller whose
        /// detected version is missing here.
        /// </summary>
        private HashSet<SafeMoveControllerVersion> activeSafeMoveVersions;
        /// <summary>
        /// Detected version per system id, recorded even when that version is not active, so the
        /// presence queries also report controllers that have no view model.
        /// </summary>
        private Dictionary<Guid, SafeMoveControllerVersion> controllersWithSafeMoveInRS;

        public IEnumerable<SafetyControllerConfigurationViewModel> Controllers
        {
            get
            {
                // Returns an array copied under the read lock, so callers can enumerate it while
                // adds or removes happen.
                return controllersLock.PerformFunctionWithReadLock(() => controllers.ToArray());
            }
        }

        public bool AnySafetyControllerPresentInRS
        {
            get { return controllersWithSafeMoveInRS.Any(); }
        }

        #region Events
        public event EventHandler<ValueEventArgs<SafetyControllerConfigurationViewModel>> Added = delegate { };

        public event EventHandler<ValueEventArgs<SafetyControllerConfigurationViewModel>> Removed = delegate { };

        public event EventHandler<ValueEventArgs<Tuple<Guid, Guid>>> NewControllerInstance = delegate { };
        #endregion

        static SafetyControllerManager()
        {
            Instance = new SafetyControllerManager();
        }

        private SafetyControllerManager()
        {
            controllersLock = new ReaderWriterLockSlim();
            controllersWithSafeMoveInRS = new Dictionary<Guid, SafeMoveControllerVersion>();

            activeSafeMoveVersions = new HashSet<SafeMoveControllerVersion>();
            controllers = new List<SafetyControllerConfigurationViewModel>();
            disconnectedControllers = new HashSet<Guid>();

            ControllerManager.ControllerAdded += ControllerManager_ControllerAdded;
            ControllerManager.ControllerRemoved += ControllerManager_ControllerRemoved;
        }

        public bool TryGetController<TController>(Guid systemId, out TController controller)
         where TController : SafetyControllerConfigurationViewModel
        {
            // Filters by system id under the read lock; the as cast gives null when the match is
            // not a TController, so the method returns false instead of throwing.
            controller = controllersLock.PerformFunctionWithReadLock(() => controllers.Where(c => c.SystemId == systemId).FirstOrDefault()) as TController;
            return controller != null;
        }

        public bool TryGetControllerObjectReference(Guid systemId, out ControllerObjectReference reference)
        {
            var existingReference = ControllerManager.ControllerReferences.FirstOrDefault(p => p.SystemId == systemId);
            if (existingReference != null)
            {
                reference = existingReference;
                return true;
            }
            else
            {
                reference = null;
                return false;
            }
        }

        public bool TryGetRobControllerConnection(Guid systemId, out RobControllerConnection connection)
        {
            connection = null;
            ControllerObjectReference reference;
            if (TryGetControllerObjectReference(systemId, out reference))
            {
                // A reference can exist without a connection, in which case this still returns
                // false.
                connection = reference.RobControllerConnection;
            }
            return connection != null;
        }

        public bool IsRC(SafetyControllerConfigurationViewModel safetyController)
        {
            ControllerObjectReference restController;
            // Unknown system ids give false; otherwise true only when the reference is not a
            // station controller.
            return TryGetControllerObjectReference(safetyController.SystemId, out restController) && restController.IsStationController == false;
        }

        public void ActivateSafeMoveVersion(SafeMoveControllerVersion safetyControllerVersion)
        {
            // HashSet.Add ignores a repeat version, but the rescan below runs on every call;
            // AddSafetyController returns early for system ids that already have a view model.
            activeSafeMoveVersions.Add(safetyControllerVersion);

            foreach (var c in ControllerManager.ControllerReferences)
            {
                // The tasks are not awaited, so new view models arrive later through Added;
                // exceptions are logged inside AddSafetyController.
                _ = AddSafetyController(c);
            }
        }

        public void DeactivateSafeMoveVersion(SafeMoveControllerVersion safetyControllerVersion)
        {
            if (activeSafeMoveVersions.Remove(safetyControllerVersion))
            {
                // Only Version_1 maps to a view-model type; for any other version sccType is null,
                // no GetType() result equals it, and nothing is removed.
                var sccType = safetyControllerVersion == SafeMoveControllerVersion.Version_1 ? typeof(GUI.SafeMove_1.SafetyControllerConfigurationViewModel) : null;

                // Iterating a copied array lets RemoveSafetyController take the write lock without
                // running inside this read lock.
                foreach (var c in controllersLock.PerformFunctionWithReadLock(() => controllers.Where(c => c.GetType() == sccType).ToArray()))
                {
                    RemoveSafetyController(c);
                }
            }
        }

        public bool IsControllerWithSafeMoveVersionPresent(SafeMoveControllerVersion version)
        {
            return controllersWithSafeMoveInRS.Any(a => a.Value == version);
        }

        private void ControllerManager_ControllerRemoved(object sender, ControllerReferenceChangedEventArgs e)
        {
            RemoveSafetyController(e.Controller);
        }

        private async void ControllerManager_ControllerAdded(object sender, ControllerReferenceChangedEventArgs e)
        {
            await AddSafetyController(e.Controller);
        }

        private void RemoveSafetyController(ControllerObjectReference controllerObjectReference)
        {
            // Forgetting the detected version first keeps the presence queries correct even when
            // no view model existed for this controller.
            controllersWithSafeMoveInRS.Remove(controllerObjectReference.SystemId);
            if (controllerObjectReference.RobControllerConnection != null)
            {
                controllerObjectReference.RobControllerConnection.ConnectionStateChanged -= RobControllerConnection_ConnectionStateChanged;
            }

            SafetyControllerConfigurationViewModel existingController;
            if (TryGetController(controllerObjectReference.SystemId, out existingController))
            {
                RemoveSafetyController(existingController);
                // The selection is cleared whenever a view model is removed this way, whether or
                // not it was the selected object.
                SafeMoveSelection.ClearSelection();
            }
        }

        private void RemoveSafetyController(SafetyControllerConfigurationViewModel controller)
        {
            // Accepts null so callers can pass a failed lookup result straight through.
            if (controller == null)
            {
                return;
            }

            // Removed from the list before Removed is raised and before Dispose, so handlers see
            // the list without it but still get an undisposed object.
            controllersLock.PerformActionWithWriteLock(() => controllers.Remove(controller));

            Removed(this, new ValueEventArgs<SafetyControllerConfigurationViewModel>(controller));

            controller.Dispose();
        }

        private async Task<SafeMoveControllerVersion> GetControllerSafeMoveVersion(RobControllerConnection connection)
        {
            if (connection == null)
            {
                return SafeMoveControllerVersion.NotSafeMove;
            }

            try
            {
                // Without the PSC option, or after any exception during the probes, the result is
                // NotSafeMove.
                var hasPSC = await connection.IsOptionPresent("PSC");
                if (hasPSC)
                {
                    var isVersion1Controller = await IsSafeMove1Controller(connection);

                    if (isVersion1Controller)
                    {
                        return SafeMoveControllerVersion.Version_1;
                    }
                }
            }
            catch (Exception e)
            {
                ApplicationLogger.LogException(e);
            }

            return SafeMoveControllerVersion.NotSafeMove;
        }

        private async Task<bool> IsSafeMoveProSafetyController(RobControllerConnection connection)
        {
            return await connection.IsOptionPresent("SAFEMOVEPRO");
        }

        private async Task<bool> IsSafeMoveBasicSafetyController(RobControllerConnection connection)
        {
            return await connection.IsOptionPresent("SAFEMOVEBASIC");
        }

        private async Task AddSafetyController(ControllerObjectReference controllerObjectReference)
        {
            if (controllerObjectReference == null || controllerObjectReference.RobControllerConnection == null)
            {
                return;
            }

            try
            {
                // Removing before adding leaves exactly one handler even when the same controller
                // is added again by rescans or reconnects.
                controllerObjectReference.RobControllerConnection.ConnectionStateChanged -= RobControllerConnection_ConnectionStateChanged;
                controllerObjectReference.RobControllerConnection.ConnectionStateChanged += RobControllerConnection_ConnectionStateChanged;

                if (!controllerObjectReference.RobControllerConnection.IsConnected)
                {
                    // Remembered so the connection handler retries the add once this controller
                    // connects.
                    disconnectedControllers.Add(controllerObjectReference.SystemId);
                    return;
                }

                var controllerState = await controllerObjectReference.RobControllerConnection.GetControllerState();
                if (controllerState == RobControllerState.SystemFailure)
                {
                    return;
                }

                var safetyControllerVersion = await GetControllerSafeMoveVersion(controllerObjectReference.RobControllerConnection);

                if (safetyControllerVersion != SafeMoveControllerVersion.NotSafeMove)
                {
                    // Recorded before the active-version check, so controllers of inactive
                    // versions still count as present.
                    controllersWithSafeMoveInRS[controllerObjectReference.SystemId] = safetyControllerVersion;
                }

                if (safetyControllerVersion == SafeMoveControllerVersion.NotSafeMove || !activeSafeMoveVersions.Contains(safetyControllerVersion))
                {
                    return;
                }

                if (TryGetController(controllerObjectReference.SystemId, out SafetyControllerConfigurationViewModel existingController))
                {
                    return;
                }

                SafetyControllerConfigurationViewModel newController = null;
                switch (safetyControllerVersion)
                {
                    case SafeMoveControllerVersion.Version_1:
                        // Only Version_1 has a case; any other version leaves newController null
                        // and nothing is added.
                        newController = await GUI.SafeMove_1.SafetyControllerConfigurationViewModel.LoadOrCreateConfiguration(controllerObjectReference);
                        break;
                }

                if (newController != null)
                {
                    controllersLock.PerformActionWithWriteLock(() => controllers.Add(newController));
                    Added(this, new ValueEventArgs<SafetyControllerConfigurationViewModel>(newController));

                    // The connection can drop while the configuration loads; marking it here makes
                    // a later reconnect call ControllerRestarted.
                    if (!controllerObjectReference.RobControllerConnection.IsConnected)
                    {
                        disconnectedControllers.Add(controllerObjectReference.SystemId);
                        newController.IsControllerConnected = false;
                    }
                }
            }
            catch (Exception e)
            {
                ApplicationLogger.LogException(e);
            }
        }

        private async Task<bool> IsSafeMove1Controller(RobControllerConnection connection)
        {
            // The || operator stops at the first option found, so the remaining options are not
            // queried.
            return await connection.IsOptionPresent(SafetyControllerOption.SafeMoveSupervise100.ToString()) ||
                   await connection.IsOptionPresent(SafetyControllerOption.SafeMoveSMAXApp100.ToString()) ||
                   await connection.IsOptionPresent(SafetyControllerOption.SafeMoveModernized100.ToString()) ||
                   await connection.IsOptionPresent(SafetyControllerOption.SafeMoveSBOTApp100.ToString());
        }

        private async void RobControllerConnection_ConnectionStateChanged(object sender, EventArgs e)
        {
            var connection = (RobControllerConnection)sender;
            // The system id string is parsed so it can be compared with the Guid keys used
            // everywhere else.
            var systemId = Guid.Parse(connection.ControllerInfo.SystemId);

            // Find the assosiated controller
            TryGetController(systemId, out SafetyControllerConfigurationViewModel controllerViewModel);

            // A connect event only acts for ids marked disconnected; an id that is already
            // connected, and not in the set, changes nothing.
            if (connection.IsConnected && disconnectedControllers.Contains(systemId))
            {
                disconnectedControllers.Remove(systemId);

                if (controllerViewModel != null)
                {
                    controllerViewModel.IsControllerConnected = true;

                    await controllerViewModel.ControllerRestarted(systemId, connection.ControllerInfo.SystemName, connection.ControllerInfo.ControllerName);
                }
                else
                {
                    // No view model exists yet, for example when the first add found the
                    // controller offline, so the whole add is retried with the current reference.
                    await AddSafetyController(ControllerManager.ControllerReferences.FirstOrDefault(c => c.SystemId == systemId));
                }
            }
            else if (!connection.IsConnected)
            {
                disconnectedControllers.Add(systemId);

                if (controllerViewModel != null)
                {
                    controllerViewModel.IsControllerConnected = false;
                }
            }
        }

        /// <summary>
        /// GetControllerSafeMoveVersion returns only Version_1 or NotSafeMove.
        /// </summary>
        public enum SafeMoveControllerVersion
        {
            Version_1,
            Version_2,
            Inactive,
            NotSafeMove
        };
    }
}
