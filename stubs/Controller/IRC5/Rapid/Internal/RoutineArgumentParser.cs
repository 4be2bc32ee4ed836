// Part of the stand-in for the robot controller (a device): a small reader of RAPID text for routine calls, routine declarations and data declarations.
using System;
using System.Collections.Generic;
using System.Text;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal
{
    /// <summary>The kinds of token the reader tells apart.</summary>
    internal enum RdTokenKind
    {
        Identifier,
        Number,
        String,
        Placeholder,
        Punctuation
    }

    /// <summary>A token with its place in the text (1-based lines and columns, end inclusive).</summary>
    internal sealed class RdToken
    {
        internal RdTokenKind Kind;
        internal string Text;
        internal int Line;
        internal int Column;
        internal int EndLine;
        internal int EndColumn;

        internal bool Is(string text)
        {
            return Text.Equals(text, StringComparison.OrdinalIgnoreCase);
        }

        internal bool IsIdentifier
        {
            get { return Kind == RdTokenKind.Identifier; }
        }

        public override string ToString()
        {
            return Text + " @" + Line + ":" + Column;
        }
    }

    /// <summary>The kinds of statement the reader tells apart.</summary>
    internal enum RdStatementKind
    {
        /// <summary>MODULE, PROC, FUNC, TRAP headers, IF ... THEN, FOR ... DO, CASE ...:, labels, END... words.</summary>
        Structure,
        /// <summary>VAR, PERS, CONST (with LOCAL or TASK before them).</summary>
        Declaration,
        /// <summary>A procedure call: name followed by its arguments.</summary>
        Call,
        /// <summary>An assignment: target := value.</summary>
        Assignment,
        /// <summary>Anything else ending with ';' (RETURN, GOTO, compact IF, ...).</summary>
        Other
    }

    /// <summary>A statement: its tokens [First, Last] and, inside a routine, the routine's name.</summary>
    internal sealed class RdStatement
    {
        internal RdStatementKind Kind;
        internal int First;
        internal int Last;
        internal string Routine;
        /// <summary>For a routine header: the routine's name; PROC, FUNC or TRAP in HeaderWord.</summary>
        internal string HeaderName;
        internal string HeaderWord;
    }

    /// <summary>A data declaration found in the text.</summary>
    internal sealed class RdDeclaration
    {
        internal string Storage;
        internal string Type;
        internal string Name;
        internal bool Local;
        internal string Module;
        internal string Routine;
        internal int Line;
    }

    /// <summary>An argument of a call as written: its tokens and, for an optional one, its name.</summary>
    internal sealed class RdCallArgument
    {
        internal bool Optional;
        internal bool IsSwitch;
        internal string Name;
        internal int First;
        internal int Last;
    }

    /// <summary>
    /// Reads RAPID text: tokens (comments dropped), statements, procedure calls with their
    /// arguments, routine declarations with their parameters and data declarations.
    /// </summary>
    internal sealed class RdTextReader
    {
        private static readonly string[] _singleWordStatements = new string[]
        {
            "ELSE", "ENDIF", "ENDFOR", "ENDWHILE", "ENDTEST", "ENDPROC", "ENDFUNC", "ENDTRAP",
            "ENDMODULE", "BACKWARD", "ENDBACKWARD", "UNDO", "ENDRECORD"
        };

        private readonly List<RdToken> _tokens = new List<RdToken>();
        private readonly List<RdStatement> _statements = new List<RdStatement>();

        internal RdTextReader(string text)
        {
            Tokenize(text ?? string.Empty);
            SplitStatements();
        }

        internal IList<RdToken> Tokens
        {
            get { return _tokens; }
        }

        internal IList<RdStatement> Statements
        {
            get { return _statements; }
        }

        #region Tokens

        private void Tokenize(string text)
        {
            string[] lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            for (int l = 0; l < lines.Length; l++)
            {
                string line = lines[l];
                int i = 0;
                while (i < line.Length)
                {
                    char c = line[i];
                    if (char.IsWhiteSpace(c))
                    {
                        i++;
                        continue;
                    }
                    if (c == '!')
                    {
                        break;
                    }
                    RdToken token = new RdToken();
                    token.Line = l + 1;
                    token.Column = i + 1;
                    int start = i;
                    if (char.IsLetter(c) || c == '_')
                    {
                        while (i < line.Length && (char.IsLetterOrDigit(line[i]) || line[i] == '_'))
                        {
                            i++;
                        }
                        token.Kind = RdTokenKind.Identifier;
                    }
                    else if (char.IsDigit(c) || (c == '.' && i + 1 < line.Length && char.IsDigit(line[i + 1])))
                    {
                        while (i < line.Length && (char.IsDigit(line[i]) || line[i] == '.'))
                        {
                            i++;
                        }
                        if (i < line.Length && (line[i] == 'E' || line[i] == 'e'))
                        {
                            int j = i + 1;
                            if (j < line.Length && (line[j] == '+' || line[j] == '-'))
                            {
                                j++;
                            }
                            if (j < line.Length && char.IsDigit(line[j]))
                            {
                                i = j;
                                while (i < line.Length && char.IsDigit(line[i]))
                                {
                                    i++;
                                }
                            }
                        }
                        token.Kind = RdTokenKind.Number;
                    }
                    else if (c == '"')
                    {
                        i++;
                        while (i < line.Length)
                        {
                            if (line[i] == '"')
                            {
                                if (i + 1 < line.Length && line[i + 1] == '"')
                                {
                                    i += 2;
                                    continue;
                                }
                                i++;
                                break;
                            }
                            i++;
                        }
                        token.Kind = RdTokenKind.String;
                    }
                    else if (c == '<' && IsPlaceholderAt(line, i))
                    {
                        i = line.IndexOf('>', i) + 1;
                        token.Kind = RdTokenKind.Placeholder;
                    }
                    else
                    {
                        token.Kind = RdTokenKind.Punctuation;
                        if (i + 1 < line.Length)
                        {
                            string two = line.Substring(i, 2);
                            if (two == ":=" || two == "<=" || two == ">=" || two == "<>")
                            {
                                i += 2;
                            }
                            else
                            {
                                i++;
                            }
                        }
                        else
                        {
                            i++;
                        }
                    }
                    token.Text = line.Substring(start, i - start);
                    token.EndLine = l + 1;
                    token.EndColumn = i;
                    _tokens.Add(token);
                }
            }
        }

        /// <summary>True at a placeholder such as &lt;EXP&gt;, &lt;SMT&gt;, &lt;VAR&gt;, &lt;ID&gt;.</summary>
        internal static bool IsPlaceholderAt(string line, int i)
        {
            int j = i + 1;
            while (j < line.Length && char.IsLetter(line[j]) && char.IsUpper(line[j]))
            {
                j++;
            }
            return j > i + 1 && j < line.Length && line[j] == '>';
        }

        #endregion Tokens

        #region Statements

        private bool IsWord(int index, string word)
        {
            return index < _tokens.Count && _tokens[index].IsIdentifier && _tokens[index].Is(word);
        }

        private bool IsPunct(int index, string text)
        {
            return index < _tokens.Count && _tokens[index].Kind == RdTokenKind.Punctuation && _tokens[index].Text == text;
        }

        /// <summary>The index of the token closing the bracket at index, or the last token.</summary>
        private int MatchBracket(int index)
        {
            int depth = 0;
            for (int i = index; i < _tokens.Count; i++)
            {
                if (_tokens[i].Kind != RdTokenKind.Punctuation)
                {
                    continue;
                }
                string t = _tokens[i].Text;
                if (t == "(" || t == "[" || t == "{")
                {
                    depth++;
                }
                else if (t == ")" || t == "]" || t == "}")
                {
                    depth--;
                    if (depth == 0)
                    {
                        return i;
                    }
                }
            }
            return _tokens.Count - 1;
        }

        /// <summary>
        /// The index of the first token at bracket depth 0 from index on that is one of the
        /// given punctuations or words, or -1.
        /// </summary>
        private int FindAtDepth0(int index, string[] punctuations, string[] words)
        {
            int depth = 0;
            for (int i = index; i < _tokens.Count; i++)
            {
                RdToken token = _tokens[i];
                if (token.Kind == RdTokenKind.Punctuation)
                {
                    string t = token.Text;
                    if (depth == 0 && punctuations != null && Array.IndexOf(punctuations, t) >= 0)
                    {
                        return i;
                    }
                    if (t == "(" || t == "[" || t == "{")
                    {
                        depth++;
                    }
                    else if (t == ")" || t == "]" || t == "}")
                    {
                        depth--;
                    }
                    if (t == ";" && depth <= 0)
                    {
                        return punctuations != null && Array.IndexOf(punctuations, ";") >= 0 ? i : -1;
                    }
                }
                else if (depth == 0 && words != null && token.IsIdentifier)
                {
                    foreach (string word in words)
                    {
                        if (token.Is(word))
                        {
                            return i;
                        }
                    }
                }
            }
            return -1;
        }

        private int EndOfSimpleStatement(int index)
        {
            for (int i = index; i < _tokens.Count; i++)
            {
                if (IsPunct(i, ";"))
                {
                    return i;
                }
                // A missing ';' ends the statement before the next block word.
                if (i > index && _tokens[i].IsIdentifier && IsBlockWord(_tokens[i].Text) &&
                    _tokens[i].Line != _tokens[i - 1].Line)
                {
                    return i - 1;
                }
            }
            return _tokens.Count - 1;
        }

        private static bool IsBlockWord(string word)
        {
            string upper = word.ToUpperInvariant();
            return Array.IndexOf(_singleWordStatements, upper) >= 0 || upper == "PROC" || upper == "FUNC" ||
                   upper == "TRAP" || upper == "MODULE" || upper == "ELSEIF" || upper == "ERROR";
        }

        private void Add(RdStatementKind kind, int first, int last, string routine)
        {
            RdStatement statement = new RdStatement();
            statement.Kind = kind;
            statement.First = first;
            statement.Last = System.Math.Max(first, System.Math.Min(last, _tokens.Count - 1));
            statement.Routine = routine;
            _statements.Add(statement);
        }

        private void SplitStatements()
        {
            string routine = null;
            int i = 0;
            while (i < _tokens.Count)
            {
                RdToken token = _tokens[i];
                int k = i;
                while (IsWord(k, "LOCAL") || IsWord(k, "TASK"))
                {
                    k++;
                }
                if (k >= _tokens.Count)
                {
                    Add(RdStatementKind.Other, i, _tokens.Count - 1, routine);
                    break;
                }
                RdToken head = _tokens[k];
                string word = head.IsIdentifier ? head.Text.ToUpperInvariant() : string.Empty;
                int end;
                switch (word)
                {
                    case "MODULE":
                        end = k + 1;
                        if (IsPunct(end + 1, "("))
                        {
                            end = MatchBracket(end + 1);
                        }
                        Add(RdStatementKind.Structure, i, end, null);
                        routine = null;
                        i = end + 1;
                        continue;
                    case "PROC":
                    case "FUNC":
                    case "TRAP":
                        {
                            int nameIndex = word == "FUNC" ? k + 2 : k + 1;
                            end = nameIndex;
                            if (word != "TRAP" && IsPunct(nameIndex + 1, "("))
                            {
                                end = MatchBracket(nameIndex + 1);
                            }
                            string name = nameIndex < _tokens.Count ? _tokens[nameIndex].Text : string.Empty;
                            Add(RdStatementKind.Structure, i, end, name);
                            _statements[_statements.Count - 1].HeaderName = name;
                            _statements[_statements.Count - 1].HeaderWord = word;
                            routine = name;
                            i = end + 1;
                            continue;
                        }
                    case "ENDPROC":
                    case "ENDFUNC":
                    case "ENDTRAP":
                        Add(RdStatementKind.Structure, i, k, routine);
                        routine = null;
                        i = k + 1;
                        continue;
                    case "RECORD":
                        end = FindAtDepth0(k, null, new string[] { "ENDRECORD" });
                        end = end < 0 ? _tokens.Count - 1 : end;
                        Add(RdStatementKind.Structure, i, end, routine);
                        i = end + 1;
                        continue;
                    case "VAR":
                    case "PERS":
                    case "CONST":
                    case "ALIAS":
                        end = EndOfSimpleStatement(k);
                        Add(RdStatementKind.Declaration, i, end, routine);
                        i = end + 1;
                        continue;
                    case "IF":
                    case "ELSEIF":
                        end = FindAtDepth0(k + 1, new string[] { ";" }, new string[] { "THEN" });
                        if (end < 0)
                        {
                            end = EndOfSimpleStatement(k);
                        }
                        Add(_tokens[end].Is("THEN") ? RdStatementKind.Structure : RdStatementKind.Other, i, end, routine);
                        i = end + 1;
                        continue;
                    case "WHILE":
                    case "FOR":
                        end = FindAtDepth0(k + 1, new string[] { ";" }, new string[] { "DO" });
                        end = end < 0 ? EndOfSimpleStatement(k) : end;
                        Add(RdStatementKind.Structure, i, end, routine);
                        i = end + 1;
                        continue;
                    case "TEST":
                        end = FindAtDepth0(k + 1, new string[] { ";" }, new string[] { "CASE", "DEFAULT", "ENDTEST" });
                        end = end < 0 ? _tokens.Count - 1 : end - 1;
                        Add(RdStatementKind.Structure, i, end, routine);
                        i = end + 1;
                        continue;
                    case "CASE":
                    case "DEFAULT":
                        end = FindAtDepth0(k + 1, new string[] { ":", ";" }, null);
                        end = end < 0 ? k : end;
                        Add(RdStatementKind.Structure, i, end, routine);
                        i = end + 1;
                        continue;
                    case "ERROR":
                        end = k;
                        if (IsPunct(k + 1, "("))
                        {
                            end = MatchBracket(k + 1);
                        }
                        Add(RdStatementKind.Structure, i, end, routine);
                        i = end + 1;
                        continue;
                }
                if (word.Length > 0 && Array.IndexOf(_singleWordStatements, word) >= 0)
                {
                    Add(RdStatementKind.Structure, i, k, routine);
                    i = k + 1;
                    continue;
                }
                if ((head.IsIdentifier || head.Kind == RdTokenKind.Placeholder) && IsPunct(k + 1, ":"))
                {
                    // A label.
                    Add(RdStatementKind.Structure, i, k + 1, routine);
                    i = k + 2;
                    continue;
                }
                end = EndOfSimpleStatement(k);
                RdStatementKind kind = RdStatementKind.Other;
                if ((head.IsIdentifier || head.Kind == RdTokenKind.Placeholder) && !IsKeyword(head.Text))
                {
                    if (IsPunct(k + 1, ":=") || IsPunct(k + 1, "{") || IsPunct(k + 1, "."))
                    {
                        kind = RdStatementKind.Assignment;
                    }
                    else if (head.IsIdentifier)
                    {
                        kind = RdStatementKind.Call;
                    }
                }
                Add(kind, i, end, routine);
                i = end + 1;
            }
        }

        private static bool IsKeyword(string word)
        {
            foreach (string reserved in RapidDefinitions.Instance.ReservedWords)
            {
                if (reserved.Equals(word, StringComparison.OrdinalIgnoreCase))
                {
                    // EXIT is a reserved word but written as an instruction.
                    return !reserved.Equals("EXIT", StringComparison.OrdinalIgnoreCase);
                }
            }
            return false;
        }

        /// <summary>The statement whose tokens span the position (1-based line and column), or null.</summary>
        internal RdStatement FindStatement(int line, int column)
        {
            RdStatement before = null;
            foreach (RdStatement statement in _statements)
            {
                RdToken first = _tokens[statement.First];
                RdToken last = _tokens[statement.Last];
                if (Compare(line, column, first.Line, first.Column) < 0)
                {
                    break;
                }
                if (Compare(line, column, last.EndLine, last.EndColumn) <= 0)
                {
                    return statement;
                }
                before = statement;
            }
            // A position in the blanks before a statement on its own line belongs to it.
            int index = before == null ? 0 : _statements.IndexOf(before) + 1;
            if (index < _statements.Count)
            {
                RdToken first = _tokens[_statements[index].First];
                if (first.Line == line && column <= first.Column)
                {
                    return _statements[index];
                }
            }
            return null;
        }

        private static int Compare(int line1, int column1, int line2, int column2)
        {
            if (line1 != line2)
            {
                return line1.CompareTo(line2);
            }
            return column1.CompareTo(column2);
        }

        #endregion Statements

        #region Calls

        /// <summary>
        /// The arguments of a call statement, in order, without the routine name (token First).
        /// </summary>
        internal List<RdCallArgument> GetCallArguments(RdStatement statement)
        {
            List<RdCallArgument> arguments = new List<RdCallArgument>();
            int first = statement.First;
            while (IsWord(first, "LOCAL") || IsWord(first, "TASK"))
            {
                first++;
            }
            int end = statement.Last;
            if (IsPunct(end, ";"))
            {
                end--;
            }
            int i = first + 1;
            while (i <= end)
            {
                if (IsPunct(i, ","))
                {
                    i++;
                    continue;
                }
                RdCallArgument argument = new RdCallArgument();
                argument.First = i;
                if (IsPunct(i, "\\") && i + 1 <= end)
                {
                    argument.Optional = true;
                    argument.Name = _tokens[i + 1].Text;
                    if (IsPunct(i + 2, ":=") && i + 2 <= end)
                    {
                        argument.Last = EndOfArgument(i + 3, end);
                    }
                    else
                    {
                        argument.IsSwitch = true;
                        argument.Last = i + 1;
                    }
                }
                else
                {
                    argument.Last = EndOfArgument(i, end);
                }
                arguments.Add(argument);
                i = argument.Last + 1;
            }
            return arguments;
        }

        private int EndOfArgument(int index, int end)
        {
            int depth = 0;
            int i = index;
            for (; i <= end; i++)
            {
                RdToken token = _tokens[i];
                if (token.Kind != RdTokenKind.Punctuation)
                {
                    continue;
                }
                string t = token.Text;
                if (depth == 0 && (t == "," || t == "\\") && i > index)
                {
                    return i - 1;
                }
                if (t == "(" || t == "[" || t == "{")
                {
                    depth++;
                }
                else if (t == ")" || t == "]" || t == "}")
                {
                    depth--;
                }
            }
            return System.Math.Max(index, System.Math.Min(end, _tokens.Count - 1));
        }

        /// <summary>The text between two tokens as they are written, from the original lines.</summary>
        internal static string TextOf(string[] lines, RdToken first, RdToken last)
        {
            StringBuilder text = new StringBuilder();
            for (int line = first.Line; line <= last.EndLine && line <= lines.Length; line++)
            {
                string content = lines[line - 1];
                int from = line == first.Line ? first.Column - 1 : 0;
                int to = line == last.EndLine ? last.EndColumn : content.Length;
                from = System.Math.Max(0, System.Math.Min(from, content.Length));
                to = System.Math.Max(from, System.Math.Min(to, content.Length));
                if (line != first.Line)
                {
                    text.Append("\r\n");
                }
                text.Append(content.Substring(from, to - from));
            }
            return text.ToString();
        }

        #endregion Calls

        #region Declarations

        /// <summary>
        /// The parameters of a routine header statement (PROC name(...)), numbered like the
        /// system's: a ',' starts the next ParNum, a '|' the next alternative.
        /// </summary>
        internal List<Parameter> GetHeaderParameters(RdStatement header, string routineUrl)
        {
            List<Parameter> parameters = new List<Parameter>();
            if (header.HeaderName == null)
            {
                return parameters;
            }
            int open = -1;
            for (int i = header.First; i <= header.Last; i++)
            {
                if (IsPunct(i, "("))
                {
                    open = i;
                    break;
                }
            }
            if (open < 0)
            {
                return parameters;
            }
            int close = header.Last;
            int parNum = 1;
            int altNum = 1;
            int start = open + 1;
            for (int i = open + 1; i <= close; i++)
            {
                bool separator = IsPunct(i, ",") || IsPunct(i, "|") || i == close;
                if (!separator)
                {
                    continue;
                }
                if (i > start)
                {
                    Parameter parameter = ReadHeaderParameter(header.HeaderName, routineUrl, start, i - 1, parNum, altNum);
                    if (parameter != null)
                    {
                        parameters.Add(parameter);
                    }
                }
                if (IsPunct(i, "|"))
                {
                    altNum++;
                }
                else
                {
                    parNum++;
                    altNum = 1;
                }
                start = i + 1;
            }
            return parameters;
        }

        private Parameter ReadHeaderParameter(string routine, string routineUrl, int first, int last, int parNum, int altNum)
        {
            int i = first;
            bool optional = false;
            if (IsPunct(i, "\\"))
            {
                optional = true;
                i++;
            }
            ParameterMode mode = ParameterMode.In;
            if (IsWord(i, "VAR") || IsWord(i, "PERS") || IsWord(i, "INOUT"))
            {
                mode = Parameter.ParseMode(_tokens[i].Text);
                i++;
            }
            if (i + 1 > last)
            {
                return null;
            }
            string type = _tokens[i].Text;
            string name = _tokens[i + 1].Text;
            bool isArray = IsPunct(i + 2, "{");
            // An alternative written after '|' is optional like the first one.
            if (altNum > 1)
            {
                optional = true;
            }
            return new Parameter(routine, routineUrl, name, type, parNum, altNum, !optional, mode, isArray, null, false);
        }

        /// <summary>The data declarations of the text, with their module and routine.</summary>
        internal List<RdDeclaration> GetDeclarations(string moduleName)
        {
            List<RdDeclaration> declarations = new List<RdDeclaration>();
            foreach (RdStatement statement in _statements)
            {
                if (statement.Kind != RdStatementKind.Declaration)
                {
                    continue;
                }
                int i = statement.First;
                bool local = false;
                while (IsWord(i, "LOCAL") || IsWord(i, "TASK"))
                {
                    local |= IsWord(i, "LOCAL");
                    i++;
                }
                if (IsWord(i, "ALIAS") || i + 2 > statement.Last)
                {
                    continue;
                }
                RdDeclaration declaration = new RdDeclaration();
                declaration.Storage = _tokens[i].Text.ToUpperInvariant();
                declaration.Type = _tokens[i + 1].Text;
                declaration.Name = _tokens[i + 2].Text;
                declaration.Local = local;
                declaration.Module = moduleName;
                declaration.Routine = statement.Routine;
                declaration.Line = _tokens[i].Line;
                declarations.Add(declaration);
            }
            return declarations;
        }

        #endregion Declarations
    }
}
