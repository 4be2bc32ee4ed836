/*
 * Checks that Enter in the Program Editor acts on the selected RAPID object and writes the result
 * to MainModule of T_ROB1. Depending on the object, it opens the num pad, the alpha pad, the value
 * editor, the argument list or the change-instruction window, or it flips a bool in place. Most
 * tests first rewrite one fragment of the module with a forced Replace, so a line near the start
 * position holds the kind of object under test. They then open the editor and walk to that object
 * with arrow keys. The selection and the argument list are read from private fields by reflection.
 * Every key press waits for idle, so each assertion sees the settled state.
 */
using System;
using System.Linq;
using System.Reflection;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor;
using Xunit;
using R = DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;

namespace PaintTpu.Tests
{
    /// <summary>Enter in Program Editor edits the selected object.</summary>
    public class EditorEnterTests
    {
        const string MoveJ = "MoveJ pHome, v1000, z50, tool0\\WObj:=wobj0;";

        static R.Module Module(Pendant p)
        {
            return p.Controller.Rapid.GetTask("T_ROB1").GetModule("MainModule");
        }

        static string Text(Pendant p)
        {
            R.Module m = Module(p);
            return m.GetText(m.TextRange);
        }

        static string Selected(TpuWindowBase editor)
        {
            // Reads the private _rapidProgram field of the window's runtime type. If the field is
            // renamed, GetField returns null and the next line throws.
            FieldInfo f = editor.GetType().GetField("_rapidProgram", BindingFlags.NonPublic | BindingFlags.Instance);
            return ((RapidProgram)f.GetValue(editor)).GetSelectedText();
        }

        /// <summary>Opens Program Editor (selection on line 45) after replacing the first line holding `from`.</summary>
        static TpuWindowBase Editor(Pendant p, string from = null, string to = null)
        {
            if (from != null)
            {
                R.Module m = Module(p);
                // Splitting on line feeds alone leaves any carriage return at the end of a line,
                // where it does not shift the column of from.
                string[] lines = Text(p).Split('\n');
                // Only the first line that contains from is changed. If no line contains it, i is
                // -1 and indexing throws.
                int i = Array.FindIndex(lines, l => l.Contains(from));
                int c = lines[i].IndexOf(from) + 1;
                ulong cc;
                m.Replace(new R.TextRange(i + 1, c, i + 1, c + from.Length - 1), to, R.RobQueryMode.Forced, out cc);
            }
            return p.Open("ProgramEditor");
        }

        static RapidArguments Arguments(TpuWindowBase editor)
        {
            return (RapidArguments)editor.GetType().GetField("_rapidArguments", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor);
        }

        static void Keys(Pendant p, params enumKeys[] keys)
        {
            foreach (enumKeys k in keys)
            {
                p.App.PressKey(k);
                // Waits for idle after each key, unlike the Edit tests' Press helper.
                p.App.WaitForIdle();
            }
        }

        static void Type(Pendant p, string text)
        {
            // Fails unless a pad popup is open. The typed text is then confirmed with Enter.
            TpuPopupPadBase pad = Assert.IsAssignableFrom<TpuPopupPadBase>(p.App.ActivePopup);
            pad.TypeText(text);
            Keys(p, enumKeys.EnterKey);
        }

        const enumKeys Down = enumKeys.DownArrowKey, Right = enumKeys.RightArrowKey, Enter = enumKeys.EnterKey;

        [Fact]
        public void NumberArgumentIsChangedWithTheNumPad()
        {
            using (Pendant p = new Pendant())
            {
                // Adds an optional \V argument to MoveJ pHome so that three Right presses on that
                // line reach it.
                TpuWindowBase editor = Editor(p, "v1000, z50", "v1000\\V:=250, z50");
                Keys(p, Down, Down, Right, Right, Right);
                Assert.Equal("\\V:=250", Selected(editor));
                Keys(p, Enter);
                Assert.IsType<TpuPopupNumPad>(p.App.ActivePopup);
                Type(p, "300");
                // The rewritten instruction comes back without spaces after its commas.
                Assert.Contains("MoveJ pHome,v1000\\V:=300,z50,tool0\\WObj:=wobj0;", Text(p));
            }
        }

        [Fact]
        public void StringIsChangedWithTheAlphaPad()
        {
            using (Pendant p = new Pendant())
            {
                TpuWindowBase editor = Editor(p);
                Keys(p, Down, Down, Down, Down, Down, Down, Right);
                Assert.Equal("\"Done\"", Selected(editor));
                Keys(p, Enter);
                Type(p, "Wet");
                Assert.Contains("sStatus := \"Wet\";", Text(p));
            }
        }

