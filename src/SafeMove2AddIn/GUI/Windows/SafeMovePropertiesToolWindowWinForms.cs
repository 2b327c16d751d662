using ABB.Robotics.Math;
using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.Activation;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.ViewModels;
using SafeMoveCommon.Collections;
using SafeMoveCommon.GUI.ViewModels;
using SafeMoveCommon.Math;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;

namespace SafeMove2AddIn.GUI.Windows
{
    /// <summary>
    /// The SafeMove properties: a PropertyGrid of the node selected in the data context's tree model, in which
    /// nested view models and lists expand, and one button per command of the node and of the object chosen in the grid.
    /// </summary>
    internal class SafeMovePropertiesToolWindowWinForms : UserControl
    {
        private readonly PropertyGrid propertyGrid = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false };
        private readonly FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
        private readonly List<ICommand> commands = new List<ICommand>();
        /// <summary>
        /// Recreated in each ShowCommands, so the tooltips and Popup handlers of removed buttons go
        /// with it.
        /// </summary>
        private ToolTip toolTip = new ToolTip();

        /// <summary>
        /// Runs once. The registrations are process-wide and apply to every PropertyGrid and
        /// TypeDescriptor user, not only this window.
        /// </summary>
        static SafeMovePropertiesToolWindowWinForms()
        {
            // Nested view models expand, lists show their items, vectors are edited as text, signals are chosen from a list.
            TypeDescriptor.AddAttributes(typeof(ViewModelBase), new TypeConverterAttribute(typeof(ExpandableObjectConverter)));
            TypeDescriptor.AddAttributes(typeof(UndoableWpfTreeNode), new TypeConverterAttribute(typeof(ExpandableObjectConverter)));
            TypeDescriptor.AddAttributes(typeof(JointLimitViewModel), new TypeConverterAttribute(typeof(ExpandableObjectConverter)));
            // Registered for object, so it is consulted for every type.
            TypeDescriptor.AddProvider(new GenericConverterProvider(), typeof(object));
            TypeDescriptor.AddAttributes(typeof(Vector3), new TypeConverterAttribute(typeof(VectorConverter)));
            TypeDescriptor.AddAttributes(typeof(Vector2D), new TypeConverterAttribute(typeof(VectorConverter)));
            TypeDescriptor.AddAttributes(typeof(SignalBaseViewModel<SafetyFunctionInfo>), new TypeConverterAttribute(typeof(SignalConverter)));
        }

        public SafeMovePropertiesToolWindowWinForms(SafeMoveToolWindowDataContext dataContext)
        {
            var model = dataContext.SafetyConfigurationTreeModel;
            Controls.Add(propertyGrid);
            Controls.Add(buttons);
            // The selected node is followed only when the model raises PropertyChanged.
            if (model is INotifyPropertyChanged notifying)
                notifying.PropertyChanged += (o, e) =>
                {
                    if (e.PropertyName == "SelectedNode")
                    {
                        propertyGrid.SelectedObject = model.SelectedNodes.FirstOrDefault();
                        ShowCommands();
                    }
                };
            model.NodePropertyChanged += (o, e) =>
            {
                // Refresh rebuilds the grid rows; a change of IsSelected alone does not trigger
                // it.
                if (o == propertyGrid.SelectedObject && e.PropertyName != "IsSelected")
                    propertyGrid.Refresh();
            };
            // Choosing another row changes which list item and which object supply commands.
            propertyGrid.SelectedGridItemChanged += (o, e) => ShowCommands();
            propertyGrid.SelectedObject = model.SelectedNodes.FirstOrDefault();
            ShowCommands();
        }

