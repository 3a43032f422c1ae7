/*
 * Loads a plug-in DLL from the solution's bin folder and creates the named type, passing the host
 * and an empty string to its constructor. TestTeleHandler answers the plug-in's host requests from
 * memory: settings live in a dictionary, and debug messages and custom exceptions are collected in
 * a list. Record subscribes to a plug-in's call events and returns a list that grows as they are
 * raised, so a test can compare the whole sequence after driving a call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using ALVORIA.PluginInterfaces.Interfaces;

namespace NorreVio.Tests
{
    /// <summary>
    /// Loads a line plug-in from bin/ with the reflection call NorreVio's PluginManager.RegisterPlugin
    /// makes, handing it a host that records what the plug-in reports.
    /// </summary>
    public static class PluginLoading
    {
        /// <summary>
        /// Goes four directories up from the run's base directory and into bin, then makes the path
        /// absolute, since Assembly.LoadFile accepts only absolute paths.
        /// </summary>
        public static string BinFolder => Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "bin"));

        public static ILinePlugin Load(string dllName, string typeName, IKDTeleHandler host)
        {
            var assembly = Assembly.LoadFile(Path.Combine(BinFolder, dllName));
            // The type name is matched ignoring case. If no type matches, CreateInstance returns
            // null and the cast lets that null through to the caller.
            return (ILinePlugin)assembly.CreateInstance(typeName, true, BindingFlags.Default, null,
                new object[] { host, "" }, CultureInfo.CurrentCulture, null);
        }

        public static List<string> Record(ILinePlugin plugin)
        {
            var events = new List<string>();
            // Entries are appended in the order the plug-in raises the events. New calls are
            // written with their id, which WithoutHandles reduces to "new" so that sequences can
            // be compared.
            plugin.AppNewCall += id => events.Add("new " + id);
            plugin.OnCallStateEvent += (id, state) => events.Add(state.ToString());
            plugin.OnCallStateInfoEvent += (id, caller, callerName, called, calledName, connected, redirected) => events.Add("info " + caller + " " + called);
            return events;
        }
    }

    /// <summary>
    /// The host services a plug-in asks for, answered from memory.
    /// </summary>
    public class TestTeleHandler : IKDTeleHandler
    {
        public Dictionary<string, string> Settings = new Dictionary<string, string>();
        public List<string> Messages = new List<string>();
        public string CurrentCallNumber => "";
        public bool IsCallActive() => false;
        public bool IsCallConnected() => false;
        public bool DoForceEventDrops() => false;
        public bool UseIDF() => false;
        /// <summary>
        /// A name nobody put into Settings answers with an empty string, not null. Plug-ins that
        /// read settings therefore see "" for anything a test leaves unset.
        /// </summary>
        public string GetSettingsValue(string inName) => Settings.TryGetValue(inName, out var v) ? v : "";
        public string GetLocalSettingValue(string inName) => GetSettingsValue(inName);
        public void SetCUSettingValue(string KeyPath, string val, string path) => Settings[KeyPath] = val;
        public void DebugMessage(string msg) => Messages.Add(msg);
        public bool PreventEventDrops() => false;
        public void SetPopupPrevent() { }
        public string GetPreventPopupTelephoneNumber() => "";
        public bool IsHibernate { get; set; }
        public string ApplicationRegistryRoot() => ALVORIA.CrmDataProvider.DPController.DPRegistryController.ApplicationRegistryRoot;
        public string ExtensionSeperator() => "-";
        public string ExtensionSequence { get; set; } = "";
        public string RetrieveTapiLine() => GetSettingsValue("TapiLine");
        public string RetrieveTapiLine2() => GetSettingsValue("TapiLine2");
        public void SetTapiLine(string inName) => Settings["TapiLine"] = inName;
        public void SetTapiLine2(string inName) => Settings["TapiLine2"] = inName;
        public int GetMinimumNumberLength() => 3;
        public string Decrypt(string cypherText, string password) => cypherText;
        public string Encrypt(string clearText, string password) => clearText;
        public bool IsDebugActive() => false;
        public void FireCustomException(int errorCode, string msq) => Messages.Add(errorCode + " " + msq);
    }
}
