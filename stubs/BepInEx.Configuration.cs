/*
 * Small working replacement for the mod loader's option file: reads the values a user wrote in a
 * plugin's .cfg file, and rewrites the file with every bound option, its description and its value,
 * so the user can edit it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;

namespace BepInEx.Configuration;

/// <summary>
/// One plugin's option file: [Section] headers, then "Key = Value" lines; # starts a comment.
/// </summary>
public class ConfigFile
{
    private readonly string _path;
    private readonly Dictionary<string, string> _written = new Dictionary<string, string>();
    private readonly List<(string Section, string Key, string Description, object Default, object Value)> _bound =
        new List<(string, string, string, object, object)>();

    /// <summary>
    /// Reads the values already in the file, if there is one.
    /// </summary>
    public ConfigFile(string path)
    {
        _path = path;
        if (!File.Exists(path))
        {
            return;
        }

        string section = "";
        foreach (string raw in File.ReadAllLines(path))
        {
            string line = raw.Trim();
            int equals = line.IndexOf('=');
            if (line.StartsWith("[") && line.EndsWith("]"))
            {
                section = line.Substring(1, line.Length - 2).Trim();
            }
            else if (!line.StartsWith("#") && equals > 0)
            {
                _written[section + "." + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
        }
    }

    /// <summary>
    /// Binds an option: its value is the one in the file, or the default when the file has none
    /// that reads as a T. The file is then written again with this option in it.
    /// </summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
    {
        ConfigEntry<T> entry = new ConfigEntry<T> { Value = defaultValue };
        if (_written.TryGetValue(section + "." + key, out string text))
        {
            try
            {
                entry.Value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
            }
            catch (System.Exception)
            {
                // A value that does not read as a T leaves the default in place.
            }
        }

        _bound.Add((section, key, description, defaultValue, entry.Value));
        Save();
        return entry;
    }

    private void Save()
    {
        StringBuilder file = new StringBuilder();
        string section = null;
        foreach (var (Section, Key, Description, Default, Value) in _bound)
        {
            if (Section != section)
            {
                section = Section;
                file.Append($"[{section}]\n\n");
            }

            file.Append($"## {Description}\n# Default value: {Default}\n{Key} = {Value}\n\n");
        }

        Directory.CreateDirectory(Path.GetDirectoryName(_path));
        File.WriteAllText(_path, file.ToString());
    }
}

/// <summary>
/// One bound option and its current value.
/// </summary>
public sealed class ConfigEntry<T>
{
    public T Value { get; set; }
}
