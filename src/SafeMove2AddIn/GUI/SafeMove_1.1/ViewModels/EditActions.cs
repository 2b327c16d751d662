/*
 * Registers clipboard edit actions with ClipboardHandler, keyed by view-model type, so a clipboard
 * operation on a tool, tool change, supervised tool zone, monitored tool zone or supervised axes
 * range view model goes to the matching action object.
 */
namespace SafeMove2AddIn.GUI.SafeMove_1._1.ViewModels
{
    using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels;

    internal static class EditActions
    {
        public static void Initialize()
        {
            // One ToolsEditAction instance is registered for both ToolViewModel and
            // ToolChangeViewModel, so both types share the same action object.
            ToolsEditAction toolsEditAction = new ToolsEditAction();
            ClipboardHandler.RegisterAction(typeof(ToolViewModel), toolsEditAction);
            ClipboardHandler.RegisterAction(typeof(ToolChangeViewModel), toolsEditAction);

            SupervisedToolZonesEditAction supervisedToolZonesEditAction = new SupervisedToolZonesEditAction();
            ClipboardHandler.RegisterAction(typeof(SupervisedToolZoneViewModel), supervisedToolZonesEditAction);

            MonitoredToolZonesEditAction monitoredToolZonesEditAction = new MonitoredToolZonesEditAction();
            ClipboardHandler.RegisterAction(typeof(MonitoredToolZoneViewModel), monitoredToolZonesEditAction);

            SupervisedAxesRangeEditAction supervisedAxesRangeEditAction = new SupervisedAxesRangeEditAction();
            ClipboardHandler.RegisterAction(typeof(SupervisedAxesRangeViewModel), supervisedAxesRangeEditAction);
        }
    }
}
