/*
 * Identifies a safety function by its type and id, with Text used only for display.
 */
using System;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.Activation
{
    internal struct SafetyFunctionInfo : IEquatable<SafetyFunctionInfo>
    {
        public SafetyFunctionType Type { get; private set; }
        public int Id { get; private set; }
        public string Text { get; private set; }

        public SafetyFunctionInfo(SafetyFunctionType type, int id, string text)
            : this()
        {
            Type = type;
            Id = id;
            Text = text;
        }


        public override string ToString()
        {
            return Text;
        }

        public override int GetHashCode()
        {
            // Hashes the type name joined with the id, so a type named X with id 3 hashes "X3".
            // Text is left out, matching Equals.
            return (Type.ToString() + Id).GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals((SafetyFunctionInfo)obj);
        }

        public bool Equals(SafetyFunctionInfo other)
        {
            return Type == other.Type && Id == other.Id;
        }
    }
}
