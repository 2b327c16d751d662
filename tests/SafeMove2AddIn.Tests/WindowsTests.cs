using ABB.Robotics.RobotStudio.Environment;
using SafeMove2AddIn.GUI.ViewModels;
using SafeMove2AddIn.GUI.Windows;
using SafeMoveCommon.GUI;
using SafeMoveCommon.GUI.ViewModels;
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SafeMove2AddIn.Tests
{
    // The tree, properties and violations windows are not tested here: their data contexts reach
    // SafetyControllerManager, whose controller view models hold WPF ImageSource fields (no WPF under Mono).
    public class WindowsTests
    {
        class TestAction : ViewModelBase, IActionViewModel
        {
            public Type TargetBaseType => typeof(object);
            public object Target { get; set; }
            public string Caption => "Translate Zone 1";
            public int Applied { get; private set; }
            public Command ApplyCommand => new Command(o => Applied++);
        }

        [Fact]
        public void ActionWindowShowsTheCurrentActionAndItsCommands()
        {
            var action = new TestAction();
            SafeMoveActionToolWindowDataContext.Instance.CurrentActionViewModel = action;
            try
            {
                var window = (SafeMoveActionToolWindowWinForms)UIEnvironment.Windows["SaveMove_ActionWindow"].Control;
                using (var form = new Form())
                {
                    form.Controls.Add(window);
                    form.Show();
                    Assert.Equal("Translate Zone 1", window.Controls.OfType<Label>().Single().Text);
                    var button = window.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single();
                    Assert.Equal("Apply", button.Text);
                    button.PerformClick();
                    Assert.Equal(1, action.Applied);
                    form.Controls.Remove(window);
                }
            }
            finally
            {
                SafeMoveActionToolWindowDataContext.Instance.CurrentActionViewModel = null;
            }
        }
    }
}
