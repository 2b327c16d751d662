/*
 * Holds an expand amount entered by the user and applies it to the zone when ExpandCommand fires;
 * the command is available only while a zone is set. A zone that is invalid or has no polygon is
 * rejected with an error box before it is touched. A false result from the zone is reported in a
 * message box, and an argument exception is both logged and reported.
 */
using System;
using SafeMoveCommon;
using System.Windows;
using SafeMoveCommon.GUI;
using ABB.Robotics.RobotStudio.Diagnostics;
using SafeMove2AddIn.GUI.Translation;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.Actions
{
    internal class ZoneExpandContractActionViewModel : ZoneActionBase
    {
        double expandAmount;
        public double ExpandAmount
        {
            get { return expandAmount; }
            set
            {
                expandAmount = value;
                RaisePropertyChanged("ExpandAmount");
            }
        }

        public Command ExpandCommand
        {
            get;
            private set;
        }

        public ZoneExpandContractActionViewModel(ZoneViewModel zone)
            : base(zone, TranslatableStrings.Instance.CAPTION_Action_ZoneExpandContractFormat)
        {
            ExpandCommand = new Command(Expand, CanExpand);
        }

        private bool CanExpand(object obj)
        {
            return Zone != null;
        }

        void Expand(object obj)
        {
            // Zone.Expand refuses zones without a valid polygon, so this case is reported in a
            // message box instead.
            if (!Zone.IsValidZone || Zone.Polygon == null)
            {
                MockableMessageBox.ShowError(TranslatableStrings.Instance.ERROR_UnableToExandOrContractAnInvalidZone, TranslatableStrings.Instance.CAPTION_ERROR, MessageBoxButton.OK);
                return;
            }

            try
            {
                // A false result means the expanded polygon failed validation and the zone's
                // vertices were left unchanged.
                if (!Zone.Expand(ExpandAmount))
                    MockableMessageBox.Show(TranslatableStrings.Instance.ERROR_UnableToExpandOrContractZone, "", MessageBoxButton.OK, MessageBoxImage.None);
            }
            catch (ArgumentException ex)
            {
                ApplicationLogger.LogException(ex);
                MockableMessageBox.Show(TranslatableStrings.Instance.ERROR_UnableToExpandOrContractZone, TranslatableStrings.Instance.CAPTION_ERROR, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
    }
}
