/*
 * Asks about each mechanical unit group with unsaved changes whether to save it, and returns
 * whether the caller may go on.
 */
using System.Threading.Tasks;
using System.Windows;
using SafeMove2AddIn.GUI.SafeMove_1;
using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels;
using SafeMove2AddIn.GUI.Translation;
using SafeMoveCommon.GUI;

namespace SafeMove2AddIn.GUI.Extensions
{
	static class SafetyControllerConfigurationExtensions
	{
		public async static Task<bool> SaveChangesToFile(this SafetyControllerConfigurationViewModel controller)
		{
			foreach (MechanicalUnitGroupViewModel mechanicalUnitGroup in controller.MechanicalUnitGroups)
			{
				// Yes saves the group and No skips it. Cancel or a failed save returns false at
				// once, leaving later groups unasked, while groups saved earlier stay saved.
				if (await controller.HasChanges(mechanicalUnitGroup))
				{
					MessageBoxResult res = MockableMessageBox.ShowWarning(string.Format(TranslatableStrings.Instance.WARNING_Question_SaveChanges_Format,
						controller.SystemName + "." + mechanicalUnitGroup.Robot.Name), TranslatableStrings.Instance.CAPTION_WARNING, MessageBoxButton.YesNoCancel);

					if (res == MessageBoxResult.Yes)
					{
						if (!mechanicalUnitGroup.SaveToFile())
							return false;
					}
					else if (res == MessageBoxResult.Cancel)
					{
						return false;
					}
				}
			}
			return true;
		}
	}
}
