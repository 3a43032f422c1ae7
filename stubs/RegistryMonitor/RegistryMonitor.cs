// Stand-in for the RegistryMonitor class (a watcher of one registry key, built on
// RegNotifyChangeKeyValue) that the main program uses for click-to-dial and incoming requests.
// It polls the key's values and subkey names instead, so it also works under Mono's registry.
using System;
using System.Text;
using System.Threading;
using Microsoft.Win32;

public class RegistryMonitor
{
    public delegate void RegistryEventHandler(RegistryMonitor sender);

    /// <summary>Raised on the monitor's own thread after a value or subkey of the key changed.</summary>
    public event RegistryEventHandler RegistryChanged;

    private readonly RegistryKey _hive;
    private readonly string _subKey;
    private Thread _thread;
    private volatile bool _stop;

    /// <param name="name">Full key name, e.g. HKEY_CURRENT_USER\Software\...</param>
    public RegistryMonitor(string name)
    {
        int i = name.IndexOf('\\');
        string hive = (i < 0 ? name : name.Substring(0, i)).ToUpperInvariant();
        _subKey = i < 0 ? string.Empty : name.Substring(i + 1).Trim('\\');
        switch (hive)
        {
            case "HKEY_CURRENT_USER": case "HKCU": _hive = Registry.CurrentUser; break;
            case "HKEY_LOCAL_MACHINE": case "HKLM": _hive = Registry.LocalMachine; break;
            case "HKEY_CLASSES_ROOT": case "HKCR": _hive = Registry.ClassesRoot; break;
            case "HKEY_USERS": case "HKU": _hive = Registry.Users; break;
            default: throw new ArgumentException("Unknown registry hive: " + hive, nameof(name));
        }
    }

    public void Start()
    {
        if (_thread != null) return;
        _stop = false;
        _thread = new Thread(Poll) { IsBackground = true, Name = "RegistryMonitor " + _subKey };
        _thread.Start();
    }

    public void Stop()
    {
        _stop = true;
        if (_thread != null && _thread != Thread.CurrentThread) _thread.Join();
        _thread = null;
    }

    private void Poll()
    {
        string last = Snapshot();
        while (!_stop)
        {
            Thread.Sleep(100);
            string now = Snapshot();
            if (now == last) continue;
            last = now;
            RegistryChanged?.Invoke(this);
        }
    }

    private string Snapshot()
    {
        try
        {
            using (RegistryKey key = _hive.OpenSubKey(_subKey, false))
            {
                if (key == null) return null;
                var sb = new StringBuilder();
                foreach (string n in key.GetSubKeyNames()) sb.Append('\\').Append(n).Append('\0');
                foreach (string n in key.GetValueNames())
                {
                    object v = key.GetValue(n);
                    sb.Append(n).Append('=').Append(v is string[] a ? string.Join("\n", a) : v is byte[] b ? Convert.ToBase64String(b) : Convert.ToString(v)).Append('\0');
                }
                return sb.ToString();
            }
        }
        catch (Exception)
        {
            return null;
        }
    }
}
