using UnityEngine;

/// <summary>
/// The game's logger. Every call passes straight to UnityEngine.Debug, so the tags the callers put
/// at the start of their messages (for example "[Andy:c]") reach the log unchanged and can be
/// filtered there.
/// </summary>
public static class TORBENIADebug
{
    public static void Log(object message)
    {
        Debug.Log(message);
    }

    public static void LogFormat(string format, params object[] args)
    {
        Debug.LogFormat(format, args);
    }

    public static void LogWarning(object message)
    {
        Debug.LogWarning(message);
    }

    public static void LogWarningFormat(string format, params object[] args)
    {
        Debug.LogWarningFormat(format, args);
    }

    public static void LogError(object message)
    {
        Debug.LogError(message);
    }

    public static void LogErrorFormat(string format, params object[] args)
    {
        Debug.LogErrorFormat(format, args);
    }
}
