// Stand-in for the Bugly crash-report service's BuglyAgent (global namespace), used by
// src/ReleaseVersion.cs QQBuglyInit. The calls do nothing; nothing is reported anywhere.
public static class BuglyAgent
{
    public static void ConfigDefault(string channel, string version, string user, long delay) { }

    public static void ConfigDebugMode(bool enable) { }

    public static void InitWithAppId(string appId) { }

    public static void EnableExceptionHandler() { }
}
