/*
 * Builds the Monitoring and Supervision tree headers once, in a static constructor, from
 * translated captions. The view models in this namespace share them by assigning them as their
 * node Header.
 */
using ABB.Robotics.RobotStudio.UI;
using SafeMove2AddIn.GUI.Translation;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels
{
    static class Headers
    {
        public static WpfTreeHeader MonitoringHeader { get; private set; }
        public static WpfTreeHeader SupervisionHeader { get; private set; }

        static Headers()
        {
            MonitoringHeader = new WpfTreeHeader(TranslatableStrings.Instance.CAPTION_Ribbon_Monitoring, 0, null);
            SupervisionHeader = new WpfTreeHeader(TranslatableStrings.Instance.CAPTION_Ribbon_Supervision, 0, null);
        }
    }
}
