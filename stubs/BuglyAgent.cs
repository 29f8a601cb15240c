// Stand-in for the Bugly crash-report service's BuglyAgent (global namespace), used by
// src/ReleaseVersion.cs QQBuglyInit. It only records the settings passed to it; nothing is
// reported anywhere.

/// <summary>
/// Holds the values given by the configuration calls, readable through the static properties.
/// The calls do nothing else.
/// </summary>
public static class BuglyAgent
{
    /// <summary>Channel given to ConfigDefault; null until called.</summary>
    public static string Channel { get; private set; }

    /// <summary>App version given to ConfigDefault; null until called.</summary>
    public static string Version { get; private set; }

    /// <summary>User given to ConfigDefault; null until called.</summary>
    public static string User { get; private set; }

    /// <summary>Last argument of ConfigDefault (ReleaseVersion passes 1); 0 until called.</summary>
    public static long Delay { get; private set; }

    /// <summary>Value given to ConfigDebugMode; false until called.</summary>
    public static bool DebugMode { get; private set; }

    /// <summary>App id given to InitWithAppId; null until called.</summary>
    public static string AppId { get; private set; }

    /// <summary>True once InitWithAppId has been called.</summary>
    public static bool Initialized { get; private set; }

    /// <summary>True once EnableExceptionHandler has been called.</summary>
    public static bool ExceptionHandlerEnabled { get; private set; }

    public static void ConfigDefault(string channel, string version, string user, long delay)
    {
        Channel = channel;
        Version = version;
        User = user;
        Delay = delay;
    }

    public static void ConfigDebugMode(bool enable)
    {
        DebugMode = enable;
    }

    public static void InitWithAppId(string appId)
    {
        AppId = appId;
        Initialized = true;
    }

    public static void EnableExceptionHandler()
    {
        ExceptionHandlerEnabled = true;
    }
}
