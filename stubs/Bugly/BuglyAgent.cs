// Stands in for the Bugly crash-report SDK: takes the settings it is given and sends nothing.

public enum LogSeverity
{
    LogError
}

public static class BuglyAgent
{
    public static void ConfigDebugMode(bool enable)
    {
    }

    public static void InitWithAppId(string appId)
    {
    }

    public static void ConfigAutoReportLogLevel(LogSeverity level)
    {
    }
}
