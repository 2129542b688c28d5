// Stands in for the Bugly crash-report SDK: keeps the settings it is given and sends nothing.

public enum LogSeverity
{
    Log,
    LogDebug,
    LogInfo,
    LogWarning,
    LogAssert,
    LogError,
    LogException
}

public static class BuglyAgent
{
    public static bool IsInitialized { get; private set; }
    public static string AppId { get; private set; }
    public static bool DebugMode { get; private set; }
    public static LogSeverity AutoReportLevel { get; private set; }

    public static void ConfigDebugMode(bool enable)
    {
        DebugMode = enable;
    }

    public static void InitWithAppId(string appId)
    {
        AppId = appId;
        IsInitialized = true;
    }

    public static void ConfigAutoReportLogLevel(LogSeverity level)
    {
        AutoReportLevel = level;
    }
}
