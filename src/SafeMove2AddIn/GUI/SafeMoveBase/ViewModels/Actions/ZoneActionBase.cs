/*
 * Binds an action to one zone. The Target setter casts whatever it receives to a zone, and every
 * zone change rebuilds Caption by inserting either the zone's text or the translated "none"
 * caption into the format given at construction.
 */
using SafeMoveCommon;
using System.Windows;
using SafeMoveCommon.GUI;
using SafeMoveCommon.GUI.ViewModels;
using SafeMove2AddIn.GUI.ViewModels;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.Math;

using SafeMove2AddIn.GUI.ViewModels.Math;

using SafeMove2AddIn.GUI.Translation;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.Actions
{
    internal class ZoneActionBase : ActionBase
    {
        private ZoneViewModel zone;
        private string captionFormat;

        public ZoneViewModel Zone
        {
            get { return zone; }
            private set
            {
                zone = value;
                RaisePropertyChanged("Zone");
                if (zone == null)
                    Caption = string.Format(captionFormat, TranslatableStrings.Instance.CAPTION_Action_None);
                else
                    Caption = string.Format(captionFormat, zone.Text);
            }
        }

        public override object Target
        {
            get
            {
                return Zone;
            }
            set
            {
                // Any object that is not a ZoneViewModel arrives here as null, so the caption
                // falls back to the none text.
                Zone = value as ZoneViewModel;
                RaisePropertyChanged("Target");
            }
        }

        public ZoneActionBase(ZoneViewModel zone, string captionFormat)
            : base(typeof(ZoneViewModel))
        {
            // captionFormat must be stored before Zone is set, because the Zone setter formats the
            // caption with it.
            this.captionFormat = captionFormat;
            this.Zone = zone;
        }
    }
}
