// Part of the stand-in for the robot controller (a device): in-memory RAPID program model for the pendant screens.
//
// The RAPID parser of the stand-in: a plain tokenizer and recursive-descent parser for the part of RAPID
// the pendant screens navigate. Module.cs re-parses the whole module text after every change.
//
// Parse tree API (internal, for the other stand-in parts):
//   RapidParser.Parse(IList<string> lines) -> RapidParseResult { RapidNode Root; List<RapidToken> Tokens;
//                                                               List<RapidParseError> Errors }
//   RapidNode (one object of the program):
//     Kind         NodeKind: Module, DataDecl, Routine, RoutineParameter, Instruction (also procedure calls),
//                  Assignment, If, For, While, Test, Return, Goto, Label, Comment, Keyword (EXIT, RETRY, ...),
//                  StatementPlaceholder (<SMT>), Literal, Reference, Call (function call), Aggregate ([..]),
//                  Binary, Unary, Parenthesis, Placeholder (<EXP>, <ARG>, ...), OptionalArgument, Error.
//     Type         RobObjectType reported by Module.GetObject.
//     Range        exact TextRange of the object's text (1-based lines and columns, End inclusive).
//     Parent, Children (in text order), ListId (children with the same ListId form one list, e.g. the
//                  arguments of an instruction or the statements of one IF branch), ListNumber (1-based).
//     Name         declared or called name (data, routine, instruction, optional argument, referenced data,
//                  label, FOR variable); Keyword (VAR/PERS/CONST, PROC/FUNC/TRAP, IF, ...).
//     DataType     declared data type (declarations, parameters, FUNC result) or literal type; "<NONE>" else.
//     NameRange    range of the name; ValueRange the value (data declaration initial value, optional argument
//                  value) or Default; Local (LOCAL declaration); IsStatement; IsArgument (an argument of an
//                  instruction or function call); ExpType.
//   Statements of a routine are its children with IsStatement and ListId 1; local data declarations are
//   children with Kind DataDecl. An If node's lists: 0 = conditions, 1.. = branches. Parameters: ListId 0.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal
{
    internal enum TokenKind
    {
        Identifier,
        Number,
        String,
        Operator,
        Comment,
        Placeholder,
    }

    internal sealed class RapidToken
    {
        public TokenKind Kind;
        public string Text;
        public TextPosition Start;
        public TextPosition End;

        public TextRange Range
        {
            get { return new TextRange(Start, End); }
        }

        public bool Is(string text)
        {
            return (Kind == TokenKind.Operator || Kind == TokenKind.Identifier) &&
                string.Equals(Text, text, StringComparison.OrdinalIgnoreCase);
        }
    }

    internal sealed class RapidParseError
    {
        public TextPosition Position;
        public string Message;
    }

    internal enum NodeKind
    {
        Module,
        DataDecl,
        Routine,
        RoutineParameter,
        Instruction,
        Assignment,
        If,
        For,
        While,
        Test,
        Return,
        Goto,
        Label,
        Comment,
        Keyword,
        StatementPlaceholder,
        Literal,
        Reference,
        Call,
        Aggregate,
        Binary,
        Unary,
        Parenthesis,
        Placeholder,
        OptionalArgument,
        Error,
    }

    internal sealed class RapidNode
    {
        public NodeKind Kind;
        public RobObjectType Type;
        public TextRange Range;
        public RapidNode Parent;
        public readonly List<RapidNode> Children = new List<RapidNode>();
        public int ListId;
        public int ListNumber;
        public int ListLength;
        public string Name;
        public string Keyword;
        public string DataType = "<NONE>";
        public TextRange NameRange;
        public TextRange ValueRange;
        public bool Local;
        public bool IsStatement;
        public bool IsArgument;
        public RobExpType ExpType;

        public RapidNode(NodeKind kind, RobObjectType type)
        {
            Kind = kind;
            Type = type;
        }

        public void Add(RapidNode child, int listId)
        {
            if (child == null)
            {
                return;
            }
            child.Parent = this;
            child.ListId = listId;
            Children.Add(child);
        }

        /// <summary>The nodes of this node's list (same parent and ListId), in text order.</summary>
        public List<RapidNode> ListMembers()
        {
            List<RapidNode> list = new List<RapidNode>();
            if (Parent == null)
            {
                list.Add(this);
                return list;
            }
            foreach (RapidNode n in Parent.Children)
            {
                if (n.ListId == ListId)
                {
                    list.Add(n);
                }
            }
            return list;
        }

        /// <summary>Numbers the lists of this node and all below it.</summary>
        public void NumberLists()
        {
            Dictionary<int, int> counts = new Dictionary<int, int>();
            foreach (RapidNode c in Children)
            {
                int n;
                counts.TryGetValue(c.ListId, out n);
                counts[c.ListId] = n + 1;
                c.ListNumber = n + 1;
            }
            foreach (RapidNode c in Children)
            {
                c.ListLength = counts[c.ListId];
                c.NumberLists();
            }
        }

        public IEnumerable<RapidNode> Descendants()
        {
            foreach (RapidNode c in Children)
            {
                yield return c;
                foreach (RapidNode d in c.Descendants())
                {
                    yield return d;
                }
            }
        }

        public RapidNode Ancestor(NodeKind kind)
        {
            RapidNode n = this;
            while (n != null && n.Kind != kind)
            {
                n = n.Parent;
            }
            return n;
        }
    }

    internal sealed class RapidParseResult
    {
        public RapidNode Root;
        public List<RapidToken> Tokens;
        public List<RapidParseError> Errors = new List<RapidParseError>();
    }

    /// <summary>Tokenizer and parser of one module's text.</summary>
    internal sealed class RapidParser
    {
        private static readonly string[] StatementEndWords =
        {
            "ENDPROC", "ENDFUNC", "ENDTRAP", "ENDMODULE", "ELSE", "ELSEIF", "ENDIF", "ENDFOR", "ENDWHILE",
            "ENDTEST", "CASE", "DEFAULT", "ERROR", "UNDO", "BACKWARD", "ENDRECORD",
        };

        private static readonly string[] ReservedWords =
        {
            "AND", "OR", "XOR", "NOT", "DIV", "MOD", "THEN", "DO", "FROM", "TO", "STEP", "WITH",
        };

        private readonly List<RapidToken> _tokens;
        private readonly RapidParseResult _result;
        private int _pos;

        private RapidParser(List<RapidToken> tokens, RapidParseResult result)
        {
            _tokens = tokens;
            _result = result;
        }

        public static RapidParseResult Parse(IList<string> lines)
        {
            RapidParseResult result = new RapidParseResult();
            result.Tokens = Tokenize(lines, result.Errors);
            List<RapidToken> tokens = new List<RapidToken>();
            foreach (RapidToken t in result.Tokens)
            {
                tokens.Add(t);
            }
            RapidParser parser = new RapidParser(tokens, result);
            result.Root = parser.ParseModule(lines);
            result.Root.NumberLists();
            return result;
        }

        #region tokenizer

        public static List<RapidToken> Tokenize(IList<string> lines, List<RapidParseError> errors)
        {
            List<RapidToken> tokens = new List<RapidToken>();
            for (int li = 0; li < lines.Count; li++)
            {
                string s = lines[li] ?? string.Empty;
                int line = li + 1;
                int i = 0;
                while (i < s.Length)
                {
                    char c = s[i];
                    if (char.IsWhiteSpace(c))
                    {
                        i++;
                        continue;
                    }
                    int start = i;
                    TokenKind kind;
                    if (c == '!')
                    {
                        kind = TokenKind.Comment;
                        i = s.Length;
                    }
                    else if (c == '"')
                    {
                        kind = TokenKind.String;
                        i++;
                        bool closed = false;
                        while (i < s.Length)
                        {
                            if (s[i] == '"')
                            {
                                if (i + 1 < s.Length && s[i + 1] == '"')
                                {
                                    i += 2;
                                    continue;
                                }
                                i++;
                                closed = true;
                                break;
                            }
                            if (s[i] == '\\' && i + 1 < s.Length && s[i + 1] == '\\')
                            {
                                i += 2;
                                continue;
                            }
                            i++;
                        }
                        if (!closed && errors != null)
                        {
                            errors.Add(new RapidParseError { Position = new TextPosition(line, start + 1), Message = "Unterminated string" });
                        }
                    }
                    else if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
                    {
                        kind = TokenKind.Number;
                        while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '.' ||
                            ((s[i] == '+' || s[i] == '-') && (s[i - 1] == 'E' || s[i - 1] == 'e') && !s.Substring(start, i - start).StartsWith("0x", StringComparison.OrdinalIgnoreCase))))
                        {
                            i++;
                        }
                    }
                    else if (char.IsLetter(c) || c == '_')
                    {
                        kind = TokenKind.Identifier;
                        while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_'))
                        {
                            i++;
                        }
                    }
                    else if (c == '<' && IsPlaceholderAt(s, i))
                    {
                        kind = TokenKind.Placeholder;
                        i = s.IndexOf('>', i) + 1;
                    }
                    else
                    {
                        kind = TokenKind.Operator;
                        string two = i + 1 < s.Length ? s.Substring(i, 2) : null;
                        if (two == ":=" || two == "<=" || two == ">=" || two == "<>")
                        {
                            i += 2;
                        }
                        else
                        {
                            i++;
                        }
                    }
                    RapidToken tok = new RapidToken();
                    tok.Kind = kind;
                    tok.Text = s.Substring(start, i - start);
                    tok.Start = new TextPosition(line, start + 1);
                    tok.End = new TextPosition(line, i);
                    tokens.Add(tok);
                }
            }
            return tokens;
        }

        private static bool IsPlaceholderAt(string s, int i)
        {
            int close = s.IndexOf('>', i);
            if (close < i + 2)
            {
                return false;
            }
            for (int k = i + 1; k < close; k++)
            {
                if (!char.IsUpper(s[k]))
                {
                    return false;
                }
            }
            return true;
        }

        #endregion

        #region token helpers

        private RapidToken Peek(int ahead)
        {
            int p = _pos;
            int n = 0;
            while (p < _tokens.Count)
            {
                if (_tokens[p].Kind != TokenKind.Comment)
                {
                    if (n == ahead)
                    {
                        return _tokens[p];
                    }
                    n++;
                }
                p++;
            }
            return null;
        }

        private RapidToken Current
        {
            get { return Peek(0); }
        }

        /// <summary>Moves past comments (returned as Comment nodes when wanted) to the next token.</summary>
        private void SkipComments(RapidNode owner, int listId)
        {
            while (_pos < _tokens.Count && _tokens[_pos].Kind == TokenKind.Comment)
            {
                if (owner != null)
                {
                    RapidToken t = _tokens[_pos];
                    RapidNode c = new RapidNode(NodeKind.Comment, RobObjectType.Comment);
                    c.Range = t.Range;
                    c.Name = t.Text;
                    c.IsStatement = true;
                    owner.Add(c, listId);
                }
                _pos++;
            }
        }

        private RapidToken Next()
        {
            while (_pos < _tokens.Count && _tokens[_pos].Kind == TokenKind.Comment)
            {
                _pos++;
            }
            if (_pos >= _tokens.Count)
            {
                return null;
            }
            return _tokens[_pos++];
        }

        private RapidToken _last;

        private RapidToken Take()
        {
            RapidToken t = Next();
            if (t != null)
            {
                _last = t;
            }
            return t;
        }

        private bool At(string text)
        {
            RapidToken t = Current;
            return t != null && t.Is(text);
        }

        private bool Accept(string text)
        {
            if (At(text))
            {
                Take();
                return true;
            }
            return false;
        }

        private void Expect(string text)
        {
            if (!Accept(text))
            {
                Error(Current, "'" + text + "' expected");
            }
        }

        private void Error(RapidToken at, string message)
        {
            TextPosition pos;
            if (at != null)
            {
                pos = at.Start;
            }
            else if (_last != null)
            {
                pos = new TextPosition(_last.End.Line, _last.End.Column + 1);
            }
            else
            {
                pos = new TextPosition(1, 1);
            }
            // One error per position is enough.
            foreach (RapidParseError e in _result.Errors)
            {
                if (e.Position.Equals(pos))
                {
                    return;
                }
            }
            _result.Errors.Add(new RapidParseError { Position = pos, Message = message });
        }

        private static bool IsWord(RapidToken t, params string[] words)
        {
            if (t == null || t.Kind != TokenKind.Identifier)
            {
                return false;
            }
            foreach (string w in words)
            {
                if (string.Equals(t.Text, w, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private TextPosition LastEnd
        {
            get { return _last != null ? _last.End : new TextPosition(1, 1); }
        }

        private void Finish(RapidNode node, TextPosition start)
        {
            node.Range = new TextRange(start, LastEnd);
        }

        #endregion

        #region module and declarations

        private RapidNode ParseModule(IList<string> lines)
        {
            RapidNode module = new RapidNode(NodeKind.Module, RobObjectType.Module);
            int lastLine = System.Math.Max(1, lines.Count);
            int lastCol = lines.Count > 0 ? lines[lines.Count - 1].Length : 0;
            module.Range = new TextRange(1, 1, lastLine, lastCol);
            SkipComments(module, 0);
            RapidToken first = Current;
            if (!IsWord(first, "MODULE"))
            {
                Error(first, "MODULE expected");
                // Still parse declarations and routines, so that a module without header is usable.
            }
            else
            {
                Take();
                TakeName(module, "Module name expected", false);
                if (At("("))
                {
                    Take();
                    StringBuilder attrs = new StringBuilder();
                    while (Current != null && !At(")"))
                    {
                        attrs.Append(Take().Text);
                    }
                    Expect(")");
                    module.Keyword = attrs.ToString();
                }
                module.ValueRange = new TextRange(module.Range.Start, LastEnd);
            }
            while (true)
            {
                SkipComments(module, 0);
                RapidToken t = Current;
                if (t == null)
                {
                    if (IsWord(first, "MODULE"))
                    {
                        Error(null, "ENDMODULE expected");
                    }
                    break;
                }
                if (IsWord(t, "ENDMODULE"))
                {
                    Take();
                    break;
                }
                RapidNode item = ParseModuleItem();
                module.Add(item, 0);
            }
            SkipComments(module, 0);
            if (Current != null)
            {
                Error(Current, "Text after ENDMODULE");
            }
            return module;
        }

        private RapidNode ParseModuleItem()
        {
            RapidToken t = Current;
            int save = _pos;
            bool local = false;
            RapidToken first = t;
            if (IsWord(t, "LOCAL", "TASK"))
            {
                local = IsWord(t, "LOCAL");
                Take();
                t = Current;
            }
            if (IsWord(t, "VAR", "PERS", "CONST"))
            {
                RapidNode d = ParseDataDecl(first.Start);
                d.Local = local;
                return d;
            }
            if (IsWord(t, "PROC", "FUNC", "TRAP"))
            {
                RapidNode r = ParseRoutine(first.Start);
                r.Local = local;
                return r;
            }
            // A RECORD declaration becomes one Error node of type Undefined, with none of its
            // components kept. In RAPID it declares a data type.
            if (IsWord(t, "RECORD"))
            {
                return SkipBlock(first.Start, "ENDRECORD");
            }
            if (t.Kind == TokenKind.Placeholder)
            {
                Take();
                RapidNode p = new RapidNode(NodeKind.StatementPlaceholder, RobObjectType.Statement);
                p.Name = t.Text;
                p.IsStatement = true;
                Accept(";");
                Finish(p, t.Start);
                return p;
            }
            _pos = save;
            Error(t, "Declaration expected");
            return SkipStatement(t.Start);
        }

        private RapidNode SkipBlock(TextPosition start, string endWord)
        {
            RapidNode n = new RapidNode(NodeKind.Error, RobObjectType.Undefined);
            while (Current != null && !At(endWord))
            {
                Take();
            }
            Expect(endWord);
            Finish(n, start);
            return n;
        }

        /// <summary>Skips to the next ';' or to a word that ends a statement list.</summary>
        private RapidNode SkipStatement(TextPosition start)
        {
            RapidNode n = new RapidNode(NodeKind.Error, RobObjectType.Undefined);
            n.IsStatement = true;
            bool any = false;
            while (Current != null)
            {
                if (any && IsWord(Current, StatementEndWords))
                {
                    break;
                }
                if (any && IsWord(Current, "PROC", "FUNC", "TRAP", "LOCAL") && Current.Start.Column == 1)
                {
                    break;
                }
                RapidToken t = Take();
                any = true;
                if (t.Is(";"))
                {
                    break;
                }
            }
            Finish(n, start);
            return n;
        }

        /// <summary>[LOCAL|TASK] VAR|PERS|CONST type name [{dims}] [:= value] ;</summary>
        private RapidNode ParseDataDecl(TextPosition start)
        {
            RapidToken kw = Take();
            string storage = kw.Text.ToUpperInvariant();
            RobObjectType type = storage == "VAR" ? RobObjectType.Variable :
                storage == "PERS" ? RobObjectType.PersistentVariable : RobObjectType.Constant;
            RapidNode d = new RapidNode(NodeKind.DataDecl, type);
            d.Keyword = storage;
            d.IsStatement = true;
            RapidToken dt = Take();
            if (dt == null || (dt.Kind != TokenKind.Identifier && dt.Kind != TokenKind.Placeholder))
            {
                Error(dt, "Data type expected");
            }
            else
            {
                d.DataType = dt.Text;
            }
            TakeName(d, "Data name expected");
            // The braces hold the array dimensions in RAPID. Here they are read past, and no node
            // field keeps them.
            if (At("{"))
            {
                Take();
                while (Current != null && !At("}") && !At(";"))
                {
                    Take();
                }
                Expect("}");
            }
            if (Accept(":="))
            {
                RapidNode value = AddCondition(d, "Value expected");
                if (value != null)
                {
                    d.ValueRange = value.Range;
                }
            }
            Expect(";");
            Finish(d, start);
            return d;
        }

        /// <summary>Takes the name of a declaration (an identifier or a placeholder), else reports it missing.</summary>
        /// <summary>Takes the name of n (an identifier, or a placeholder where allowed), else reports it missing.</summary>
        private bool TakeName(RapidNode n, string missing, bool placeholder = true)
        {
            RapidToken name = Take();
            if (name == null || (name.Kind != TokenKind.Identifier && !(placeholder && name.Kind == TokenKind.Placeholder)))
            {
                Error(name, missing);
                return false;
            }
            n.Name = name.Text;
            n.NameRange = name.Range;
            return true;
        }

        /// <summary>PROC name(params) ... ENDPROC, FUNC type name(params) ... ENDFUNC, TRAP name ... ENDTRAP.</summary>
        private RapidNode ParseRoutine(TextPosition start)
        {
            RapidToken kw = Take();
            string keyword = kw.Text.ToUpperInvariant();
            RapidNode r = new RapidNode(NodeKind.Routine, RobObjectType.ProcedureDeclaration);
            r.Keyword = keyword;
            if (keyword == "FUNC")
            {
                RapidToken dt = Take();
                if (dt == null || dt.Kind != TokenKind.Identifier)
                {
                    Error(dt, "Data type expected");
                }
                else
                {
                    r.DataType = dt.Text;
                }
            }
            TakeName(r, "Routine name expected");
            if (keyword != "TRAP")
            {
                if (At("("))
                {
                    Take();
                    ParseParameters(r);
                    Expect(")");
                }
                else
                {
                    Error(Current, "'(' expected");
                }
            }
            string endWord = "END" + keyword;
            // Body: statement list 1; handlers (BACKWARD, ERROR, UNDO) lists 2, 3, 4.
            int listId = 1;
            while (true)
            {
                ParseStatementList(r, listId);
                RapidToken t = Current;
                if (t == null)
                {
                    Error(null, endWord + " expected");
                    break;
                }
                if (IsWord(t, endWord))
                {
                    Take();
                    break;
                }
                if (IsWord(t, "BACKWARD", "ERROR", "UNDO"))
                {
                    Take();
                    listId = IsWord(t, "BACKWARD") ? 2 : IsWord(t, "ERROR") ? 3 : 4;
                    if (IsWord(t, "ERROR") && At("("))
                    {
                        while (Current != null && !At(")"))
                        {
                            Take();
                        }
                        Expect(")");
                    }
                    continue;
                }
                if (IsWord(t, "PROC", "FUNC", "TRAP", "ENDMODULE") || (IsWord(t, "LOCAL") && IsWord(Peek(1), "PROC", "FUNC", "TRAP")))
                {
                    Error(t, endWord + " expected");
                    break;
                }
                Error(t, "Unexpected '" + t.Text + "'");
                r.Add(SkipStatement(t.Start), listId);
            }
            Finish(r, start);
            return r;
        }

        private void ParseParameters(RapidNode routine)
        {
            while (Current != null && !At(")"))
            {
                RapidToken first = Current;
                RapidNode p = new RapidNode(NodeKind.RoutineParameter, RobObjectType.Parameter);
                RapidToken lastIdent = null;
                RapidToken prevIdent = null;
                int depth = 0;
                while (Current != null)
                {
                    if (depth == 0 && (At(",") || At(")")))
                    {
                        break;
                    }
                    if (At("{"))
                    {
                        depth++;
                    }
                    else if (At("}"))
                    {
                        depth--;
                    }
                    else if (At("|"))
                    {
                        // Alternatives: the first one names the parameter.
                        if (p.Name == null && lastIdent != null)
                        {
                            p.Name = lastIdent.Text;
                            p.NameRange = lastIdent.Range;
                            p.DataType = prevIdent != null ? prevIdent.Text : "<NONE>";
                        }
                    }
                    RapidToken t = Take();
                    if (depth == 0 && t.Kind == TokenKind.Identifier)
                    {
                        prevIdent = lastIdent;
                        lastIdent = t;
                    }
                }
                if (p.Name == null && lastIdent != null)
                {
                    p.Name = lastIdent.Text;
                    p.NameRange = lastIdent.Range;
                    p.DataType = prevIdent != null ? prevIdent.Text : "<NONE>";
                }
                if (first.Is("\\"))
                {
                    p.Keyword = "\\";
                }
                else if (IsWord(first, "VAR", "PERS", "INOUT"))
                {
                    p.Keyword = first.Text.ToUpperInvariant();
                }
                if (p.Name == null)
                {
                    Error(first, "Parameter expected");
                }
                Finish(p, first.Start);
                routine.Add(p, 0);
                if (!Accept(","))
                {
                    break;
                }
            }
        }

        #endregion

        #region statements

        private bool AtStatementListEnd()
        {
            RapidToken t = Current;
            if (t == null)
            {
                return true;
            }
            if (IsWord(t, StatementEndWords))
            {
                return true;
            }
            if (t.Kind == TokenKind.Identifier && t.Start.Column == 1 &&
                (IsWord(t, "PROC", "FUNC", "TRAP") || (IsWord(t, "LOCAL") && IsWord(Peek(1), "PROC", "FUNC", "TRAP"))))
            {
                return true;
            }
            return false;
        }

        private void ParseStatementList(RapidNode owner, int listId)
        {
            while (true)
            {
                SkipComments(owner, listId);
                if (AtStatementListEnd())
                {
                    return;
                }
                int before = _pos;
                RapidNode s = ParseStatement();
                owner.Add(s, listId);
                if (_pos == before)
                {
                    Take();
                }
            }
        }

        private RapidNode ParseStatement()
        {
            RapidToken t = Current;
            TextPosition start = t.Start;
            if (t.Kind == TokenKind.Placeholder)
            {
                Take();
                RapidNode p = new RapidNode(NodeKind.StatementPlaceholder, RobObjectType.Statement);
                p.Name = t.Text;
                p.IsStatement = true;
                Accept(";");
                Finish(p, start);
                return p;
            }
            if (t.Kind != TokenKind.Identifier && !t.Is("%"))
            {
                Error(t, "Statement expected");
                return SkipStatement(start);
            }
            if (IsWord(t, "LOCAL", "TASK") && IsWord(Peek(1), "VAR", "PERS", "CONST"))
            {
                Take();
                RapidNode d = ParseDataDecl(start);
                d.Local = true;
                return d;
            }
            if (IsWord(t, "VAR", "PERS", "CONST"))
            {
                return ParseDataDecl(start);
            }
            if (IsWord(t, "IF"))
            {
                return ParseIf();
            }
            if (IsWord(t, "FOR"))
            {
                return ParseFor();
            }
            if (IsWord(t, "WHILE"))
            {
                return ParseWhile();
            }
            if (IsWord(t, "TEST"))
            {
                return ParseTest();
            }
            if (IsWord(t, "RETURN"))
            {
                Take();
                RapidNode r = new RapidNode(NodeKind.Return, RobObjectType.ReturnInstruction);
                r.Name = "RETURN";
                r.IsStatement = true;
                if (!At(";"))
                {
                    RapidNode e = ParseExpression();
                    if (e != null)
                    {
                        AddArgument(r, e, 0);
                    }
                }
                Expect(";");
                Finish(r, start);
                return r;
            }
            if (IsWord(t, "GOTO"))
            {
                Take();
                RapidNode g = new RapidNode(NodeKind.Goto, RobObjectType.GoToInstruction);
                g.IsStatement = true;
                TakeName(g, "Label expected", false);
                Expect(";");
                Finish(g, start);
                return g;
            }
            if (IsWord(t, "EXIT", "RETRY", "TRYNEXT") && Peek(1) != null && Peek(1).Is(";"))
            {
                Take();
                Take();
                RapidNode k = new RapidNode(NodeKind.Keyword, RobObjectType.Statement);
                k.Name = t.Text;
                k.Keyword = t.Text.ToUpperInvariant();
                k.IsStatement = true;
                Finish(k, start);
                return k;
            }
            if (IsWord(t, "RAISE", "CONNECT"))
            {
                Take();
                RapidNode k = new RapidNode(NodeKind.Keyword, RobObjectType.Statement);
                k.Name = t.Text;
                k.Keyword = t.Text.ToUpperInvariant();
                k.IsStatement = true;
                int list = 0;
                while (Current != null && !At(";") && !AtStatementListEnd())
                {
                    if (Accept("WITH"))
                    {
                        continue;
                    }
                    RapidNode e = ParseExpression();
                    if (e == null)
                    {
                        break;
                    }
                    AddArgument(k, e, list);
                }
                Expect(";");
                Finish(k, start);
                return k;
            }
            RapidToken next = Peek(1);
            if (t.Kind == TokenKind.Identifier && next != null && next.Is(":"))
            {
                Take();
                Take();
                RapidNode l = new RapidNode(NodeKind.Label, RobObjectType.JumpLabel);
                l.Name = t.Text;
                l.NameRange = t.Range;
                l.IsStatement = true;
                Finish(l, start);
                return l;
            }
            if (next != null && (next.Is(":=") || next.Is("{") || next.Is(".")))
            {
                return ParseAssignment();
            }
            return ParseInstruction();
        }

        private RapidNode ParseAssignment()
        {
            TextPosition start = Current.Start;
            RapidNode a = new RapidNode(NodeKind.Assignment, RobObjectType.Statement);
            a.IsStatement = true;
            RapidNode target = ParsePostfix(Reference(Take()));
            a.Name = target.Name;
            AddArgument(a, target, 0);
            Expect(":=");
            RapidNode value = ParseExpression();
            if (value == null)
            {
                Error(Current, "Expression expected");
            }
            else
            {
                AddArgument(a, value, 0);
            }
            Expect(";");
            Finish(a, start);
            return a;
        }

        private static RapidNode Reference(RapidToken t)
        {
            RapidNode r = new RapidNode(NodeKind.Reference, RobObjectType.String);
            r.Name = t.Text;
            r.NameRange = t.Range;
            r.Range = t.Range;
            return r;
        }

        private static RapidNode Leaf(NodeKind kind, RobObjectType type, RapidToken t, string dataType, RobExpType expType)
        {
            RapidNode n = new RapidNode(kind, type);
            n.Name = t.Text;
            n.Range = t.Range;
            n.DataType = dataType;
            n.ExpType = expType;
            return n;
        }

        /// <summary>name [\opt] arg, arg ... ;  (an instruction or a procedure call)</summary>
        private RapidNode ParseInstruction()
        {
            RapidToken t = Take();
            TextPosition start = t.Start;
            RapidNode ins = new RapidNode(NodeKind.Instruction, RobObjectType.Instruction);
            ins.IsStatement = true;
            ins.Name = t.Text;
            ins.NameRange = t.Range;
            if (t.Is("%"))
            {
                // Late binding: %expression% args
                RapidNode e = ParseExpression();
                Expect("%");
                ins.Name = e != null ? e.Name : null;
            }
            ParseArguments(ins, ";", false);
            Expect(";");
            Finish(ins, start);
            return ins;
        }

        /// <summary>Arguments up to (not including) the closing token; optional ones start with '\'.</summary>
        private void ParseArguments(RapidNode owner, string closing, bool inCall)
        {
            bool first = true;
            while (Current != null && !At(closing))
            {
                if (!inCall && AtStatementListEnd())
                {
                    return;
                }
                if (!first)
                {
                    if (!Accept(",") && !At("\\"))
                    {
                        Error(Current, "',' expected");
                        // Skip the offending token to make progress.
                        if (!inCall && Current != null && Current.Start.Line != _last.End.Line)
                        {
                            return;
                        }
                    }
                }
                first = false;
                if (At("\\"))
                {
                    RapidToken bs = Take();
                    RapidNode opt = new RapidNode(NodeKind.OptionalArgument, RobObjectType.OptionalArgument);
                    TakeName(opt, "Argument name expected", false);
                    if (Accept(":="))
                    {
                        RapidNode v = ParseExpression();
                        if (v == null)
                        {
                            Error(Current, "Expression expected");
                        }
                        else
                        {
                            opt.ValueRange = AddArgument(opt, v, 0).Range;
                        }
                    }
                    else if (Accept("?"))
                    {
                        RapidToken cv = Take();
                        if (cv != null)
                        {
                            opt.ValueRange = AddArgument(opt, Reference(cv), 0).Range;
                        }
                    }
                    Finish(opt, bs.Start);
                    opt.IsArgument = true;
                    owner.Add(opt, 0);
                    continue;
                }
                if (At(",") || At(closing))
                {
                    // Empty argument.
                    Error(Current, "Argument expected");
                    continue;
                }
                RapidToken before = Current;
                RapidNode arg = ParseExpression();
                if (arg == null)
                {
                    Error(before, "Argument expected");
                    if (Current == before)
                    {
                        Take();
                    }
                    continue;
                }
                AddArgument(owner, arg, 0);
            }
        }

        private RapidNode ParseIf()
        {
            RapidToken ifTok = Take();
            RapidNode n = Compound(NodeKind.If, "IF");
            AddCondition(n);
            if (!At("THEN"))
            {
                // Compact IF: IF cond statement
                if (Current != null && !AtStatementListEnd())
                {
                    RapidNode s = ParseStatement();
                    n.Add(s, 1);
                }
                else
                {
                    Error(Current, "THEN expected");
                }
                Finish(n, ifTok.Start);
                return n;
            }
            Take();
            int branch = 1;
            ParseStatementList(n, branch);
            while (true)
            {
                if (At("ELSEIF"))
                {
                    Take();
                    AddCondition(n);
                    Expect("THEN");
                    branch++;
                    ParseStatementList(n, branch);
                    continue;
                }
                if (At("ELSE"))
                {
                    Take();
                    branch++;
                    ParseStatementList(n, branch);
                    continue;
                }
                break;
            }
            Expect("ENDIF");
            Finish(n, ifTok.Start);
            return n;
        }

        /// <summary>Parses an expression and adds it as an argument of the owner; null (with an error) when none starts here.</summary>
        private RapidNode AddCondition(RapidNode owner, string missing = "Expression expected")
        {
            RapidToken at = Current;
            RapidNode cond = ParseExpression();
            if (cond == null)
            {
                Error(at, missing);
                return null;
            }
            return AddArgument(owner, cond, 0);
        }

        /// <summary>Comma-separated expressions up to the closing token, added as arguments of the owner.</summary>
        private void ParseExpressionList(RapidNode owner, string closing, string missing)
        {
            while (Current != null && !At(closing) && AddCondition(owner, missing) != null && Accept(","))
            {
            }
            Expect(closing);
        }

        private static RapidNode AddArgument(RapidNode owner, RapidNode e, int listId)
        {
            e.IsArgument = true;
            SetArgumentType(e);
            owner.Add(e, listId);
            return e;
        }

        private RapidNode ParseFor()
        {
            RapidToken forTok = Take();
            RapidNode n = new RapidNode(NodeKind.For, RobObjectType.Statement);
            n.Keyword = "FOR";
            n.IsStatement = true;
            if (TakeName(n, "Loop variable expected", false))
            {
                n.DataType = "num";
            }
            Expect("FROM");
            AddCondition(n);
            Expect("TO");
            AddCondition(n);
            if (Accept("STEP"))
            {
                AddCondition(n);
            }
            return LoopBody(n, "ENDFOR", forTok.Start);
        }

        /// <summary>A statement node of a compound statement (IF, WHILE, TEST) named by its keyword.</summary>
        private static RapidNode Compound(NodeKind kind, string keyword)
        {
            RapidNode n = new RapidNode(kind, RobObjectType.Statement);
            n.Name = keyword;
            n.Keyword = keyword;
            n.IsStatement = true;
            return n;
        }

        /// <summary>DO statements END...: the body of a FOR or WHILE loop.</summary>
        private RapidNode LoopBody(RapidNode n, string endWord, TextPosition start)
        {
            Expect("DO");
            ParseStatementList(n, 1);
            Expect(endWord);
            Finish(n, start);
            return n;
        }

        private RapidNode ParseWhile()
        {
            RapidToken wTok = Take();
            RapidNode n = Compound(NodeKind.While, "WHILE");
            AddCondition(n);
            return LoopBody(n, "ENDWHILE", wTok.Start);
        }

        private RapidNode ParseTest()
        {
            RapidToken tTok = Take();
            RapidNode n = Compound(NodeKind.Test, "TEST");
            AddCondition(n);
            int branch = 0;
            while (true)
            {
                SkipComments(n, System.Math.Max(branch, 1));
                if (At("CASE"))
                {
                    Take();
                    AddCondition(n);
                    while (Accept(","))
                    {
                        AddCondition(n);
                    }
                    Expect(":");
                    branch++;
                    ParseStatementList(n, branch);
                    continue;
                }
                if (At("DEFAULT"))
                {
                    Take();
                    Expect(":");
                    branch++;
                    ParseStatementList(n, branch);
                    continue;
                }
                break;
            }
            Expect("ENDTEST");
            Finish(n, tTok.Start);
            return n;
        }

        #endregion

        #region expressions

        private static int Precedence(RapidToken t)
        {
            if (t == null)
            {
                return -1;
            }
            if (IsWord(t, "OR", "XOR"))
            {
                return 1;
            }
            if (IsWord(t, "AND"))
            {
                return 2;
            }
            if (t.Kind == TokenKind.Operator)
            {
                switch (t.Text)
                {
                    case "<":
                    case "<=":
                    case "=":
                    case ">=":
                    case ">":
                    case "<>":
                        return 4;
                    case "+":
                    case "-":
                        return 5;
                    case "*":
                    case "/":
                        return 6;
                }
            }
            if (IsWord(t, "DIV", "MOD"))
            {
                return 6;
            }
            return -1;
        }

        /// <summary>An expression, or null when none starts here.</summary>
        internal RapidNode ParseExpression()
        {
            return ParseBinary(1);
        }

        private RapidNode ParseBinary(int minPrec)
        {
            RapidNode left = ParseUnary();
            if (left == null)
            {
                return null;
            }
            while (true)
            {
                RapidToken op = Current;
                int prec = Precedence(op);
                if (prec < minPrec)
                {
                    return left;
                }
                Take();
                RapidNode right = ParseBinary(prec + 1);
                RapidNode bin = new RapidNode(NodeKind.Binary, RobObjectType.Expression);
                bin.ExpType = RobExpType.Expression;
                bin.Name = op.Text;
                bin.Add(left, 0);
                RapidNode opNode = new RapidNode(NodeKind.Binary, RobObjectType.Operator);
                opNode.Name = op.Text;
                opNode.Range = op.Range;
                opNode.ExpType = RobExpType.Expression;
                bin.Add(opNode, 0);
                if (right == null)
                {
                    Error(Current, "Expression expected");
                    bin.Range = new TextRange(left.Range.Start, op.End);
                }
                else
                {
                    bin.Add(right, 0);
                    bin.Range = new TextRange(left.Range.Start, right.Range.End);
                }
                bin.DataType = prec == 4 || prec <= 2 ? "bool" : left.DataType;
                left = bin;
            }
        }

        private RapidNode ParseUnary()
        {
            RapidToken t = Current;
            if (t == null)
            {
                return null;
            }
            if (IsWord(t, "NOT") || t.Is("-") || t.Is("+"))
            {
                Take();
                RapidNode operand = ParseBinary(IsWord(t, "NOT") ? 3 : 7);
                RapidNode u = new RapidNode(NodeKind.Unary, RobObjectType.Expression);
                u.ExpType = RobExpType.Expression;
                u.Name = t.Text;
                if (operand == null)
                {
                    Error(Current, "Expression expected");
                    u.Range = t.Range;
                    return u;
                }
                // A signed number literal is one literal.
                if (!IsWord(t, "NOT") && operand.Kind == NodeKind.Literal && operand.DataType == "num")
                {
                    operand.Range = new TextRange(t.Start, operand.Range.End);
                    operand.Name = t.Text + operand.Name;
                    return operand;
                }
                RapidNode opNode = new RapidNode(NodeKind.Unary, RobObjectType.Operator);
                opNode.Name = t.Text;
                opNode.Range = t.Range;
                u.Add(opNode, 0);
                u.Add(operand, 0);
                u.Range = new TextRange(t.Start, operand.Range.End);
                u.DataType = IsWord(t, "NOT") ? "bool" : operand.DataType;
                return u;
            }
            return ParsePostfix(ParsePrimary());
        }

        private RapidNode ParsePrimary()
        {
            RapidToken t = Current;
            if (t == null)
            {
                return null;
            }
            switch (t.Kind)
            {
                case TokenKind.Number:
                    Take();
                    return Leaf(NodeKind.Literal, RobObjectType.Expression, t, "num", RobExpType.BinaryData);
                case TokenKind.String:
                    Take();
                    return Leaf(NodeKind.Literal, RobObjectType.String, t, "string", RobExpType.Literal);
                case TokenKind.Placeholder:
                    Take();
                    return Leaf(NodeKind.Placeholder, RobObjectType.Argument, t, "<NONE>", RobExpType.Expression);
                case TokenKind.Identifier:
                {
                    if (IsWord(t, ReservedWords) || IsWord(t, StatementEndWords))
                    {
                        return null;
                    }
                    Take();
                    if (IsWord(t, "TRUE", "FALSE"))
                    {
                        return Leaf(NodeKind.Literal, RobObjectType.Expression, t, "bool", RobExpType.BinaryData);
                    }
                    if (At("("))
                    {
                        Take();
                        RapidNode call = new RapidNode(NodeKind.Call, RobObjectType.Function);
                        call.Name = t.Text;
                        call.NameRange = t.Range;
                        call.ExpType = RobExpType.Expression;
                        ParseArguments(call, ")", true);
                        Expect(")");
                        Finish(call, t.Start);
                        return call;
                    }
                    RapidNode r = Reference(t);
                    r.ExpType = RobExpType.Reference_expression;
                    return r;
                }
                case TokenKind.Operator:
                {
                    if (t.Is("("))
                    {
                        Take();
                        RapidNode inner = ParseExpression();
                        Expect(")");
                        RapidNode p = new RapidNode(NodeKind.Parenthesis, RobObjectType.Expression);
                        p.ExpType = RobExpType.Expression;
                        if (inner != null)
                        {
                            p.Add(inner, 0);
                            p.DataType = inner.DataType;
                        }
                        Finish(p, t.Start);
                        return p;
                    }
                    if (t.Is("["))
                    {
                        Take();
                        RapidNode agg = new RapidNode(NodeKind.Aggregate, RobObjectType.Expression);
                        agg.ExpType = RobExpType.Data;
                        ParseExpressionList(agg, "]", "Expression expected");
                        Finish(agg, t.Start);
                        return agg;
                    }
                    return null;
                }
            }
            return null;
        }

        /// <summary>Array indices {..} and record components .name after a reference.</summary>
        private RapidNode ParsePostfix(RapidNode node)
        {
            if (node == null || node.Kind != NodeKind.Reference)
            {
                return node;
            }
            while (true)
            {
                if (At("{"))
                {
                    Take();
                    ParseExpressionList(node, "}", "Index expected");
                    node.Range = new TextRange(node.Range.Start, LastEnd);
                    continue;
                }
                if (At(".") && Peek(1) != null && Peek(1).Kind == TokenKind.Identifier)
                {
                    Take();
                    Take();
                    node.Range = new TextRange(node.Range.Start, LastEnd);
                    node.Keyword = (node.Keyword ?? string.Empty) + "." + _last.Text;
                    continue;
                }
                return node;
            }
        }

        /// <summary>The object type of an argument (of an instruction, call, declaration or statement).</summary>
        private static void SetArgumentType(RapidNode n)
        {
            switch (n.Kind)
            {
                case NodeKind.Literal:
                    n.Type = n.DataType == "string" ? RobObjectType.String : RobObjectType.Argument;
                    break;
                case NodeKind.Placeholder:
                    n.Type = RobObjectType.Argument;
                    break;
                case NodeKind.Reference:
                    n.Type = RobObjectType.String;
                    n.ExpType = RobExpType.Reference_expression;
                    break;
            }
        }

        #endregion

        /// <summary>Parses one expression text on its own (e.g. a value); null if it is not one expression.</summary>
        internal static RapidNode ParseValue(string text, out bool complete)
        {
            RapidParseResult result = new RapidParseResult();
            List<string> lines = new List<string>(text.Replace("\r\n", "\n").Split('\n'));
            result.Tokens = Tokenize(lines, result.Errors);
            RapidParser p = new RapidParser(result.Tokens, result);
            RapidNode n = p.ParseExpression();
            complete = n != null && p.Current == null && result.Errors.Count == 0;
            return n;
        }
    }
}
