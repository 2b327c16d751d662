/*
 * Extension methods that write a mechanical unit group view model to an XML file, either chosen
 * through a save dialog or given as a path.
 */
using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels;
using SafeMove2AddIn.GUI.Translation;
using System.Windows.Forms;

namespace SafeMove2AddIn.GUI.Extensions
{
	static class MechanicalUnitGroupExtensions
	{
		/// <summary>
		/// Returns false for a null group or a cancelled dialog; otherwise it returns the result of
		/// the path overload.
		/// </summary>
		public static bool SaveToFile(this MechanicalUnitGroupViewModel mechanicalUnitGroup)
		{
			if (mechanicalUnitGroup != null)
			{
				// The single static dialog is reused, so these three settings are reset on every
				// call.
				saveFileDialog.DefaultExt = "*.xml";
				saveFileDialog.FileName = "SafeMove_configuration.xml";
				saveFileDialog.Filter = "XML files(*.xml)|*.xml";

				// Show save file dialog box 
				if (saveFileDialog.ShowDialog() == DialogResult.OK)
				{
					return mechanicalUnitGroup.SaveToFile(saveFileDialog.FileName);
				}       
			}
			return false;
		}

		public static bool SaveToFile(this MechanicalUnitGroupViewModel mechanicalUnitGroup, string fileName)
		{
			if (mechanicalUnitGroup != null)
			{	
				try
				{		
					mechanicalUnitGroup.WriteXMLToFile(fileName, -1);
					return true;
				}
				catch (System.IO.IOException e)
				{
					ABB.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(e);
					SafeMoveCommon.GUI.MockableMessageBox.Show(TranslatableStrings.Instance.ERROR_FailedToSaveFile, TranslatableStrings.Instance.CAPTION_ERROR,
						System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.None);
				}
			}
			return false;
		}

		private static SaveFileDialog saveFileDialog = new SaveFileDialog();
	}
}
