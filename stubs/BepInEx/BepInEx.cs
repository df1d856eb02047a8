// Plain stand-in for the plug-in loader: the plug-in base class with its logger, and the plug-in attribute.
using System;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
        }

    }

    public class BaseUnityPlugin
    {
        public Logging.ManualLogSource Logger { get; } = new Logging.ManualLogSource();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public void LogError(object data) => Console.WriteLine($"[Error] {data}");
    }
}
