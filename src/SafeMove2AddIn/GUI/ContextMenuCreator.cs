/*
 * Builds the Cut, Copy, Paste and Delete entries of a RobotStudio context popup, and hands both
 * the action and the enabled state of each entry to ClipboardHandler. ExecuteCommand runs the
 * clipboard operation. UpdateCommandUI asks the matching Can... method again, so an entry is
 * greyed out whenever the current selection does not allow it. CreateCutCopyPasteButtons adds Cut
 * and Copy and then calls CreatePasteButton, so the Paste entry is built the same way whether it
 * comes with Cut and Copy or is added on its own.
 */
using System;
using ABB.Robotics.RobotStudio.Environment;
using SafeMove2AddIn.GUI.Translation;
using SafeMove2AddIn.Images;
using SafeMove2AddIn.Properties;
using Path = System.IO.Path;

namespace SafeMove2AddIn.GUI
{
	internal static class ContextMenuCreator
	{
		public static void CreateCutCopyPasteButtons(CommandBarContextPopup contextPopup)
		{
			// A new GUID on every call gives each button a distinct command name, so separate
			// popups built from these helpers do not share command identities.
			var guidToUse = Guid.NewGuid();

			CommandBarButton cutButton = new CommandBarButton("btnCut_" + guidToUse, TranslatableStrings.Instance.CONTEXT_Cut);
			cutButton.DefaultEnabled = true;
			cutButton.Image = ImageHelper.GetCommandImage("EditCut");
			cutButton.ExecuteCommand += (o, a) =>
			{
				// The translated undo label is passed along so the cut can be named as one
				// undoable step.
				ClipboardHandler.CutSelection(TranslatableStrings.Instance.UNDO_Cut);
			};
			cutButton.UpdateCommandUI += (o, a) =>
			{
				a.Enabled = ClipboardHandler.CanCutSelection();
			};
			contextPopup.Controls.Add(cutButton);

			CommandBarButton copyButton = new CommandBarButton("btnCopy_" + guidToUse, TranslatableStrings.Instance.CONTEXT_Copy);
			copyButton.DefaultEnabled = true;
			copyButton.Image = ImageHelper.GetCommandImage("EditCopy");
			copyButton.ExecuteCommand += (o, a) => { ClipboardHandler.CopySelection(); };
			copyButton.UpdateCommandUI += (o, a) => { a.Enabled = ClipboardHandler.CanCopySelection(); };
			contextPopup.Controls.Add(copyButton);

			CreatePasteButton(contextPopup);
		}

		internal static void CreatePasteButton(CommandBarContextPopup contextPopup)
		{
			var guidToUse = Guid.NewGuid();
			CommandBarButton btnPaste = new CommandBarButton("btnPaste_" + guidToUse, TranslatableStrings.Instance.CONTEXT_Paste);
			btnPaste.DefaultEnabled = true;
			btnPaste.Image = ImageHelper.GetCommandImage("EditPaste");
			btnPaste.ExecuteCommand += (o, a) =>
			{
				ClipboardHandler.Paste(TranslatableStrings.Instance.UNDO_Paste);
			};
			btnPaste.UpdateCommandUI += (o, a) =>
			{
				// When pasting is refused, the reason returned by CanPaste becomes the button's
				// help text. An empty or null reason resets the help text to null, so an old
				// message does not stay on the button once pasting is allowed again.
				string reason;
				a.Enabled = ClipboardHandler.CanPaste(out reason);
				((CommandBarButton)o).HelpText = string.IsNullOrEmpty(reason) ? null : reason;
			};

			contextPopup.Controls.Add(btnPaste);
		}

		internal static void CreateDeleteButton(CommandBarContextPopup contextPopup)
		{
			var guidToUse = Guid.NewGuid();

			// The visible caption is the same translated string that is also passed as the undo
			// label for the deletion.
			CommandBarButton btnDelete = new CommandBarButton("btnDelete_" + guidToUse, TranslatableStrings.Instance.UNDO_DeleteObject);
			btnDelete.DefaultEnabled = true;
			btnDelete.Image = ImageHelper.GetCommandImage("EditDelete");
			btnDelete.ExecuteCommand += (o, a) =>
			{
				ClipboardHandler.DeleteSelection(TranslatableStrings.Instance.UNDO_DeleteObject);
			};
			btnDelete.UpdateCommandUI += (o, a) => { a.Enabled = ClipboardHandler.CanDeleteSelection(); };
			contextPopup.Controls.Add(btnDelete);
		}
	}
}
