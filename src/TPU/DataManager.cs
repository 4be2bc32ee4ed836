using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

namespace DRAVEVIO.Robotics.Paint.TPU
{
    /// <summary>
    /// Creates the named objects of the configuration by class name, once each, and hands out the
    /// same instance on every later request.
    /// </summary>
    public class DataManager
    {
        private readonly Dictionary<string, string> m_ClassNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, XmlNode> m_Nodes = new Dictionary<string, XmlNode>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, object> m_Objects = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly ITpuApplication m_Application;
        private readonly object m_Lock = new object();

        public DataManager(ITpuApplication application)
        {
            m_Application = application;
        }

        /// <summary>Registers a named object: its class name and the configuration node it gets.</summary>
        public void Register(string name, string className, XmlNode configuration)
        {
            lock (m_Lock)
            {
                m_ClassNames[name] = className;
                m_Nodes[name] = configuration;
            }
        }

        /// <summary>
        /// The object of that name as T, created on first use; null when the name is unknown, the class
        /// cannot be created, or it is not a T.
        /// </summary>
        public T GetObject<T>(string name) where T : class
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            object obj;
            lock (m_Lock)
            {
                if (!m_Objects.TryGetValue(name, out obj))
                {
                    string className;
                    if (!m_ClassNames.TryGetValue(name, out className))
                    {
                        // An unregistered name is taken as a class name.
                        className = name;
                    }
                    Type type = FindType(className);
                    if (type == null)
                    {
                        return null;
                    }
                    try
                    {
                        obj = Activator.CreateInstance(type);
                    }
                    catch (Exception e)
                    {
                        Logging.Log.Exception(e);
                        return null;
                    }
                    TpuWindowBase window = obj as TpuWindowBase;
                    if (window != null)
                    {
                        XmlNode node;
                        m_Nodes.TryGetValue(name, out node);
                        window.Initialize(m_Application, node);
                    }
                    m_Objects[name] = obj;
                }
            }
            return obj as T;
        }

        /// <summary>Finds a type by full name, or by simple name, in the loaded assemblies.</summary>
        public static Type FindType(string className)
        {
            if (string.IsNullOrEmpty(className))
            {
                return null;
            }
            Type type = Type.GetType(className, false);
            if (type != null)
            {
                return type;
            }
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly assembly in assemblies)
            {
                type = assembly.GetType(className, false);
                if (type != null)
                {
                    return type;
                }
            }
            foreach (Assembly assembly in assemblies)
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                catch (Exception)
                {
                    continue;
                }
                foreach (Type t in types)
                {
                    if (t != null && t.Name == className && !t.IsAbstract)
                    {
                        return t;
                    }
                }
            }
            return null;
        }
    }
}
