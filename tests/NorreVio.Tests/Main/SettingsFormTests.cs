/*
 * Opens the main program's settings windows, changes their controls and checks what
 * RegistryController reads back or what a window shows when opened again. Each test runs inside a
 * MainTestHost, which restores the registry values afterwards. Values the controllers cache for
 * the process are put back by hand where a test changes them. Controls are private fields reached
 * with Field, and Show followed by Application.DoEvents handles the messages queued by showing the
 * form before any control is touched. The "NorreVio host" collection lets the WPF types the forms
 * need be loaded.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ALVORIA.CrmDataProvider.ListMenuControl;
using NorreVio.Controller;
using NorreVio.SettingsWindow;
using Xunit;

namespace NorreVio.Tests.Main
{
    [Collection("NorreVio host")]
    public class SettingsFormTests
    {
        /// <summary>
        /// The same private-field reader as in DialOutTests; it finds only fields declared on the
        /// owner's own runtime type.
        /// </summary>
        private static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

        /// <summary>
        /// Raises Click by invoking Control's protected OnClick, so any control can be clicked, not
        /// only buttons with PerformClick.
        /// </summary>
        private static void Click(Control control) =>
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { System.EventArgs.Empty });

        [Fact]
        public void OpensEveryPageWithTheLoadedPluginsAndSavesAChange()
        {
            using (new MainTestHost())
            {
                // A loaded plug-in (PluginManager's loading itself also reports through the WPF view
                // model, so it is loaded here the way PluginManager calls it).
                var plugins = new System.Collections.Generic.List<ALVORIA.PluginInterfaces.Interfaces.ILinePlugin>
                {
                    PluginLoading.Load("SimulationWrapper.dll", "ALVORIA.SimulationWrapper.SimulationWrapper", new TestTeleHandler())
                };

                // The form is given the loaded plug-ins; the Simulation page among the expected
                // headers belongs to the plug-in loaded above.
                using (var form = new TiSettingsForm(plugins))
                {
                    form.Show();
                    Application.DoEvents();
                    var menu = Field<ListMenuControl>(form, "listMenu");
                    // Pages are found by their header texts; each of the nine names must be
                    // present, and further pages do not fail the test.
                    var pages = menu.WorkingArea.Controls.OfType<ListMenuItem>().Select(i => i.HeaderText).ToList();
                    foreach (var page in new[] { "General", "Telephone system", "Simulation", "Balloon", "Popup", "Advanced", "CRM", "Registry", "Info" })
                        Assert.Contains(page, pages);

                    // The plug-in's own page opens in the body.
                    var pluginItem = menu.WorkingArea.Controls.OfType<ListMenuItem>().First(i => i.HeaderText == "Simulation");
                    // Clicking the item puts the page held in its Tag into pnBody as its first
                    // control.
                    Click(pluginItem);
                    Assert.Same(pluginItem.Tag, Field<Panel>(form, "pnBody").Controls[0]);

                    var popup = Field<ucPopup>(form, "ucPopup1");
                    // entityFirst is the opposite of the current choice, so saving always changes
                    // the stored value; if rbEntity was checked, entityFirst is false and rbPhone
                    // is checked.
                    var entityFirst = !Field<RadioButton>(popup, "rbEntity").Checked;
                    Field<RadioButton>(popup, entityFirst ? "rbEntity" : "rbPhone").Checked = true;
                    Field<Button>(form, "buttonSave").PerformClick();

                    // The choice is stored as the bool's text, "True" or "False".
                    Assert.Equal(entityFirst.ToString(), RegistryController.Instance.ReadRegistryKey("ShowEntityFirst"));
                }
            }
        }

        // Cancel closes the form and keeps what was stored before the change.
        [Fact]
        public void CancelDiscardsAChange()
        {
            using (new MainTestHost())
            using (var form = new TiSettingsForm(new System.Collections.Generic.List<ALVORIA.PluginInterfaces.Interfaces.ILinePlugin>()))
            {
                form.Show();
                Application.DoEvents();
                // The stored value is read before the change, so the check after Cancel compares
                // with it.
                var stored = RegistryController.Instance.ReadRegistryKey("ShowEntityFirst");
                var popup = Field<ucPopup>(form, "ucPopup1");
                // Whichever radio button is unchecked now gets checked, so a change is always
                // made.
                Field<RadioButton>(popup, Field<RadioButton>(popup, "rbEntity").Checked ? "rbPhone" : "rbEntity").Checked = true;
                Field<Button>(form, "buttonCancel").PerformClick();

                Assert.Equal(stored, RegistryController.Instance.ReadRegistryKey("ShowEntityFirst"));
                Assert.True(form.FormClosed);
            }
        }

        // The balloon's offset and the General page (its entity list and the boxes loaded after it)
        // show what the form saved when it opens again.
        [Fact]
        public void BalloonOffsetAndGeneralPageReadBackWhatWasSaved()
        {
            using (new MainTestHost())
            {
                // Declared outside the first form so the second form's checks can compare with the
                // values set in the first.
                bool openActivity, exactMatches;
                using (var form = new TiSettingsForm(new System.Collections.Generic.List<ALVORIA.PluginInterfaces.Interfaces.ILinePlugin>()))
                {
                    form.Show();
                    Application.DoEvents();
                    var balloon = Field<ucBalloon>(form, "balloonWindowsUserControl1");
                    // The offsets 120 and 80 must come back unchanged in the second form.
                    Field<NumericUpDown>(balloon, "nudXOffset").Value = 120;
                    Field<NumericUpDown>(balloon, "nudYOffset").Value = 80;
                    var general = Field<ucGeneralGroup>(form, "ucGeneralGroup1");
                    // "Lead" must also land in the registry as unknownCallerEntity.
                    Field<ComboBox>(general, "cboUnknownCallerEntity").SelectedValue = "Lead";
                    var box = Field<CheckBox>(general, "chkIncomingOpenActivity");
                    // The box is flipped from whatever it showed, and the new state is kept for
                    // the comparison.
                    openActivity = box.Checked = !box.Checked;
                    // the outgoing and incoming exact-match boxes are one setting
                    var exact = Field<CheckBox>(general, "chkOutgoingExactMatches");
                    exactMatches = exact.Checked = !exact.Checked;
                    Field<Button>(form, "buttonSave").PerformClick();
                }
                // A new form reads what the first one saved, not the first form's control values.
                using (var form = new TiSettingsForm(new System.Collections.Generic.List<ALVORIA.PluginInterfaces.Interfaces.ILinePlugin>()))
                {
                    form.Show();
                    Application.DoEvents();
                    var balloon = Field<ucBalloon>(form, "balloonWindowsUserControl1");
                    Assert.Equal(120, Field<NumericUpDown>(balloon, "nudXOffset").Value);
                    Assert.Equal(80, Field<NumericUpDown>(balloon, "nudYOffset").Value);
                    var general = Field<ucGeneralGroup>(form, "ucGeneralGroup1");
                    Assert.Equal("Lead", Field<ComboBox>(general, "cboUnknownCallerEntity").SelectedValue);
                    Assert.Equal(openActivity, Field<CheckBox>(general, "chkIncomingOpenActivity").Checked);
                    // The flipped outgoing box is read back through the incoming one, since both
                    // show one setting.
                    Assert.Equal(exactMatches, Field<CheckBox>(general, "chkIncomingExactMatches").Checked);
                }
                Assert.Equal("Lead", RegistryController.Instance.ReadRegistryKey("unknownCallerEntity"));
                // the controllers keep the saved values for the process: back as they were
                UIController.Instance.IncomingCallOpenActivity = !openActivity;
                // Both controllers cache the unknown caller entity in a private field; clearing
                // both drops the cached "Lead".
                typeof(UIController).GetField("cachedUnknownCallerEntity", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(UIController.Instance, null);
                typeof(RegistryController).GetField("cachedUnknownCallerEntity", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(RegistryController.Instance, null);
            }
        }

        // The predictive dialer is switched on by its own server setting, whatever transfer
        // command the server holds.
        [Fact]
        public void PredictiveDialingFollowsItsOwnServerSetting()
        {
            // TransferCommand ##4 is seeded too, but only UsePredictiveDialing decides the result.
            using (new MainTestHost("TransferCommand", "##4", "UsePredictiveDialing", "true"))
                Assert.True(RegistryController.Instance.UsePredictiveDialing);
        }

        // The older settings dialog stores the balloon position style the user picks with OK.
        [Fact]
        public void ConfigDialogSavesTheLeftToRightPositionStyle()
        {
            using (new MainTestHost())
            using (var form = new FormConfig())
            {
                form.Show();
                Application.DoEvents();
                Field<RadioButton>(form, "rbFromLeftToRight").Checked = true;
                // The stored style is checked right after the click, with no DoEvents between.
                Field<Button>(form, "btnSubmitConfig").PerformClick();
                Assert.Equal("fromLeftToRight", RegistryController.Instance.ReadRegistryKey("PopupPositionStyle"));
            }
        }
    }
}
