/*
 * Exposes balloon, popup, window and plugin settings as properties of the partial
 * RegistryController. Most getters first ask ServerSettingsController.Instance.ReadSetting for the
 * key named by an eRegKeys value and fall back to ReadRegistryKey when the server returns an empty
 * string; the others read only the local store. Several getters cache their result in nullable
 * fields so that later reads skip both sources, and setters write through WriteCurrentUserKey,
 * updating the cache first where one exists. Getters catch every exception and return a fixed
 * default. The shared valueLoaded flag is overwritten by most server-first getters, so it reflects
 * only the latest such read.
 */
using System;
using Microsoft.Win32;
using NorreVio.Model;

namespace NorreVio.Controller
{
    public sealed partial class RegistryController
    {
        /// <summary>
        /// Reads only the local store and has no cache, so every call reads again. A missing or
        /// empty value gives 500, and so does a value that int.Parse rejects or that overflows
        /// Int32, because the exception reaches the catch.
        /// </summary>
        public int LyncChatDockDelay
        {
            get
            {
                eRegKeys eRegKey = eRegKeys.LyncChatDockDelay;
                string str = null;

                try
                {
                    str = ReadRegistryKey(eRegKey.ToString());                    
                    if(string.IsNullOrEmpty(str))
                        return 500;

                    return int.Parse(str);                    
                }
                catch 
                {
                    return 500;
                }
            }
        }

        /// <summary>
        /// Server value first, local value second, with a lower bound of 258. For example, "120"
        /// gives 258, "300" gives 300, and an unparsable value gives 258 through the catch.
        /// </summary>
        public int BalloonX
        {
            get
            {
                eRegKeys eRegKey = default(eRegKeys);
                String value = string.Empty;

                try
                {
                    ServerSettingsController ssController = ServerSettingsController.Instance;
                    eRegKey = eRegKeys.BalloonX;
                    value = ssController.ReadSetting(eRegKey.ToString());

                    // The test is against string.Empty only, so a null from the server counts as
                    // loaded and skips the local store. int.Parse(null) then throws and the getter
                    // returns 258.
                    this.valueLoaded = (value != string.Empty);

                    if(!this.valueLoaded)
                    {
                        eRegKey = eRegKeys.BalloonX;
                        value = ReadRegistryKey(eRegKey.ToString());
                    }

                    // This parses twice, and both parses see the same string. A value below 258 is
                    // raised to 258, and there is no upper bound.
                    return int.Parse(value) < 258 ? 258 : int.Parse(value);
                }
                catch
                {
                    return 258;
                }
            }
        }

        /// <summary>
        /// Returns the raw string without parsing, so an empty or malformed value from both sources
        /// is passed to the caller unchanged. "-180" is returned only when reading throws.
        /// </summary>
        public String WindowParameter
        {
            get
            {
                eRegKeys eRegKey = default(eRegKeys);
                String value = string.Empty;

                try
                {
                    ServerSettingsController ssController = ServerSettingsController.Instance;
                    eRegKey = eRegKeys.window_param;
                    value = ssController.ReadSetting(eRegKey.ToString());

                    this.valueLoaded = (value != string.Empty);

                    if(!this.valueLoaded)
                    {
                        eRegKey = eRegKeys.window_param;
                        value = ReadRegistryKey(eRegKey.ToString());
                    }

                    return value;
                }
                catch
                {
                    return "-180";
                }
            }
        }

        /// <summary>
        /// Local store only, cached in _windowHeight. -1 marks "no usable value": a missing, empty
        /// or non-integer entry, or any read failure. For example, "720" gives 720 and "abc" gives
        /// -1.
        /// </summary>
        public int WindowHeight
        {
            get
            {
                // Once any value, -1 included, is cached, later reads never touch the store again.
                // Only the setter changes the result after that.
                if (_windowHeight != null) return _windowHeight.Value;

                eRegKeys eRegKey = eRegKeys.window_height;
                String value = null;

                try
                {
                    value = ReadRegistryKey(eRegKey.ToString());
                    if (!string.IsNullOrEmpty(value))
                    {
                        int result;
                        if (int.TryParse(value, out result))
                        {
                            _windowHeight = result;
                        }
                        else
                        {
                            _windowHeight = -1;
                        }                        
                    }
                    else
                    {
                        _windowHeight = -1;
                    }

                    return _windowHeight.Value;
                }
                catch
                {
                    _windowHeight = -1;
                    return _windowHeight.Value;
                }
            }
            // The cache is assigned before the write, so if WriteCurrentUserKey throws, the getter
            // still returns the new value for the life of this instance.
            set
            {
                _windowHeight = value;

                eRegKeys eRegKey = eRegKeys.window_height;
                WriteCurrentUserKey(eRegKey.ToString(), value.ToString());
            }
        }