        [Fact]
        public void BoolArgumentIsToggledInPlace()
        {
            using (Pendant p = new Pendant())
            {
                // Replaces paintPanel with a TPWrite that carries a \Bool argument, three lines
                // below the start.
                TpuWindowBase editor = Editor(p, "paintPanel;", "TPWrite \"Hi\"\\Bool:=TRUE;");
                Keys(p, Down, Down, Down, Right, Right);
                Assert.Equal("\\Bool:=TRUE", Selected(editor));
                Keys(p, Enter);
                // A bool flips in place, with no popup opened.
                Assert.Null(p.App.ActivePopup);
                Assert.Contains("TPWrite \"Hi\"\\Bool:=FALSE;", Text(p));
            }
        }

        [Fact]
        public void DataValueIsChangedInTheValueEditor()
        {
            using (Pendant p = new Pendant())
            {
                TpuWindowBase editor = Editor(p);
                // Twelve Up presses from the start line reach the pStart declaration. Three Right
                // presses and one Left press then select its [0,0,100] part.
                for (int i = 0; i < 12; i++)
                {
                    Keys(p, enumKeys.UpArrowKey);
                }
                Keys(p, Right, Right, Right, enumKeys.LeftArrowKey);
                Assert.Equal("[0,0,100]", Selected(editor));
                Keys(p, Enter);
                Assert.IsType<TpuWndEditValue>(p.App.ActiveWindow);
                // Three Down presses reach the field that holds 100, and 120 replaces it.
                Keys(p, Down, Down, Down, Enter);
                Type(p, "120");
                Assert.True(p.App.PressShortcut("Ok"));
                p.App.WaitForIdle();
                // Ok must return to the same editor window rather than a new one.
                Assert.Same(editor, p.App.ActiveWindow);
                Assert.Contains("CONST robtarget pStart := [[0,0,120],[0,0,1,0]", Text(p));
            }
        }

        [Fact]
        public void RefusedValueShowsTheMessageAndLeavesTheModule()
        {
            using (Pendant p = new Pendant())
            {
                // After loading, the program pointer is on main's first statement.
                TpuWindowBase editor = Editor(p);
                string before = Text(p);
                Keys(p, Right);
                Assert.Equal("\"Painting\"", Selected(editor));
                Keys(p, Enter);
                Type(p, "Wet");
                TpuPopupMessage message = Assert.IsType<TpuPopupMessage>(p.App.ActivePopup);
                // The popup is still open, so the module text must be unchanged.
                Assert.Equal("This changes the instruction of the program pointer. Continue?", message.Message);
                Assert.Equal(before, Text(p));
            }
        }

        [Fact]
        public void InstructionGetsAnOptionalArgumentAndNewValues()
        {
            using (Pendant p = new Pendant())
            {
                Editor(p);
                Keys(p, Down, Down);
                // Enter on the MoveJ line itself, with nothing to its right selected, opens the
                // change-instruction window.
                Keys(p, Enter);
                Assert.IsType<TpuWndChangeInstruction>(p.App.ActiveWindow);
                Assert.True(p.App.PressShortcut("Optional"));
                p.App.WaitForIdle();
                // Down, Down, Enter picks an optional argument, and Cancel closes the list. The
                // expected text shows that the argument is \V.
                Keys(p, Down, Down, Enter, enumKeys.Cancel);
                Keys(p, Down, Down);
                Assert.True(p.App.PressShortcut("Value"));
                p.App.WaitForIdle();
                // The new argument gets 250 from the pad. The following Down, Enter opens a symbol
                // list, in which Up picks z40 in place of z50.
                Type(p, "250");
                Keys(p, Down, Enter);
                Assert.IsType<TpuPopupSelectSymbol>(p.App.ActivePopup);
                Keys(p, enumKeys.UpArrowKey, Enter);
                Assert.True(p.App.PressShortcut("Ok"));
                p.App.WaitForIdle();
                Assert.Contains("MoveJ pHome,v1000\\V:=250,z40,tool0\\WObj:=wobj0;", Text(p));
            }
        }

        [Fact]
        public void ValueOfAConstantArgumentIsEditedAsItsData()
        {
            using (Pendant p = new Pendant())
            {
                Editor(p);
                Keys(p, Down, Down, Enter);
                TpuWndChangeInstruction window = Assert.IsType<TpuWndChangeInstruction>(p.App.ActiveWindow);
                Assert.True(p.App.PressShortcut("Value"));
                p.App.WaitForIdle();
                Assert.IsType<TpuWndEditValue>(p.App.ActiveWindow);
                Keys(p, Down, Down, Down, Enter);
                Type(p, "1200");
                Assert.True(p.App.PressShortcut("Ok"));
                p.App.WaitForIdle();
                // Ok in the value editor returns to the change-instruction window. A second Ok
                // applies the change.
                Assert.Same(window, p.App.ActiveWindow);
                Assert.True(p.App.PressShortcut("Ok"));
                p.App.WaitForIdle();
                // The name pHome is replaced in the instruction by its value as a literal, with
                // the second component now 1200.
                Assert.Contains("MoveJ [[1000,1200,1000],[0,0,1,0],[0,0,0,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]],v1000,z50,tool0\\WObj:=wobj0;", Text(p));
            }
        }

