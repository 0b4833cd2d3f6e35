// Stand-in for BepInEx, the plug-in loader: the plug-in attributes, and a base class that has Config and Logger before Awake.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public sealed class BepInPlugin(string GUID, string Name, string Version) : Attribute { public string GUID { get; } = GUID; public string Name { get; } = Name; }

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class BepInIncompatibility(string IncompatibilityGUID) : Attribute { }

public abstract class BaseUnityPlugin : MonoBehaviour
{
  protected ConfigFile Config { get; }
  protected ManualLogSource Logger { get; }
  protected BaseUnityPlugin()
  {
    var info = GetType().GetCustomAttribute<BepInPlugin>();
    Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
    Logger = new ManualLogSource(info.Name);
  }
}

public sealed class ManualLogSource(string name) { public void LogInfo(object data) => Console.WriteLine($"[Info   :{name}] {data}"); }
