// Part of the stand-in for the robot controller (a device): in-memory RAPID program model for the pendant screens.
using System;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>
    /// One object of a module's program (a statement, an argument, an expression...) as found by
    /// Module.GetObject. Two objects are equal when they are the same object of the same module text
    /// (module, kind and range).
    /// </summary>
    public class RobObject
    {
        internal RobObject(string moduleName, RobObjectType objectType, TextRange textRange, string dataType,
            RobExpType expType, int listNumber, int listLength)
        {
            ModuleName = moduleName ?? string.Empty;
            ObjectType = objectType;
            TextRange = textRange;
            DataType = string.IsNullOrEmpty(dataType) ? "<NONE>" : dataType;
            ExpType = expType;
            ListNumber = listNumber;
            ListLength = listLength;
        }

        /// <summary>The module the object is in.</summary>
        public string ModuleName { get; private set; }

        public RobObjectType ObjectType { get; private set; }

        /// <summary>The object's text range (End inclusive).</summary>
        public TextRange TextRange { get; private set; }

        /// <summary>The object's data type ("num", "robtarget"...) or "&lt;NONE&gt;".</summary>
        public string DataType { get; private set; }

        public RobExpType ExpType { get; private set; }

        /// <summary>1-based position in its list (arguments, statements).</summary>
        public int ListNumber { get; private set; }

        /// <summary>Length of its list.</summary>
        public int ListLength { get; private set; }

        public override bool Equals(object obj)
        {
            RobObject other = obj as RobObject;
            return other != null && other.ObjectType == ObjectType && other.TextRange.Equals(TextRange) &&
                string.Equals(other.ModuleName, ModuleName, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return TextRange.GetHashCode() ^ (int)ObjectType;
        }
    }

    /// <summary>The parts of program objects, as returned by Module.GetObjectChildren.</summary>
    public static class RobObjectChildren
    {
        /// <summary>The parts of an optional argument "\Name:=expression".</summary>
        public class OptionalArgument
        {
            internal OptionalArgument(TextRange objectNameReference, TextRange expression)
            {
                ObjectNameReference = objectNameReference;
                Expression = expression;
            }

            /// <summary>The range of the argument's name.</summary>
            public TextRange ObjectNameReference { get; private set; }

            /// <summary>The range of its value; Start is TextPosition.Empty for a switch.</summary>
            public TextRange Expression { get; private set; }
        }
    }

    /// <summary>A routine of a module (PROC, FUNC or TRAP).</summary>
    public class Procedure
    {
        internal Procedure(string name, string url)
        {
            Name = name;
            Url = url;
        }

        public string Name { get; private set; }

        /// <summary>"/RAPID/T_ROB1/MainModule/main".</summary>
        public string Url { get; private set; }
    }

    /// <summary>A syntax error of a module, with its position.</summary>
    public class SyntaxError
    {
        internal SyntaxError(string module, TextPosition position, string message)
        {
            Module = module;
            Position = position;
            Message = message;
        }

        /// <summary>The module's name.</summary>
        public string Module { get; private set; }

        public TextPosition Position { get; private set; }

        public string Message { get; private set; }

        public override string ToString()
        {
            // One line per error: the editor joins the errors of a check one after another.
            return Module + " (" + Position.Line + "," + Position.Column + "): " + Message + Environment.NewLine;
        }
    }

    /// <summary>A data object found by a symbol search.</summary>
    public class Symbol : IComparable<Symbol>, IComparable
    {
        internal Symbol(string name, SymbolType symbolType, string url, string moduleName)
        {
            Name = name;
            SymbolType = symbolType;
            Url = url;
            ModuleName = moduleName;
        }

        public string Name { get; private set; }

        /// <summary>CONST, VAR or PERS.</summary>
        public SymbolType SymbolType { get; private set; }

        public string Url { get; private set; }

        public string ModuleName { get; private set; }

        public int CompareTo(Symbol other)
        {
            return other == null ? 1 : string.Compare(Name, other.Name, StringComparison.OrdinalIgnoreCase);
        }

        public int CompareTo(object obj)
        {
            return CompareTo(obj as Symbol);
        }
    }

    /// <summary>Where a data object is declared.</summary>
    public class SymbolDecl
    {
        internal SymbolDecl(TextRange decl)
        {
            Decl = decl;
        }

        /// <summary>The whole declaration (1-based; line 0 when unknown).</summary>
        public TextRange Decl { get; private set; }
    }
}