        /// <summary>
        /// One button per command of the node and of the object chosen in the grid. The node's commands run with
        /// the list item chosen in the grid (a vertex, a tool point), the chosen object's commands with the node.
        /// A chosen tree node's commands are shown on its own node only.
        /// </summary>
        private void ShowCommands()
        {
            // Unsubscribed so that dropped commands no longer update the buttons.
            foreach (var command in commands)
                command.CanExecuteChanged -= UpdateState;
            commands.Clear();
            foreach (var button in buttons.Controls.Cast<Control>().ToList())
                button.Dispose();
            buttons.Controls.Clear();
            toolTip.Dispose();
            toolTip = new ToolTip();
            var node = propertyGrid.SelectedObject;
            var rows = new List<GridItem>();
            // Walks from the chosen row up to the first row without a property descriptor, such as
            // a category or the root, innermost first.
            for (var row = propertyGrid.SelectedGridItem; row?.PropertyDescriptor != null; row = row.Parent)
                rows.Add(row);
            var items = rows.Where(r => r.PropertyDescriptor is ItemDescriptor).Select(r => r.Value).ToList();
            foreach (var command in Commands(node))
                AddButton(node, command.Key, command.Value, items.FirstOrDefault(i => Takes(command.Value, i)));
            // The innermost object on the path, other than the node, that has commands. Tree nodes
            // are skipped so their commands appear only on their own node.
            var chosen = rows.Select(r => r.Value).FirstOrDefault(v => v != node && !(v is UndoableWpfTreeNode) && Commands(v).Any());
            foreach (var command in Commands(chosen))
                AddButton(chosen, command.Key, command.Value, Takes(command.Value, node) ? node : null);
            UpdateState(this, EventArgs.Empty);
        }

        private static IEnumerable<KeyValuePair<string, ICommand>> Commands(object value)
        {
            return value == null ? Enumerable.Empty<KeyValuePair<string, ICommand>>()
                : TypeDescriptor.GetProperties(value).Cast<PropertyDescriptor>().Where(p => typeof(ICommand).IsAssignableFrom(p.PropertyType) && p.Name != "ToolTipOpenedCommand")
                    .Select(p => new KeyValuePair<string, ICommand>(p.Name, (ICommand)p.GetValue(value)));
        }

        /// <summary>Whether the command, a <see cref="SafeMoveCommon.GUI.Command{T}"/>, takes the value as its parameter.</summary>
        private static bool Takes(ICommand command, object value)
        {
            var type = command.GetType();
            // The command must derive from a generic type; the first generic type in its chain
            // supplies the parameter type. A null value never fits.
            while (!type.IsGenericType)
                type = type.BaseType;
            return type.GetGenericArguments()[0].IsInstanceOfType(value);
        }

        /// <summary>
        /// Adds the button of the owner's command; when the owner has a sibling XToolTip of XCommand, the button shows it
        /// as its tooltip, after the owner's ToolTipOpenedCommand has run.
        /// </summary>
        private void AddButton(object owner, string name, ICommand command, object parameter)
        {
            // The Tag holds CanExecute bound to the same parameter, so UpdateState re-evaluates
            // with it.
            var button = new Button { Text = name.Replace("Command", ""), AutoSize = true, Tag = (Func<bool>)(() => command.CanExecute(parameter)) };
            button.Click += (o, e) =>
            {
                command.Execute(parameter);
                propertyGrid.Refresh();
                // Rebuilt after every click, since the command may change the node's lists and so
                // the chosen rows.
                ShowCommands();
            };
            // Example: "DeleteCommand" looks for a string property "DeleteToolTip" on the same
            // owner.
            var tip = name.EndsWith("Command") ? TypeDescriptor.GetProperties(owner)[name.Replace("Command", "ToolTip")] : null;
            if (tip?.PropertyType == typeof(string))
            {
                var opened = (ICommand)TypeDescriptor.GetProperties(owner)["ToolTipOpenedCommand"]?.GetValue(owner);
                toolTip.SetToolTip(button, (string)tip.GetValue(owner));
                // The shared ToolTip raises Popup for every button, so other buttons are filtered
                // out.
                toolTip.Popup += (o, e) =>
                {
                    if (e.AssociatedControl != button)
                        return;
                    // The opened command gets the button and may change the tooltip text, which is
                    // read afterwards.
                    if (opened?.CanExecute(button) == true)
                        opened.Execute(button);
                    // Setting the text may raise Popup again: only a changed text is set.
                    if (toolTip.GetToolTip(button) != (string)tip.GetValue(owner))
                        toolTip.SetToolTip(button, (string)tip.GetValue(owner));
                };
            }
            command.CanExecuteChanged += UpdateState;
            commands.Add(command);
            buttons.Controls.Add(button);
        }

        private void UpdateState(object sender, EventArgs e)
        {
            foreach (Button button in buttons.Controls)
                button.Enabled = ((Func<bool>)button.Tag)();
        }

        /// <summary>
        /// Gives every <see cref="NotificationEnumerable{T}"/> the <see cref="ListConverter"/> and the parts of a
        /// <see cref="JointSeparator{T}"/> the ExpandableObjectConverter, whatever their joint type; other types are described as before.
        /// </summary>
        private class GenericConverterProvider : TypeDescriptionProvider
        {
            /// <summary>
            /// Other types are described by the provider previously registered for object.
            /// </summary>
            public GenericConverterProvider() : base(TypeDescriptor.GetProvider(typeof(object)))
            {
            }

