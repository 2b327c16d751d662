// Stand-in for RobotStudio's SDK: the virtual controller's connection, its identity and state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RobotStudio.Services.RobApi.FileSystem;
using RobotStudio.Services.RobApi.Retained;

namespace RobotStudio.Services.RobApi
{
    public enum RobCtrlType
    {
        VC,
        Virtual,
        Physical
    }

    public enum RobControllerState
    {
        MotorsOff,
        MotorsOn,
        SystemFailure
    }

    public class RobApiException : Exception
    {
        public RobApiException(string message) : base(message) { }
    }

    public class RobControllerInfo
    {
        public string SystemId { get; set; } = Guid.NewGuid().ToString();
        public string SystemName { get; set; } = "System1";
        public string ControllerName { get; set; } = "Controller1";
        public Version RobotWareVersion { get; set; } = new Version(6, 8);
        public RobCtrlType Type { get; set; } = RobCtrlType.VC;
    }

    /// <summary>
    /// A virtual controller. The host fills ControllerInfo, Options, State, SafetyGrant and the domains' data;
    /// the file system is the folder RootDirectory ("$NAME" and environment variable NAME map to RootDirectory/NAME).
    /// </summary>
    public class RobControllerConnection
    {
        private bool isConnected = true;

        public RobControllerConnection(string rootDirectory)
        {
            RootDirectory = rootDirectory;
            Configuration = new RobConfigurationDomain();
            EventLog = new RobEventLogDomain();
            FileTransfer = new RobFileTransfer(rootDirectory);
            Motion = new RobMotionDomain();
            Rapid = new RobRapidDomain();
            RobData = new RobDataDomain();
        }

        public event EventHandler ConnectionStateChanged;

        public string RootDirectory { get; }
        public List<string> Options { get; } = new List<string>();
        public RobControllerState State { get; set; }
        public bool SafetyGrant { get; set; } = true;

        public RobControllerInfo ControllerInfo { get; } = new RobControllerInfo();
        public RobConfigurationDomain Configuration { get; }
        public RobEventLogDomain EventLog { get; }
        public RobFileTransfer FileTransfer { get; }
        public RobMotionDomain Motion { get; }
        public RobRapidDomain Rapid { get; }
        public RobDataDomain RobData { get; }

        /// <summary>Setting it (host side) raises ConnectionStateChanged when the value changes.</summary>
        public bool IsConnected
        {
            get { return isConnected; }
            set
            {
                if (isConnected == value)
                    return;
                isConnected = value;
                ConnectionStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public Task<string> GetEnvironmentVariable(string name) => Task.FromResult(Path.Combine(RootDirectory, name));

        public Task<RobControllerState> GetControllerState() => Task.FromResult(State);

        public RobRetained GetRetained() => new RobRetained(EventLog);

        public bool HasSafetyGrant() => SafetyGrant;

        public Task<bool> IsOptionPresent(string option) => Task.FromResult(Options.Contains(option, StringComparer.OrdinalIgnoreCase));

        /// <summary>Warm start: disconnects, logs the restart message (domain 1, number 45), reconnects.</summary>
        public Task Restart()
        {
            IsConnected = false;
            EventLog.AddMessage(new RobEventLogMessage { Domain = 1, Number = 45, Type = RobEventLogMessageType.Information });
            IsConnected = true;
            return Task.CompletedTask;
        }
    }
}
