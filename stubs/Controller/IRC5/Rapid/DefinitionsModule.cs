// Part of the stand-in for the robot controller (a device): the module's part of the RAPID definitions (routine arguments, templates, instruction rules).
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    public partial class Module
    {
        /// <summary>
        /// The arguments of the procedure call at the position (anywhere in the call statement):
        /// first the routine's name (ParNo 0), then each argument in the order written, with the
        /// number, alternative and data type of the parameter it binds to (required arguments by
        /// position, optional ones by name; an argument that binds to no parameter gets a ParNo
        /// from 1000 on). <paramref name="first"/> is the index of the first argument returned
        /// (0: the name), <paramref name="count"/> how many (-1: all). Empty when the position is
        /// in no procedure call.
        /// </summary>
        public List<RoutineArgument> GetRoutineArguments(TextPosition pos, int first, int count)
        {
            return TemplateBuilder.GetRoutineArguments(this, pos, first, count);
        }

        /// <summary>
        /// The template of a keyword statement (":=", "IF", "FOR", "WHILE", "TEST", "RETURN",
        /// ...): its text with placeholders (&lt;SMT&gt;, &lt;EXP&gt;, &lt;VAR&gt;, &lt;ID&gt;), the lines
        /// after the first indented like the column of <paramref name="pos"/>. The text holds its
        /// own ';' where the statement needs one.
        /// </summary>
        public Template GenerateKeywordTemplate(string rapidName, TextPosition pos)
        {
            return TemplateBuilder.GenerateKeywordTemplate(this, rapidName, pos);
        }

        /// <summary>
        /// The template (an InstructionTemplate) of a new call of an instruction of the system or
        /// of a procedure of the task ("MoveL p10, v1000, z50, tool0"), without its ';'. Each
        /// required argument gets the parameter's default (v1000, z50, ...), the active tool
        /// (and work object, \WObj when not wobj0) of the task's robot, a data object of its
        /// type, or a placeholder (&lt;EXP&gt;, &lt;VAR&gt;); a position argument (robtarget) gets a
        /// new data object holding the robot's current position, whose declaration the argument's
        /// GetDataDeclaration gives (DeclarationData true).
        /// </summary>
        public Template GenerateInstructionTemplate(string rapidName, TextPosition pos)
        {
            return TemplateBuilder.GenerateInstructionTemplate(this, rapidName, pos);
        }

        /// <summary>
        /// The rules of an instruction for one argument: an InstructionTemplate whose Arguments
        /// hold, for each parameter number, the value a new argument gets, with the alternative
        /// <paramref name="altNum"/> chosen for <paramref name="parNum"/> (the first alternative
        /// for the others). A switch's argument has its name; no data is declared here.
        /// <paramref name="instructionText"/> is the instruction's name (or its text).
        /// </summary>
        public InstructionTemplate GetInstructionRules(string instructionText, TextPosition pos, int parNum, int altNum)
        {
            return TemplateBuilder.GetInstructionRules(this, instructionText, pos, parNum, altNum);
        }

        /// <summary>
        /// The template of a new data declaration of the type: a free name (prefix and number:
        /// reg1, p10, tool1, ...), the storage the type is usually declared with (VAR; PERS for
        /// tool, work object and load data; CONST for positions), global scope, and the type's
        /// initial value.
        /// </summary>
        public DataTemplate GenerateDataTemplate(string dataType, TextPosition pos)
        {
            return TemplateBuilder.GenerateDataTemplate(this, dataType, pos);
        }
    }
}
