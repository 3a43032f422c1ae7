using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ALVORIA.LyncWrapper;
using ALVORIA.PluginInterfaces.Interfaces;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model.Conversation.AudioVideo;
using Microsoft.Win32;

namespace NorreVio.Tests.Lync
{
    /// <summary>
    /// A Lync plug-in loaded as NorreVio loads it - from the registry entry the installer page writes -
    /// and initialised against a stand-in Lync client of its own. It records what the plug-in reports.
    /// </summary>
    public class LyncTestHost
    {
        // The installer's file and the plug-in type for each Lync plug-in.
        public const string Lync = "LyncWrapper.dll|ALVORIA.LyncWrapper.LyncWrapper";
        public const string Lync2013 = "LyncWrapperSDK.dll|ALVORIA.LyncWrapper2013.Lync2013Wrapper";
        public const string Me = "sip:me@example.com";

        public readonly LyncClient Client;
        public readonly TestTeleHandler Host = new TestTeleHandler();
        public readonly ILinePlugin Plugin;
        public readonly List<string> Events;
        public readonly List<LineCallState> States = new List<LineCallState>();

        public LyncTestHost(string plugin, ClientState clientState = ClientState.SignedIn, bool enabled = true)
        {
            Client = LyncClient.Start(Me, clientState);
            ucLyncSelector page = InstallerPage(plugin);
            page.PluginEnabled = enabled;
            string entry = EntryFromRegistry(page);
            string[] values = entry.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            Plugin = PluginLoading.Load(values[0], values[1], Host);
            Plugin.PluginSettings = entry;
            Events = PluginLoading.Record(Plugin);
            Plugin.OnCallStateEvent += (id, state) => States.Add(state);
            // The chat events the host subscribes for a chat plug-in.
            if (Plugin is IChatPlugin chat && Plugin.IsChat2013Enabled)
            {
                chat.NewChatEvent += conversation => Events.Add("chat");
                chat.ConversationWindowHandleEvent += (conversation, handle, handles) => Events.Add("window");
                chat.ConversationParticipantChangedEvent += (conversation, uri, name, added, isSelf) => Events.Add("participant " + uri);
                chat.PersonSentMessageEvent += (conversation, uri, text) => Events.Add("message " + uri + " " + text);
                chat.ConversationPresenceEvent += (conversation, active) => Events.Add("presence " + active);
            }
            Plugin.Initialize(null);
            Client.WaitForEvents();
        }

        /// <summary>
        /// The installer page for the plug-in, as the installer builds it.
        /// </summary>
        public static ucLyncSelector InstallerPage(string plugin)
        {
            string[] fileAndType = plugin.Split('|');
            return new ucLyncSelector(Path.Combine(PluginLoading.BinFolder, fileAndType[0]), fileAndType[1]);
        }

        /// <summary>
        /// Stores the page's choices as a plug-in entry in the registry and reads the entry back.
        /// </summary>
        public static string EntryFromRegistry(ucLyncSelector page)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ALVORIA.CrmDataProvider.DPController.DPRegistryController.ApplicationRegistryRoot))
            {
                key.SetValue("LyncTestPlugin", page.GetConfigString());
                string entry = (string)key.GetValue("LyncTestPlugin");
                key.DeleteValue("LyncTestPlugin");
                return entry;
            }
        }

        public Conversation LastConversation => Client.ConversationManager.Conversations.Last();

        public static AVModality Audio(Conversation conversation) => (AVModality)conversation.Modalities[ModalityTypes.AudioVideo];

        /// <summary>
        /// An incoming call from +49 30 123 that the plug-in has answered.
        /// </summary>
        public Conversation AnsweredCall()
        {
            Conversation call = Client.IncomingAudioCall("tel:+4930123");
            Plugin.AnswerCall();
            Client.WaitForEvents();
            return call;
        }
    }
}
