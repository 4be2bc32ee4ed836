// Part of the stand-in for the robot controller (a device): in-memory RAPID program model for the pendant screens.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal
{
    /// <summary>Symbol look-ups by URL through a client's channel to the controller.</summary>
    public static class RobSymbolHelper
    {
        /// <summary>
        /// Searches symbols. With type Parameter (Param) and a routine URL (methodUrl: "RAPID/MoveL" or
        /// "/RAPID/T_ROB1/Module1/proc1") it returns the routine's parameters, last first (the callers
        /// reverse the list). Otherwise it returns the program symbols of the kinds in type (data, routines)
        /// visible from the module at url whose name matches the regular expression (whole name; empty =
        /// any); with ExactMatch methodUrl names the symbol itself.
        /// </summary>
        public static RobSymbolCollection SearchSymbolsByRegularExpression(RobotCommunicationProtocol rcp, string url, bool recursive,
            RobSymbolSearchOutput output, string regex, RobSymbolSearchMethod method, string methodUrl, SymbolType type)
        {
            RobSymbolCollection result = new RobSymbolCollection();
            Task task = TaskOf(rcp, url);
            if (task == null)
            {
                return result;
            }
            IRC5.Rapid.Module module = ModuleOf(task, url);
            if ((type & SymbolType.Parameter) != 0 && !string.IsNullOrEmpty(methodUrl))
            {
                List<Parameter> parameters = RoutineParameters(task, module, methodUrl);
                if (parameters != null)
                {
                    parameters.Sort();
                    parameters.Reverse();
                    foreach (Parameter p in parameters)
                    {
                        if (string.IsNullOrEmpty(regex) || Matches(regex, p.Name))
                        {
                            result.Add(p);
                        }
                    }
                }
                return result;
            }
            if (method == RobSymbolSearchMethod.ExactMatch && !string.IsNullOrEmpty(methodUrl))
            {
                result.Add(task.GetSymbolPropertiesFromBase(methodUrl));
                return result;
            }
            List<RobSymbolBase> symbols = task.GetRobSymbolsFromRegExp(module != null ? module.Url : task.Url,
                string.IsNullOrEmpty(regex) ? ".*" : regex);
            foreach (RobSymbolBase s in symbols)
            {
                if ((KindOf(s) & type) != 0)
                {
                    result.Add(s);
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

        private static SymbolType KindOf(RobSymbolBase symbol)
        {
            switch (symbol.Type)
            {
                case RobSymbolType.Variable:
                    return SymbolType.Variable;
                case RobSymbolType.Persistent:
                    return SymbolType.Persistent;
                case RobSymbolType.Constant:
                    return SymbolType.Constant;
                case RobSymbolType.PROCEDURE:
                    return SymbolType.Procedure;
                case RobSymbolType.FUNCTION:
                    return SymbolType.Function;
                case RobSymbolType.TRAP:
                    return SymbolType.Trap;
                case RobSymbolType.Record:
                    return SymbolType.Record;
                case RobSymbolType.Atomic:
                    return SymbolType.Atomic;
                case RobSymbolType.Module:
                    return SymbolType.Module;
                case RobSymbolType.Parameter:
                    return SymbolType.Parameter;
                default:
                    return SymbolType.None;
            }
        }

        private static bool Matches(string regex, string name)
        {
            try
            {
                return Regex.IsMatch(name ?? string.Empty, "^(?:" + regex + ")$", RegexOptions.IgnoreCase);
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>The parameters of an instruction/function ("RAPID/MoveL") or of a routine of the task.</summary>
        private static List<Parameter> RoutineParameters(Task task, IRC5.Rapid.Module module, string methodUrl)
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

        private static IRC5.Rapid.Module ModuleOf(Task task, string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            string[] parts = url.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i + 1 < parts.Length; i++)
            {
                if (string.Equals(parts[i], task.Name, StringComparison.OrdinalIgnoreCase))
                {
                    return task.GetModule(parts[i + 1]);
                }
            }
            return null;
        }
    }
}
