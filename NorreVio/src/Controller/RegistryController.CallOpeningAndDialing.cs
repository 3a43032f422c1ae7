/*
 * Exposes client settings as typed properties, most of which first ask ServerSettingsController
 * for a server-side value and usually fall back to the local registry only when that call returns
 * an empty string. Each getter turns the raw string into a bool, int or path, catches any failure
 * during lookup or parsing, and returns a fixed default. Several properties keep their result in a
 * nullable cache field, and after that neither the server nor the registry is read again until a
 * setter replaces or clears the cache. Most setters write to the current-user registry, but on the
 * next uncached read a non-empty server value still takes precedence. The shared valueLoaded field
 * is overwritten by every getter that sets it, so it only reflects the most recent lookup.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using ALVORIA.CrmDataProvider.DPController;

namespace NorreVio.Controller
{
    /// <summary>
    /// Verwaltung von Registrierungsobjekten
    /// </summary>
    public sealed partial class RegistryController
    {
        #region Get/Set


        /// <summary>
        /// An empty or whitespace result gives false, and text that bool.Parse rejects, such as
        /// "yes", lands in the catch and also gives false. A null from the server is not equal to
        /// string.Empty, so it counts as loaded, skips the registry and yields false. There is no
        /// setter, so the value changes only through the server setting or the registry key.
        /// </summary>
        public bool BlockMissedCallPopup
        {
            get{
                try{
                    string tmpValue = ServerSettingsController.Instance.ReadSetting(eRegKeys.blockMissedCallPopup.ToString());
                    valueLoaded = tmpValue != String.Empty;
                    if(!valueLoaded){
                        tmpValue = ReadRegistryKey(eRegKeys.blockMissedCallPopup.ToString());
                    }
                    return string.IsNullOrWhiteSpace(tmpValue) ? false : bool.Parse(tmpValue);
                }catch{
                    return false;
                }
            }
        }

        /// <summary>
        /// Uses the same lookup and the same false default as BlockMissedCallPopup, and is read
        /// again on every access because nothing is cached.
        /// </summary>
        public bool IncludeDeactivatedEntities{
            get{
                try{
                    string tmpValue = ServerSettingsController.Instance.ReadSetting(eRegKeys.includeDeactivatedEntities.ToString());
                    valueLoaded = tmpValue != String.Empty;
                    if(!valueLoaded){
                        tmpValue = ReadRegistryKey(eRegKeys.includeDeactivatedEntities.ToString());
                    }
                    return string.IsNullOrWhiteSpace(tmpValue) ? false : bool.Parse(tmpValue);
                }catch{
                    return false;
                }
            }
        }

        /// <summary>
        /// Parses the setting twice and raises it to a minimum of 280: "150" returns 280 and "400"
        /// returns 400. Empty, null or non-numeric text makes int.Parse throw, and the catch also
        /// returns 280, so the result is never below 280.
        /// </summary>
        public int BalloonY{
            get{
                try{
                    string tmpValue = ServerSettingsController.Instance.ReadSetting(eRegKeys.BalloonY.ToString());
                    valueLoaded = tmpValue != string.Empty;
                    if (!valueLoaded){
                        tmpValue = ReadRegistryKey(eRegKeys.BalloonY.ToString());
                    }
                    return (int.Parse(tmpValue) < 280) ? (280) : int.Parse(tmpValue);
                }catch{
                    return 280;
                }
            }
        }

        /// <summary>
        /// The registry path is read once into the installationPath field and then reused. Every
        /// occurrence of "TIClient.exe" is removed, so a full executable path becomes its folder
        /// with the trailing separator kept.
        /// </summary>
        public string InstallationPath
        {
            get
            {
                try
                {
                    if (installationPath == null)
                        installationPath = ReadRegistryKey(eRegKeys.InstallationPath.ToString());

                    // If the registry returned null, Replace throws and the catch returns an empty
                    // string. The field stays null, so the next access tries the registry again.
                    return installationPath.Replace("TIClient.exe", string.Empty);
                }
                catch
                {
                    return string.Empty;
                }

            }
        }

        /// <summary>
        /// Returns the raw text without parsing. A null from the server is passed through instead
        /// of falling back to the registry, and any exception yields an empty string.
        /// </summary>
        public string CallOutNumber
        {
            get
            {
                try{
                    string tmpValue = ServerSettingsController.Instance.ReadSetting(eRegKeys.callOutNumber.ToString());
                    valueLoaded = tmpValue != string.Empty;
                    if (!valueLoaded){
                        tmpValue = ReadRegistryKey(eRegKeys.callOutNumber.ToString());
                    }
                    return tmpValue;
                }catch{
                    return string.Empty;
                }
            }
        }


        /// <summary>
        /// Reads the same key name as InstallationPath, but under
        /// DPRegistryController.ApplicationRegistryRoot, without caching and without removing the
        /// executable name. Only an exception triggers the fallback to InstallationPath; an empty
        /// result is returned unchanged.
        /// </summary>
        public string TapiInstallationPath
        {
            get
            {
                try
                {
                    return ReadRegistryKey(eRegKeys.InstallationPath.ToString(), DPRegistryController.ApplicationRegistryRoot);
                }
                catch
                {
                    return InstallationPath;
                }
            }
        }

        /// <summary>
        /// Unlike most flags here, this defaults to true, so empty, whitespace or unparsable text
        /// all open the entity.
        /// </summary>
        public bool IncomingCallOpenEntity{
            get{
                try{
                    string tmpValue = ServerSettingsController.Instance.ReadSetting(eRegKeys.IC_open.ToString());
                    valueLoaded = tmpValue != string.Empty;
                    if (!valueLoaded){
                        tmpValue = ReadRegistryKey(eRegKeys.IC_open.ToString());
                    }
                    return string.IsNullOrWhiteSpace(tmpValue) ? true : bool.Parse(tmpValue);
                }catch{
                    return true;
                }
            }
            // Writes only the current-user registry value, and the getter ignores that value
            // whenever the server setting is non-empty.
            set{
                RegistryController.Instance.WriteCurrentUserKey(eRegKeys.IC_open.ToString(), value.ToString());
            }
        }

        /// <summary>
        /// Defaults to true like IncomingCallOpenEntity. Its setter writes the registry key that
        /// the getter consults only when the server setting is empty.
        /// </summary>
        public bool OutgoingCallOpenEntity{
            get{
                try{
                    string tmpValue = ServerSettingsController.Instance.ReadSetting(eRegKeys.OpenEntityOnOutgoingCalls.ToString());
                    valueLoaded = tmpValue != string.Empty;
                    if (!valueLoaded){
                        tmpValue = ReadRegistryKey(eRegKeys.OpenEntityOnOutgoingCalls.ToString());
                    }
                    return string.IsNullOrWhiteSpace(tmpValue) ? true : bool.Parse(tmpValue);
                }catch{
                    return true;
                }
            }
            set{
                RegistryController.Instance.WriteCurrentUserKey(eRegKeys.OpenEntityOnOutgoingCalls.ToString(), value.ToString());
            }
        }

        /// <summary>
        /// A missing or empty setting caches true and "False" caches false. Text that is not a
        /// bool, such as "1", also caches false, and an exception from the server or registry read
        /// caches true.
        /// </summary>
        public bool OpenPhoneActivityOnPersonalNumbersOnIncommingCalls
        {
            get{
                // Once a value is cached, later calls do not consult the server or the registry
                // again until the setter clears it. The setter below writes the registry and
                // clears the cache, so the next read loads the value again.
                if (cachedOpenPhoneOnIncomingPersonal.HasValue)
                    return cachedOpenPhoneOnIncomingPersonal.Value;

                try{
                    bool retValue = false;
                    string tmpValue = ServerSettingsController.Instance.ReadSetting(eRegKeys.openPhoneActivityOnPersonalNumbersOnIncommingCalls.ToString());

                    valueLoaded = tmpValue != string.Empty;
                    if (!valueLoaded){
                        tmpValue = ReadRegistryKey(eRegKeys.openPhoneActivityOnPersonalNumbersOnIncommingCalls.ToString());
                    }

                    if (!string.IsNullOrEmpty(tmpValue)){
                        // Only the out value is used. TryParse leaves it false whenever parsing
                        // fails, so a malformed value behaves like an explicit "False".
                        bool.TryParse(tmpValue, out retValue);
                        cachedOpenPhoneOnIncomingPersonal = retValue;
                    }
                    else{
                        cachedOpenPhoneOnIncomingPersonal = true;
                    }

                    return cachedOpenPhoneOnIncomingPersonal.Value;
                }catch{
                    cachedOpenPhoneOnIncomingPersonal = true;
                    return cachedOpenPhoneOnIncomingPersonal.Value;
                }
            }
            set{
                // Because the cache is cleared after the write, the next read goes back to the
                // server and the registry. If the server holds a value, the next read returns that
                // value rather than the one just written.
                RegistryController.Instance.WriteCurrentUserKey(eRegKeys.openPhoneActivityOnPersonalNumbersOnIncommingCalls.ToString(), value.ToString());
                cachedOpenPhoneOnIncomingPersonal = null;
            }
        }

        /// <summary>
        /// Has its own cache field, separate from the incoming variant, so setting one direction
        /// never resets the other.
        /// </summary>
        public bool OpenPhoneActivityOnPersonalNumbersOnOutgoingCalls{
            get{
                // Same caching rule as the incoming variant: the setter clears the
                // cache, and a malformed value caches false while an empty one caches true.
                if (cachedOpenPhoneOnOutgoingPersonal.HasValue)
                    return cachedOpenPhoneOnOutgoingPersonal.Value;

                try{
                    bool retValue = false;
                    string tmpValue = ServerSettingsController.Instance.ReadSetting(eRegKeys.openPhoneActivityOnPersonalNumbersOnOutgoingCalls.ToString());

                    valueLoaded = tmpValue != string.Empty;
                    if (!valueLoaded){
                        tmpValue = ReadRegistryKey(eRegKeys.openPhoneActivityOnPersonalNumbersOnOutgoingCalls.ToString());
                    }

                    if (!string.IsNullOrEmpty(tmpValue)){
                        bool.TryParse(tmpValue, out retValue);
                        cachedOpenPhoneOnOutgoingPersonal = retValue;
                    }
                    else{
                        cachedOpenPhoneOnOutgoingPersonal = true;
                    }

                    return cachedOpenPhoneOnOutgoingPersonal.Value;
                }catch{
                    cachedOpenPhoneOnOutgoingPersonal = true;
                    return cachedOpenPhoneOnOutgoingPersonal.Value;
                }
            }
            set{
                RegistryController.Instance.WriteCurrentUserKey(eRegKeys.openPhoneActivityOnPersonalNumbersOnOutgoingCalls.ToString(), value.ToString());
                cachedOpenPhoneOnOutgoingPersonal = null;
            }
        }

        /// <summary>
        /// Follows the same server-then-registry lookup with a false default. It has no cache and
        /// no setter.
        /// </summary>
        public bool DorroNoHandler{
            get{
                try{
                    string tmpValue = ServerSettingsController.Instance.ReadSetting(eRegKeys.dorroNoHandler.ToString());
                    valueLoaded = tmpValue != string.Empty;
                    if (!valueLoaded){
                        tmpValue = ReadRegistryKey(eRegKeys.dorroNoHandler.ToString());
                    }
                    return string.IsNullOrWhiteSpace(tmpValue) ? false : bool.Parse(tmpValue);
                }catch{
                    return false;
                }
            }
        }

        /// <summary>
        /// Defaults to true on empty or unparsable text, like the other open-on-call flags, and is
        /// read again on every access.
        /// </summary>
        public bool IncomingCallOpenActivity{
            get{
                try{
                    string tmpValue = ServerSettingsController.Instance.ReadSetting(eRegKeys.IC_activity.ToString());
                    valueLoaded = tmpValue != string.Empty;
                    if (!valueLoaded){
                        tmpValue = ReadRegistryKey(eRegKeys.IC_activity.ToString());
                    }
                    return string.IsNullOrWhiteSpace(tmpValue) ? true : bool.Parse(tmpValue);
                }catch{
                    return true;
                }
            }
            set{
                RegistryController.Instance.WriteCurrentUserKey(eRegKeys.IC_activity.ToString(), value.ToString());
            }
        }

        /// <summary>
        /// Get/Set die Teleforderungstestschwelle
        /// </summary>
        public int CallThreshold
        {
            // Empty, whitespace-only or non-integer text gives 10. For example, "abc" makes
            // int.Parse throw, the catch caches 10, and 10 is returned from then on. Zero and
            // negative numbers are accepted as written.
            get
            {
                int retValue;

                try
                {
                    // The cache check sits inside the try, so once any value is cached, even the
                    // default, this object never reads the server or registry for it again. Only
                    // the setter can change the cached value.
                    if (cachedCallThreshold.HasValue)
                        return cachedCallThreshold.Value;

                    string tmpValue = ServerSettingsController.Instance.ReadSetting(eRegKeys.CallThreshold.ToString());

                    valueLoaded = tmpValue != string.Empty;
                    if (!valueLoaded)
                    {
                        UIController.Instance.DebugMsg("organization is empty, reading from registry");
                        tmpValue = ReadRegistryKey(eRegKeys.CallThreshold.ToString());
                    }
                    // Logs the raw text before validation. Together with the message above, the
                    // log shows whether the value came from the registry.
                    UIController.Instance.DebugMsg("CallThreshold before check for null or empty: " + tmpValue);
                    if (string.IsNullOrEmpty(tmpValue) || string.IsNullOrWhiteSpace(tmpValue))
                    {
                        UIController.Instance.DebugMsg("CallThreshold is null or empty or whitespace, creating default");

                        cachedCallThreshold = 10;
                        retValue = cachedCallThreshold.Value;
                    }
                    else
                    {
                        cachedCallThreshold = int.Parse(tmpValue);
                        retValue = cachedCallThreshold.Value;
                    }
                }
                catch (Exception)
                {
                    cachedCallThreshold = 10;
                    retValue = cachedCallThreshold.Value;
                }
                return retValue;
            }
            // The cache is updated before the registry write, so the new value is returned at
            // once, even when the server holds a different setting.
            set
            {
                cachedCallThreshold = value;
                RegistryController.Instance.WriteCurrentUserKey(eRegKeys.CallThreshold.ToString(), value.ToString());
            }
        }

        /// <summary>
        /// Follows the same server-then-registry lookup with a false default. It has no cache and
        /// no setter.
        /// </summary>
        public bool PreventEventDrops{
            get{
                try{
                    string tmpValue = ServerSettingsController.Instance.ReadSetting(eRegKeys.preventEventDrops.ToString());
                    valueLoaded = tmpValue != string.Empty;
                    if (!valueLoaded){
                        tmpValue = ReadRegistryKey(eRegKeys.preventEventDrops.ToString());
                    }
                    return string.IsNullOrWhiteSpace(tmpValue) ? false : bool.Parse(tmpValue);
                }catch{
                    return false;
                }
            }
        }

        /// <summary>
        /// Defaults to false. The setter writes the registry, which the getter reads only when the
        /// server setting is empty.
        /// </summary>
        public bool IncomingCallOpenNewEntity{
            get{
                try{
                    string tmpValue = ServerSettingsController.Instance.ReadSetting(eRegKeys.IC_open_new_acc.ToString());
                    valueLoaded = tmpValue != string.Empty;
                    if (!valueLoaded){
                        tmpValue = ReadRegistryKey(eRegKeys.IC_open_new_acc.ToString());
                    }
                    return string.IsNullOrWhiteSpace(tmpValue) ? false : bool.Parse(tmpValue);
                }catch{
                    return false;
                }
            }
            set{
                RegistryController.Instance.WriteCurrentUserKey(eRegKeys.IC_open_new_acc.ToString(), value.ToString());
            }
        }

        /// <summary>
        /// Behaves like IncomingCallOpenNewEntity for its own key and returns false unless a valid
        /// bool text such as "True" or "true" is found.
        /// </summary>
        public bool IncomingCallGenerateActivity{
            get{
                try{
                    string tmpValue = ServerSettingsController.Instance.ReadSetting(eRegKeys.IC_gen_act.ToString());
                    valueLoaded = tmpValue != string.Empty;
                    if (!valueLoaded){
                        tmpValue = ReadRegistryKey(eRegKeys.IC_gen_act.ToString());
                    }
                    return string.IsNullOrWhiteSpace(tmpValue) ? false : bool.Parse(tmpValue);
                }catch{
                    return false;
                }
            }
            set{
                RegistryController.Instance.WriteCurrentUserKey(eRegKeys.IC_gen_act.ToString(), value.ToString());
            }
        }

        /// <summary>
        /// The server value counts only if it parses as an integer: server "15" gives 15, while
        /// server "abc" or an empty value falls through to the registry, where "30" gives 30. If
        /// the registry text is also missing or not numeric, 0 is cached.
        /// </summary>
        public int CheckPDLTimeInterval
        {
            get
            {
                if (cachedCheckPdlInterval.HasValue)
                    return cachedCheckPdlInterval.Value;

                try
                {
                    int retValue = 0;
                    string tmpValue = ServerSettingsController.Instance.ReadSetting(eRegKeys.CheckPDLTimeInterval.ToString());

                    // When the server value parses, tmpValue still holds it, and the check below
                    // parses it a second time to the same number.
                    valueLoaded = (!string.IsNullOrEmpty(tmpValue)) ? int.TryParse(tmpValue, out retValue) : false;

                    if (!valueLoaded)
                    {
                        tmpValue = ReadRegistryKey(eRegKeys.CheckPDLTimeInterval.ToString());
                    }

                    if (!string.IsNullOrEmpty(tmpValue) && int.TryParse(tmpValue, out retValue))
                    {
                        cachedCheckPdlInterval = retValue;
                        return cachedCheckPdlInterval.Value;
                    }
                    else
                    {
                        cachedCheckPdlInterval = 0;
                        return cachedCheckPdlInterval.Value;
                    }
                }
                catch
                {
                    cachedCheckPdlInterval = 0;
                    return cachedCheckPdlInterval.Value;
                }
            }
            // Changes only the cached number and writes nothing, so the server and registry values
            // stay as they were.
            set
            {
                cachedCheckPdlInterval = value;
            }
        }

        /// <summary>
        /// Uses IsNullOrEmpty, so a null from the server also counts as not loaded here and falls
        /// back to the registry. Empty input caches true, and text that bool.Parse rejects throws
        /// into the catch, which also caches true. With no setter, the first result is kept for the
        /// life of this object.
        /// </summary>
        public bool UseDFR
        {
            get
            {
                if (cachedUseDfr.HasValue)
                    return cachedUseDfr.Value;

                try
                {
                    string tmpValue = ServerSettingsController.Instance.ReadSetting(eRegKeys.UseDFR.ToString());
                    valueLoaded = !string.IsNullOrEmpty(tmpValue);
                    if (!valueLoaded)
                    {
                        tmpValue = ReadRegistryKey(eRegKeys.UseDFR.ToString());
                    }

                    if (string.IsNullOrEmpty(tmpValue))
                    {
                        cachedUseDfr = true;
                        return true;
                    }
                    else
                    {
                        cachedUseDfr = bool.Parse(tmpValue);
                        return cachedUseDfr.Value;
                    }
                }
                catch
                {
                    cachedUseDfr = true;
                    return true;
                }
            }
        }

        /// <summary>
        /// Reads only the registry, never the server. Empty or invalid values cache true.
        /// </summary>
        public bool AlwaysDialAreaCode
        {
            get
            {
                if (cachedAlwaysDialAreaCode.HasValue)
                    return cachedAlwaysDialAreaCode.Value;

                try
                {
                    string tmpValue = ReadRegistryKey(eRegKeys.alwaysDialAreaCode.ToString());

                    if (string.IsNullOrEmpty(tmpValue))
                    {
                        cachedAlwaysDialAreaCode = true;
                        return true;
                    }
                    else
                    {
                        cachedAlwaysDialAreaCode = bool.Parse(tmpValue);
                        return cachedAlwaysDialAreaCode.Value;
                    }
                }
                catch
                {
                    cachedAlwaysDialAreaCode = true;
                    return cachedAlwaysDialAreaCode.Value;
                }
            }
            // Sets the cache and writes through WriteRegistryCUKey rather than
            // WriteCurrentUserKey. The getter then returns the cached value without reading the
            // registry back.
            set
            {
                cachedAlwaysDialAreaCode = value;
                WriteRegistryCUKey(eRegKeys.alwaysDialAreaCode.ToString(), cachedAlwaysDialAreaCode.Value.ToString());
            }
        }

        /// <summary>
        /// Follows the same registry-only, default-true rule as AlwaysDialAreaCode, with its own
        /// key and cache field, so each can be set independently.
        /// </summary>
        public bool AlwaysDialAreaCodeWithTrunkCode
        {
            get
            {
                if (cachedAlwaysDialAreaCodeWithTrunkCode.HasValue)
                    return cachedAlwaysDialAreaCodeWithTrunkCode.Value;

                try
                {
                    string tmpValue = ReadRegistryKey(eRegKeys.alwaysDialAreaCodeWithTrunkCode.ToString());

                    if (string.IsNullOrEmpty(tmpValue))
                    {
                        cachedAlwaysDialAreaCodeWithTrunkCode = true;
                        return true;
                    }
                    else
                    {
                        cachedAlwaysDialAreaCodeWithTrunkCode = bool.Parse(tmpValue);
                        return cachedAlwaysDialAreaCodeWithTrunkCode.Value;
                    }
                }
                catch
                {
                    cachedAlwaysDialAreaCodeWithTrunkCode = true;
                    return cachedAlwaysDialAreaCodeWithTrunkCode.Value;
                }
            }
            set
            {
                cachedAlwaysDialAreaCodeWithTrunkCode = value;
                WriteRegistryCUKey(eRegKeys.alwaysDialAreaCodeWithTrunkCode.ToString(), cachedAlwaysDialAreaCodeWithTrunkCode.Value.ToString());
            }
        }

        /// <summary>
        /// Reads only the registry, defaults to false, and caches the result on the first read.
        /// </summary>
        public bool IsChat2010Activated
        {
            get
            {
                if (cachedIsChat2010Activated.HasValue)
                    return cachedIsChat2010Activated.Value;

                try
                {
                    string tmpValue = ReadRegistryKey(eRegKeys.IsChat2010Activated.ToString());

                    if (string.IsNullOrEmpty(tmpValue))
                    {
                        cachedIsChat2010Activated = false;
                        return cachedIsChat2010Activated.Value;
                    }
                    else
                    {
                        cachedIsChat2010Activated = bool.Parse(tmpValue);
                        return cachedIsChat2010Activated.Value;
                    }
                }
                catch
                {
                    cachedIsChat2010Activated = false;
                    return cachedIsChat2010Activated.Value;
                }
            }

            // Changes only the cache and writes nothing to the registry, so the stored key keeps
            // its value.
            set
            {
                cachedIsChat2010Activated = value;
            }
        }

        /// <summary>
        /// Reads the current-user key under DPRegistryController.ApplicationRegistryRoot on every
        /// access, with no cache. Empty, whitespace or unparsable text gives false.
        /// </summary>
        public bool IsLync2013Activated
        {
            get
            {
                try
                {
                    string tmpValue = ReadRegistryCUKey(eRegKeys.IsLync2013Activated.ToString(), DPRegistryController.ApplicationRegistryRoot);

                    return string.IsNullOrWhiteSpace(tmpValue) ? false : bool.Parse(tmpValue);
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Uses the same uncached lookup as IsLync2013Activated for its own key and defaults to
        /// false.
        /// </summary>
        public bool IsLync2010Activated
        {
            get
            {
                try
                {
                    string tmpValue = ReadRegistryCUKey(eRegKeys.IsLync2010Activated.ToString(), DPRegistryController.ApplicationRegistryRoot);

                    return string.IsNullOrWhiteSpace(tmpValue) ? false : bool.Parse(tmpValue);
                }
                catch
                {
                    return false;
                }
            }

            set
            {
            }
        }

        #endregion
    }
}