        /// <summary>
        /// Same scheme as WindowHeight, with _windowWidth as the cache and -1 for a missing,
        /// unparsable or unreadable value.
        /// </summary>
        public int WindowWidth
        {
            get
            {
                if(_windowWidth != null) return _windowWidth.Value;

                eRegKeys eRegKey = eRegKeys.window_width;
                String value = null;

                try
                {
                    value = ReadRegistryKey(eRegKey.ToString());
                    if(!string.IsNullOrEmpty(value))
                    {
                        int result;
                        if(int.TryParse(value, out result))
                        {
                            _windowWidth = result;
                        }
                        else
                        {
                            _windowWidth = -1;
                        }
                    }
                    else
                    {
                        _windowWidth = -1;
                    }

                    return _windowWidth.Value;
                }
                catch
                {
                    _windowWidth = -1;
                    return _windowWidth.Value;
                }
            }

            // The cache is set first, then persisted. A failed write leaves the cache ahead of the
            // store.
            set
            {
                _windowWidth = value;

                eRegKeys eRegKey = eRegKeys.window_width;
                WriteCurrentUserKey(eRegKey.ToString(), value.ToString());
            }
        }

        /// <summary>
        /// Server-first string lookup with no parsing. An exception gives an empty string, while a
        /// null from the server is returned as null because it counts as loaded.
        /// </summary>
        public String PluginName
        {
            get
            {
                eRegKeys eRegKey = default(eRegKeys);
                String value = string.Empty;

                try
                {
                    ServerSettingsController ssController = ServerSettingsController.Instance;
                    eRegKey = eRegKeys.PluginName;
                    value = ssController.ReadSetting(eRegKey.ToString());

                    this.valueLoaded = (value != string.Empty);

                    if(!this.valueLoaded)
                    {
                        eRegKey = eRegKeys.PluginName;
                        value = ReadRegistryKey(eRegKey.ToString());
                    }

                    return value;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Server-first string with no cache; each read consults the server again.
        /// </summary>
        public String Active
        {
            get
            {
                eRegKeys eRegKey = default(eRegKeys);
                String value = string.Empty;

                try
                {
                    ServerSettingsController ssController = ServerSettingsController.Instance;
                    eRegKey = eRegKeys.Active;
                    value = ssController.ReadSetting(eRegKey.ToString());

                    this.valueLoaded = (value != string.Empty);

                    if(!this.valueLoaded)
                    {
                        eRegKey = eRegKeys.Active;
                        value = ReadRegistryKey(eRegKey.ToString());
                    }

                    return value;
                }
                catch 
                {
                    return string.Empty;
                }
            }
            set
            {
                // Writes through the Instance singleton rather than this. A null value makes
                // ToString throw before anything is written. The write goes only to the local
                // store, so a non-empty server value still wins on the next read.
                Instance.WriteCurrentUserKey(eRegKeys.Active.ToString(), value.ToString());
            }
        }

        /// <summary>
        /// Same server-first pattern as Active, with its own key and an empty-string result on
        /// failure.
        /// </summary>
        public String DefaultPlugin
        {
            get
            {
                eRegKeys eRegKey = default(eRegKeys);
                String value = string.Empty;

                try
                {
                    ServerSettingsController ssController = ServerSettingsController.Instance;
                    eRegKey = eRegKeys.DefaultPlugin;
                    value = ssController.ReadSetting(eRegKey.ToString());

                    this.valueLoaded = (value != string.Empty);

                    if(!this.valueLoaded)
                    {
                        eRegKey = eRegKeys.DefaultPlugin;
                        value = ReadRegistryKey(eRegKey.ToString());
                    }

                    return value;
                }
                catch 
                {
                    return string.Empty;
                }
            }

            set
            {
                // Persists only locally. A non-empty server setting keeps overriding what is
                // written here.
                Instance.WriteCurrentUserKey(eRegKeys.DefaultPlugin.ToString(), value.ToString());
            }
        }

        /// <summary>
        /// Read-only server-first lookup. An exception gives an empty string.
        /// </summary>
        public String PluginLocation
        {
            get
            {
                eRegKeys eRegKey = default(eRegKeys);
                String value = string.Empty;

                try
                {
                    ServerSettingsController ssController = ServerSettingsController.Instance;
                    eRegKey = eRegKeys.PluginLocation;
                    value = ssController.ReadSetting(eRegKey.ToString());

                    this.valueLoaded = (value != string.Empty);

                    if(!this.valueLoaded)
                    {
                        eRegKey = eRegKeys.PluginLocation;
                        value = ReadRegistryKey(eRegKey.ToString());
                    }

                    return value;
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Held only in memory in overrideBallonDelayValue and never persisted. The BalloonDelay
        /// getter in this file does not consult it.
        /// </summary>
        public bool OverrideBallonDelay
        {
            get
            {
                return overrideBallonDelayValue;
            }

            set
            {
                overrideBallonDelayValue = value;
            }
        }

        /// <summary>
        /// The _ballonDelay cache is written only by the outer catch. After a failed parse, every
        /// later read returns 0 without consulting either source, while successful reads are never
        /// cached.
        /// </summary>
        public int BalloonDelay
        {
            get
            {
                if (_ballonDelay != null) return _ballonDelay.Value;

                try
                {
                    String value = string.Empty;
                    eRegKeys reg = default(eRegKeys);

                    // Any failure while reaching the server or the local store substitutes "5", so
                    // a source failure yields 5, not the 0 of the outer catch.
                    try
                    {
                        ServerSettingsController ssController = ServerSettingsController.Instance;
                        reg = eRegKeys.BalloonDelay;
                        value = ssController.ReadSetting(reg.ToString());
                        // Unlike most getters here, this uses IsNullOrEmpty, so a null from the
                        // server also falls back to the local store.
                        this.valueLoaded = (string.IsNullOrEmpty(value) == false);
                        if(!this.valueLoaded)
                        {
                            reg = eRegKeys.BalloonDelay;
                            value = ReadRegistryKey(reg.ToString());
                        }
                    }
                    catch
                    {
                        value = "5";
                    }
                    // Upper bound of 100 with no lower bound. "250" gives 100, "30" gives 30 and
                    // "-5" gives -5. "abc", or an empty or null local value, makes int.Parse
                    // throw, and the outer catch caches and returns 0.
                    return (int.Parse(value) > 100) ? 100 : int.Parse(value);
                }
                catch
                {
                    _ballonDelay = 0;
                    return _ballonDelay.Value;
                }
            }

            // Writes the local store but leaves _ballonDelay unchanged, so if the cache already
            // holds 0 the getter keeps returning 0.
            set
            {
                eRegKeys eRegKey = eRegKeys.BalloonDelay;
                WriteCurrentUserKey(eRegKey.ToString(), value.ToString());
            }
        }

        /// <summary>
        /// bool.Parse accepts "true" or "false" in any letter case with surrounding whitespace. "1"
        /// or "yes" throws and yields false, and an empty or whitespace value also gives false.
        /// </summary>
        public bool BalloonAutoClose
        {
            get
            {
                eRegKeys eRegKey = default(eRegKeys);
                String value = string.Empty;

                try
                {
                    ServerSettingsController ssController = ServerSettingsController.Instance;
                    eRegKey = eRegKeys.autoCloseBalloon;
                    value = ssController.ReadSetting(eRegKey.ToString());

                    this.valueLoaded = (value != string.Empty);

                    if(!this.valueLoaded)
                    {
                        eRegKey = eRegKeys.autoCloseBalloon;
                        value = ReadRegistryKey(eRegKey.ToString());
                    }
                    if(!string.IsNullOrWhiteSpace(value))
                        return bool.Parse(value);

                    return false;
                }
                catch
                {
                    return false;
                }
            }

            set
            {
                // Written only to the local store, so a non-empty server value still decides the
                // next read.
                eRegKeys eRegKey = eRegKeys.autoCloseBalloon;
                WriteCurrentUserKey(eRegKey.ToString(), value.ToString());
            }
        }
        /// <summary>
        /// Cached in _reactOnLift, defaulting to true when the value is missing, blank or
        /// unparsable. That is the opposite of the other Boolean getters here.
        /// </summary>
        public bool ReactOnLift
        {
            get
            {
                if (_reactOnLift != null) return _reactOnLift.Value;

                eRegKeys eRegKey = eRegKeys.reactOnLift;
                String value = null;

                try
                {
                    ServerSettingsController ssController = ServerSettingsController.Instance;
                    eRegKey = eRegKeys.reactOnLift;
                    value = ssController.ReadSetting(eRegKey.ToString());

                    // Uses its own flag, isServerOverrideReactOnLift, not valueLoaded, so this
                    // read leaves valueLoaded as it was.
                    this.isServerOverrideReactOnLift = (value != string.Empty);

                    if(!this.isServerOverrideReactOnLift)
                    {
                        eRegKey = eRegKeys.reactOnLift;
                        value = ReadRegistryKey(eRegKey.ToString());
                    }
                    if(!string.IsNullOrWhiteSpace(value))
                        _reactOnLift = bool.Parse(value);
                    else
                        _reactOnLift = true;

                    return _reactOnLift.Value;
                }
                catch 
                {
                    _reactOnLift = true;
                    return _reactOnLift.Value;
                }
            }

            // The cache is updated before the write. Because later reads return the cache, the new
            // value holds in this instance even when the server supplies a different one.
            set
            {
                _reactOnLift = value;

                Instance.WriteCurrentUserKey(eRegKeys.reactOnLift.ToString(), value.ToString());
            }
        }
        /// <summary>
        /// Read-only and uncached, defaulting to false. It records server precedence in
        /// isServerOverrideRemoveLeadingCharacterOnNumber, not in valueLoaded.
        /// </summary>
        public bool RemoveLeadingCharacterOnNumber
        {
            get
            {
                eRegKeys eRegKey = default(eRegKeys);
                String value = string.Empty;

                try
                {
                    ServerSettingsController ssController = ServerSettingsController.Instance;
                    eRegKey = eRegKeys.removeLeadingCharacterOnNumber;
                    value = ssController.ReadSetting(eRegKey.ToString());

                    this.isServerOverrideRemoveLeadingCharacterOnNumber = (value != string.Empty);

                    if(!this.isServerOverrideRemoveLeadingCharacterOnNumber)
                    {
                        eRegKey = eRegKeys.removeLeadingCharacterOnNumber;
                        value = ReadRegistryKey(eRegKey.ToString());
                    }
                    if(!string.IsNullOrWhiteSpace(value))
                        return bool.Parse(value);

                    return false;
                }
                catch 
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Server-first Boolean with no cache. Blank, missing or unparsable values give false.
        /// </summary>
        public bool ShowEntityFirst
        {
            get
            {
                RegistryController.eRegKeys eRegKey = eRegKeys.showEntityFirst;
                string value = null;
                try
                {
                    ServerSettingsController ssController = ServerSettingsController.Instance;
                    eRegKey = eRegKeys.showEntityFirst;
                    value = ssController.ReadSetting(eRegKey.ToString());

                    this.valueLoaded = (value != string.Empty);

                    if(!this.valueLoaded)
                    {
                        eRegKey = eRegKeys.showEntityFirst;
                        value = ReadRegistryKey(eRegKey.ToString());
                    }

                    if(!string.IsNullOrWhiteSpace(value))
                        return bool.Parse(value);

                    return false;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Cached in balloonPositionStyle after the first read. Both fromLeftToRight and
        /// fromUpToDown must match the enum name exactly, and anything else, including an empty
        /// value or a read failure, becomes overlapping.
        /// </summary>
        public PositionStyle PopupPositionStyle
        {
            get
            {
                if(balloonPositionStyle.HasValue) return balloonPositionStyle.Value;

                eRegKeys eRegKey = default(eRegKeys);
                String value = string.Empty;

                try
                {
                    ServerSettingsController ssController = ServerSettingsController.Instance;
                    eRegKey = eRegKeys.PopupPositionStyle;
                    value = ssController.ReadSetting(eRegKey.ToString());

                    this.valueLoaded = (value != string.Empty);

                    if(!this.valueLoaded)
                    {
                        eRegKey = eRegKeys.PopupPositionStyle;
                        value = ReadRegistryKey(eRegKey.ToString());
                    }

                    // The comparison is ordinal and case-sensitive. "fromUpToDown" selects
                    // fromUpToDown, but "FromUpToDown" or " fromUpToDown" falls through to
                    // overlapping.
                    if(value == RegistryController.PositionStyle.fromLeftToRight.ToString())
                    {
                        balloonPositionStyle = RegistryController.PositionStyle.fromLeftToRight;
                        return RegistryController.PositionStyle.fromLeftToRight;
                    }
                    else if(value == RegistryController.PositionStyle.fromUpToDown.ToString())
                    {
                        balloonPositionStyle = RegistryController.PositionStyle.fromUpToDown;
                        return RegistryController.PositionStyle.fromUpToDown;
                    }
                    else
                    {
                        balloonPositionStyle = RegistryController.PositionStyle.overlapping;
                        return RegistryController.PositionStyle.overlapping;
                    }
                }
                catch
                {
                    balloonPositionStyle = RegistryController.PositionStyle.overlapping;
                    return RegistryController.PositionStyle.overlapping;
                }
            }
            // Changes only the in-memory cache. Nothing is written, so the stored setting decides
            // again in a new instance.
            set
            {
                this.balloonPositionStyle = value;
            }
        }

        /// <summary>
        /// Local store only; the server is not consulted. The result is cached in cachedStoreChatAtEnd,
        /// and the default is false when the value is missing or unparsable.
        /// </summary>
        public Boolean StoreChatAtEnd
        {
            get
            {
                if(this.cachedStoreChatAtEnd != null) return this.cachedStoreChatAtEnd.Value;

                eRegKeys eRegKey = eRegKeys.StoreChatAtEnd;
                string value = null;

                try
                {
                    value = ReadRegistryKey(eRegKey.ToString());
                    if(string.IsNullOrEmpty(value))
                    {
                        this.cachedStoreChatAtEnd = false;
                        return this.cachedStoreChatAtEnd.Value;
                    }
                    else
                        this.cachedStoreChatAtEnd = bool.Parse(value);

                    return this.cachedStoreChatAtEnd.Value;
                }
                catch 
                {
                    this.cachedStoreChatAtEnd = false;
                    return this.cachedStoreChatAtEnd.Value;
                }
            }

            // Assigns the cache before writing, so a failed write still changes what this instance
            // reports.
            set
            {
                this.cachedStoreChatAtEnd = value;

                eRegKeys eRegKey = eRegKeys.StoreChatAtEnd;
                WriteCurrentUserKey(eRegKey.ToString(), value.ToString());
            }
        }
        /// <summary>
        /// Local store only, cached in cachedUseNadp. The default is false.
        /// </summary>
        public bool UseNADP
        {
            get
            {
                if (this.cachedUseNadp != null) return this.cachedUseNadp.Value;

                eRegKeys eRegKey = eRegKeys.UseNADP;
                string value = null;

                try
                {
                    value = ReadRegistryKey(eRegKey.ToString());
                    if (string.IsNullOrEmpty(value))
                    {
                        this.cachedUseNadp = false;
                        return this.cachedUseNadp.Value;
                    }
                    else
                        this.cachedUseNadp = bool.Parse(value);

                    return this.cachedUseNadp.Value;
                }
                catch
                {
                    this.cachedUseNadp = false;
                    return this.cachedUseNadp.Value;
                }
            }

            // As with StoreChatAtEnd, the cache is set before WriteCurrentUserKey, so the getter
            // reflects the new value even if persisting fails.
            set
            {
                this.cachedUseNadp = value;

                eRegKeys eRegKey = eRegKeys.UseNADP;
                WriteCurrentUserKey(eRegKey.ToString(), value.ToString());
            }
        }
        /// <summary>
        /// Server-first Boolean with no cache, defaulting to false for blank, missing or unparsable
        /// values.
        /// </summary>
        public bool PreventOfferingPopups
        {
            get
            {
                eRegKeys eRegKey = default(eRegKeys);
                String value = string.Empty;

                try
                {
                    ServerSettingsController ssController = ServerSettingsController.Instance;
                    eRegKey = eRegKeys.PreventOfferingPopups;
                    value = ssController.ReadSetting(eRegKey.ToString());

                    this.valueLoaded = (value != string.Empty);

                    if(!this.valueLoaded)
                    {
                        eRegKey = eRegKeys.PreventOfferingPopups;
                        value = ReadRegistryKey(eRegKey.ToString());
                    }
                    if(!string.IsNullOrWhiteSpace(value))
                        return bool.Parse(value);

                    return false;
                }
                catch
                {
                    return false;
                }
            }

            // Writes only the local store, so a non-empty server value still overrides this on the
            // next read.
            set
            {
                eRegKeys eRegKey = eRegKeys.PreventOfferingPopups;
                WriteCurrentUserKey(eRegKey.ToString(), value.ToString());
            }
        }
        /// <summary>
        /// Same pattern as PreventOfferingPopups with its own key, defaulting to false.
        /// </summary>
        public bool PreventDialingPopups
        {
            get
            {
                eRegKeys eRegKey = default(eRegKeys);
                String value = string.Empty;

                try
                {
                    ServerSettingsController ssController = ServerSettingsController.Instance;
                    eRegKey = eRegKeys.PreventDialingPopups;
                    value = ssController.ReadSetting(eRegKey.ToString());

                    this.valueLoaded = (value != string.Empty);

                    if(!this.valueLoaded)
                    {
                        eRegKey = eRegKeys.PreventDialingPopups;
                        value = ReadRegistryKey(eRegKey.ToString());
                    }
                    if(!string.IsNullOrWhiteSpace(value))
                        return bool.Parse(value);

                    return false;
                }
                catch
                {
                    return false;
                }
            }

            // Local-only write. The server setting, when present, keeps taking precedence in the
            // getter.
            set
            {
                eRegKeys eRegKey = eRegKeys.PreventDialingPopups;
                WriteCurrentUserKey(eRegKey.ToString(), value.ToString());
            }
        }
        /// <summary>
        /// Local store only and uncached, so a value written by the setter is seen on the very next
        /// read. Blank, missing or unparsable values give false.
        /// </summary>
        public bool SuppressActivityIncoming
        {
            get
            {
                eRegKeys eRegKey = eRegKeys.SuppressActivityIncoming;
                string value = null;

                try
                {
                    value = ReadRegistryKey(eRegKey.ToString());

                    if(string.IsNullOrWhiteSpace(value)) return false;
                    var result = bool.Parse(value);
                    return result;

                }
                catch
                {
                    return false;
                }
            }

            // No cache to update here, so the write alone changes what the getter returns.
            set
            {
                eRegKeys eRegKey = eRegKeys.SuppressActivityIncoming;
                WriteCurrentUserKey(eRegKey.ToString(), value.ToString());
            }
        }

        /// <summary>
        /// Mirror of SuppressActivityIncoming for its own key, with the same local-only, uncached
        /// read and false default.
        /// </summary>
        public bool SuppressActivityOutgoing
        {
            get
            {
                eRegKeys eRegKey = eRegKeys.SuppressActivityOutgoing;
                string value = null;

                try
                {
                    value = ReadRegistryKey(eRegKey.ToString());

                    if(string.IsNullOrWhiteSpace(value)) return false;

                    var result = bool.Parse(value);
                    return result;

                }
                catch
                {
                    return false;
                }
            }

            set
            {
                eRegKeys eRegKey = eRegKeys.SuppressActivityOutgoing;
                WriteCurrentUserKey(eRegKey.ToString(), value.ToString());
            }
        }

        /// <summary>
        /// Cached in cachedUnknownCallerEntity after the first read. A value that is null or empty from both
        /// sources becomes the built-in "To:(Unknown Caller entity)" text.
        /// </summary>
        public string UnknownCallerEntity
        {
            get
            {
                // The null check also lets the built-in default stick once it is cached, because
                // that text is never null.
                if(this.cachedUnknownCallerEntity != null) return this.cachedUnknownCallerEntity;
                eRegKeys eRegKey = default(eRegKeys);
                String value = string.Empty;

                try
                {
                    ServerSettingsController ssController = ServerSettingsController.Instance;

                    eRegKey = eRegKeys.unknownCallerEntity;
                    value = ssController.ReadSetting(eRegKey.ToString());

                    // A null from the server counts as loaded and skips the local store. The check
                    // below then turns it into the default text.
                    this.valueLoaded = (value != string.Empty);

                    if(!this.valueLoaded)
                    {
                        eRegKey = eRegKeys.unknownCallerEntity;
                        value = ReadRegistryKey(eRegKey.ToString());
                    }
                    if(value == null || value == string.Empty)
                        value = "To:(Unknown Caller entity)";

                    this.cachedUnknownCallerEntity = value;
                    return value;
                }
                catch
                {
                    this.cachedUnknownCallerEntity = "To:(Unknown Caller entity)";
                    return "To:(Unknown Caller entity)";
                }
            }
        }
        /// <summary>
        /// Writes the local store first, then replaces the cache. If the write throws, the cache
        /// keeps its old value. A null value throws from ToString before anything is written.
        /// Because the getter returns the cache, this value then wins over any server setting for
        /// the life of the instance.
        /// </summary>
        internal void SetUnknownCallerEntity(String value)
        {
            eRegKeys eRegKey = eRegKeys.unknownCallerEntity;
            Instance.WriteCurrentUserKey(eRegKey.ToString(), value.ToString());
            this.cachedUnknownCallerEntity = value;
        }
    }
}
