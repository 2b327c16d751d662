// Stand-in for RobotStudio: starts the add-in as RobotStudio does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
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
using Module = ABB.Robotics.Controllers.RapidDomain.Module;

namespace RobotStudioHost
{
    internal static class Program
    {
        /// <summary>Host commands: those the add-in looks up with CommandBarButton.FromID, and those the jobs need.</summary>
        private static readonly string[] HostCommands = { "VisualSafeMove", "OnlineMonitor", "EditCut", "EditCopy", "EditPaste", "EditDelete", "SimulationPlay", "Undo", "Redo" };

        [STAThread]
        private static int Main(string[] args)
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;

            // The UI thread: async continuations come back here and run while the host pumps messages.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            SynchronizationContext.SetSynchronizationContext(new UIThreadContext());
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += (sender, e) => Print(e.Exception);

            // 1. The station, its 3D view and its virtual SafeMove controller with the robot ROB_1 and the positioner STN1 in task T_ROB1.
            var connection = CreateController(Path.Combine(baseDirectory, "Controller"));
            var controller = new RsIrc5Controller(connection.ControllerInfo.SystemId);
            controller.Started += (o, e) => connection.Restart();
            var robot = CreateRobot();
            controller.AddMechanicalUnit("ROB_1", robot);
            // STN1: one rotating joint about the vertical axis, 1 m along X (its CFG base frame).
            var positioner = new Mechanism("STN1", MechanismType.RevoluteJoint);
            positioner.AddJoint(new Vector3(0, 0, 0), new Vector3(0, 0, 1), false);
            positioner.Transform.Matrix = new Matrix4(new Vector3(1, 0, 0), new Quaternion(1, 0, 0, 0));
            controller.AddMechanicalUnit("STN1", positioner);
            var station = new Station();
            station.AddGraphicComponent(robot);
            station.AddGraphicComponent(positioner);
            station.Irc5Controllers.Add(controller);
            station.ActiveTask = controller.AddTask(robot, positioner);
            // The tool Gripper at ROB_1's flange; its tooldata tGripper (TCP 150 mm along the flange Z) is the active tool.
            var tool = CreateTool(robot.GetFlanges()[0].GlobalMatrix);
            station.AddGraphicComponent(tool);
            station.ActiveTask.ActiveTool = new RsToolData("tGripper", new Matrix4(new Vector3(0, 0, 0.15), new Quaternion(1, 0, 0, 0)));
            Station.ActiveStation = station;
            GraphicControl.ActiveGraphicControl = new GraphicControl();

            // 2. The host's own commands and windows; the Online Monitor shows the controller's robot and positioner.
            foreach (string id in HostCommands)
                new CommandBarButton(id, id) { DefaultEnabled = true };
            CommandBarButton.FromID("OnlineMonitor").ExecuteCommand += (o, e) =>
            {
                var onlineMonitor = new OnlineMonitorCtrl(Guid.Parse(connection.ControllerInfo.SystemId), new GraphicControl(),
                    new Dictionary<string, Mechanism> { { "ROB_1", robot }, { "STN1", positioner } });
                UIEnvironment.Windows.Add(new ToolWindow("OnlineMonitor") { Caption = "Online Monitor", Control = onlineMonitor });
                onlineMonitor.CreateControl();
            };
            // A short simulation: ROB_1's joints move along a path, one step per 100 ms of simulation time.
            CommandBarButton.FromID("SimulationPlay").ExecuteCommand += (o, e) =>
            {
                if (!Simulator.Start())
                    return;
                for (int i = 1; i <= 10; i++)
                {
                    robot.SetJointValues(new[] { 0.1 * i, 0.05 * i, -0.05 * i, 0, 0.1 * i, 0 }, true);
                    Simulator.Step(100);
                }
                Simulator.Stop();
            };
            CommandBarButton.FromID("Undo").ExecuteCommand += (o, e) => Project.UndoContext.Undo();
            CommandBarButton.FromID("Redo").ExecuteCommand += (o, e) => Project.UndoContext.Redo();
            UIEnvironment.Windows.Add(new ToolWindow("Output") { Caption = "Output" });
            UIEnvironment.RibbonTabs.Add(new RibbonTab("Controller", "Controller"));

            // 3. RobotStudio is a WPF application; then load the add-in and call its entry point.
            try
            {
                CreateWpfApplication();
            }
            catch (Exception ex) when (ex is TypeLoadException || ex is FileNotFoundException)
            {
                Console.WriteLine($"WPF is missing, so the add-in's WPF parts can't run: {ex.Message}");
            }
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
            var reference = new ControllerObjectReference(connection);
            Run(() => ControllerManager.Add(reference));

            // 5. The commands given on the command line.
            foreach (string id in args)
                Run(() => RunCommand(id));

            // 6. RobotStudio exits: the add-in may cancel; otherwise the controller is removed.
            Run(() =>
            {
                if (!UIEnvironment.Exit())
                    Console.WriteLine("Exit cancelled by the add-in.");
                else
                    ControllerManager.Remove(reference);
            });

