namespace PerformanceAnalyzer;

/// <summary>The plug-in's id, name and version, named by the BepInPlugin attribute and the Harmony id.</summary>
public static class MyPluginInfo
{
    public const string PLUGIN_GUID = "PerformanceAnalyzer";
    public const string PLUGIN_NAME = "PerformanceAnalyzer";
    public const string PLUGIN_VERSION = "1.0.0";
}