            public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
            {
                var descriptor = base.GetTypeDescriptor(objectType, instance);
                // Walks base types, so subclasses of these generic types match as well.
                for (var type = objectType; type != null; type = type.BaseType)
                {
                    var definition = type.IsGenericType ? type.GetGenericTypeDefinition() : null;
                    if (definition == typeof(NotificationEnumerable<>))
                        return new ConverterDescriptor(descriptor, new ListConverter());
                    if (definition == typeof(JointSeparator<>) || definition == typeof(MechanismJointCollections<>) || definition == typeof(QuantifiedJointInfo<>))
                        return new ConverterDescriptor(descriptor, new ExpandableObjectConverter());
                }
                return descriptor;
            }
        }

        private class ConverterDescriptor : CustomTypeDescriptor
        {
            private readonly TypeConverter converter;

            public ConverterDescriptor(ICustomTypeDescriptor parent, TypeConverter converter) : base(parent)
            {
                this.converter = converter;
            }

            public override TypeConverter GetConverter() => converter;
        }

        /// <summary>Shows the items of a list as its rows [00], [01], …</summary>
        private class ListConverter : TypeConverter
        {
            public override bool GetPropertiesSupported(ITypeDescriptorContext context)
            {
                return true;
            }

            public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
            {
                // Each row holds the item as it was when the rows were built.
                return new PropertyDescriptorCollection(((IEnumerable)value).Cast<object>().Select((item, i) => new ItemDescriptor(i, item)).ToArray());
            }
        }

        private class ItemDescriptor : PropertyDescriptor
        {
            private readonly object item;

            /// <summary>
            /// Example: index 3 gives "[03]"; from 100 on, three digits are shown.
            /// </summary>
            public ItemDescriptor(int index, object item) : base("[" + index.ToString("00") + "]", null)
            {
                this.item = item;
            }

            public override Type ComponentType => typeof(IEnumerable);
            /// <summary>
            /// The rows are read-only; items are edited through their own expanded properties.
            /// </summary>
            public override bool IsReadOnly => true;
            public override Type PropertyType => item.GetType();
            public override bool CanResetValue(object component) => false;
            public override object GetValue(object component) => item;
            public override void ResetValue(object component) { }
            public override void SetValue(object component, object value) { }
            public override bool ShouldSerializeValue(object component) => false;
        }

        /// <summary>Shows a <see cref="Vector3"/> or <see cref="Vector2D"/> as "x; y; z" and reads it back.</summary>
        private class VectorConverter : TypeConverter
        {
            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                return sourceType == typeof(string);
            }

            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            {
                // Parsed with the grid's culture; "1; 2; 3" gives Vector3(1, 2, 3). ';' stays
                // distinct from a comma decimal separator. Too few parts throws, and extra parts
                // are ignored.
                var v = ((string)value).Split(';').Select(s => double.Parse(s, culture)).ToArray();
                // Whether two or three values are read depends on the edited property's type.
                return context.PropertyDescriptor.PropertyType == typeof(Vector2D) ? (object)new Vector2D(v[0], v[1]) : new Vector3(v[0], v[1], v[2]);
            }

            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            {
                var v = value is Vector3 v3 ? new[] { v3.x, v3.y, v3.z } : value is Vector2D v2 ? new[] { v2.X, v2.Y } : null;
                return destinationType == typeof(string) && v != null ? string.Join("; ", v.Select(d => d.ToString(culture)))
                    : base.ConvertTo(context, culture, value, destinationType);
            }
        }

        /// <summary>Lets a signal connection's signal be chosen from the signals of its collection.</summary>
        private class SignalConverter : TypeConverter
        {
            public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
            {
                return true;
            }

            public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
            {
                // Exclusive: only the listed signals can be chosen, no free text.
                return true;
            }

            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
            {
                // context.Instance must be a signal connection of SafetyFunctionInfo.
                return new StandardValuesCollection(((SignalConnectionBaseViewModel<SafetyFunctionInfo>)context.Instance).SignalsCollection.Signals.ToArray());
            }

            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                return sourceType == typeof(string);
            }

            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            {
                // Text that matches no signal gives null.
                return GetStandardValues(context).Cast<object>().FirstOrDefault(s => s.ToString() == (string)value);
            }
        }
    }
}
