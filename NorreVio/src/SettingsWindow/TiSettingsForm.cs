/*
 * Shows a settings window whose left list menu switches between designer-built pages, which are
 * stacked at one spot, and one page for each line plugin, which is hosted in pnBody. The public
 * constructor walks the plugin list. For each plugin that returns a configuration control, it adds
 * an enable checkbox to ucPhoneSetup1 and a menu item named "listMenu" plus the plugin name, with
 * the control kept in the item's Tag. Checkbox toggles and default-plugin choices arrive from
 * ucPhoneSetup1 as events, and the handlers here find the matching menu item by that name. Save
 * writes the fixed pages and the changed plugin configurations, sets the manager's default plugin
 * and closes the form, while closing any other way asks first when something changed. The isSave,
 * isCancel and isClosed flags link the closing handler and the save routine so that neither
 * repeats the other's dialogs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.ListMenuControl;
using ALVORIA.CrmDataProvider.ListMenuControl.Interfaces;
using ALVORIA.PluginInterfaces.Interfaces;
using NorreVio.Controller;
using NorreVio.ViewModel;

namespace NorreVio.SettingsWindow
{
    /// <summary>
    /// Menu items built for plugins are told apart from the designer items only by their Tag, which
    /// holds an IPluginConfiguration. Every scan over listMenu.WorkingArea relies on that.
    /// </summary>
    public class TiSettingsForm : Form
    {
        /// <summary>
        /// Set only by TiSettingsForm_FormClosing just before it calls the save routine. While it
        /// is true, the save routine skips its reload hint and its restart offer.
        /// </summary>
        private bool isClosed = false;
        /// <summary>
        /// Set as the first step of ucSaveCancelControl1_Saved. Any FormClosing raised after that
        /// returns before checking for changes.
        /// </summary>
        private bool isSave = false;
        /// <summary>
        /// Set by Cancel so that the closing handler does not ask about unsaved changes.
        /// </summary>
        private bool isCancel = false;

        /// <summary>
        /// Set as soon as closing begins, whether or not the changes are saved.
        /// </summary>
        public bool FormClosed;

        /// <summary>
        /// Passed to the translator for every TranslateControls call and disposed in Dispose when
        /// it is not null.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private ALVORIA.CrmDataProvider.ListMenuControl.ListMenuControl listMenu;
        private ListMenuItem listMenuItemTeleTel;
        private ListMenuItem listMenuItemGeneral;
        private ListMenuItem listMenuItemInfo;
        private ListMenuItem listMenuItemCrm;
        private ListMenuItem listMenuItemReg;
        private ucGeneralGroup ucGeneralGroup1;
        private ListMenuItem listMenuItemHandsetSettings;
        private ucPhoneSetup ucPhoneSetup1;
        private Button buttonSave;
        private Panel pnBody;
        private ucAdvanced ucAdvanced1;
        private ucRegistry ucRegistry1;
        private CrmSettingsPanel crmSettingsPanel1;
        private ucInfo ucInfo1;
        private ucBalloon balloonWindowsUserControl1;
        private ucPopup ucPopup1;
        private ListMenuItem listMenuItemPopup;
        private ListMenuItem listMenuItemBallon;
        private Button buttonCancel;
        private ListMenuHeader listMenuHeader1;
        private TableLayoutPanel tableLayoutPanelButtons;
        private Label labelBorder;

        /// <summary>
        /// Only the public constructor calls this, so every instance is built with a plugin list.
        /// </summary>
        private TiSettingsForm()
        {
            // Runs before InitializeComponent so that the controls created there are set up after
            // visual styles are enabled.
            Application.EnableVisualStyles();
            // Sets the designer title "T.I.C. Settings", which the next line replaces with the
            // translated text.
            InitializeComponent();

            // The translator looks up the title by key. The bracketed text is the fallback shown
            // when no translation exists.
            Text = ManagedConnection.Instance.DefaultTranslator.TranslateString("Settings", $"[TiSettingsForm.InitializeComponent.Title] T.I.C. Settings");
        }

        /// <summary>
        /// New Settings Form
        /// </summary>
        /// <param name="inRegisteredPlugins">Registered Plugins</param>
        public TiSettingsForm(List<ILinePlugin> inRegisteredPlugins) : this()
        {
            try
            {
                // These handlers are attached before the plugin checkboxes are created and wired,
                // so the first toggle already reaches this form.
                this.ucPhoneSetup1.checkBoxChecked += ucPhoneSetup_CheckboxChecked;
                this.ucPhoneSetup1.SelectedIndexChanged += ucPhoneSetup_DefaultChanged;

                // The form opens on the General page with its menu entry marked as selected.
                ucGeneralGroup1.BringToFront();
                listMenuItemGeneral.IsSelected = true;

                // Counts only the plugins that got a checkbox. Plugins skipped by the continue
                // below leave no gap in checkBoxArray.
                var i = 0;
                // The array has room for 30 plugin checkboxes, indexed by i.
                var checkBoxArray = new CheckBox[30];
                // These two values are overwritten on every pass and describe only the current
                // plugin.
                var pluginEnabled = false;
                var displayName = string.Empty;

                int itcount = inRegisteredPlugins.Count;

                var y = 20;
                var checkBoxTop = this.ucPhoneSetup1.lblHdPlugins.Height + 5; // Start Y Position
                foreach (var cur in inRegisteredPlugins)
                {
                    // A plugin that returns no configuration control gets no checkbox, no menu
                    // item and no page.
                    IPluginConfiguration curConfig = null;
                    curConfig = cur.GetConfigControl();
                    if (curConfig != null)
                    {
                        ((UserControl) curConfig).Dock = DockStyle.Fill;
                        // Edits on a plugin's own page go to ucTelephoneSystem_PluginUpdated,
                        // which saves them at once.
                        curConfig.PluginUpdated += ucTelephoneSystem_PluginUpdated;
                    }
                    else
                    {
                        continue;
                    }

                    // Both plugin-side checkboxes are made read-only. Enabling a plugin and
                    // choosing the default happen only through ucPhoneSetup1.
                    curConfig.DefaultPluginCheckbox.Enabled = false;
                    curConfig.PluginEnabledCheckbox.Enabled = false;

                    // This one value sets both the checkbox's initial state and whether the
                    // plugin's menu entry is visible.
                    pluginEnabled = curConfig.PluginEnabled;

                    var isDefaultPlugin = curConfig.DefaultPlugin;
                    // The same display name is used for the default combo box text, the checkbox
                    // text and the menu header.
                    displayName = cur.DisplayName;

                    // The combo box shows the display name of the plugin that reports itself as
                    // default. If more than one does, the last one wins.
                    if (isDefaultPlugin)
                    {
                        ucPhoneSetup1.comboBoxDefault.Text = displayName;
                    }

                    // Any exception inside this loop, such as this cast failing, jumps to the
                    // outer catch. The remaining plugins then get no checkbox and no page.
                    var cfUserControl = (UserControl) curConfig;
                    // Translates the plugin page's own controls, because they are not yet children
                    // of the form when the later form-wide pass runs.
                    ManagedConnection.Instance.DefaultTranslator.TranslateControls(components, cfUserControl.Controls);
                    cfUserControl.BackColor = Color.White;

                    // Name and Tag both carry the PluginName. ucPhoneSetup_CheckboxChecked reads
                    // the Tag to find the menu item named "listMenu" plus that name.
                    checkBoxArray[i] = new CheckBox
                    {
                        Location = new Point(30, checkBoxTop),
                        Name = "checkBox" + cur.PluginName,
                        Text = displayName,
                        Tag = cur.PluginName,
                        Checked = pluginEnabled,
                        AutoSize = true
                    };
                    // The checkbox is wired to ucPhoneSetup1's handler. That handler raises
                    // checkBoxChecked, which is handled by ucPhoneSetup_CheckboxChecked.
                    checkBoxArray[i].CheckedChanged += this.ucPhoneSetup1.checkBox_Checked;

                    // The checkbox lives in ucPhoneSetup1's group box, so the Telephone system
                    // page is where plugins are switched on and off.
                    ucPhoneSetup1.groupBoxWrapers.Controls.Add(checkBoxArray[i]);

                    // i is advanced before the offset is added, so the box just created is read
                    // back as checkBoxArray[i - 1].
                    i++;
                    // Each checkbox is placed 5 pixels below the previous one. For example, with a
                    // label height of 13 the first box sits at y = 18, and with a box height of 17
                    // the second sits at y = 40.
                    checkBoxTop += checkBoxArray[i - 1].Height + 5;

                    // This name is the key that ucPhoneSetup_CheckboxChecked and
                    // ucPhoneSetup_DefaultChanged look up with Controls.Find.
                    var menuItem = new ListMenuItem
                    {
                        HeaderText = displayName,
                        Dock = DockStyle.Top,
                        Name = $"listMenu{cur.PluginName}"
                    };

                    // A plugin whose icon cannot be turned into a bitmap gets an indented header
                    // instead of an image.
                    try
                    {
                        // A null Icon also throws here and ends in the same catch, which gives the
                        // item an indent instead of an image.
                        menuItem.Image = cur.Icon.ToBitmap();
                    }
                    catch
                    {
                        menuItem.HeaderIndent = 30;
                    }

                    // A new Tahoma 9 font is created for every plugin item, matching the header
                    // font the designer gives the fixed items.
                    var f = new Font("Tahoma", 9);
                    menuItem.HeaderFont = f;

                    // Disabled plugins get a hidden menu entry, which ucPhoneSetup_CheckboxChecked
                    // shows again when the plugin is enabled.
                    menuItem.Visible = pluginEnabled;
                    // Plugin items use the shared handler below, which shows the control in
                    // pnBody. Designer items bring their own page to the front instead.
                    menuItem.OnControlClicked += ListMenu_Item_OnControlClicked;
                    // The Tag holds the plugin's configuration control. The click handler shows
                    // it, and the save and close passes cast it back to IPluginConfiguration.
                    menuItem.Tag = cfUserControl;
                    // The SetChildIndex call below goes through menuItem.Parent, so this step has
                    // to come first.
                    listMenu.AddItem(menuItem);

                    // Menu items dock to the top, so their order follows the child index. Index 4
                    // puts each plugin page at a fixed spot among the designer items instead of at
                    // the end. Every later plugin is inserted at that same index, which changes
                    // the order of the plugins already placed.
                    menuItem.Parent.Controls.SetChildIndex(menuItem, 4);
                }

                // Translation runs after the plugin items are added, so their texts are included
                // as well.
                ManagedConnection.Instance.DefaultTranslator.TranslateControls(components, Controls);
            }
            catch (Exception exception)
            {
                // Any failure while building the plugin pages is shown to the user and not
                // rethrown, so the form still opens.
                MessageBox.Show(exception.Message + Environment.NewLine + exception.StackTrace);
            }
        }

        /// <summary>
        /// Brings this window in front
        /// </summary>
        public void TiBringToFront()
        {
            this.BringToFront();
            // Minimizing and then restoring the window brings it forward even when it was hidden
            // behind other windows.
            this.WindowState = FormWindowState.Minimized;
            this.Show();
            this.WindowState = FormWindowState.Normal;
        }

        /// <summary>
        /// Attached in the constructor to the PluginUpdated event of every plugin page that was
        /// built.
        /// </summary>
        private void ucTelephoneSystem_PluginUpdated(ILinePlugin inIPlugin)
        {
            // When the matching plugin is active, the balloon's vertical offset is raised to at
            // least 100. The value is stored in the registry controller, and the chat flag is
            // turned on.
            if (inIPlugin.PluginName.Contains("ALVORIA.TPM.TPM.Plugin") && !inIPlugin.Disabled)
            {
                // An offset of 40 becomes 100 in both the balloon control and the registry
                // controller. An offset of 150 is left as it is, and no value is written to the
                // registry.
                if (this.balloonWindowsUserControl1.yOffset < 100)
                {
                    this.balloonWindowsUserControl1.yOffset = 100;
                    RegistryController.Instance.Y_Offset = 100;
                }

                RegistryController.Instance.isLyncChatEnabled = true;
            }

            // Every update from a plugin's own page is saved at once, without waiting for the
            // form's Save button.
            UIController.Instance.PluginManager.SavePluginSettings(inIPlugin);
        }

        /// <summary>
        /// Handles only the menu items created for plugins. A click on an item whose Enabled is
        /// false does nothing.
        /// </summary>
        private void ListMenu_Item_OnControlClicked(IClickable inIClickable)
        {
            ListMenuItem item = (ListMenuItem) inIClickable;

            string headerText = item.HeaderText;
            if (item.Enabled)
            {
                // The body panel holds only one plugin page at a time. The previous page is
                // removed before the new one is added.
                pnBody.Controls.Clear();
                pnBody.BringToFront();

                // The Tag holds the plugin's configuration control, set in the constructor. Adding
                // it to the empty pnBody makes it the only page shown there.
                pnBody.Controls.Add((UserControl) item.Tag);
            }
        }

        /// <summary>
        /// Subscribed in the constructor to ucPhoneSetup1.checkBoxChecked. sender is taken to be
        /// one of the plugin checkboxes created there, whose Tag holds the PluginName.
        /// </summary>
        public void ucPhoneSetup_CheckboxChecked(object sender, EventArgs e)
        {
            var checkBox = sender as CheckBox;
            string itemName = checkBox.Tag.ToString();
            // Find searches the whole control tree by name. The checkbox Tag holds the PluginName
            // given when the box was created.
            var items = Controls.Find("listMenu" + itemName, true);

            // When no menu item matches the name, no configuration changes. Only the Telephone
            // system entry is selected again at the end.
            if (items.Length > 0)
            {
                if (items[0] is ListMenuItem)
                {
                    ListMenuItem item = new ListMenuItem();
                    item = (ListMenuItem) items[0];

                    int index = item.Parent.Controls.GetChildIndex(item);
                    item.Visible = checkBox.Checked;

                    // Changing Visible can move the item in the docking order, so the index read
                    // before the change is written back to keep its menu position.
                    item.Parent.Controls.SetChildIndex(item, index);

                    // Designer items carry no IPluginConfiguration in their Tag, so for them this
                    // is null and the plugin update below is skipped.
                    IPluginConfiguration config = item.Tag as IPluginConfiguration;

                    if (config != null)
                    {
                        // The plugin's own checkbox is set before PluginEnabled, so both show the
                        // requested state before the configuration decides.
                        config.PluginEnabledCheckbox.Checked = checkBox.Checked;
                        // The configuration may refuse the change. Reading PluginEnabled straight
                        // after setting it shows whether the enable was accepted.
                        config.PluginEnabled = checkBox.Checked;
                        // The enable was rejected, so the checkbox, the menu item and the plugin's
                        // own checkbox are all set back to off.
                        if (checkBox.Checked && !config.PluginEnabled)
                        {
                            item.Visible = false;
                            checkBox.Checked = false;
                            config.PluginEnabledCheckbox.Checked = checkBox.Checked;
                        }

                        // Keeps the plugin's own checkbox read-only after the update, as the
                        // constructor set it, so enabling still goes only through the phone setup
                        // page.
                        config.PluginEnabledCheckbox.Enabled = false;
                    }
                }
            }

            // After a toggle the "Telephone system" entry is selected again, so the plugin list
            // stays in view.
            listMenuItemTeleTel.IsSelected = true;
        }

        /// <summary>
        /// Subscribed in the constructor to ucPhoneSetup1.SelectedIndexChanged. Each combo box
        /// entry is expected to be a LabeledText whose Key names a plugin.
        /// </summary>
        public void ucPhoneSetup_DefaultChanged(object sender, EventArgs e)
        {
            var comboBox = sender as ComboBox;
            // The selected entry's Key must equal the plugin's PluginName, because menu items are
            // named "listMenu" + PluginName.
            string itemName = ((LabeledText) comboBox.Items[comboBox.SelectedIndex]).Key;
            var items = Controls.Find("listMenu" + itemName, true);

            // When no menu item matches the selected Key, no plugin's default flag is changed.
            if (items.Length > 0 && items[0] is ListMenuItem)
            {
                ListMenuItem item = new ListMenuItem();
                item = (ListMenuItem) items[0];

                // Exactly one plugin ends up marked as default: the one whose menu item matches
                // the selection. All the others are cleared.
                for (int i = 0; i < listMenu.WorkingArea.Controls.Count; i++)
                {
                    if (listMenu.WorkingArea.Controls[i].GetType() == typeof(ListMenuItem))
                    {
                        var curItem = (ListMenuItem) listMenu.WorkingArea.Controls[i];
                        IPluginConfiguration config = curItem.Tag as IPluginConfiguration;

                        if (config != null)
                        {
                            // Items are matched by Name, which is "listMenu" plus the PluginName.
                            // The plugin configuration and its checkbox are always set together.
                            if (curItem.Name == item.Name)
                            {
                                config.DefaultPlugin = true;
                                config.DefaultPluginCheckbox.Checked = true;
                            }
                            else
                            {
                                config.DefaultPlugin = false;
                                config.DefaultPluginCheckbox.Checked = false;
                            }

                            config.PluginEnabledCheckbox.Enabled = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The designer pages and pnBody share the location (168, 7) and the size 586 x 588.
        /// Bringing one page to the front hides whichever was shown before, including a plugin page
        /// in pnBody.
        /// </summary>
        private void ListMenu_GeneralSettings(IClickable inIClickable)
        {
            this.ucGeneralGroup1.BringToFront();
        }

        private void ListMenu_PhoneSettings(IClickable inIClickable)
        {
            this.ucPhoneSetup1.BringToFront();
        }

        private void ListMenu_HandsetSettings(IClickable inIClickable)
        {
            this.ucAdvanced1.BringToFront();
        }

        private void TiSettingsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.FormClosed = true;
            // Saving and Cancel end with Close(), which raises this event again. The flags stop
            // the user from being asked about changes that were just saved or discarded.
            if (this.isSave || this.isCancel)
            {
                return;
            }

            // Only affects which message is shown after the user answers Yes. A status change
            // alone does not bring up the save prompt.
            bool hasPluginStatusChanged = false;
            bool hasSomethingChanged = false;

            // Only these four designer pages are checked for changes here. The CRM, registry, info
            // and phone setup pages do not count.
            if (this.ucAdvanced1.Changed)
            {
                hasSomethingChanged = true;
            }

            if (this.ucGeneralGroup1.Changed)
            {
                hasSomethingChanged = true;
            }

            if (balloonWindowsUserControl1.Changed)
            {
                hasSomethingChanged = true;
            }

            if (this.ucPopup1.Changed)
            {
                hasSomethingChanged = true;
            }

            IPluginConfiguration plugin = null;
            // Same WorkingArea scan as in ucSaveCancelControl1_Saved. Plugin items are recognised
            // by the IPluginConfiguration in their Tag.
            for (int i = 0; i < listMenu.WorkingArea.Controls.Count; i++)
            {
                if (listMenu.WorkingArea.Controls[i].GetType() == typeof(ListMenuItem))
                {
                    var ctrl = (Control) (ListMenuItem) listMenu.WorkingArea.Controls[i];
                    string name = ctrl.Name;

                    plugin = ctrl.Tag as IPluginConfiguration;
                    if (plugin != null)
                    {
                        if (plugin.Changed)
                        {
                            hasSomethingChanged = true;
                        }

                        // PluginEnabledChanged is read only to decide on the extra message. It
                        // takes effect only when some Changed flag has already raised the prompt.
                        if (plugin.PluginEnabledChanged)
                        {
                            hasPluginStatusChanged = true;
                        }
                    }
                }
            }

            if (hasSomethingChanged)
            {
                string message = UIController.Instance.Translator.TranslateString("SettingsForm",
                    "[ucSaveCancelControl.ListMenu_Item_OnControlClicked.DialogBoxTextSaveChanges] Sie haben Veränderungen an Ihren Einstellungen vorgenommen. Möchten Sie Ihre Einstellungen jetzt abspeichern?");
                MessageBoxButtons buttons = MessageBoxButtons.YesNo;

                // Button2 makes "No" the default, so pressing Enter does not save.
                DialogResult result = MessageBox.Show(message, "T.I.C.", buttons, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

                // On Yes, the form still closes after saving, because e.Cancel is never set in
                // this handler.
                if (result == DialogResult.Yes)
                {
                    if (hasPluginStatusChanged)
                    {
                        hasPluginStatusChanged = false;

                        string mess = UIController.Instance.Translator.TranslateString("SettingsForm",
                            "[ucSaveCancelControl.ListMenu_Item_OnControlClicked.DialogBoxTextReloadTAPIPlugins] Ihre Einstellungen wurden erfolgreich gespeichert.");

                        // This confirmation appears before the save routine runs on the next
                        // lines.
                        MessageBox.Show(this, mess, "T.I.C.", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }

                    // The form is already closing, so isClosed tells the save routine to skip its
                    // reload and restart dialogs. The plugin status message has just been shown
                    // here instead.
                    this.isClosed = true;
                    // The save routine sets isSave at its start, so any FormClosing raised after
                    // this returns at the early check.
                    this.ucSaveCancelControl1_Saved(sender, e);
                }
                else
                {
                    // Returning without setting e.Cancel lets the form close and drops the unsaved
                    // changes.
                    return;
                }
            }
        }

        /// <summary>
        /// Wired to the Save button in InitializeComponent, and also called from
        /// TiSettingsForm_FormClosing after the user answers Yes.
        /// </summary>
        private void ucSaveCancelControl1_Saved(object sender, EventArgs e)
        {
            this.isSave = true;
            // The four designer pages are saved every time, whether or not they report a change.
            // Plugin pages are saved only when Changed is set.
            this.ucGeneralGroup1.Save();
            this.ucAdvanced1.Save();
            this.balloonWindowsUserControl1.Save();
            this.ucPopup1.Save();

            bool hasPluginStatusChanged = false;
            bool hasSomethingChanged = false;

            IPluginConfiguration plugin = null;
            for (int i = 0; i < listMenu.WorkingArea.Controls.Count; i++)
            {
                if (listMenu.WorkingArea.Controls[i].GetType() == typeof(ListMenuItem))
                {
                    var ctrl = (Control) (ListMenuItem) listMenu.WorkingArea.Controls[i];
                    string name = ctrl.Name;

                    plugin = ctrl.Tag as IPluginConfiguration;

                    // The check depends on order. Only TapiPlugin items that come after an enabled
                    // PluginWrapper item in WorkingArea lose their default status below. A
                    // TapiPlugin that comes first is left as it is.
                    if (plugin != null && plugin.PluginEnabled && plugin.GetType().ToString() == "NorreVio.CallManagers.PluginWrapper")
                    {
                        // Once set, this stays true for the rest of the loop. It marks that an
                        // enabled PluginWrapper has already been passed in WorkingArea order.
                        hasSomethingChanged = true;
                    }

                    // An enabled TapiPlugin is switched off and made non-default once an enabled
                    // PluginWrapper has been seen. The user is then notified through
                    // OnPluginNotify.
                    if (plugin != null && plugin.PluginEnabled && plugin.GetType().ToString() == "NorreVio.CallManagers.TapiPlugin" && hasSomethingChanged)
                    {
                        plugin.DefaultPlugin = false;
                        plugin.PluginEnabled = false;

                        // The text is passed as given, with the literal "[PluginName]" in it,
                        // together with the manager's current default plugin.
                        UIController.Instance.OnPluginNotify(UIController.Instance.PluginManager.DefaultPlugin, "[PluginName] hat den default status verloren und wurde deaktiviert.", true);
                    }

                    // Only changed configurations are saved. A change to the enabled state is
                    // recorded so the restart can be offered afterwards.
                    if (plugin != null && plugin.Changed)
                    {
                        if (plugin.PluginEnabledChanged)
                        {
                            hasPluginStatusChanged = true;
                        }

                        plugin.Save();
                    }

                    // If more than one configuration reports DefaultPlugin, the last one in
                    // WorkingArea order becomes the plugin manager's default.
                    if (plugin != null && plugin.DefaultPlugin)
                    {
                        UIController.Instance.PluginManager.DefaultPlugin = UIController.Instance.PluginManager.GetPlugin(plugin.PluginName);
                    }
                }
            }

            // Skipped when called from TiSettingsForm_FormClosing. In that case isClosed is true
            // and the closing handler has already shown its own message.
            if (!this.isClosed)
            {
                // The reload hint appears only when both the 2010 and the 2013 registry flags are
                // set.
                if (RegistryController.Instance.IsLync2010Activated && RegistryController.Instance.IsLync2013Activated)
                {
                    string mess = UIController.Instance.Translator.TranslateString("SettingsForm",
                        "[ucSaveCancelControl.ListMenu_Item_OnControlClicked.DialogBoxTextReloadTAPIPlugins] Bitte laden Sie anschließend die Telefonsystemplugins T.I.C. neu, damit Ihre Einstellungen wirksam werden.");

                    string captionWarning = "T.I.C.";

                    // Any exception from showing the message is swallowed, so the save still goes
                    // on to Close().
                    try
                    {
                        MessageBox.Show(this, mess, captionWarning, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    catch
                    {
                        // ignored
                    }
                }

                // The restart is offered only for a plugin saved with PluginEnabledChanged set.
                // Plugins that did not report Changed are not counted.
                if (hasPluginStatusChanged)
                {
                    hasPluginStatusChanged = false;

                    string captionWarning = "T.I.C.";
                    string mess = UIController.Instance.Translator.TranslateString("SettingsForm",
                        "[ucSaveCancelControl.ListMenu_Item_OnControlClicked.DialogBoxTextReloadTAPIPlugins] Ihre Einstellungen wurden erfolgreich gespeichert.");

                    try
                    {
                        // A restart is offered only after a plugin was enabled or disabled, and it
                        // runs only if the command's CanExecute allows it.
                        if (MessageBox.Show(this, mess, captionWarning, MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            if (ViewModelLocator.MainStatic.ApplicationRestartCommand.CanExecute(null))
                            {
                                ViewModelLocator.MainStatic.ApplicationRestartCommand.Execute(null);
                            }
                        }
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }

            // Raises FormClosing, which returns early because isSave was set at the start of this
            // method.
            Close();
        }

        private void ListMenu_CRMSettings(IClickable inIClickable)
        {
            this.crmSettingsPanel1.BringToFront();
        }

        private void ListMenu_InfoSettings(IClickable inIClickable)
        {
            this.ucInfo1.BringToFront();
        }

        /// <summary>
        /// Cancel discards the changes: nothing is saved, and the form closes without asking.
        /// </summary>
        private void ucSaveCancelControl1_Cancel(object sender, EventArgs e)
        {
            // Settings that ucTelephoneSystem_PluginUpdated has already saved stay saved. Only the
            // pending changes on the pages are dropped.
            this.isCancel = true;
            Close();
        }

        private void ListMenu_BallonSettings(IClickable inIClickable)
        {
            this.balloonWindowsUserControl1.BringToFront();
        }

        private void ListMenu_PopupSettings(IClickable inIClickable)
        {
            this.ucPopup1.BringToFront();
        }

        private void ListMenu_RegSettings(IClickable inIClickable)
        {
            this.ucRegistry1.BringToFront();
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the container only on an explicit dispose, and only when it was created.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. Every page and pnBody sit at (168, 7) with size 586 x 588.
        /// labelBorder sits 2 pixels further up and left and is added last, so it lies behind them
        /// all as a frame. The button row takes the full width in column 0, then places Cancel and
        /// Save in two 150-pixel columns on the right. Save is wired to ucSaveCancelControl1_Saved
        /// and Cancel to ucSaveCancelControl1_Cancel. ucGeneralGroup1 is added before the other
        /// pages, so it starts in front. The designer title here is replaced by the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TiSettingsForm));
            this.buttonSave = new Button();
            this.pnBody = new Panel();
            this.buttonCancel = new Button();
            this.tableLayoutPanelButtons = new TableLayoutPanel();
            this.labelBorder = new Label();
            this.listMenu = new ALVORIA.CrmDataProvider.ListMenuControl.ListMenuControl();
            this.listMenuItemReg = new ListMenuItem();
            this.listMenuItemHandsetSettings = new ListMenuItem();
            this.listMenuItemInfo = new ListMenuItem();
            this.listMenuItemCrm = new ListMenuItem();
            this.listMenuItemTeleTel = new ListMenuItem();
            this.listMenuItemBallon = new ListMenuItem();
            this.listMenuItemPopup = new ListMenuItem();
            this.listMenuItemGeneral = new ListMenuItem();
            this.listMenuHeader1 = new ListMenuHeader();
            this.ucGeneralGroup1 = new ucGeneralGroup();
            this.ucPhoneSetup1 = new ucPhoneSetup();
            this.ucAdvanced1 = new ucAdvanced();
            this.ucInfo1 = new ucInfo();
            this.crmSettingsPanel1 = new CrmSettingsPanel();
            this.ucRegistry1 = new ucRegistry();
            this.balloonWindowsUserControl1 = new ucBalloon();
            this.ucPopup1 = new ucPopup();
            this.tableLayoutPanelButtons.SuspendLayout();
            this.listMenu.WorkingArea.SuspendLayout();
            this.listMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonSave
            // 
            this.buttonSave.AutoSize = true;
            this.buttonSave.BackColor = Color.White;
            this.buttonSave.Dock = DockStyle.Fill;
            this.buttonSave.FlatStyle = FlatStyle.Flat;
            this.buttonSave.Location = new Point(613, 3);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new Size(144, 25);
            this.buttonSave.TabIndex = 4;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = false;
            this.buttonSave.Click += new EventHandler(this.ucSaveCancelControl1_Saved);
            // 
            // pnBody
            // 
            this.pnBody.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.pnBody.AutoScroll = true;
            this.pnBody.BackColor = Color.White;
            this.pnBody.Location = new Point(168, 7);
            this.pnBody.Margin = new Padding(0);
            this.pnBody.Name = "pnBody";
            this.pnBody.Size = new Size(586, 588);
            this.pnBody.TabIndex = 5;
            // 
            // buttonCancel
            // 
            this.buttonCancel.AutoSize = true;
            this.buttonCancel.BackColor = Color.White;
            this.buttonCancel.Dock = DockStyle.Fill;
            this.buttonCancel.FlatStyle = FlatStyle.Flat;
            this.buttonCancel.Location = new Point(463, 3);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(144, 25);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = false;
            this.buttonCancel.Click += new EventHandler(this.ucSaveCancelControl1_Cancel);
            // 
            // tableLayoutPanelButtons
            // 
            this.tableLayoutPanelButtons.ColumnCount = 3;
            this.tableLayoutPanelButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanelButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 150F));
            this.tableLayoutPanelButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 150F));
            this.tableLayoutPanelButtons.Controls.Add(this.buttonCancel, 1, 0);
            this.tableLayoutPanelButtons.Controls.Add(this.buttonSave, 2, 0);
            this.tableLayoutPanelButtons.Dock = DockStyle.Bottom;
            this.tableLayoutPanelButtons.Location = new Point(0, 601);
            this.tableLayoutPanelButtons.Name = "tableLayoutPanelButtons";
            this.tableLayoutPanelButtons.RowCount = 1;
            this.tableLayoutPanelButtons.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanelButtons.Size = new Size(760, 31);
            this.tableLayoutPanelButtons.TabIndex = 10;
            // 
            // labelBorder
            // 
            this.labelBorder.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.labelBorder.BackColor = Color.White;
            this.labelBorder.BorderStyle = BorderStyle.FixedSingle;
            this.labelBorder.Location = new Point(166, 5);
            this.labelBorder.Name = "labelBorder";
            this.labelBorder.Size = new Size(591, 592);
            this.labelBorder.TabIndex = 3;
            // 
            // listMenu
            // 
            this.listMenu.AlignTextWithImage = false;
            this.listMenu.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.listMenu.Border = ALVORIA.CrmDataProvider.ListMenuControl.ListMenuControl.eBorder.Right;
            this.listMenu.BorderColor = Color.DimGray;
            this.listMenu.Caption = string.Empty;
            this.listMenu.CaptionAlignment = ContentAlignment.MiddleCenter;
            this.listMenu.CaptionBackground = SystemColors.Control;
            this.listMenu.CaptionForeColor = SystemColors.ControlText;
            this.listMenu.DisableIcons = true;
            this.listMenu.FullRowSelect = true;
            this.listMenu.IndicatorColor = Color.Transparent;
            this.listMenu.IndicatorTextColor = SystemColors.ControlText;
            this.listMenu.Location = new Point(5, 5);
            this.listMenu.MultiSelect = false;
            this.listMenu.Name = "listMenu";
            this.listMenu.Padding = new Padding(0, 0, 1, 0);
            this.listMenu.PreferredItemSize = 34;
            this.listMenu.RequiresValidation = false;
            this.listMenu.SelectedColor = Color.Transparent;
            this.listMenu.SelectedTextColor = SystemColors.ControlText;
            this.listMenu.SelectOnMouseUp = false;
            this.listMenu.Size = new Size(158, 590);
            this.listMenu.TabIndex = 0;
            // 
            // listMenu.WorkingArea
            // 
            this.listMenu.WorkingArea.AutoScroll = true;
            this.listMenu.WorkingArea.BackColor = Color.White;
            this.listMenu.WorkingArea.Controls.Add(this.listMenuItemReg);
            this.listMenu.WorkingArea.Controls.Add(this.listMenuItemHandsetSettings);
            this.listMenu.WorkingArea.Controls.Add(this.listMenuItemInfo);
            this.listMenu.WorkingArea.Controls.Add(this.listMenuItemCrm);
            this.listMenu.WorkingArea.Controls.Add(this.listMenuItemTeleTel);
            this.listMenu.WorkingArea.Controls.Add(this.listMenuItemBallon);
            this.listMenu.WorkingArea.Controls.Add(this.listMenuItemPopup);
            this.listMenu.WorkingArea.Controls.Add(this.listMenuItemGeneral);
            this.listMenu.WorkingArea.Controls.Add(this.listMenuHeader1);
            this.listMenu.WorkingArea.Location = new Point(0, 0);
            this.listMenu.WorkingArea.Name = "WorkingArea";
            this.listMenu.WorkingArea.Size = new Size(157, 590);
            this.listMenu.WorkingArea.TabIndex = 1;
            // 
            // listMenuItemReg
            // 
            this.listMenuItemReg.DetailsAlignment = ContentAlignment.TopLeft;
            this.listMenuItemReg.DetailsFont = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.listMenuItemReg.DetailsText = string.Empty;
            this.listMenuItemReg.ForeColor = SystemColors.ControlText;
            this.listMenuItemReg.HeaderAlignment = ContentAlignment.MiddleLeft;
            this.listMenuItemReg.HeaderFont = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.listMenuItemReg.HeaderText = "Registry";
            this.listMenuItemReg.IndicatorColor = Color.FromArgb(213, 225, 242);
            this.listMenuItemReg.IndicatorTextColor = SystemColors.ControlText;
            this.listMenuItemReg.Name = "listMenuItemReg";
            this.listMenuItemReg.Padding = new Padding(1);
            this.listMenuItemReg.SelectedColor = Color.FromArgb(163, 189, 227);
            this.listMenuItemReg.SelectedTextColor = SystemColors.ControlText;
            this.listMenuItemReg.TabIndex = 9;
            this.listMenuItemReg.ToolTipText = "Registry";
            this.listMenuItemReg.OnControlClicked += new ListMenuItem.ClickEvent(this.ListMenu_RegSettings);
            // 
            // listMenuItemHandsetSettings
            // 
            this.listMenuItemHandsetSettings.DetailsAlignment = ContentAlignment.TopLeft;
            this.listMenuItemHandsetSettings.DetailsFont = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.listMenuItemHandsetSettings.DetailsText = string.Empty;
            this.listMenuItemHandsetSettings.ForeColor = SystemColors.ControlText;
            this.listMenuItemHandsetSettings.HeaderAlignment = ContentAlignment.MiddleLeft;
            this.listMenuItemHandsetSettings.HeaderFont = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.listMenuItemHandsetSettings.HeaderText = "Advanced";
            this.listMenuItemHandsetSettings.IndicatorColor = Color.FromArgb(213, 225, 242);
            this.listMenuItemHandsetSettings.IndicatorTextColor = SystemColors.ControlText;
            this.listMenuItemHandsetSettings.Name = "listMenuItemHandsetSettings";
            this.listMenuItemHandsetSettings.Padding = new Padding(1);
            this.listMenuItemHandsetSettings.SelectedColor = Color.FromArgb(163, 189, 227);
            this.listMenuItemHandsetSettings.SelectedTextColor = SystemColors.ControlText;
            this.listMenuItemHandsetSettings.TabIndex = 10;
            this.listMenuItemHandsetSettings.ToolTipText = "Advanced";
            this.listMenuItemHandsetSettings.OnControlClicked += new ListMenuItem.ClickEvent(this.ListMenu_HandsetSettings);
            // 
            // listMenuItemInfo
            // 
            this.listMenuItemInfo.DetailsAlignment = ContentAlignment.TopLeft;
            this.listMenuItemInfo.DetailsFont = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.listMenuItemInfo.DetailsText = string.Empty;
            this.listMenuItemInfo.ForeColor = SystemColors.ControlText;
            this.listMenuItemInfo.HeaderAlignment = ContentAlignment.MiddleLeft;
            this.listMenuItemInfo.HeaderFont = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.listMenuItemInfo.HeaderText = "Info";
            this.listMenuItemInfo.IndicatorColor = Color.FromArgb(213, 225, 242);
            this.listMenuItemInfo.IndicatorTextColor = SystemColors.ControlText;
            this.listMenuItemInfo.Name = "listMenuItemInfo";
            this.listMenuItemInfo.Padding = new Padding(1);
            this.listMenuItemInfo.SelectedColor = Color.FromArgb(163, 189, 227);
            this.listMenuItemInfo.SelectedTextColor = SystemColors.ControlText;
            this.listMenuItemInfo.TabIndex = 9;
            this.listMenuItemInfo.ToolTipText = "Info";
            this.listMenuItemInfo.OnControlClicked += new ListMenuItem.ClickEvent(this.ListMenu_InfoSettings);
            // 
            // listMenuItemCrm
            // 
            this.listMenuItemCrm.DetailsAlignment = ContentAlignment.TopLeft;
            this.listMenuItemCrm.DetailsFont = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.listMenuItemCrm.DetailsText = string.Empty;
            this.listMenuItemCrm.ForeColor = SystemColors.ControlText;
            this.listMenuItemCrm.HeaderAlignment = ContentAlignment.MiddleLeft;
            this.listMenuItemCrm.HeaderFont = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.listMenuItemCrm.HeaderText = "CRM";
            this.listMenuItemCrm.IndicatorColor = Color.FromArgb(213, 225, 242);
            this.listMenuItemCrm.IndicatorTextColor = SystemColors.ControlText;
            this.listMenuItemCrm.Name = "listMenuItemCrm";
            this.listMenuItemCrm.Padding = new Padding(1);
            this.listMenuItemCrm.SelectedColor = Color.FromArgb(163, 189, 227);
            this.listMenuItemCrm.SelectedTextColor = SystemColors.ControlText;
            this.listMenuItemCrm.TabIndex = 8;
            this.listMenuItemCrm.ToolTipText = "CRM";
            this.listMenuItemCrm.OnControlClicked += new ListMenuItem.ClickEvent(this.ListMenu_CRMSettings);
            // 
            // listMenuItemTeleTel
            // 
            this.listMenuItemTeleTel.DetailsAlignment = ContentAlignment.TopLeft;
            this.listMenuItemTeleTel.DetailsFont = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.listMenuItemTeleTel.DetailsText = string.Empty;
            this.listMenuItemTeleTel.ForeColor = SystemColors.ControlText;
            this.listMenuItemTeleTel.HeaderAlignment = ContentAlignment.MiddleLeft;
            this.listMenuItemTeleTel.HeaderFont = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.listMenuItemTeleTel.HeaderText = "Telephone system";
            this.listMenuItemTeleTel.IndicatorColor = Color.FromArgb(213, 225, 242);
            this.listMenuItemTeleTel.IndicatorTextColor = SystemColors.ControlText;
            this.listMenuItemTeleTel.Name = "listMenuItemTeleTel";
            this.listMenuItemTeleTel.Padding = new Padding(2, 1, 2, 1);
            this.listMenuItemTeleTel.SelectedColor = Color.FromArgb(163, 189, 227);
            this.listMenuItemTeleTel.SelectedTextColor = SystemColors.ControlText;
            this.listMenuItemTeleTel.TabIndex = 1;
            this.listMenuItemTeleTel.ToolTipText = "Telephone system";
            this.listMenuItemTeleTel.OnControlClicked += new ListMenuItem.ClickEvent(this.ListMenu_PhoneSettings);
            // 
            // listMenuItemBallon
            // 
            this.listMenuItemBallon.DetailsAlignment = ContentAlignment.TopLeft;
            this.listMenuItemBallon.DetailsFont = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.listMenuItemBallon.DetailsText = string.Empty;
            this.listMenuItemBallon.ForeColor = SystemColors.ControlText;
            this.listMenuItemBallon.HeaderAlignment = ContentAlignment.MiddleLeft;
            this.listMenuItemBallon.HeaderFont = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.listMenuItemBallon.HeaderText = "Balloon";
            this.listMenuItemBallon.IndicatorColor = Color.FromArgb(213, 225, 242);
            this.listMenuItemBallon.IndicatorTextColor = SystemColors.ControlText;
            this.listMenuItemBallon.Name = "listMenuItemBallon";
            this.listMenuItemBallon.Padding = new Padding(1);
            this.listMenuItemBallon.SelectedColor = Color.FromArgb(163, 189, 227);
            this.listMenuItemBallon.SelectedTextColor = SystemColors.ControlText;
            this.listMenuItemBallon.TabIndex = 12;
            this.listMenuItemBallon.ToolTipText = "Balloon";
            this.listMenuItemBallon.OnControlClicked += new ListMenuItem.ClickEvent(this.ListMenu_BallonSettings);
            // 
            // listMenuItemPopup
            // 
            this.listMenuItemPopup.DetailsAlignment = ContentAlignment.TopLeft;
            this.listMenuItemPopup.DetailsFont = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.listMenuItemPopup.DetailsText = string.Empty;
            this.listMenuItemPopup.ForeColor = SystemColors.ControlText;
            this.listMenuItemPopup.HeaderAlignment = ContentAlignment.MiddleLeft;
            this.listMenuItemPopup.HeaderFont = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.listMenuItemPopup.HeaderText = "Popup";
            this.listMenuItemPopup.IndicatorColor = Color.FromArgb(213, 225, 242);
            this.listMenuItemPopup.IndicatorTextColor = SystemColors.ControlText;
            this.listMenuItemPopup.Name = "listMenuItemPopup";
            this.listMenuItemPopup.Padding = new Padding(1);
            this.listMenuItemPopup.SelectedColor = Color.FromArgb(163, 189, 227);
            this.listMenuItemPopup.SelectedTextColor = SystemColors.ControlText;
            this.listMenuItemPopup.TabIndex = 11;
            this.listMenuItemPopup.ToolTipText = "Popup";
            this.listMenuItemPopup.OnControlClicked += new ListMenuItem.ClickEvent(this.ListMenu_PopupSettings);
            // 
            // listMenuItemGeneral
            // 
            this.listMenuItemGeneral.DetailsAlignment = ContentAlignment.TopLeft;
            this.listMenuItemGeneral.DetailsFont = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.listMenuItemGeneral.DetailsText = string.Empty;
            this.listMenuItemGeneral.ForeColor = SystemColors.ControlText;
            this.listMenuItemGeneral.HeaderAlignment = ContentAlignment.MiddleLeft;
            this.listMenuItemGeneral.HeaderFont = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.listMenuItemGeneral.HeaderText = "General";
            this.listMenuItemGeneral.IndicatorColor = Color.FromArgb(213, 225, 242);
            this.listMenuItemGeneral.IndicatorTextColor = SystemColors.ControlText;
            this.listMenuItemGeneral.Name = "listMenuItemGeneral";
            this.listMenuItemGeneral.Padding = new Padding(2, 1, 2, 1);
            this.listMenuItemGeneral.SelectedColor = Color.FromArgb(163, 189, 227);
            this.listMenuItemGeneral.SelectedTextColor = SystemColors.ControlText;
            this.listMenuItemGeneral.TabIndex = 0;
            this.listMenuItemGeneral.ToolTipText = "General";
            this.listMenuItemGeneral.OnControlClicked += new ListMenuItem.ClickEvent(this.ListMenu_GeneralSettings);
            // 
            // listMenuHeader1
            // 
            this.listMenuHeader1.BackGround = Color.LightGray;
            this.listMenuHeader1.Caption = "T.I.C. Settings";
            this.listMenuHeader1.Font = new Font("Tahoma", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.listMenuHeader1.Name = "listMenuHeader1";
            this.listMenuHeader1.SeperatorColor = Color.Transparent;
            this.listMenuHeader1.TabIndex = 13;
            this.listMenuHeader1.TabStop = false;
            this.listMenuHeader1.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // ucGeneralGroup1
            // 
            this.ucGeneralGroup1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.ucGeneralGroup1.AutoScroll = true;
            this.ucGeneralGroup1.BackColor = Color.White;
            this.ucGeneralGroup1.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.ucGeneralGroup1.Location = new Point(168, 7);
            this.ucGeneralGroup1.Name = "ucGeneralGroup1";
            this.ucGeneralGroup1.Size = new Size(586, 588);
            this.ucGeneralGroup1.TabIndex = 1;
            // 
            // ucPhoneSetup1
            // 
            this.ucPhoneSetup1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.ucPhoneSetup1.AutoScroll = true;
            this.ucPhoneSetup1.BackColor = Color.White;
            this.ucPhoneSetup1.Location = new Point(168, 7);
            this.ucPhoneSetup1.Name = "ucPhoneSetup1";
            this.ucPhoneSetup1.Size = new Size(586, 588);
            this.ucPhoneSetup1.TabIndex = 2;
            // 
            // ucAdvanced1
            // 
            this.ucAdvanced1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.ucAdvanced1.AutoScroll = true;
            this.ucAdvanced1.BackColor = Color.White;
            this.ucAdvanced1.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.ucAdvanced1.Location = new Point(168, 7);
            this.ucAdvanced1.Name = "ucAdvanced1";
            this.ucAdvanced1.Size = new Size(586, 588);
            this.ucAdvanced1.TabIndex = 7;
            // 
            // ucInfo1
            // 
            this.ucInfo1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.ucInfo1.AutoScroll = true;
            this.ucInfo1.BackColor = Color.White;
            this.ucInfo1.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.ucInfo1.Location = new Point(168, 7);
            this.ucInfo1.Margin = new Padding(0);
            this.ucInfo1.Name = "ucInfo1";
            this.ucInfo1.Size = new Size(586, 588);
            this.ucInfo1.TabIndex = 9;
            // 
            // crmSettingsPanel1
            // 
            this.crmSettingsPanel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.crmSettingsPanel1.AutoScroll = true;
            this.crmSettingsPanel1.BackColor = Color.White;
            this.crmSettingsPanel1.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.crmSettingsPanel1.Location = new Point(168, 7);
            this.crmSettingsPanel1.Name = "crmSettingsPanel1";
            this.crmSettingsPanel1.Size = new Size(586, 588);
            this.crmSettingsPanel1.TabIndex = 8;
            // 
            // ucRegistry1
            // 
            this.ucRegistry1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.ucRegistry1.AutoScroll = true;
            this.ucRegistry1.BackColor = Color.White;
            this.ucRegistry1.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.ucRegistry1.Location = new Point(168, 7);
            this.ucRegistry1.Name = "ucRegistry1";
            this.ucRegistry1.Size = new Size(586, 588);
            this.ucRegistry1.TabIndex = 9;
            // 
            // balloonWindowsUserControl1
            // 
            this.balloonWindowsUserControl1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.balloonWindowsUserControl1.AutoScroll = true;
            this.balloonWindowsUserControl1.BackColor = Color.White;
            this.balloonWindowsUserControl1.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.balloonWindowsUserControl1.Location = new Point(168, 7);
            this.balloonWindowsUserControl1.Name = "balloonWindowsUserControl1";
            this.balloonWindowsUserControl1.Size = new Size(586, 588);
            this.balloonWindowsUserControl1.TabIndex = 9;
            this.balloonWindowsUserControl1.yOffset = new decimal(new int[] { 0, 0, 0, 0 });
            // 
            // ucPopup1
            // 
            this.ucPopup1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.ucPopup1.AutoScroll = true;
            this.ucPopup1.BackColor = Color.White;
            this.ucPopup1.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.ucPopup1.Location = new Point(168, 7);
            this.ucPopup1.Name = "ucPopup1";
            this.ucPopup1.Size = new Size(586, 588);
            this.ucPopup1.TabIndex = 9;
            // 
            // TiSettingsForm
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = Color.LightGray;
            this.ClientSize = new Size(760, 632);
            this.Controls.Add(this.tableLayoutPanelButtons);
            this.Controls.Add(this.listMenu);
            this.Controls.Add(this.ucGeneralGroup1);
            this.Controls.Add(this.pnBody);
            this.Controls.Add(this.ucPhoneSetup1);
            this.Controls.Add(this.ucAdvanced1);
            this.Controls.Add(this.ucInfo1);
            this.Controls.Add(this.crmSettingsPanel1);
            this.Controls.Add(this.ucRegistry1);
            this.Controls.Add(this.balloonWindowsUserControl1);
            this.Controls.Add(this.ucPopup1);
            this.Controls.Add(this.labelBorder);
            this.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "TiSettingsForm";
            this.SizeGripStyle = SizeGripStyle.Show;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "T.I.C. Settings";
            this.FormClosing += new FormClosingEventHandler(this.TiSettingsForm_FormClosing);
            this.tableLayoutPanelButtons.ResumeLayout(false);
            this.tableLayoutPanelButtons.PerformLayout();
            this.listMenu.WorkingArea.ResumeLayout(false);
            this.listMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
