/*
 * Reads data from RAPID and edits it through a single controller. Variable lookups, module lookups
 * and the data type list all target the task of the mechanical unit currently selected for
 * jogging, so they follow the user's jog selection. GetRobObject finds the object at the start of
 * a variable's declaration. DeleteDataType removes that declaration text from the variable's own
 * task and module, requesting mastership first. IsPPSet instead always checks the task named
 * T_ROB1.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    using Controller = DRAVEVIO.Robotics.Paint.Controller.IRC5.Controller;

    class DataBrowserController
    {
        readonly Controller _controller;

        public DataBrowserController(Controller controller)
        {
            _controller = controller;
        }

        public Module GetModule(string moduleName)
        {
            // Resolves the jogged unit's task on every call, so a change of jog unit takes effect
            // on the next call.
            return _controller.Rapid.GetTask(_controller.Motion.GetMechanicalUnit(_controller.Motion.Jogging.MechanicalUnit).Task).GetModule(moduleName);
        }

        internal Task Task
        {
            get
            {
                return _controller.Rapid.GetTask(_controller.Motion.GetMechanicalUnit(_controller.Motion.Jogging.MechanicalUnit).Task);
            }
        }

        /// <summary>
        /// The object at the start of the declaration. Returns null when either argument is null.
        /// </summary>
        public RobObject GetRobObject(Variable variable, Module module)
        {
            // Both arguments are needed: the declaration position comes from the variable, and the
            // lookup runs in the module.
            if (variable != null && module != null)
            {
                SymbolDecl symbolDecl = variable.GetSymbolDecl();
                // Only the declaration's start line and column are used, so the object found is
                // the one beginning exactly there.
                TextPosition position = new TextPosition(symbolDecl.Decl.Start.Line, symbolDecl.Decl.Start.Column);
                return module.GetObject(position, Destination.Hidden);
            }

            return null;
        }

        public List<Variable> GetVariables(string datatype)
        {
            return _controller.Rapid.GetTask(_controller.Motion.GetMechanicalUnit(_controller.Motion.Jogging.MechanicalUnit).Task).GetVariables(datatype);
        }

        public IEnumerable<string> GetUsedDataTypes()
        {
            List<string> usedDatatypes = new List<string>();

            // The variable list is passed String.Empty as its type filter, and the type names are
            // taken from whatever it returns.
            List<Variable> items = Task.GetVariables(String.Empty);

            foreach (Variable variable in items)
            {
                // Keeps the first occurrence of each non-empty type name, in the order the
                // variables come back; IndexOf makes this a linear search for each variable.
                if (usedDatatypes.IndexOf(variable.Type) == -1 && !String.IsNullOrEmpty(variable.Type))
                {
                    usedDatatypes.Add(variable.Type);
                }
            }

            return usedDatatypes.ToList(); ;
        }
        public IEnumerable<string> GetAllDataTypes()
        {
            // Lists the names of the data types of the jogged unit's task, located by the task's
            // own Url.
            return Task.GetDataTypes(Task.Url).Select(x => x.Name).ToList();
        }
        /// <summary>
        /// Removes the declaration text of the variable from its module. Every failed precondition
        /// returns 0xC004FFFE, except not getting mastership, which returns 0xC004841D.
        /// </summary>
        public uint DeleteDataType(Variable variable, bool dropPP)
        {
            if (variable == null)
            {
                return 0xC004FFFEu;
            }
            // The task and module come from the variable itself, not from the jog selection used
            // by the other lookups.
            Task task = _controller.Rapid.GetTask(variable.Task);
            if (task == null)
            {
                return 0xC004FFFEu;
            }
            Module module = task.GetModule(variable.Module);
            if (module == null)
            {
                return 0xC004FFFEu;
            }
            TextRange textRange = variable.GetSymbolDecl().Decl;
            if (textRange.Start.Line == 0)
            {
                return 0xC004FFFEu;
            }
            // Mastership is requested only when it is not already held.
            if (!_controller.Rapid.IsMaster && !_controller.Rapid.RequestMaster())
            {
                return 0xC004841Du;
            }
            // When dropPP is false the query mode is Cancel; when true it is Force.
            RobQueryMode robQueryMode = RobQueryMode.Cancel;
            if (dropPP)
            {
                robQueryMode = RobQueryMode.Force;
            }
            ulong changeCount;
            // The return code from Replace is passed straight through; replacing the declaration
            // range with an empty string deletes that text.
            return module.Replace(textRange, string.Empty, robQueryMode, out changeCount);
        }
        internal bool IsPPSet()
        {
            // Uses the fixed task name T_ROB1 rather than the jogged unit's task; the pointer
            // counts as set when its module name is non-empty.
            Task task = _controller.Rapid.GetTask("T_ROB1");
            return !string.IsNullOrEmpty((task.ProgramPointer).Module);
        }
    }
}
