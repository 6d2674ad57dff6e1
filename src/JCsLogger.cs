using System;

/// <summary>
/// Per-class logger in the style of log4net. Each line carries the level and the class name and
/// goes to the engine's console: Info and Debug through Debug.Log, Warn through Debug.LogWarning,
/// Error and Fatal through Debug.LogError. Debug lines are off unless the environment variable
/// JCS_LOG_DEBUG is set to anything but "" / "0" / "false".
/// </summary>
public class JCsLogger {
    private readonly string className;

    public JCsLogger(Type type) {
        className = type.Name;
    }

    public bool IsDebugEnabled {
        get {
            string setting = Environment.GetEnvironmentVariable("JCS_LOG_DEBUG");
            return !string.IsNullOrEmpty(setting) && setting != "0" && !setting.Equals("false", StringComparison.OrdinalIgnoreCase);
        }
    }

    public void Debug(object message) { Debug(message, null); }
    public void Debug(object message, Exception exception) {
        if (IsDebugEnabled) {
            UnityEngine.Debug.Log(Line("DEBUG", message, exception));
        }
    }
    public void DebugFormat(string format, params object[] args) {
        if (IsDebugEnabled) {
            UnityEngine.Debug.Log(Line("DEBUG", string.Format(format, args), null));
        }
    }

    public void Info(object message) { Info(message, null); }
    public void Info(object message, Exception exception) {
        UnityEngine.Debug.Log(Line("INFO", message, exception));
    }
    public void InfoFormat(string format, params object[] args) {
        Info(string.Format(format, args), null);
    }

    public void Warn(object message) { Warn(message, null); }
    public void Warn(object message, Exception exception) {
        UnityEngine.Debug.LogWarning(Line("WARN", message, exception));
    }
    public void WarnFormat(string format, params object[] args) {
        Warn(string.Format(format, args), null);
    }

    public void Error(object message) { Error(message, null); }
    public void Error(object message, Exception exception) {
        UnityEngine.Debug.LogError(Line("ERROR", message, exception));
    }
    public void ErrorFormat(string format, params object[] args) {
        Error(string.Format(format, args), null);
    }

    public void Fatal(object message) { Fatal(message, null); }
    public void Fatal(object message, Exception exception) {
        UnityEngine.Debug.LogError(Line("FATAL", message, exception));
    }
    public void FatalFormat(string format, params object[] args) {
        Fatal(string.Format(format, args), null);
    }

    private string Line(string level, object message, Exception exception) {
        string line = string.Format("{0} {1}: {2}", level, className, message);
        if (exception != null) {
            line += Environment.NewLine + exception;
        }
        return line;
    }
}