            // 7. The Output window (the Logger has written each message to the console as it came).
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
            // ROB_1 and STN1 on drive module 1 (the add-in adds 1 to RobApi's 0-based driveModule).
            connection.Motion.MechanicalUnits.Add(new RobMechUnitData { name = "ROB_1", driveModule = 0, type = RobMechUnitType.ROB, task = "T_ROB1", tool = "tGripper" });
            connection.Motion.MechanicalUnits.Add(new RobMechUnitData { name = "STN1", driveModule = 0, type = RobMechUnitType.EAX, task = "T_ROB1" });
            foreach (var value in ReadValues(Path.Combine(folder, "cfg.txt")))
                connection.Configuration.Values[value.Key] = value.Value;
            // Event-log texts in elog.txt, keyed by domain * 10000 + number.
            foreach (var value in ReadValues(Path.Combine(folder, "elog.txt")))
                connection.EventLog.Texts[int.Parse(value.Key)] = value.Value;
            // RAPID modules RAPID/<task>/<module>.mod: each data declaration becomes a symbol with its value.
            foreach (string file in Directory.GetFiles(Path.Combine(folder, "RAPID"), "*.mod", SearchOption.AllDirectories))
            {
                var module = new Module(Path.GetFileName(Path.GetDirectoryName(file)), Path.GetFileNameWithoutExtension(file));
                foreach (Match data in Regex.Matches(File.ReadAllText(file), @"^\s*(?:PERS|CONST|VAR)\s+(\w+)\s+(\w+)(?:\{\d+\})?\s*:=\s*(.+);", RegexOptions.Multiline))
                {
                    string url = $"/RAPID/{module.TaskName}/{module.Name}/{data.Groups[2].Value}";
                    module.Data[data.Groups[2].Value] = data.Groups[3].Value;
                    connection.Rapid.Symbols.Add(new RobSymbol { Url = url, DataType = data.Groups[1].Value });
                    connection.RobData.Values[url] = data.Groups[3].Value;
                }
                connection.Rapid.Modules.Add(module);
            }
            return connection;
        }

        /// <summary>The key=value lines of a data file (lines starting with # are comments).</summary>
        private static IEnumerable<KeyValuePair<string, string>> ReadValues(string file)
        {
            return File.ReadAllLines(file).Where(l => l.Contains("=") && !l.StartsWith("#")).Select(l =>
                new KeyValuePair<string, string>(l.Substring(0, l.IndexOf('=')).Trim(), l.Substring(l.IndexOf('=') + 1).Trim()));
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

        /// <summary>A tool (a 80 x 80 x 150 mm box) placed at the flange.</summary>
        private static Mechanism CreateTool(Matrix4 flange)
        {
            var tool = new Mechanism("Gripper", MechanismType.Device);
            foreach (double x in new[] { -0.04, 0.04 })
                foreach (double y in new[] { -0.04, 0.04 })
                    tool.Vertices.AddRange(new[] { new Vector3(x, y, 0), new Vector3(x, y, 0.15) });
            tool.Transform.Matrix = flange;
            return tool;
        }

        /// <summary>Creates the System.Windows.Application that RobotStudio is. A method of its own: where WPF is missing,
        /// compiling it fails and the caller reports that.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CreateWpfApplication()
        {
            new System.Windows.Application();
        }

        /// <summary>
        /// Does what a click on the control with this id does: a popup opens (UpdateContent), a combo box item is selected
        /// (the combo boxes are opened first if the id is unknown), an enabled button runs; a disabled one prints its HelpText.
        /// </summary>
        private static void RunCommand(string id)
        {
            var controls = Flatten(UIEnvironment.RibbonTabs.Concat(UIEnvironment.RibbonContextualTabs.SelectMany(g => g.RibbonTabs))
                .SelectMany(t => t.Groups).SelectMany(g => g.Controls)).ToList();
            var popup = controls.OfType<CommandBarPopup>().FirstOrDefault(p => p.Id == id);
            var combos = controls.OfType<CommandBarComboBox>().ToList();
            var button = CommandBarButton.FromID(id);
            if (popup == null && button == null)
                combos.ForEach(c => c.OpenDropDown());
            var combo = combos.FirstOrDefault(c => c.Items.Any(i => i.Id == id));
            if (combo != null)
                combo.SelectedItem = combo.Items.First(i => i.Id == id);
            else if (popup != null)
                popup.Open();
            else if (button == null)
                Console.WriteLine($"Command '{id}' not found.");
            else if (!button.Enabled)
                Console.WriteLine($"Command '{id}' is disabled: {button.HelpText}");
            else
                button.Execute();
        }

        /// <summary>The controls and, depth first, the controls inside them (popups).</summary>
        private static IEnumerable<CommandBarControl> Flatten(IEnumerable<CommandBarControl> controls)
        {
            return controls.SelectMany(c => new[] { c }.Concat(Flatten(c.Controls)));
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