        [Fact]
        public void ArgumentIsReplacedFromTheArgumentList()
        {
            using (Pendant p = new Pendant())
            {
                TpuWindowBase editor = Editor(p);
                Keys(p, Down, Down, Right);
                Assert.Equal("pHome", Selected(editor));
                // Enter on pHome opens the argument list, and Down, Enter picks pStart.
                Keys(p, Enter, Down, Enter);
                Assert.Contains("MoveJ pStart, v1000, z50, tool0\\WObj:=wobj0;", Text(p));
            }
        }

        [Fact]
        public void ArgumentListOffersThePredefinedDataOfTheType()
        {
            using (Pendant p = new Pendant())
            {
                RapidArguments list = Arguments(Editor(p));
                // Four Right presses reach the tool argument, whose list must hold exactly these
                // three tools in this order.
                Keys(p, Down, Down, Right, Right, Right, Right, Enter);
                Assert.Equal("tGun tool0 tPen", string.Join(" ", list.Variables.Select(v => v.Name)));
                // Cancel closes the list, and two Left presses go back to the speed argument.
                // Enter then reopens the list with v1000 selected.
                Keys(p, enumKeys.Cancel, enumKeys.LeftArrowKey, enumKeys.LeftArrowKey, Enter);
                Assert.Equal("v1000", list.GetSelectedVariable().Name);
                // Down at most 30 times looking for v500. The Enter below writes whichever entry
                // is selected, so the Contains check fails if v500 was never reached.
                for (int i = 0; i < 30 && list.GetSelectedVariable().Name != "v500"; i++)
                {
                    Keys(p, Down);
                }
                Keys(p, Enter);
                Assert.Contains("MoveJ pHome, v500, z50, tool0\\WObj:=wobj0;", Text(p));
            }
        }

        [Fact]
        public void NumPlaceholderIsFilledWithTheNumPad()
        {
            using (Pendant p = new Pendant())
            {
                TpuWindowBase editor = Editor(p, "paintPanel;", "WaitTime <EXP>;");
                Keys(p, Down, Down, Down, Right);
                Assert.Equal("<EXP>", Selected(editor));
                Keys(p, Enter);
                // The <EXP> placeholder opens the num pad with a starting value of 0.
                Assert.Equal(0.0, Assert.IsType<TpuPopupNumPad>(p.App.ActivePopup).Value);
                Type(p, "2.5");
                Assert.Contains("WaitTime 2.5;", Text(p));
            }
        }

        [Fact]
        public void EmptyTextGivesAnEmptyStringAndNewWithoutArgumentsOpensNothing()
        {
            using (Pendant p = new Pendant())
            {
                // The replacement adds a line: a TPWrite with a string argument, followed by a
                // Stop with no arguments.
                Editor(p, "paintPanel;", "TPWrite \"Hi\";\n        Stop;");
                Keys(p, Down, Down, Down, Enter);
                Assert.True(p.App.PressShortcut("Value"));
                p.App.WaitForIdle();
                // After one BACK and Enter, the argument must be the empty string literal.
                Assert.IsAssignableFrom<TpuPopupPadBase>(p.App.ActivePopup).PadCommand("BACK");
                Keys(p, Enter);
                Assert.True(p.App.PressShortcut("Ok"));
                p.App.WaitForIdle();
                Assert.Contains("TPWrite \"\";", Text(p));
                // Stop has no arguments, so New in its change-instruction window must open no
                // popup.
                Keys(p, Down, Enter);
                Assert.IsType<TpuWndChangeInstruction>(p.App.ActiveWindow);
                Assert.True(p.App.PressShortcut("New"));
                p.App.WaitForIdle();
                Assert.Null(p.App.ActivePopup);
            }
        }

        [Fact]
        public void ValueOfATypeWithoutItsSymbolOpensWithoutAnException()
        {
            using (Pendant p = new Pendant())
            {
                // Replaces the nStrokes declaration with a stoppointdata variable, which the
                // cursor reaches with 19 Up presses and one Right press.
                TpuWindowBase editor = Editor(p, "CONST num nStrokes := 3;", "VAR stoppointdata spd := [1,2];");
                System.IO.TextWriter error = Console.Error;
                System.IO.StringWriter log = new System.IO.StringWriter();
                // Console.Error is redirected so that anything written there while the value
                // editor opens is captured. The finally block restores it even if an assertion
                // fails.
                Console.SetError(log);
                try
                {
                    for (int i = 0; i < 19; i++)
                    {
                        Keys(p, enumKeys.UpArrowKey);
                    }
                    Keys(p, Right);
                    Assert.Equal("[1,2]", Selected(editor));
                    Keys(p, Enter);
                    Assert.IsType<TpuWndEditValue>(p.App.ActiveWindow);
                }
                finally
                {
                    Console.SetError(error);
                }
                // Any output that names TpuWndEditValue means an error was logged while the window
                // opened.
                Assert.DoesNotContain("TpuWndEditValue", log.ToString());
            }
        }
    }
}
