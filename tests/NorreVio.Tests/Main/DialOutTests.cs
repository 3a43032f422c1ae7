/*
 * Checks the dial-out rules of the main program: the dial string the telephone page previews, the
 * removal of optional dial-out strings, the test for internal numbers, the two code-removal server
 * settings and the country code from the machine locale. Each test opens a MainTestHost first,
 * which points the controllers at a seeded organisation and restores the application's registry
 * values on dispose. Private fields and methods are reached through reflection, and cached
 * controller fields are set to null so the next read takes the test's settings. The "NorreVio
 * host" collection sets up WpfTypes and keeps these tests from running in parallel, since the
 * controller instances they change are shared.
 */
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using ALVORIA.CrmDataProvider.DPController;
using NorreVio.Controller;
using NorreVio.SettingsWindow;
using Xunit;

namespace NorreVio.Tests.Main
{
    [Collection("NorreVio host")]
    public class DialOutTests
    {
        /// <summary>
        /// Reads a private instance field declared on the owner's runtime type; a name that is not
        /// found there makes GetValue fail with a NullReferenceException.
        /// </summary>
        private static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

        [Fact]
        public void TelephonePageTurnsANumberIntoTheDialStringByItsRules()
        {
            using (new MainTestHost())
            using (var form = new Form())
            {
                var page = new ucPhoneSetup();
                form.Controls.Add(page);
                form.Show();
                Field<TextBox>(page, "outSideAccessTextBox").Text = "0";
                Field<TextBox>(page, "tbExitCode").Text = "00";
                Field<TextBox>(page, "tbTrunkCode").Text = "0";
                Field<TextBox>(page, "tbAreaCode").Text = "30";
                Field<TextBox>(page, "tbLocalDialingNumberLength").Text = "7";
                Field<CheckBox>(page, "cbUsePreferences").Checked = false;
                Field<TextBox>(page, "tbPhoneNumberPreview").Text = "030 123-4567";

                // Without the area code always dialed, "030 123-4567" in area 30 is local: outside
                // access 0 and subscriber part 1234567 give 01234567.
                Field<CheckBox>(page, "cbAlwaysDialAreaCode").Checked = false;
                Field<Button>(page, "btnPreview").PerformClick();
                Assert.Equal("01234567", Field<TextBox>(page, "tbPhoneNumberHex").Text);

                // With the area code always dialed with its trunk code, the result is outside
                // access 0, trunk 0, area 30 and 1234567, which gives 00301234567.
                Field<CheckBox>(page, "cbAlwaysDialAreaCode").Checked = true;
                Field<CheckBox>(page, "cbAlwaysDialAreaCodeWithTrunkCode").Checked = true;
                Field<Button>(page, "btnPreview").PerformClick();
                Assert.Equal("00301234567", Field<TextBox>(page, "tbPhoneNumberHex").Text);
                // The flags are stored as soon as they change.
                Assert.True(RegistryController.Instance.AlwaysDialAreaCodeWithTrunkCode);

                // With the regional (NADP) rules, a ten-digit number of the own area, its area
                // code not always dialed, is local: the outside access and the subscriber part.
                Field<TextBox>(page, "outSideAccessTextBoxLd").Text = "8";
                Field<TextBox>(page, "tbAreaCode").Text = "212";
                Field<TextBox>(page, "tbPhoneNumberPreview").Text = "212 555-1234";
                Field<CheckBox>(page, "cbAlwaysDialAreaCode").Checked = false;
                Field<CheckBox>(page, "cbUsePreferences").Checked = true;
                // The preferences switch is on only for this preview and is turned off again
                // before the check.
                Field<Button>(page, "btnPreview").PerformClick();
                Field<CheckBox>(page, "cbUsePreferences").Checked = false;
                // The result starts with the outside access 0, not the 8 set for long distance,
                // followed by the subscriber part 5551234.
                Assert.Equal("05551234", Field<TextBox>(page, "tbPhoneNumberHex").Text);
            }
        }

        [Fact]
        public void OptionalDialOutStringsAreRemovedWhereverTheyStand()
        {
            // Settings are name/value pairs; optionalDialOutStrings holds the two strings "0" and
            // "+49", separated by a semicolon.
            using (new MainTestHost("optionalDialOutStrings", "0;+49"))
            {
                // StripDialOutStrings is private, so it is invoked through reflection on the
                // shared controller.
                var strip = typeof(UIController).GetMethod("StripDialOutStrings", BindingFlags.Instance | BindingFlags.NonPublic);
                // Removing "+49" and every "0" from "+4930100" leaves 31.
                Assert.Equal("31", strip.Invoke(UIController.Instance, new object[] { "+4930100" }));
            }
        }

