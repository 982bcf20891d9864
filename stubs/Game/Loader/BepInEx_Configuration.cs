// Stand-in for BepInEx 5's configuration: a ConfigFile reads its .cfg when there is one ([Section]
// lines, `key = value` lines, # comments); Bind returns an entry holding the file's value, converted
// to the entry's type (bool, float in the invariant culture, string, enums by name, others through
// Convert), or the default; AcceptableValueRange clamps; the file is saved with every bound entry
// each time one is added, so a first run writes it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace BepInEx.Configuration
{
public abstract partial class AcceptableValueBase
{
    public abstract object Clamp(object value);
    public abstract string ToDescriptionString();
}

public partial class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
{
    public AcceptableValueRange(T minValue, T maxValue)
    {
        if (maxValue.CompareTo(minValue) < 0) throw new ArgumentException("maxValue is below minValue");
        MinValue = minValue;
        MaxValue = maxValue;
    }
    public T MinValue { get; }
    public T MaxValue { get; }

    public override object Clamp(object value)
    {
        if (MinValue.CompareTo(value) > 0) return MinValue;
        if (MaxValue.CompareTo(value) < 0) return MaxValue;
        return value;
    }

    public override string ToDescriptionString()
    {
        return "# Acceptable value range: From " + ConfigEntryBase.Write(MinValue) + " to " + ConfigEntryBase.Write(MaxValue);
    }
}

public partial class ConfigDescription
{
    public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
    {
        Description = description ?? string.Empty;
        AcceptableValues = acceptableValues;
        Tags = tags ?? new object[0];
    }
    public string Description { get; }
    public AcceptableValueBase AcceptableValues { get; }
    public object[] Tags { get; }
}

public partial class ConfigDefinition
{
    public ConfigDefinition(string section, string key) { Section = section; Key = key; }
    public string Section { get; }
    public string Key { get; }
    public override string ToString() { return Section + "." + Key; }
}

public partial class ConfigEntry<T> : ConfigEntryBase
{
    private T value;

    internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
        : base(file, definition, typeof(T), defaultValue, description)
    {
        Value = defaultValue;
    }

    public T Value
    {
        get { return value; }
        // Setting Value here only clamps and stores it: this stub has no SettingChanged event and
        // never saves. In BepInEx a changed value raises SettingChanged and, with SaveOnConfigSet
        // on by default, rewrites the file.
        set
        {
            if (Description.AcceptableValues != null) value = (T)Description.AcceptableValues.Clamp(value);
            this.value = value;
        }
    }

    public override object BoxedValue { get { return Value; } set { Value = (T)value; } }
}

public abstract partial class ConfigEntryBase
{
    protected ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
    {
        ConfigFile = file;
        Definition = definition;
        SettingType = settingType;
        DefaultValue = defaultValue;
        Description = description ?? new ConfigDescription(null);
    }
    public ConfigFile ConfigFile { get; }
    public ConfigDefinition Definition { get; }
    public ConfigDescription Description { get; }
    public Type SettingType { get; }
    public object DefaultValue { get; }
    public abstract object BoxedValue { get; set; }

    public string GetSerializedValue() { return Write(BoxedValue); }

    // A value that doesn't convert leaves the entry as it was, as BepInEx does (it logs a warning).
    public void SetSerializedValue(string text)
    {
        try { BoxedValue = Read(text, SettingType); }
        catch (Exception) { }
    }

    internal static string Write(object value)
    {
        if (value is bool b) return b ? "true" : "false";
        if (value is IFormattable f) return f.ToString(null, CultureInfo.InvariantCulture);
        return value == null ? string.Empty : value.ToString();
    }

    internal static object Read(string text, Type type)
    {
        if (type == typeof(string)) return text;
        if (type == typeof(bool)) return bool.Parse(text);
        if (type.IsEnum) return Enum.Parse(type, text, true);
        // Any other type goes through Convert.ChangeType in this stub, so a type Convert can't
        // handle fails only when a value is read. BepInEx's Bind throws at once for a type its
        // TomlTypeConverter can't convert.
        return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }
}

public partial class ConfigFile
{
    private readonly Dictionary<(string, string), string> fileValues = new Dictionary<(string, string), string>();
    private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

    public ConfigFile(string configPath, bool saveOnInit)
    {
        ConfigFilePath = configPath;
        if (File.Exists(configPath)) Reload();
        else if (saveOnInit) Save();
    }

    public string ConfigFilePath { get; }

    public void Reload()
    {
        string section = string.Empty;
        foreach (string raw in File.ReadAllLines(ConfigFilePath))
        {
            string line = raw.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim(); continue; }
            int eq = line.IndexOf('=');
            if (eq < 0) continue;
            fileValues[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
        }
        foreach (var entry in entries)
            if (fileValues.TryGetValue((entry.Definition.Section, entry.Definition.Key), out var text)) entry.SetSerializedValue(text);
    }

    /// <summary>
    /// Only bound entries are written, so a key read from the file that no Bind has claimed is
    /// dropped from the file at the next save. BepInEx keeps such orphaned entries and writes them
    /// back.
    /// </summary>
    public void Save()
    {
        var s = new StringBuilder();
        foreach (var section in entries.GroupBy(e => e.Definition.Section))
        {
            s.Append('[').Append(section.Key).Append("]\n\n");
            foreach (var e in section)
            {
                if (e.Description.Description.Length > 0) s.Append("## ").Append(e.Description.Description).Append('\n');
                s.Append("# Setting type: ").Append(e.SettingType.Name).Append('\n');
                s.Append("# Default value: ").Append(ConfigEntryBase.Write(e.DefaultValue)).Append('\n');
                if (e.SettingType.IsEnum) s.Append("# Acceptable values: ").Append(string.Join(", ", Enum.GetNames(e.SettingType))).Append('\n');
                if (e.Description.AcceptableValues != null) s.Append(e.Description.AcceptableValues.ToDescriptionString()).Append('\n');
                s.Append(e.Definition.Key).Append(" = ").Append(e.GetSerializedValue()).Append("\n\n");
            }
        }
        string folder = Path.GetDirectoryName(ConfigFilePath);
        if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
        File.WriteAllText(ConfigFilePath, s.ToString());
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
    {
        return Bind(section, key, defaultValue, new ConfigDescription(description));
    }

    // Binding a key again gives back the entry bound first, as BepInEx does.
    [MethodImpl(MethodImplOptions.NoInlining)] public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
    {
        var bound = entries.FirstOrDefault(e => e.Definition.Section == section && e.Definition.Key == key);
        if (bound != null) return (ConfigEntry<T>)bound;
        var entry = new ConfigEntry<T>(this, new ConfigDefinition(section, key), defaultValue, configDescription);
        if (fileValues.TryGetValue((section, key), out var text)) entry.SetSerializedValue(text);
        entries.Add(entry);
        Save();
        return entry;
    }
}

}
