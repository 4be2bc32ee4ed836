// Part of the stand-in for the robot controller (a device): in-memory RAPID program model for the pendant screens.
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal
{
    /// <summary>Symbol look-ups by URL through a client's channel to the controller.</summary>
    public static class RobSymbolHelper
    {
        /// <summary>
        /// Returns the parameters of the routine at methodUrl ("RAPID/MoveL" or
        /// "/RAPID/T_ROB1/Module1/proc1"), last first (the callers reverse the list). The callers
        /// always ask for parameters (type Parameter) with an empty expression.
        /// </summary>
        public static RobSymbolCollection SearchSymbolsByRegularExpression(RobotCommunicationProtocol rcp, string url, bool recursive,
            RobSymbolSearchOutput output, string regex, RobSymbolSearchMethod method, string methodUrl, SymbolType type)
        {
            RobSymbolCollection result = new RobSymbolCollection();
            Task task = TaskOf(rcp, url);
            if (task == null || string.IsNullOrEmpty(methodUrl))
            {
                return result;
            }
            List<Parameter> parameters = RoutineParameters(task, methodUrl);
            if (parameters != null)
            {
                parameters.Sort();
                parameters.Reverse();
                foreach (Parameter p in parameters)
                {
                    result.Add(p);
                }
            }
            return result;
        }

        /// <summary>
        /// The symbol at a URL (a module URL gives an Internal.Module with its attributes), found in the
        /// task that the URL names; rapidUrl is the domain ("/RAPID"). Null when there is none.
        /// </summary>
        public static RobSymbolBase GetSymbolProperties(RobotCommunicationProtocol rcp, string rapidUrl, string url)
        {
            Task task = TaskOf(rcp, url);
            if (task == null)
            {
                return null;
            }
            return task.GetSymbolPropertiesFromBase(url);
        }

        /// <summary>The parameters of an instruction/function ("RAPID/MoveL") or of a routine of the task.</summary>
        private static List<Parameter> RoutineParameters(Task task, string methodUrl)
        {
            RoutineDefinition def = null;
            string[] parts = methodUrl.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            bool program = parts.Length >= 3 && task.Rapid.GetTask(parts[1]) != null;
            if (!program)
            {
                def = RapidDefinitions.Instance.GetRoutine(methodUrl);
                return def == null ? null : new List<Parameter>(def.Parameters);
            }
            IRC5.Rapid.Module m = task.Rapid.GetTask(parts[1]).GetModule(parts[2]);
            if (m == null || parts.Length < 4)
            {
                return null;
            }
            IRC5.Rapid.Module owner;
            RapidNode routine;
            if (!m.Task.FindRoutine(parts[3], m, out owner, out routine))
            {
                return null;
            }
            return owner.ParametersOf(routine);
        }

        /// <summary>The task a URL names ("/RAPID/T_ROB1/..."), else the first task of the controller.</summary>
        private static Task TaskOf(RobotCommunicationProtocol rcp, string url)
        {
            if (rcp == null || rcp.Controller == null || rcp.Controller.Rapid == null)
            {
                return null;
            }
            Rapid rapid = rcp.Controller.Rapid;
            if (!string.IsNullOrEmpty(url))
            {
                foreach (string part in url.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    Task t = rapid.GetTask(part);
                    if (t != null)
                    {
                        return t;
                    }
                }
            }
            IList<Task> tasks = rapid.Tasks;
            return tasks.Count > 0 ? tasks[0] : null;
        }
    }
}
