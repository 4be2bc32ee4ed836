// Part of the stand-in for the robot controller (a device): in-memory RAPID program model for the pendant screens.
using System;
using System.Collections.Generic;
using System.IO;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>
    /// The RAPID domain of the controller: its tasks (T_ROB1 with the program from HOME/programs,
    /// T_PLC from HOME/T_PLC), data values by URL and the write access (mastership) of the controller.
    /// </summary>
    public partial class Rapid
    {
        private readonly List<Task> _tasks = new List<Task>();

        /// <summary>Loads the tasks from the controller's HOME folder.</summary>
        internal Rapid(Controller controller)
        {
            if (controller == null)
            {
                throw new ArgumentNullException("controller");
            }
            Controller = controller;
            string home = controller.HomeFolder ?? string.Empty;
            _tasks.Add(new Task(this, "T_ROB1", Path.Combine(home, "programs")));
            _tasks.Add(new Task(this, "T_PLC", Path.Combine(home, "T_PLC")));
            foreach (Task task in _tasks)
            {
                task.LoadModulesFromFolder();
                // as on a controller after loading its program: the program pointer is on main
                task.ResetProgramPointer();
            }
            controller.MasterChanged += Controller_MasterChanged;
        }

        /// <summary>The controller the domain belongs to.</summary>
        public Controller Controller { get; private set; }

        /// <summary>The domain's URL ("/RAPID").</summary>
        public string Url
        {
            get { return "/RAPID"; }
        }

        /// <summary>The tasks (a copy of the list).</summary>
        public IList<Task> Tasks
        {
            get
            {
                lock (_tasks)
                {
                    return new List<Task>(_tasks);
                }
            }
        }

        /// <summary>The names of the tasks.</summary>
        public string[] TaskList
        {
            get
            {
                List<string> names = new List<string>();
                foreach (Task t in Tasks)
                {
                    names.Add(t.Name);
                }
                return names.ToArray();
            }
        }

        /// <summary>The task of that name (case-insensitive), or null.</summary>
        public Task GetTask(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            foreach (Task t in Tasks)
            {
                if (string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return t;
                }
            }
            return null;
        }

        /// <summary>
        /// A data object by name ("tool1"), by task-qualified name ("T_ROB1/tool1") or by URL
        /// ("/RAPID/T_ROB1/Module1/tool1"); the first task that declares it wins. Null if not found.
        /// </summary>
        public Variable GetVariable(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            Task task;
            string module;
            string symbol;
            if (SplitUrl(name, out task, out module, out symbol) && task != null)
            {
                return task.GetVariable(module, symbol);
            }
            foreach (Task t in Tasks)
            {
                Variable v = t.GetVariable(name);
                if (v != null)
                {
                    return v;
                }
            }
            return null;
        }

        /// <summary>The value text of the data at that URL (a string), or null.</summary>
        public object GetValue(string symbolUrl)
        {
            Variable v = GetVariable(symbolUrl);
            return v == null ? null : v.ValueText;
        }

        /// <summary>Writes a value (RAPID value text) into the declaration of the data at that URL.</summary>
        public uint SetValue(string symbolUrl, string value)
        {
            Variable v = GetVariable(symbolUrl);
            if (v == null)
            {
                return RapidCodes.NotFound;
            }
            return v.SetValueText(value);
        }

        #region mastership (the controller's)

        /// <summary>True while this client holds write access.</summary>
        public bool IsMaster
        {
            get { return Controller.IsMaster; }
        }

        /// <summary>Asks for write access.</summary>
        public bool RequestMaster(out uint result)
        {
            return Controller.RequestMaster(out result);
        }

        /// <summary>Asks for write access.</summary>
        public bool RequestMaster()
        {
            return Controller.RequestMaster();
        }

        /// <summary>Gives write access back.</summary>
        public void ReleaseMaster()
        {
            Controller.ReleaseMaster();
        }

        /// <summary>Raised when the write access changes.</summary>
        public event Handler<Rapid, Mastership> MasterChanged;

        private void Controller_MasterChanged(Controller sender, Mastership value)
        {
            Handler<Rapid, Mastership> handler = MasterChanged;
            if (handler != null)
            {
                handler(this, value);
            }
        }

        #endregion

        /// <summary>
        /// Splits "/RAPID/task/module/name" (or "RAPID/task/...", "task/module/name") into its task,
        /// module name and symbol name. Missing parts are null. False if it is no URL at all.
        /// </summary>
        internal bool SplitUrl(string url, out Task task, out string module, out string symbol)
        {
            task = null;
            module = null;
            symbol = null;
            if (url == null || url.IndexOf('/') < 0)
            {
                return false;
            }
            List<string> parts = new List<string>(url.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
            if (parts.Count > 0 && string.Equals(parts[0], "RAPID", StringComparison.OrdinalIgnoreCase))
            {
                parts.RemoveAt(0);
            }
            if (parts.Count == 0)
            {
                return true;
            }
            task = GetTask(parts[0]);
            if (task == null)
            {
                return true;
            }
            parts.RemoveAt(0);
            if (parts.Count == 1)
            {
                // task/name: a module or a task-global symbol
                if (task.GetModule(parts[0]) != null)
                {
                    module = parts[0];
                }
                else
                {
                    symbol = parts[0];
                }
            }
            else if (parts.Count >= 2)
            {
                module = parts[0];
                symbol = string.Join("/", parts.GetRange(1, parts.Count - 1).ToArray());
            }
            return true;
        }
    }
}
