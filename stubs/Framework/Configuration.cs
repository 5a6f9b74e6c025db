// Stand-in for the device agent framework's configuration support: settings files read and written
// by reflection, and the parser that turns the server's T_Config trees into config items.
namespace dradaria.agent.framework.Configuration
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.Text;
    using System.Xml.Linq;
    using dradaria.agent.framework.serverproxy;

    #region Attributes
    /// <summary>
    /// Names the settings file of a ConfigurationFile subclass; the folder is relative to the
    /// agent's base directory.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ConfigurationFileAttribute : Attribute
    {
        public ConfigurationFileAttribute(string fileName, string folder)
        {
            FileName = fileName;
            Folder = folder;
        }

        public string FileName { get; }
        public string Folder { get; }
    }

    /// <summary>
    /// Marks a field that is kept in the settings file; a protected one is stored encrypted with
    /// ProtectedData, the given entropy and scope.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ConfigurationItemAttribute : Attribute
    {
        public ConfigurationItemAttribute()
        {
        }

        public ConfigurationItemAttribute(bool protect, int[] entropy, DataProtectionScope scope)
        {
            Protect = protect;
            Entropy = entropy.Select(i => (byte)i).ToArray();
            Scope = scope;
        }

        public bool Protect { get; }
        public byte[] Entropy { get; }
        public DataProtectionScope Scope { get; }
    }
    #endregion

    /// <summary>
    /// Reads and writes every [ConfigurationItem] field of the subclass as one XML element each.
    /// A missing file or element leaves the field's default.
    /// </summary>
    public abstract class ConfigurationFile
    {
        private readonly object m_fileLock = new object();

        protected ConfigurationFile()
        {
            ConfigurationFileAttribute file = (ConfigurationFileAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ConfigurationFileAttribute));
            FilePath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file.Folder, file.FileName));
        }

        public string FilePath { get; }

        protected void Load()
        {
            lock (m_fileLock)
            {
                if (!File.Exists(FilePath))
                {
                    return;
                }
                XElement root = XDocument.Load(FilePath).Root;
                foreach (FieldInfo field in Items())
                {
                    XElement element = root.Element(field.Name);
                    if (element != null)
                    {
                        field.SetValue(this, FromText(field.FieldType, element.IsEmpty ? null : Unprotect(field, element.Value)));
                    }
                }
            }
        }

        public void Save()
        {
            lock (m_fileLock)
            {
                XElement root = new XElement(GetType().Name);
                foreach (FieldInfo field in Items())
                {
                    string text = ToText(field.GetValue(this));
                    root.Add(text == null ? new XElement(field.Name) : new XElement(field.Name, Protect(field, text)));
                }
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                root.Save(FilePath);
            }
        }

        #region Helpers
        private IEnumerable<FieldInfo> Items()
        {
            return GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => f.IsDefined(typeof(ConfigurationItemAttribute), false));
        }

        private static string Protect(FieldInfo field, string text)
        {
            ConfigurationItemAttribute item = field.GetCustomAttribute<ConfigurationItemAttribute>();
            if (!item.Protect)
            {
                return text;
            }
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(text), item.Entropy, item.Scope));
        }

        private static string Unprotect(FieldInfo field, string text)
        {
            ConfigurationItemAttribute item = field.GetCustomAttribute<ConfigurationItemAttribute>();
            if (!item.Protect)
            {
                return text;
            }
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(text), item.Entropy, item.Scope));
        }

        private static string ToText(object value)
        {
            if (value == null)
            {
                return null;
            }
            if (value is DateTime time)
            {
                return time.ToString("o", CultureInfo.InvariantCulture);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static object FromText(Type type, string text)
        {
            Type underlying = Nullable.GetUnderlyingType(type);
            if (text == null)
            {
                return (type.IsValueType && underlying == null) ? Activator.CreateInstance(type) : null;
            }
            type = underlying ?? type;
            if (type.IsEnum)
            {
                return Enum.Parse(type, text);
            }
            if (type == typeof(DateTime))
            {
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
        #endregion
    }

    #region Config items
    /// <summary>
    /// A named item whose attributes are KeyValuePair&lt;string, string[]&gt; entries.
    /// </summary>
    public class ConfigItem
    {
        private readonly string m_name;
        private readonly IList m_attributes = new ArrayList();

        public ConfigItem(string name)
        {
            m_name = name;
        }

        public string getName()
        {
            return m_name;
        }

        public IList getAttributes()
        {
            return m_attributes;
        }
    }

    /// <summary>
    /// An item whose attributes each carry their own values, with no deeper structure.
    /// </summary>
    public class SingleValueConfigItem : ConfigItem
    {
        public SingleValueConfigItem(string name) : base(name)
        {
        }
    }

    public class ConfigHolder
    {
        private readonly List<SingleValueConfigItem> m_items = new List<SingleValueConfigItem>();

        internal void Add(SingleValueConfigItem item)
        {
            m_items.Add(item);
        }

        /// <summary>
        /// Null when the tree held no item.
        /// </summary>
        public SingleValueConfigItem[] getSingleValueItems()
        {
            return m_items.Count == 0 ? null : m_items.ToArray();
        }
    }

    /// <summary>
    /// Each T_Config of the array that has children is one item named by its key1; each child is
    /// one attribute (a child without values gives an empty array).
    /// </summary>
    public class BuildConfigItem
    {
        private readonly T_Config[] m_configs;

        public BuildConfigItem(T_Config[] configs)
        {
            m_configs = configs;
        }

        public ConfigHolder populate()
        {
            ConfigHolder holder = new ConfigHolder();
            foreach (T_Config config in m_configs ?? new T_Config[0])
            {
                if (config?.complexValues == null)
                {
                    continue;
                }
                SingleValueConfigItem item = new SingleValueConfigItem(config.key1);
                foreach (T_Config child in config.complexValues)
                {
                    item.getAttributes().Add(new KeyValuePair<string, string[]>(child.key1, child.values ?? new string[0]));
                }
                holder.Add(item);
            }
            return holder;
        }
    }
    #endregion
}
