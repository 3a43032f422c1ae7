/*
 * Runs the cbl.exe link handler under Mono with a private registry from MonoRegistry. /install
 * registers the protocol command under ClassesRoot and turns off the browser's open warning, and
 * /uninstall removes both keys again. A link given as argument is stored under the application's
 * low-integrity AppData key without its scheme and with percent escapes decoded, so %2B becomes +
 * and %20 a space.
 */
using ALVORIA.CrmDataProvider.DPController;
using System.IO;
using Xunit;

namespace NorreVio.Tests.Installer
{
    public class UrlHandlerTests
    {
        const string Protocol = @"mscrm-addons.cti", WarnOnOpen = @"Software\Microsoft\Internet Explorer\ProtocolExecute\mscrm-addons.cti";
        static readonly string DialRequests = DPRegistryController.ApplicationRegistryRootAppDataLow + DPRegistryController.AdToolsSubKeyPath;

        [Fact]
        public void Install_ClickToDialLink_Uninstall()
        {
            using (var registry = new MonoRegistry())
            {
                // what Windows and a running NorreVio (its dial watch) have made
                Directory.CreateDirectory(registry.Key("CurrentUser", @"Software\Microsoft\Internet Explorer"));
                Directory.CreateDirectory(registry.Key("CurrentUser", DPRegistryController.ApplicationRegistryRootAppDataLow));

                Assert.Equal(0, registry.Run("cbl.exe", "/install", "cti"));
                // The default value, named by the empty string, is the command; it ends with the
                // quoted handler path and a quoted %1 that receives the link.
                Assert.EndsWith("cbl.exe\" \"%1\"", registry.Value("ClassesRoot", Protocol + @"\shell\open\command", ""));
                Assert.Equal("0", registry.Value("CurrentUser", WarnOnOpen, "WarnOnOpen"));

                // the browser starts the registered command with the link
                Assert.Equal(0, registry.Run("cbl.exe", "mscrm-addons.cti://oth=%2B49%2030%201234&otc=2"));
                // the request NorreVio's PerformDial reads (its value RegistryController.eRegKeys.CallOut)
                Assert.Equal("oth=+49 30 1234&otc=2", registry.Value("CurrentUser", DialRequests, "CallOut"));

                Assert.Equal(0, registry.Run("cbl.exe", "/uninstall", "cti"));
                Assert.False(Directory.Exists(registry.Key("ClassesRoot", Protocol)));
                Assert.False(Directory.Exists(registry.Key("CurrentUser", WarnOnOpen)));
            }
        }

        [Fact]
        public void DocumentLink_WithoutWord_StoresRequestAndEndsQuietly()
        {
            using (var registry = new MonoRegistry())
            {
                Assert.Equal(0, registry.Run("cbl.exe", "mscrm-addons.dcp://id=42"));
                // A document link is stored under the PRINT value instead, and the handler still
                // exits with 0.
                Assert.Equal("id=42", registry.Value("CurrentUser", DPRegistryController.ApplicationRegistryRootAppDataLow, "PRINT"));
            }
        }
    }
}