        [Fact]
        public void InternalNumbersAreShortOnesAndThoseWithAnInternalPrefix()
        {
            using (new MainTestHost("InterpretPrefixAsInternal", "NONE8;9"))
            {
                // The prefixes are read once per session; the test's settings are read anew.
                typeof(ServerSettingsController).GetField("interpretPrexifAsInternal", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ServerSettingsController.Instance, null);
                // With Min_Num_Len at 5, "12-34", four digits, counts as internal, while "(030)
                // 1234", seven digits with no internal prefix, does not.
                using (var root = Registry.CurrentUser.CreateSubKey(DPRegistryController.ApplicationRegistryRoot))
                    root.SetValue("Min_Num_Len", "5");

                Assert.True(UIController.Instance.IsInternalNumber("12-34"));
                Assert.False(UIController.Instance.IsInternalNumber("(030) 1234"));
                // These two are longer than the limit and count as internal through their leading
                // 8 and 9, both named in the setting.
                Assert.True(UIController.Instance.IsInternalNumber("8123456"));
                Assert.True(UIController.Instance.IsInternalNumber("9 555 1234"));
            }
        }

        // Removing the own area code and the own country code when dialing out are two server
        // settings, each read under its own name.
        [Fact]
        public void AreaAndCountryCodeRemovalAreSeparateSettings()
        {
            // The two settings get opposite values, so reading one under the other's name would
            // fail an assertion.
            using (new MainTestHost("RemoveLocalAreaCodeByDialOut", "false", "RemoveLocalCountryCodeByDialOut", "true"))
            {
                // The cached values are cleared first, so the properties read the seeded settings
                // and not a value left by an earlier test.
                foreach (string field in new[] { "removeLocalAreaCodeByDialOut", "removeLocalCountryCodeByDialOut" })
                    typeof(UIController).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(UIController.Instance, null);
                try
                {
                    Assert.False(UIController.Instance.RemoveLocalAreaCodeByDialOut);
                    Assert.True(UIController.Instance.RemoveLocalCountryCodeByDialOut);
                }
                finally
                {
                    // Clearing again in finally keeps this test's values out of later tests even
                    // when an assertion fails.
                    foreach (string field in new[] { "removeLocalAreaCodeByDialOut", "removeLocalCountryCodeByDialOut" })
                        typeof(UIController).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(UIController.Instance, null);
                }
            }
        }

        // The country code comes from the machine's locale; zeros inside it stay (Czech: 420).
        [Fact]
        public void CountryCodeOfTheMachineLocaleKeepsItsZeros()
        {
            const string Nls = @"SYSTEM\CurrentControlSet\Control\Nls";
            // CountryCode is cached in this private field; it is cleared after the registry is
            // seeded and again at the end.
            FieldInfo cache = typeof(RegistryController).GetField("countryCodeCache", BindingFlags.Instance | BindingFlags.NonPublic);
            // Mono's machine registry has no system keys of its own.
            Assert.Null(Registry.LocalMachine.OpenSubKey("SYSTEM"));
            try
            {
                // The seeded keys link up: InstallLanguage 0405 and a Locale\0405 key holding
                // iCountry 420.
                using (var language = Registry.LocalMachine.CreateSubKey(Nls + @"\Language"))
                    language.SetValue("InstallLanguage", "0405");
                using (var locale = Registry.LocalMachine.CreateSubKey(Nls + @"\Locale\0405"))
                    locale.SetValue("iCountry", "420");
                cache.SetValue(RegistryController.Instance, null);

                // The result is iCountry with a leading 0: 420 becomes 0420, its own 0 kept.
                Assert.Equal("0420", RegistryController.Instance.CountryCode);
            }
            finally
            {
                // The whole SYSTEM tree can go, because the assertion above showed it did not
                // exist before; false means no error if it is already gone.
                Registry.LocalMachine.DeleteSubKeyTree("SYSTEM", false);
                cache.SetValue(RegistryController.Instance, null);
            }
        }
    }
}
