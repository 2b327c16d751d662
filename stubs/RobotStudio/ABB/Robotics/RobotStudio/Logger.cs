// Stand-in for RobotStudio's SDK: the Output window's Logger and its messages.
using System;
using System.Collections.Generic;

namespace ABB.Robotics.RobotStudio
{
    public enum LogMessageSeverity { Information, Warning, Error }

    public class LogMessage
    {
        public LogMessage(string text, LogMessageSeverity severity) : this(text, "", severity) { }

        public LogMessage(string text, string category, LogMessageSeverity severity)
        {
            Text = text;
            Category = category;
            Severity = severity;
        }

        public string Text { get; }
        public string Category { get; }
        public LogMessageSeverity Severity { get; }

        public override string ToString() => $"[{Severity}] {(string.IsNullOrEmpty(Category) ? "" : Category + ": ")}{Text}";
    }

    /// <summary>The Output window: keeps every message in <see cref="Messages"/> and writes it to the console.</summary>
    public static class Logger
    {
        public static IList<LogMessage> Messages { get; } = new List<LogMessage>();

        public static void AddMessage(LogMessage message)
        {
            lock (Messages) Messages.Add(message);
            Console.WriteLine(message);
        }
    }
}
