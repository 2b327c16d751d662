/*
 * Collects at most one validation message per parameter name and exposes them for data binding.
 * The read helpers run an async configuration read; on an exception they log it, record an
 * unable-to-read message and return the caller's fallback value. The ValidateParameter overloads
 * compare an expected value with the current one and record a formatted message when they differ.
 * Doubles, vectors and matrices use a 1e-6 tolerance, strings ignore case, and other types use
 * Equals. Every change to the message set raises PropertyChanged for Any and MessageString.
 */
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Diagnostics;
using RobotStudio.Services.RobApi;
using SafeMove2AddIn.GUI.Translation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.Utilities
{
    internal class ParameterValidator : IParameterValidator, INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as an empty delegate so that RaisePropertyChanged can invoke it without a null
        /// check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// Keyed by parameter name, so a new message for the same name replaces the old one.
        /// </summary>
        private Dictionary<string, string> messages;
        private const double MachineEPS = 1e-6;

        public ParameterValidator()
        {
            messages = new Dictionary<string, string>();
        }

        public bool Any => messages.Any();

        public string MessageString => ToString();

        public string this[string parameterName]
        {
            // Throws KeyNotFoundException for a name that has no message; HasParameterMessage
            // checks for one.
            get => messages[parameterName];
            set
            {
                // Null, empty or whitespace values are ignored, so the indexer can add or replace
                // a message but never clear one; RemoveMessage does that.
                if (string.IsNullOrWhiteSpace(value))
                    return;

                messages[parameterName] = value;

                UpdateInfoMessages();
            }
        }

        public override string ToString()
        {
            if (messages.Any())
                return string.Join("\r\n", messages.Values);

            return string.Empty;
        }

        public async Task<T> TryGetAttributeValueWithErrorHandling<T>(RobControllerConnection connection, string cfgDomain, string type, string instanceName, string attrib, T missingValue, string parameterName)
        {
            // The read is wrapped in a lambda so that an exception thrown while starting it and
            // one thrown while awaiting it are both caught.
            return await ReadCFGWithErrorHandling(()=> { return connection.Configuration.TryGetAttributeValue<T>(cfgDomain, type, instanceName, attrib, missingValue); }, missingValue, parameterName);
        }

        public async Task<T> ReadCFGWithErrorHandling<T>(Func<Task<T>> func, T missingValue, string parameterName)
        {
            try
            {
                // Example: if the read for "X" throws, the exception is logged, the message for
                // "X" becomes the unable-to-read text, and missingValue is returned.
                return await func();
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(ex, false);
                AddMessage(parameterName, string.Format(TranslatableStrings.Instance.ERROR_UnableToReadCFGParameter_Format, parameterName));
            }
            return missingValue;
        }

        public void ValidateParameter(string parameterName, string correctValue, string currentValue, string messageFormat = null)
        {
            // Strings are compared ignoring case under the invariant culture; a null correctValue
            // throws.
            if (!correctValue.Equals(currentValue, StringComparison.InvariantCultureIgnoreCase))
                AddMessage(parameterName, correctValue, currentValue, messageFormat);
        }

        public void ValidateParameter(string parameterName, double correctValue, double currentValue, string messageFormat = null)
        {
            if (!AlmostEquals(correctValue, currentValue))
                AddMessage(parameterName, correctValue, currentValue, messageFormat);
        }

        public void ValidateParameter(string parameterName, Vector3 correctValue, Vector3 currentValue, string messageFormat = null)
        {
            if (!AlmostEquals(correctValue, currentValue))
                AddMessage(parameterName, correctValue, currentValue, messageFormat);
        }

        public void ValidateParameter(string parameterName, Matrix4 correctValue, Matrix4 currentValue, string messageFormat = null)
        {
            // Matrices use Matrix4.AlmostEquals with the same 1e-6 tolerance.
            if (!correctValue.AlmostEquals(currentValue, MachineEPS))
                AddMessage(parameterName, correctValue, currentValue, messageFormat);
        }

        public void ValidateParameter<T>(string parameterName, T correctValue, T currentValue, string messageFormat = null)
        {
            // The non-generic overloads take exact string, double, Vector3 and Matrix4 arguments,
            // and other types land here; a null reference-type correctValue throws.
            if (!correctValue.Equals(currentValue))
                AddMessage(parameterName, correctValue, currentValue, messageFormat);
        }

        public void AddMessage<T>(string parameterName, T correctValue, T currentValue, string errorMessageFormat)
        {
            string error;
            // A custom format receives the name as {0}, the expected value as {1} and the current
            // value as {2}, in the same order as the default format.
            if (string.IsNullOrEmpty(errorMessageFormat))
                error = string.Format(TranslatableStrings.Instance.ERROR_CFGParameterDiffer_Format, parameterName, correctValue, currentValue);
            else
                error = string.Format(errorMessageFormat, parameterName, correctValue, currentValue);

            AddMessage(parameterName, error);
        }

        public void AddMessage(string parameterName, string msg)
        {
            messages[parameterName] = msg;

            UpdateInfoMessages();
        }

        public bool RemoveMessage(string parameterName)
        {
            var res = messages.Remove(parameterName);
            // Notifications are raised only when a message was actually removed.
            if(res)
                UpdateInfoMessages();

            return res;
        }

        public bool HasParameterMessage(string parameterName)
        {
            return messages.ContainsKey(parameterName);
        }

        public void ClearMessages()
        {
            messages.Clear();

            // Notifications are raised even when there were no messages.
            UpdateInfoMessages();
        }

        private void UpdateInfoMessages()
        {
            RaisePropertyChanged("Any");
            RaisePropertyChanged("MessageString");
        }

        private void RaisePropertyChanged(string property)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
        
        private bool AlmostEquals(Vector3 x, Vector3 y)
        {
            // Each component must be within tolerance on its own.
            return AlmostEquals(x.x, y.x) && 
                   AlmostEquals(x.y, y.y) && 
                   AlmostEquals(x.z, y.z);
        }

        private bool AlmostEquals(double x, double y)
        {
            // The comparison is strictly less-than, so a difference of exactly 1e-6 counts as
            // different; for example, 1.0 and 1.0000005 are equal, while 1.0 and 1.00001 are not.
            return Math.Abs(x - y) < MachineEPS;
        }
        
    }
}
