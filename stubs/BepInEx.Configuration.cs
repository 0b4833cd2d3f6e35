// Stand-in for BepInEx's settings: entries bound from the plug-in's .cfg file, "[Section]" then "Key = value" lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace BepInEx.Configuration;

public sealed class ConfigFile
{
  readonly Dictionary<string, string> values = new();
  /// <summary>
  /// Unlike BepInEx, this stub never creates or writes the file, so bound defaults are not saved,
  /// and a missing file leaves every entry at its default.
  /// </summary>
  public ConfigFile(string path)
  {
    if(!File.Exists(path)) return;
    var section = "";
    foreach(var raw in File.ReadAllLines(path))
    {
      var line = raw.Trim();
      if(line.StartsWith("[")) section = line.Trim('[', ']');
      else if(!line.StartsWith("#") && line.IndexOf('=') is > 0 and var at) values[section + "." + line.Substring(0, at).Trim()] = line.Substring(at + 1).Trim();
    }
  }
  public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) => Bind(section, key, defaultValue, new ConfigDescription(description));
  /// <summary>A missing entry keeps its default; a value outside the range is clamped.</summary>
  public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
  {
    var entry = new ConfigEntry<T>(description.AcceptableValues) { Value = defaultValue };
    if(values.TryGetValue(section + "." + key, out var text))
      entry.Value = (T)(typeof(T) == typeof(KeyboardShortcut) ? new KeyboardShortcut((KeyCode)Enum.Parse(typeof(KeyCode), text)) : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture));
    return entry;
  }
}

public sealed class ConfigEntry<T>(AcceptableValueBase range)
{
  T value;
  /// <summary>
  /// Unlike BepInEx, setting a value here raises no SettingChanged event.
  /// </summary>
  public T Value { get => value; set => this.value = range == null ? value : (T)range.Clamp(value); }
}

public sealed class ConfigDescription(string description, AcceptableValueBase acceptableValues = null) { public AcceptableValueBase AcceptableValues { get; } = acceptableValues; }

public abstract class AcceptableValueBase { public abstract object Clamp(object value); }

public sealed class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase where T : IComparable
{
  public override object Clamp(object value) => minValue.CompareTo(value) > 0 ? minValue : maxValue.CompareTo(value) < 0 ? maxValue : value;
}

public record struct KeyboardShortcut(KeyCode MainKey)
{
  public bool IsDown() => Input.GetKeyDown(MainKey);
  public override string ToString() => MainKey.ToString();
}
