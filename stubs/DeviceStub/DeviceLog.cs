/*
 * Stands in for the servo motor driver (a device that cannot be attached here): its exchange log.
 * Every exchange goes to the log file and to stdout (stdout only for events when --quiet).
 */
using System.Globalization;
using System.Text;

namespace TalteVik.DeviceStub;

public sealed class DeviceLog : IDisposable
{
    private readonly object _gate = new();
    private readonly StreamWriter? _file;
    private readonly bool _quiet;
    private bool _disposed;

    public DeviceLog(string? path, bool quiet)
    {
        _quiet = quiet;
        if (!string.IsNullOrEmpty(path))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
            _file = new StreamWriter(path, append: true, Encoding.UTF8) { AutoFlush = true };
        }
    }

    /// <summary>One request/reply pair or one byte-level step.</summary>
    public void Exchange(string link, string text) => Write(link, text, toStdout: !_quiet);

    /// <summary>State changes (power, alarms, firmware images) always reach stdout.</summary>
    public void Event(string text) => Write("dev", text, toStdout: true);

    private void Write(string link, string text, bool toStdout)
    {
        string line = DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) + " [" + link + "] " + text;
        lock (_gate)
        {
            if (_disposed) return;
            if (toStdout) Console.WriteLine(line);
            _file?.WriteLine(line);
        }
    }

    public static string Show(string s)
    {
        var sb = new StringBuilder(s.Length + 2).Append('"');
        foreach (char c in s)
            sb.Append(c < 0x20 || c > 0x7E ? "\\x" + ((int)c).ToString("X2", CultureInfo.InvariantCulture) : c.ToString());
        return sb.Append('"').ToString();
    }

    public static string Hex(byte[] b, int offset, int count, int max = 16)
    {
        var sb = new StringBuilder();
        for (int i = 0; i < Math.Min(count, max); i++)
            sb.Append(i == 0 ? "" : " ").Append(b[offset + i].ToString("X2", CultureInfo.InvariantCulture));
        if (count > max) sb.Append(" ...(" + count.ToString(CultureInfo.InvariantCulture) + " bytes)");
        return sb.ToString();
    }

    public void Dispose()
    {
        lock (_gate)
        {
            _disposed = true;
            _file?.Dispose();
        }
    }
}
