/*
 * Sends every message box of the code through one replaceable delegate, so a test can answer
 * dialogs without a window being shown. The error, warning, info and question helpers each fix an
 * image and forward to the four-argument Show. That Show alone calls ShowFunction, so replacing
 * ShowFunction changes the behaviour of all of them at once.
 */
using System;
using System.Windows;

namespace SafeMoveCommon.GUI
{
    /// <summary>Shows WPF message boxes; tests replace <see cref="ShowFunction"/> to answer them.</summary>
    public static class MockableMessageBox
    {
        /// <summary>Shows a message box (text, caption, buttons, image) and returns the answer; by default WPF's <see cref="MessageBox"/>.</summary>
        public static Func<string, string, MessageBoxButton, MessageBoxImage, MessageBoxResult> ShowFunction { get; set; } = MessageBox.Show;

        public static MessageBoxResult Show(string text)
        {
            // Gives an empty caption, a single OK button and no image.
            return Show(text, string.Empty, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage icon = MessageBoxImage.None)
        {
            // ShowFunction is read on each call, so a replacement set later applies from the next
            // box on.
            return ShowFunction(text, caption, button, icon);
        }

        public static MessageBoxResult ShowError(string text, string caption, MessageBoxButton button)
        {
            return Show(text, caption, button, MessageBoxImage.Error);
        }

        public static MessageBoxResult ShowWarning(string text, string caption, MessageBoxButton button)
        {
            return Show(text, caption, button, MessageBoxImage.Warning);
        }

        public static MessageBoxResult ShowInfo(string text, string caption, MessageBoxButton button)
        {
            return Show(text, caption, button, MessageBoxImage.Information);
        }

        public static MessageBoxResult ShowQuestion(string text, string caption, MessageBoxButton button)
        {
            return Show(text, caption, button, MessageBoxImage.Question);
        }
    }
}
