using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

namespace DRAVEVIO.Robotics.Paint.TPU
{
    /// <summary>
    /// The pendant's string table: Resources/Strings.xml beside the program, one
    /// <c>&lt;String Key="..."&gt;text&lt;/String&gt;</c> per key. An unknown key returns the key itself.
    /// Enum values are looked up as "&lt;enum full name&gt;.&lt;member&gt;", then as the member name.
    /// </summary>
    public class TpuResources
    {
        private static TpuResources s_Default;
        private static readonly object s_Lock = new object();

        private readonly Dictionary<string, string> m_Strings = new Dictionary<string, string>(StringComparer.Ordinal);
        private readonly string m_ResourceFolder;

        public TpuResources(string resourceFolder)
        {
            m_ResourceFolder = resourceFolder;
            Load(Path.Combine(resourceFolder, "Strings.xml"));
        }

        /// <summary>The table in the program's Resources folder.</summary>
        public static TpuResources Default
        {
            get
            {
                lock (s_Lock)
                {
                    if (s_Default == null)
                    {
                        s_Default = new TpuResources(DefaultResourceFolder);
                    }
                    return s_Default;
                }
            }
        }

        /// <summary>The folder "Resources" beside the program, with a trailing separator.</summary>
        public static string DefaultResourceFolder
        {
            get
            {
                string folder = Path.GetDirectoryName(typeof(TpuResources).Assembly.Location);
                return Path.Combine(folder, "Resources") + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>The folder the table was read from, with a trailing separator.</summary>
        public string ResourceFolder
        {
            get { return m_ResourceFolder; }
        }

        private void Load(string file)
        {
            if (!File.Exists(file))
            {
                return;
            }
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(file);
                foreach (XmlNode node in doc.SelectNodes("/Strings/String"))
                {
                    XmlElement element = node as XmlElement;
                    if (element != null && element.HasAttribute("Key"))
                    {
                        m_Strings[element.GetAttribute("Key")] = element.InnerText;
                    }
                }
            }
            catch (Exception e)
            {
                Logging.Log.Exception(e);
            }
        }

        /// <summary>True when the table holds the key.</summary>
        public bool Contains(string key)
        {
            return key != null && m_Strings.ContainsKey(key);
        }

        /// <summary>The text of a key; the key itself when the table lacks it.</summary>
        public string GetString(string key)
        {
            if (key == null)
            {
                return string.Empty;
            }
            string text;
            if (m_Strings.TryGetValue(key, out text))
            {
                return text;
            }
            return key;
        }

        /// <summary>
        /// The text of an enum value: the key "&lt;enum full name&gt;.&lt;member&gt;", then
        /// "&lt;enum name&gt;.&lt;member&gt;", then "&lt;member&gt;", trying every member name of that value;
        /// the member name when none is in the table.
        /// </summary>
        public string GetString(Enum value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            Type type = value.GetType();
            string member = value.ToString();
            List<string> names = new List<string>();
            names.Add(member);
            if (Enum.IsDefined(type, value))
            {
                foreach (string name in Enum.GetNames(type))
                {
                    if (!names.Contains(name) && Enum.Parse(type, name).Equals(value))
                    {
                        names.Add(name);
                    }
                }
            }
            string text;
            foreach (string prefix in new string[] { type.FullName + ".", type.Name + ".", string.Empty })
            {
                foreach (string name in names)
                {
                    if (m_Strings.TryGetValue(prefix + name, out text))
                    {
                        return text;
                    }
                }
            }
            return member;
        }
    }
}
