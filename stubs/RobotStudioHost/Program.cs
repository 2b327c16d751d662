// Stand-in for RobotStudio: starts the add-in as RobotStudio does.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ValleTia.OnlineMonitor;
using RobotStudio.Services.RobApi;

namespace RobotStudioHost
{
    internal static class Program
    {
        /// <summary>Host commands the add-in looks up with CommandBarButton.FromID.</summary>
        private static readonly string[] HostCommands = { "VisualSafeMove", "OnlineMonitor", "EditCut", "EditCopy", "EditPaste", "EditDelete" };

        [STAThread]
        private static int Main(string[] args)
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;

            // The UI thread: async continuations come back here and run while the host pumps messages.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            SynchronizationContext.SetSynchronizationContext(new UIThreadContext());
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += (sender, e) => Print(e.Exception);

            // 1. The station, its 3D view and its virtual SafeMove controller with the robot ROB_1 in task T_ROB1.
            var connection = CreateController(Path.Combine(baseDirectory, "Controller"));
            var controller = new RsIrc5Controller(connection.ControllerInfo.SystemId);
            controller.Started += (o, e) => connection.Restart();
            var robot = CreateRobot();
            controller.AddMechanicalUnit("ROB_1", robot);
            var station = new Station();
            station.AddGraphicComponent(robot);
            station.Irc5Controllers.Add(controller);
            station.ActiveTask = controller.AddTask(robot);
            Station.ActiveStation = station;
            GraphicControl.ActiveGraphicControl = new GraphicControl();

            // 2. The host's own commands and windows; the Online Monitor shows the controller's robot.
            foreach (string id in HostCommands)
                new CommandBarButton(id, id);
            CommandBarButton.FromID("OnlineMonitor").ExecuteCommand += (o, e) =>
            {
                var onlineMonitor = new OnlineMonitorCtrl(Guid.Parse(connection.ControllerInfo.SystemId), new GraphicControl(),
                    new System.Collections.Generic.Dictionary<string, Mechanism> { { "ROB_1", robot } });
                UIEnvironment.Windows.Add(new ToolWindow("OnlineMonitor") { Caption = "Online Monitor", Control = onlineMonitor });
                onlineMonitor.CreateControl();
            };
            UIEnvironment.Windows.Add(new ToolWindow("Output") { Caption = "Output" });
            UIEnvironment.RibbonTabs.Add(new RibbonTab("Controller", "Controller"));

            // 3. Load the add-in and call its entry point.
            string addinPath = Path.Combine(baseDirectory, "SafeMove2AddIn.dll");
            MethodInfo addinMain = !File.Exists(addinPath) ? null : Assembly.LoadFrom(addinPath)
                .GetType("SafeMove2AddIn.AddinMainClass")?.GetMethod("AddinMain", BindingFlags.Public | BindingFlags.Static);
            if (addinMain == null)
            {
                Console.WriteLine("Add-in entry point SafeMove2AddIn.AddinMainClass.AddinMain() not found.");
                return 1;
            }
            Run(() => addinMain.Invoke(null, null));

            // 4. The controller appears in RobotStudio.
            Run(() => ControllerManager.Add(new ControllerObjectReference(connection)));

            // 5. The commands given on the command line.
            foreach (string id in args)
            {
                Run(() =>
                {
                    var button = CommandBarButton.FromID(id);
                    if (button == null)
                        Console.WriteLine($"Command '{id}' not found.");
                    else
                        button.Execute();
                });
            }

            // 6. The Output window (the Logger has written each message to the console as it came).
            Console.WriteLine($"Output window: {Logger.Messages.Count} message(s).");
            return 0;
        }

        /// <summary>A virtual controller with its data from the folder (its file system root; CFG values in cfg.txt).</summary>
        private static RobControllerConnection CreateController(string folder)
        {
            var connection = new RobControllerConnection(folder);
            connection.ControllerInfo.SystemName = "SafeMoveSystem";
            connection.ControllerInfo.ControllerName = "Controller1";
            connection.ControllerInfo.SystemId = "5a1d7c2e-0b3f-4d6a-9e1c-2f8b7a6d4c31";
            connection.ControllerInfo.RobotWareVersion = new Version(6, 8);
            connection.ControllerInfo.Type = RobCtrlType.Virtual;
            connection.Options.AddRange(new[] { "PSC", "SafeMoveSupervise100" });
            // ROB_1 on drive module 1 (the add-in adds 1 to RobApi's 0-based driveModule).
            connection.Motion.MechanicalUnits.Add(new RobMechUnitData { name = "ROB_1", driveModule = 0, type = RobMechUnitType.ROB, task = "T_ROB1", tool = "tool0" });
            foreach (string line in File.ReadAllLines(Path.Combine(folder, "cfg.txt")).Where(l => l.Contains("=") && !l.StartsWith("#")))
            {
                int separator = line.IndexOf('=');
                connection.Configuration.Values[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
            }
            return connection;
        }

        /// <summary>A six-axis robot (IRB 140 sized, meters): joint origins and axes with every joint at zero, and its flange.</summary>
        private static Mechanism CreateRobot()
        {
            var robot = new Mechanism("ROB_1", MechanismType.Robot);
            robot.AddJoint(new Vector3(0, 0, 0), new Vector3(0, 0, 1), false);
            robot.AddJoint(new Vector3(0.07, 0, 0.352), new Vector3(0, 1, 0), false);
            robot.AddJoint(new Vector3(0.07, 0, 0.712), new Vector3(0, 1, 0), false);
            robot.AddJoint(new Vector3(0.25, 0, 0.712), new Vector3(1, 0, 0), false);
            robot.AddJoint(new Vector3(0.45, 0, 0.712), new Vector3(0, 1, 0), false);
            robot.AddJoint(new Vector3(0.515, 0, 0.712), new Vector3(1, 0, 0), false);
            robot.AddFlange(new Matrix4(new Vector3(0, 0, -1), new Vector3(0, 1, 0), new Vector3(1, 0, 0), new Vector3(0.515, 0, 0.712)));
            return robot;
        }

        /// <summary>Runs a host step, then pumps messages for a second so that the add-in's async work settles.</summary>
        private static void Run(Action step)
        {
            try
            {
                step();
            }
            catch (Exception ex)
            {
                Print(ex);
            }
            for (int i = 0; i < 100; i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>The UI thread's context; prints exceptions escaping the add-in's async void handlers.</summary>
        private class UIThreadContext : SynchronizationContext
        {
            private readonly SynchronizationContext ui = new WindowsFormsSynchronizationContext();

            public override void Post(SendOrPostCallback d, object state) => ui.Post(s =>
            {
                try { d(s); }
                catch (Exception ex) { Print(ex); }
            }, state);

            public override void Send(SendOrPostCallback d, object state) => ui.Send(d, state);
        }

        /// <summary>Writes an exception that escaped the add-in to the Output window, as RobotStudio does.</summary>
        private static void Print(Exception ex)
        {
            if (ex is TargetInvocationException && ex.InnerException != null)
                ex = ex.InnerException;
            Logger.AddMessage(new LogMessage($"{ex.GetType().FullName}: {ex.Message}", "SafeMove2AddIn", LogMessageSeverity.Error));
        }
    }
}
