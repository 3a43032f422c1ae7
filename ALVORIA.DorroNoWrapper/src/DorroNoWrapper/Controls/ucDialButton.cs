/*
 * A compact WinForms button that launches one of several ILinePlugin instances and reports the
 * choice through OnClick. Plugins arrive through AddPlugin, which drops duplicates by PluginName.
 * RefreshControl then builds a 22-pixel icon panel and a combo entry for each plugin other than
 * the default, and reapplying DisplayStyle lays these out. In crmButtonStyle the control shows a
 * labelled main button plus the icon strip, while iconButtonStyle collapses to a 26-pixel icon
 * with a small drop-down when more than one plugin is held. Changing DefaultPlugin or adding a
 * plugin sets ForceDraw before reassigning the current style, because the style setter otherwise
 * ignores an unchanged value.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using ALVORIA.PluginInterfaces.Interfaces;

namespace ALVORIA.DorroNoWrapper.Controls
{
    public partial class ucDialButton : UserControl
    {
        #region " Events "

        /// <summary>
        /// Handlers receive the plugin that was picked; clicks on the label, the default icon or
        /// the control itself pass DefaultPlugin, which is null until one is set.
        /// </summary>
        public delegate void ClickEventHandler(ILinePlugin usedInterface);

        public event ClickEventHandler OnClick;

        #endregion

        #region " Constructors "

        public ucDialButton()
        {
            InitializeComponent();

            // Keeps the designer's panel2 image so crmButtonStyle and the hover-leave handlers can
            // restore it after it has been swapped or cleared.
            m_DefaultBackgroundImage = panel2.BackgroundImage;

            // The hover image is looked up as a manifest resource by its full name, so the string
            // must match the embedded resource name exactly.
            var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("DorroNoWrapper.Resources.MouseOverPanelBackground.png");
            m_hoverBackgroundImage = Image.FromStream(stream);

        }

        #endregion

        #region " Properties "

        private List<ILinePlugin> _availableInterfaces = new List<ILinePlugin>();

        public List<ILinePlugin> AvailablePlugins
        {
            get
            {
                try
                {
                    // The setter accepts null, so the getter recreates an empty list to let
                    // callers use Count and Add without checks.
                    if (_availableInterfaces == null)
                    {
                        _availableInterfaces = new List<ILinePlugin>();
                    }
                }
                catch
                {
                }
                return _availableInterfaces;
            }
            set
            {
                _availableInterfaces = value;
            }
        }

        public ILinePlugin DefaultPlugin
        {
            get
            {
                return m_defaultPlugin;
            }
            set
            {
                // Interfaces cannot overload ==, so this is a reference check: assigning the same
                // plugin instance again skips the rebuild and redraw.
                if (m_defaultPlugin == value)
                {
                    return;
                }
                m_defaultPlugin = value;
                Image defaultImage = null;
                // Thumbnails are taken whenever the width is not 16 pixels, so a 32x16 image is
                // squashed to 16x16 while any 16-pixel-wide image is used as is, whatever its
                // height. A null default plugin clears the icon; a null image throws here.
                if (m_defaultPlugin == null)
                {
                    defaultImage = null;
                }
                else if (m_defaultPlugin.LyncImage.Width != 16)
                {
                    defaultImage = m_defaultPlugin.LyncImage.GetThumbnailImage(16, 16, ThumbnailCallback, IntPtr.Zero);
                }
                else
                {
                    defaultImage = m_defaultPlugin.LyncImage;
                }
                btn_default.BackgroundImage = defaultImage;
                // RefreshControl runs first so the icon strip and combo leave out the new default.
                // ForceDraw then makes the style setter redraw even though the style is unchanged.
                RefreshControl();
                ForceDraw = true;
                DisplayStyle = m_DisplayStyle;
            }
        }

        private ILinePlugin m_defaultPlugin = null;
        private eVisualStyle m_DisplayStyle;
        private Image m_DefaultBackgroundImage;
        private Image m_hoverBackgroundImage;
        private bool m_forceDraw;
        /// <summary>
        /// Forces the next display style assignment to redraw; reading it resets the flag
        /// </summary>
        public bool ForceDraw
        {
            get
            {
                // Read-once flag: the getter returns the stored value and clears it, so one
                // assignment of true permits exactly one forced redraw.
                bool temp = m_forceDraw;
                m_forceDraw = false;
                return temp;
            }
            set
            {
                m_forceDraw = value;
            }
        }

        /// <summary>
        /// Passed as the abort delegate that GetThumbnailImage requires; returning false never asks
        /// for an abort.
        /// </summary>
        private bool ThumbnailCallback()
        {
            return false;
        }

        public enum eVisualStyle
        {
            crmButtonStyle,
            iconButtonStyle
        }

        public eVisualStyle DisplayStyle
        {
            get
            {
                return m_DisplayStyle;
            }
            set
            {
                try
                {
                    // Two things could cause a change... the available plugins & the size of the control
                    if (m_DisplayStyle == value && (!ForceDraw))
                    {
                        return;
                    }

                    m_DisplayStyle = value;

                    this.SuspendLayout();

                    if (m_DisplayStyle == eVisualStyle.iconButtonStyle)
                    {
                        // Check to see if the combobox should be shown
                        this.panel2.BackgroundImage = null;
                        this.pnl_plugins.Width = 0;
                        this.pnl_plugins.Visible = false;
                        this.lbl_button.Visible = false;
                        this.panel3.Width = 26;
                        this.panel2.Width = 26;
                        // The count includes the default plugin, while the combo lists only the
                        // others. With a default and one more plugin the count is 2, so the
                        // drop-down shows and holds one entry.
                        this.ddl_Dial.Visible = AvailablePlugins.Count > 1;

                        ShowDropDown(AvailablePlugins.Count > 1);

                        // ShowDropDown has just docked panel2 left at 26 pixels, so a width of 43
                        // leaves 17 pixels for the fill-docked combo.
                        if (ShowingList)
                        {
                            // Make the control wider
                            this.Width = 43;
                        }
                        else
                        {
                            this.Width = 26;
                        }

                        ddl_Dial.FlatStyle = FlatStyle.Popup;
                    }
                    else if (m_DisplayStyle == eVisualStyle.crmButtonStyle)
                    {
                        // Hiding the drop-down first re-docks pnl_plugins to the right and panel2
                        // to fill, which the strip built below relies on.
                        ShowDropDown(false);
                        this.panel2.BackgroundImage = m_DefaultBackgroundImage;
                        this.pnl_plugins.Visible = true;
                        this.lbl_button.Visible = true;
                        this.panel3.Width = 32;
                        this.panel2.Width = 86;
                        this.Width = 86;
                        ddl_Dial.Visible = false;

                        // Clear detaches the previous icon panels. The containers in Buttons are
                        // then re-added, so a redraw without a RefreshControl call reuses the same
                        // panels.
                        this.pnl_plugins.Controls.Clear();
                        this.pnl_plugins.Width = 0;
                        this.pnl_plugins.BackgroundImage = this.panel2.BackgroundImage;
                        this.pnl_plugins.BackgroundImageLayout = this.panel2.BackgroundImageLayout;

                        // Icons are laid out only when a default plugin is set; with none, the
                        // control stays 86 pixels wide even if plugins exist.
                        if (m_defaultPlugin != null)
                        {
                            Panel seperator = new Panel();
                            seperator.Dock = DockStyle.Left;
                            seperator.BackColor = System.Drawing.Color.FromArgb(255, 64, 119, 188);
                            seperator.Width = 1;
                            seperator.Visible = true;
                            pnl_plugins.Controls.Add(seperator);
                            pnl_plugins.Width += 1;

                            // Each container is 22 pixels wide. With two non-default plugins the
                            // strip is 1 + 44 = 45 pixels and the control is 86 + 44 + 1 = 131;
                            // the final +1 covers the separator.
                            foreach (Panel btn in Buttons)
                            {
                                this.pnl_plugins.Width += btn.Width;
                                this.Width += btn.Width;
                                pnl_plugins.Controls.Add(btn);
                                btn.Visible = true;
                                btn.BackColor = System.Drawing.Color.Transparent;
                            }
                            this.Width += 1;
                        }

                        ddl_Dial.FlatStyle = FlatStyle.Popup;
                    }

                    // ResumeLayout(true) lays out the docked children once, after all widths are
                    // set, and Refresh repaints at once.
                    this.ResumeLayout(true);
                    this.Refresh();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The text is visible only in crmButtonStyle, since iconButtonStyle hides lbl_button.
        /// </summary>
        public string Label
        {
            get
            {
                return lbl_button.Text;
            }
            set
            {
                lbl_button.Text = value;
            }
        }

        #endregion

        #region " Methods "

        public void AddPlugin(ILinePlugin item)
        {
            // Check to see if the plugin already exists
            var found = false;

            // Plugins are matched by PluginName only, so a second instance with the same name is
            // ignored.
            foreach (var availablePlugin in AvailablePlugins)
            {
                found = availablePlugin.PluginName == item.PluginName;
                if (found)
                {
                    break;
                }
            }

            if (!(found))
            {
                // With m_ignorePluginAvailability at its initial true, a plugin is added whether
                // or not PluginReady is set.
                if (item.PluginReady || m_ignorePluginAvailability)
                {
                    AvailablePlugins.Add(item);
                    // Add an image next to the button
                    RefreshControl();
                    ForceDraw = true;
                    // Reassigning the current style with ForceDraw set rebuilds the layout so the
                    // new icon or combo entry appears.
                    DisplayStyle = DisplayStyle;
                }
            }
        }

        /// <summary>
        /// Starts false, matching the designer's hidden combo and fill-docked panel2, so the first
        /// ShowDropDown(false) changes nothing.
        /// </summary>
        private bool m_ShowingList;

        private bool ShowingList
        {
            get
            {
                return m_ShowingList;
            }
        }

        private void ShowDropDown(bool show)
        {
            try
            {
                // Returning on an unchanged state stops repeated calls from RefreshControl and the
                // style setter from re-docking and repainting.
                if (m_ShowingList == show)
                {
                    return;
                }

                m_ShowingList = show;

                this.SuspendLayout();

                if (m_ShowingList)
                {
                    // Docking panel2 left at 26 pixels leaves the remaining width to ddl_Dial,
                    // which is docked Fill. The strip is hidden because this mode lists the extra
                    // plugins in the combo instead.
                    this.panel2.Dock = DockStyle.Left;
                    this.pnl_plugins.Dock = DockStyle.Left;
                    this.pnl_plugins.Visible = false;
                    this.panel2.Width = 26;
                    ddl_Dial.Visible = show;
                    ddl_Dial.FlatStyle = FlatStyle.Popup;
                }
                else
                {
                    ddl_Dial.Visible = show;
                    ddl_Dial.FlatStyle = FlatStyle.Popup;
                    this.panel2.Dock = DockStyle.Fill;
                    // pnl_plugins goes back to the right edge beside the fill-docked panel2; the
                    // width set by the style setter decides whether anything shows.
                    this.pnl_plugins.Dock = DockStyle.Right;
                    this.pnl_plugins.Visible = true;
                }

                this.ResumeLayout(true);
                this.Refresh();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Holds one 22-pixel container per non-default plugin. RefreshControl fills it, and
        /// crmButtonStyle moves the containers into pnl_plugins.
        /// </summary>
        private List<Panel> Buttons = new List<Panel>();

        /// <summary>
        /// Refresh is a best attempt to ensure the control immediately shows
        /// </summary>
        /// <remarks></remarks>
        private void RefreshControl()
        {
            // The combo and button list are rebuilt from scratch on every call, so they mirror
            // AvailablePlugins minus the default.
            ddl_Dial.Items.Clear();
            this.Buttons.Clear();
            try
            {
                foreach (var item in AvailablePlugins)
                {
                    // Skip the default plugin as it will not re-direct
                    if (!(m_defaultPlugin == null))
                    {
                        // The default is skipped by name, not by instance; its icon already sits
                        // on btn_default, whose clicks go through the default handlers.
                        if (item.PluginName == m_defaultPlugin.PluginName)
                        {
                            continue;
                        }
                    }

                    // Add to the buttons
                    ddl_Dial.Items.Add(new cboItem(item.PluginActionName, item));

                    // The container copies panel2's current background, which is null while
                    // iconButtonStyle is active. The hover handlers swap this container's image.
                    var container = new Panel();
                    container.BackgroundImage = panel2.BackgroundImage;
                    container.BackgroundImageLayout = ImageLayout.Stretch;
                    container.Dock = DockStyle.Left;
                    container.Width = 22;
                    container.BackColor = Color.Transparent;

                    // Add the button
                    var button = new Panel();
                    button.Dock = DockStyle.Fill;
                    container.Controls.Add(button);

                    button.BackColor = System.Drawing.Color.Transparent;

                    Image pluginImage = null;
                    // Same rule as the default icon: an image that is not 16 pixels wide becomes a
                    // 16x16 thumbnail.
                    if (item.LyncImage.Width != 16)
                    {
                        pluginImage = item.LyncImage.GetThumbnailImage(16, 16, ThumbnailCallback, IntPtr.Zero);
                    }
                    else
                    {
                        pluginImage = item.LyncImage;
                    }

                    button.BackgroundImageLayout = ImageLayout.Center;
                    button.BackgroundImage = pluginImage;
                    button.Visible = true;

                    button.MouseMove += pnl_plugins_MouseMove;
                    button.MouseLeave += pnl_plugins_MouseLeave;
                    // The plugin is kept in Tag so the shared click handler can tell which icon
                    // was pressed.
                    button.Tag = item;
                    button.Click += pnl_plugins_SelectedIndexChanged;

                    Buttons.Add(container);
                }

                // The plugin count may have changed, so the drop-down is re-evaluated;
                // crmButtonStyle never shows it.
                if (this.DisplayStyle == eVisualStyle.iconButtonStyle)
                {
                    ShowDropDown(this.AvailablePlugins.Count > 1);
                }
                else
                {
                    ShowDropDown(false);
                }
            }
            catch
            {

            }
        }

        #endregion

        #region " Event Handlers "

        /// <summary>
        /// Despite its name, this handles clicks on the icon panels; sender is the inner panel
        /// whose Tag holds the plugin.
        /// </summary>
        private void pnl_plugins_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.OnClick != null)
            {
                this.OnClick.Invoke((ILinePlugin)((Panel)sender).Tag);
            }
        }

        private void btn_default_Click(object sender, EventArgs e)
        {
            if (this.OnClick != null)
            {
                this.OnClick.Invoke(m_defaultPlugin);
            }
        }

        private void ddl_Dial_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedItem is null when nothing is selected, for example after RefreshControl
            // clears the items, so no event is raised then.
            if (ddl_Dial.SelectedItem != null && this.OnClick != null)
            {
                // Each entry is a cboItem built in RefreshControl with the plugin as its
                // DataValue.
                this.OnClick.Invoke((ILinePlugin)((cboItem)ddl_Dial.SelectedItem).DataValue);
            }
        }

        private void lbl_button_Click(object sender, EventArgs e)
        {
            if (this.OnClick != null)
            {
                this.OnClick.Invoke(m_defaultPlugin);
            }
        }

        /// <summary>
        /// Wired to the UserControl's own Click rather than panel3's; like the label and default
        /// icon, it passes the default plugin.
        /// </summary>
        private void panel3_Click(object sender, EventArgs e)
        {
            if (this.OnClick != null)
            {
                this.OnClick.Invoke(m_defaultPlugin);
            }
        }

        private void pnl_plugins_MouseMove(object sender, MouseEventArgs e)
        {
            // Check that the panel does not have the mouse over image
            if (((Panel)sender).Parent.BackgroundImage == m_hoverBackgroundImage)
            {
                return;
            }
            // Change the background of the panel to show the mouse over image
            ((Panel)sender).Parent.BackgroundImage = m_hoverBackgroundImage;
        }

        private void pnl_plugins_MouseLeave(object sender, EventArgs e)
        {
            // If the item does not have the mouse over image it has already been reset
            if (((Panel)sender).Parent.BackgroundImage != m_hoverBackgroundImage)
            {
                return;
            }
            // Reset the back ground image
            ((Panel)sender).Parent.BackgroundImage = m_DefaultBackgroundImage;
        }

        private void panel3_MouseMove(object sender, MouseEventArgs e)
        {
            // Change the background of the panel to show the mouse over image
            if (panel2.BackgroundImage == m_hoverBackgroundImage)
            {
                return;
            }

            panel2.BackgroundImage = m_hoverBackgroundImage;
        }

        private void panel3_MouseLeave(object sender, EventArgs e)
        {
            // If the item does not have the mouse over image it has already been reset
            if (panel2.BackgroundImage == m_hoverBackgroundImage)
            {
                // The image to restore depends on the style: crmButtonStyle gets the stored
                // default, while iconButtonStyle has no background, so it is cleared and made
                // transparent.
                if (DisplayStyle == eVisualStyle.crmButtonStyle)
                {
                    panel2.BackgroundImage = m_DefaultBackgroundImage;
                }
                else
                {
                    panel2.BackgroundImage = null;
                    panel2.BackColor = Color.Transparent;
                }
            }
        }

        /// <summary>
        /// Read by AddPlugin to decide whether plugins that report not ready are still accepted.
        /// </summary>
        bool m_ignorePluginAvailability = true;
        #endregion
    }
}
