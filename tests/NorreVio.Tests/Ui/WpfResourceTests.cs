using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using CTIWPFControls.Converter;
using NorreVio.Classes;
using NorreVio.Models;
using Xunit;

namespace NorreVio.Tests.Ui
{
    /// <summary>
    /// What WPF loads by URI at run time, found where WPF looks for it: the entries of the built
    /// assembly's .g.resources (WPF itself does not run here).
    /// </summary>
    [Collection("NorreVio host")]
    public class WpfResourceTests
    {
        private static Dictionary<string, object> Entries(Assembly assembly)
        {
            using (var reader = new ResourceReader(assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources")))
                return reader.Cast<DictionaryEntry>().ToDictionary(e => (string)e.Key, e => e.Value);
        }

        /// <summary>
        /// The entry a URI names in NorreVio.exe: relative URIs of code-made images resolve against
        /// pack://application:,,,/, and /NorreVio;component/ is the application assembly.
        /// </summary>
        private static string EntryName(string uri)
        {
            string path = new Uri(new Uri("http://application/"), uri.Replace("pack://application:,,,/", "/")).AbsolutePath;
            return Uri.UnescapeDataString(path).Replace("/NorreVio;component/", "/").TrimStart('/').ToLowerInvariant();
        }

        [Fact]
        public void SipPortToolFindsTheWindowItsStartupUriNames()
        {
            // App.xaml: StartupUri="MainWindow.xaml", resolved at the assembly's root.
            Assert.Contains(EntryName("MainWindow.xaml").Replace(".xaml", ".baml"), Entries(typeof(SIPPortTool2.Model.DataItem).Assembly).Keys);
        }

        [Fact]
        public void TrayIconIsAnIconInTheApplicationAssembly()
        {
            // MainViewModel.SetTaskbarIcon reads it by this URI and makes an Icon of it.
            var entry = Entries(typeof(CallModelBase).Assembly)[EntryName("pack://application:,,,/Resources/TrayIcon.ico")];
            using (var icon = new Icon((System.IO.Stream)entry))
                Assert.Equal(16, icon.Width);
        }

        [Fact]
        public void EveryImageTheCodeNamesIsInTheApplicationAssembly()
        {
            var uris = new List<string>();
            foreach (CallModelCrmData.CrmEntityTypeEnum type in Enum.GetValues(typeof(CallModelCrmData.CrmEntityTypeEnum)))
            {
                var call = new CallModelCrmData { CrmEntityType = type };
                uris.Add(call.CrmEntityTypeImgUri.OriginalString);
                uris.Add(call.CrmEntityFormentityImageUri.OriginalString);
            }
            foreach (string typeName in new[] { "account", "contact", "phonecall", "lead", "custom", "other" })
                uris.Add(new BaseMetaDataObject { EntityObjectTypeName = typeName }.CrmEntityTypeImgUri.OriginalString);
            uris.Add(new CallModelBase().CrmEntityTypeImgUri.OriginalString);
            var chat = new ChatModelBase();
            uris.AddRange(new[] { chat.CrmEntityTypeImgUri.OriginalString, chat.ImagePathFirst, chat.ImagePathSecond });
            uris.Add((string)new ConferenceAttributeValue().ParticipantStatusImage);
            var history = new HistoryCrmDataImageConverter();
            uris.Add(((Uri)history.Convert(true, null, "Appoints", CultureInfo.InvariantCulture)).OriginalString);
            uris.Add(((Uri)history.Convert(DirectionEnum.Incoming, null, "Direction", CultureInfo.InvariantCulture)).OriginalString);
            uris.Add(((Uri)history.Convert(DirectionEnum.Outgoing, null, "Direction", CultureInfo.InvariantCulture)).OriginalString);
            // Named by code that needs WPF to run: the balloon's tabs, the CRM data converters,
            // the conference participant on hold, the chat's red user.
            foreach (string icon in new[] { "phone_missed", "phone_state", "search", "my_entities", "conf16", "phone_missed_grey", "phone_state_grey", "search_grey", "my_entities_grey", "conf16grey" })
                uris.Add(@"\Resources/Icons/" + icon + ".png");
            uris.AddRange(new[] { "Images/ReportMassProcessCall.ico", "Images/MultipleCRMData.ico",
                "pack://application:,,,/NorreVio;component/Icons/onhold.png", "pack://application:,,,/NorreVio;component/Icons/User_rot.png" });

            var entries = Entries(typeof(CallModelBase).Assembly);
            Assert.Empty(uris.Where(uri => !entries.ContainsKey(EntryName(uri))));
        }
    }
}
