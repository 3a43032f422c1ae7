/*
 * Reads and writes string values under the current-user and local-machine registry hives through
 * one process-wide instance. The overloads without a path use const_callInfoRegKey, which only the
 * RegistryRoot setter fills, so that setter must run before those calls. The overloads with a path
 * open the given subkey directly. Reads return the value as text, an empty string when the value
 * is missing, and null when the subkey cannot be opened. Failures are passed to OnError
 * subscribers as an ArgumentOutOfRangeException carrying the value name; they are not thrown.
 */
using System;
using Microsoft.Win32;

namespace ALVORIA.ATAPIWrapper.Controller
{
  public sealed class RegistryController
  {
    #region event definition

    public delegate void OutgoingCallDelegate(string itemGuid, string itemType);

    public delegate void ErrorOccuredDelegate(Exception ex);

    /// <summary>
    /// Receives each open or create failure; with no subscriber nothing is reported, and a failed
    /// read still returns null.
    /// </summary>
    public event ErrorOccuredDelegate OnError;

    #endregion

    #region enum definitions

    internal enum eRegKeys
    {
      SelectedATAPILine
    }

    private enum eRegStates
    {
      locked,
      free
    }

    #endregion

    /// <summary>
    /// Subkey path used by every overload that takes no path argument; it is set as a side effect
    /// of RegistryRoot.
    /// </summary>
    public string const_callInfoRegKey;

    public string const_tapiRegKey;
    //Singleton Instanz
    private static readonly RegistryController instance = new RegistryController();

    private string registryRoot;

    private RegistryController()
    {
    }

    public static RegistryController Instance
    {
      get
      {
        return instance;
      }
    }

    public string RegistryRoot
    {
      get
      {
        return registryRoot;
      }
      set
      {
        registryRoot = value;
        // Keeping both fields equal lets the path-less read and write overloads target the same
        // subkey as the root.
        const_callInfoRegKey = registryRoot;
      }
    }

    /// <summary>
    /// A non-string value comes back as its ToString text, so a stored DWORD 5 reads as "5".
    /// </summary>
    private string ReadRegistryKey(string keyName)
    {
      RegistryKey rk = Registry.CurrentUser.OpenSubKey(const_callInfoRegKey);

      if (rk != null)
      {
        if (rk.GetValue(keyName) != null)
          return rk.GetValue(keyName).ToString();
        else
          return string.Empty;
      }
      else
      {
        // The exception only goes to OnError, so callers must treat null as the failure signal.
        RaiseOnError(new ArgumentOutOfRangeException(keyName));
        return null;
      }
    }

    private string ReadRegistryKeyLM(string keyName)
    {
      RegistryKey rk = Registry.LocalMachine.OpenSubKey(const_callInfoRegKey);

      if (rk != null)
      {
        if (rk.GetValue(keyName) != null)
          return rk.GetValue(keyName).ToString();
        else
          return string.Empty;
      }
      else
      {
        RaiseOnError(new ArgumentOutOfRangeException(keyName));
        return null;
      }
    }

    /// <summary>
    /// Registryentri anlegen
    /// </summary>
    /// <param name="keyName">Name der Registry</param>
    /// <param name="inValue">Wert</param>
    internal void WriteRegistryKey(string keyName, string inValue)
    {
      // CreateSubKey opens the subkey or creates it when absent, so a write succeeds even on a
      // profile where the key was never made.
      RegistryKey rk = Registry.CurrentUser.CreateSubKey(const_callInfoRegKey);

      if (rk != null)
      {
        rk.SetValue(keyName, inValue);
      }
      else
        RaiseOnError(new ArgumentOutOfRangeException(keyName));
    }

    internal void WriteRegistryKey(string keyName, string inValue, string path)
    {
      RegistryKey rk = Registry.CurrentUser.CreateSubKey(path);

      if (rk != null)
      {
        rk.SetValue(keyName, inValue);
      }
      else
        RaiseOnError(new ArgumentOutOfRangeException(keyName));
    }

    internal void WriteRegistryKeyLM(string keyName, string inValue)
    {
      // Writing under the local-machine hive normally needs administrative rights.
      RegistryKey rk = Registry.LocalMachine.CreateSubKey(const_callInfoRegKey);

      if (rk != null)
      {
        rk.SetValue(keyName, inValue);
      }
      else
        RaiseOnError(new ArgumentOutOfRangeException(keyName));
    }

    internal void WriteRegistryKeyLM(string keyName, string inValue, string path)
    {
      RegistryKey rk = Registry.LocalMachine.CreateSubKey(path);

      if (rk != null)
      {
        rk.SetValue(keyName, inValue);
      }
      else
        RaiseOnError(new ArgumentOutOfRangeException(keyName));
    }

    /// <summary>
    /// The setup control uses this path-based read first and falls back to ReadRegistryKeyLM when
    /// it gets null or an empty string.
    /// </summary>
    public string ReadRegistryKey(string keyName, string path)
    {
      RegistryKey rk = Registry.CurrentUser.OpenSubKey(path);

      if (rk != null)
      {
        if (rk.GetValue(keyName) != null)
          return rk.GetValue(keyName).ToString();
        else
          return string.Empty;
      }
      else
      {
        RaiseOnError(new ArgumentOutOfRangeException(keyName));
        return null;
      }
    }

    public string ReadRegistryKeyLM(string keyName, string path)
    {
      RegistryKey rk = Registry.LocalMachine.OpenSubKey(path);

      if (rk != null)
      {
        if (rk.GetValue(keyName) != null)
          return rk.GetValue(keyName).ToString();
        else
          return string.Empty;
      }
      else
      {
        RaiseOnError(new ArgumentOutOfRangeException(keyName));
        return null;
      }
    }

    /// <summary>
    /// Invokes every subscriber synchronously on the calling thread.
    /// </summary>
    private void RaiseOnError(Exception ex)
    {
      if (OnError != null)
        OnError(ex);
    }

    public void ResetRegistryCache()
    {

    }
  }
}
