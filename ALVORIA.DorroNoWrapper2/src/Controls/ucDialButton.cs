using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ALVORIA.DorroNoWrapper.Controls;
using ALVORIA.PluginInterfaces.Interfaces;

namespace ALVORIA.DorroNoWrapper2.Controls
{
    public partial class ucDialButton : UserControl
    {
        /// <summary>
        /// This delegate is responsible for alerting the outside
        /// world as to what happened here
        /// </summary>
        /// <param name="usedInterface">The line plugin that we definitely call next</param>
        public delegate void ClickEventHandler (ILinePlugin usedInterface);

        /// <summary>
        /// Implement the event so that the outside caller won't get confused.
        /// </summary>
        public event ClickEventHandler OnClick;

        /// <summary>
        /// Having two changes the look and feel of our dialbar.
        /// </summary>
        /// <remarks>
        /// iconButtonStyle is the same look and feel of buttons everywhere else
        /// in the application.
        ///
        /// The CRMButtonStyle is the original look designed for the SIP display phone.
        /// </remarks>
        public enum eVisualStyle
        {
            crmButtonStyle,
            iconButtonStyle
        }

        private Image pDefaultInterfaceCRM;
        private Image pDefaultInterfaceHover;
        /// <summary>
        /// While true, AddPlugin accepts plugins whose PluginReady is still false.
        /// </summary>
        private bool AllowPartialAddition = true;
        private List<Panel> AvailablePlugins_AlternateContainers = new List<Panel>();

        public ucDialButton()
        {
            InitializeComponent();
            // Keep the designer's background image now, because the icon style sets
            // pnlDefaultInterface.BackgroundImage to null and the CRM style and mouse-leave
            // handlers restore it from this field.
            this.pDefaultInterfaceCRM = this.pnlDefaultInterface.BackgroundImage;
            // The hover image is loaded once from an embedded resource and compared by reference
            // in the mouse handlers.
            System.IO.Stream tHoverStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(StringLookup.cq(1579074482));
            this.pDefaultInterfaceHover = Image.FromStream(tHoverStream);
        }

        List<ILinePlugin> pAvailablePlugins = new List<ILinePlugin>();
        /// <summary>
        /// These are the ILinePlugin instances available to the user.
        /// </summary>
        /// <remarks>
        /// Any call to dial needs to exist in this collection first.
        /// </remarks>
        public List<ILinePlugin> AvailablePlugins
        {
            get
            {
                try
                {
                    if (this.pAvailablePlugins == null)
                    {
                        this.pAvailablePlugins = new List<ILinePlugin>();
                    }
                }
                catch
                {
                }

                return this.pAvailablePlugins;
            }
            set
            {
                this.pAvailablePlugins = value;
            }
        }

        //Sets the standard dialing method
        private ILinePlugin _DefaultPlugin;
        /// <summary>
        /// This is the ILinePlugin instance that the dialbar uses to dial calls, by default.
        /// </summary>
        /// <remarks>You don't actually need to set this value.  If you don't set it, it is kind of randomly
        /// chosen from the items in the AvailablePlugins list.  It is the icon that is on the 
        /// left of the dialbar, and can be overwritten by selecting the items from the dropdown.</remarks>
        public ILinePlugin DefaultPlugin
        {
            get
            {
                return this._DefaultPlugin;
            }
            set
            {
                if (this._DefaultPlugin == value )
                {
                    return;
                }

                this._DefaultPlugin = value;

                Image tImg = null;
                // Only the width is checked. A 16-wide image of any height is used as is, and
                // anything else is scaled to 16x16 for the icon slot.
                if (this._DefaultPlugin == null)
                {
                    tImg = null;
                }
                else if (this._DefaultPlugin.LyncImage.Width != 16 )
                {
                    tImg = this._DefaultPlugin.LyncImage.GetThumbnailImage(16, 16, new System.Drawing.Image.GetThumbnailImageAbort(DummyThumbnailCallback), IntPtr.Zero);
                }
                else
                {
                    tImg = this._DefaultPlugin.LyncImage;
                }

                this.icoCrm.BackgroundImage = tImg;

                RefillComboboxItems();
                this.ForceDraw = true;
                // Assigning DisplayStyle to itself rebuilds the layout only because ForceDraw was
                // set just above; without that flag the setter returns early and the new icon and
                // alternate tiles would not appear.
                this.DisplayStyle = this.DisplayStyle;
            }
        }

        bool _aIForceDraw = false;
        /// <summary>
        /// If you force the draw, this will clear the cache and make the thing redraw it's entire view.
        /// Especially helpful to call after you change plugins.
        /// </summary>
        public bool ForceDraw
        {
            // Reading this property consumes the flag: the first read returns true and resets it,
            // so one forced redraw is honoured by exactly one check in the DisplayStyle setter.
            get
            {
                if (_aIForceDraw)
                {
                    _aIForceDraw = false;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                _aIForceDraw = value;
            }
        }

        private bool DummyThumbnailCallback()
        {
            //This always returns false - we don't abort.
            return false;
        }

        private eVisualStyle _DisplayStyle = eVisualStyle.crmButtonStyle;
        /// <summary>
        /// Sets and gets the visual styling for the dialbar.
        /// </summary>
        /// <remarks>
        /// It can sometimes take a few millisconds to reformat.
        /// </remarks>
        public eVisualStyle DisplayStyle
        {
            get
            {
                return this._DisplayStyle;
            }
            set
            {
                try
                {
                    // ForceDraw is read here, which clears it. Any later read in the same pass
                    // sees false.
                    if (this._DisplayStyle == value && !ForceDraw)
                    {
                        return;
                    }

                    this._DisplayStyle = value;
                    this.SuspendLayout();

                    if (this._DisplayStyle == eVisualStyle.iconButtonStyle)
                    {
                        //#Remove the background image from the big panel...
                        pnlDefaultInterface.BackgroundImage = null;
                        // In icon style the alternate strip is hidden and collapsed; other plugins
                        // are reached through the dropdown instead.
                        pnlAdditionalPlugins.Width = 0;
                        pnlAdditionalPlugins.Visible = false;
                        lblOriginalCrmINterfaceFMT.Visible = false;

                        //Make the default interface panel 26 wide.
                        pnlCrmInterface.Width = 26;
                        pnlDefaultInterface.Width = 26;
                        pnlCrmAdditionalInterfaces.Visible = this.AvailablePlugins.Count > 1;

                        //#refresh the icon button - that is to say, make it the width of 16
                        RefreshIconButton(this.AvailablePlugins.Count > 1);
                        //#If we have more than one plugin, we need to resize
                        //#If we just have one, we shouldn't bother
                        if (this._aIDialBarIncludesMore())
                        {
                            // 26 for the default icon plus room for the dropdown arrow.
                            this.Width = 43;
                        }
                        else
                        {
                            this.Width = 26;
                        }

                        //Ignore the weird flat style combo when in iconButtonStyle
                        //Otherwise, the box appears as if the mouse hovers over it ALL THE TIME.
                        pnlCrmAdditionalInterfaces.FlatStyle = FlatStyle.Popup;
                    }
                    else if (this._DisplayStyle == eVisualStyle.crmButtonStyle)
                    {
                        //#refresh the button
                        RefreshIconButton(false);

                        pnlDefaultInterface.BackgroundImage = this.pDefaultInterfaceCRM;

                        lblOriginalCrmINterfaceFMT.Visible = true;
                        pnlAdditionalPlugins.Visible = true;

                        pnlCrmInterface.Width = 32;
                        pnlDefaultInterface.Width = 86;

                        this.Width = 86;
                        pnlCrmAdditionalInterfaces.Visible = false;

                        // The strip is emptied and its width reset to 0 before being rebuilt, so
                        // widths are not added twice on repeated redraws.
                        pnlAdditionalPlugins.Controls.Clear();
                        pnlAdditionalPlugins.Width = 0;
                        pnlAdditionalPlugins.BackgroundImage = pnlDefaultInterface.BackgroundImage;
                        pnlAdditionalPlugins.BackgroundImageLayout = pnlDefaultInterface.BackgroundImageLayout;

                        // Without a default plugin no separator or tiles are added, and the
                        // control stays 86 wide.
                        if (this._DefaultPlugin != null)
                        {
                            // A 1-pixel separator sits between the default button and the
                            // alternate tiles.
                            Panel tSeparator = new Panel();
                            tSeparator.Dock = DockStyle.Left;
                            tSeparator.BackColor = Color.FromArgb(255, 64, 119, 188);
                            tSeparator.Width = 1;
                            tSeparator.Visible = true;
                            pnlAdditionalPlugins.Controls.Add(tSeparator);
                            pnlAdditionalPlugins.Width += 1;

                            foreach (Panel tP in this.AvailablePlugins_AlternateContainers)
                            {
                                pnlAdditionalPlugins.Width += tP.Width;
                                // The control grows with the strip. For example, with two
                                // alternates the control is 86 + 22 + 22 + 1 = 131 wide and the
                                // strip 1 + 44 = 45.
                                this.Width += tP.Width;
                                pnlAdditionalPlugins.Controls.Add(tP);
                                tP.Visible = true;
                                tP.BackColor = Color.Transparent;
                            }

                            // Accounts for the 1-pixel separator added above.
                            this.Width += 1;
                        }

                        this.pnlCrmAdditionalInterfaces.FlatStyle = FlatStyle.Popup;
                    }

                    // Layout was suspended above so the many width and dock changes are applied in
                    // one pass.
                    this.ResumeLayout(true);
                    this.Refresh();


                }
                catch
                {
                }

            }
        }

        /// <summary>
        /// Sets the text on the right side of the dial bar when it's in CRM Interface mode
        /// </summary>
        /// <remarks>This has no effect when it's not in the CRM Interface mode.</remarks>
        public string Label
        {
            get
            {
                return lblOriginalCrmINterfaceFMT.Text;
            }
            set
            {
                lblOriginalCrmINterfaceFMT.Text = value;
            }
        }

        /// <summary>
        /// Adds a new plugin to the dialbar
        /// </summary>
        public void AddPlugin(ILinePlugin item)
        {
            bool AllReadyExists = false;
            foreach (ILinePlugin tPlugin in this.AvailablePlugins)
            {
                // Plugins count as duplicates by PluginName, not by reference, so a second
                // instance with the same name is silently ignored.
                AllReadyExists = (tPlugin.PluginName == item.PluginName);

                if (AllReadyExists)
                {
                    break;
                }
            }

            if (!AllReadyExists)
            {
                // A plugin is added only when it is ready or partial addition is allowed;
                // otherwise the call does nothing.
                if (item.PluginReady || this.AllowPartialAddition == true)
                {
                    this.AvailablePlugins.Add(item);
                    RefillComboboxItems();
                    this.ForceDraw = true;
                    // Self-assignment after setting ForceDraw re-runs the layout so the new
                    // plugin's tile or dropdown entry is shown.
                    this.DisplayStyle = this.DisplayStyle;
                }
            }
        }

        private bool _aIDialBarIncludesMore()
        {
            return this.pShowCrmAdditionalInterfaces;
        }

        private bool pShowCrmAdditionalInterfaces = false;
        /// <summary>
        /// Switches between the two docking arrangements: default panel and hidden strip on the
        /// left with the dropdown shown, or default panel filling the control with the strip docked
        /// right and the dropdown hidden.
        /// </summary>
        private void RefreshIconButton(bool ShowCrmAdditionalInterfaces)
        {
            try
            {
                // Returning early when the state is unchanged avoids a needless suspend, relayout
                // and repaint.
                if (this.pShowCrmAdditionalInterfaces == ShowCrmAdditionalInterfaces)
                {
                    return;
                }

                this.pShowCrmAdditionalInterfaces = ShowCrmAdditionalInterfaces;
                this.SuspendLayout();

                if (ShowCrmAdditionalInterfaces)
                {
                    this.pnlDefaultInterface.Dock = DockStyle.Left;
                    this.pnlAdditionalPlugins.Dock = DockStyle.Left;
                    this.pnlAdditionalPlugins.Visible = false;
                    this.pnlDefaultInterface.Width = 26;

                    pnlCrmAdditionalInterfaces.Visible = ShowCrmAdditionalInterfaces;
                    pnlCrmAdditionalInterfaces.FlatStyle = FlatStyle.Popup;
                }
                else
                {
                    pnlCrmAdditionalInterfaces.Visible = ShowCrmAdditionalInterfaces;
                    pnlCrmAdditionalInterfaces.FlatStyle = FlatStyle.Popup;

                    this.pnlDefaultInterface.Dock = DockStyle.Fill;
                    this.pnlAdditionalPlugins.Dock = DockStyle.Right;
                    this.pnlAdditionalPlugins.Visible = true;
                }

                this.ResumeLayout(true);
                this.Refresh();
            }
            catch
            {
            }
        }

        private void RefillComboboxItems()
        {
            this.pnlCrmAdditionalInterfaces.Items.Clear();

            // The tile panels are rebuilt from scratch each time; the DisplayStyle setter then
            // moves them into pnlAdditionalPlugins.
            this.AvailablePlugins_AlternateContainers.Clear();

            try
            {
                foreach (ILinePlugin tInt in this.AvailablePlugins)
                {
                    // The default plugin is excluded by name so it is not offered twice. With no
                    // default, every available plugin gets an entry and a tile.
                    if (this.DefaultPlugin == null || tInt.PluginName != this.DefaultPlugin.PluginName)
                    {
                        this.pnlCrmAdditionalInterfaces.Items.Add(new cboItem(tInt.PluginActionName, tInt));
                        Image tLittleImage = null;
                        if (tInt.LyncImage.Width != 16 )
                        {
                            tLittleImage = tInt.LyncImage.GetThumbnailImage(16, 16, new System.Drawing.Image.GetThumbnailImageAbort(DummyThumbnailCallback), IntPtr.Zero);
                        }
                        else
                        {
                            tLittleImage = tInt.LyncImage;
                        }

                        Panel mnuCrmImage = new Panel();
                        // Each tile copies the big panel's current background, so in icon style,
                        // where that background is null, tiles start without the button image.
                        mnuCrmImage.BackgroundImage = this.pnlDefaultInterface.BackgroundImage;
                        mnuCrmImage.BackgroundImageLayout = ImageLayout.Stretch;
                        mnuCrmImage.Dock = DockStyle.Left;
                        // Tiles are 22 wide; the CRM layout adds this width to both the strip and
                        // the control.
                        mnuCrmImage.Width = 22;
                        mnuCrmImage.BackColor = Color.Transparent;
                        Panel optCrmImage = new Panel();
                        optCrmImage.Dock = DockStyle.Fill;
                        mnuCrmImage.Controls.Add(optCrmImage);
                        optCrmImage.BackColor = Color.Transparent;
                        optCrmImage.BackgroundImageLayout = ImageLayout.Center;
                        optCrmImage.BackgroundImage = tLittleImage;
                        optCrmImage.Visible = true;
                        optCrmImage.MouseMove += optCrmImage_MouseMove;
                        optCrmImage.MouseLeave += optCrmImage_MouseLeave;
                        // The Tag carries the plugin so optCrmImage_Click can report which one was
                        // clicked.
                        optCrmImage.Tag = tInt;
                        optCrmImage.Click += optCrmImage_Click;
                        this.AvailablePlugins_AlternateContainers.Add(mnuCrmImage);
                    }
                }

                // In icon style the dropdown appears only when there is more than one plugin; the
                // CRM style never shows it.
                if (this.DisplayStyle == eVisualStyle.iconButtonStyle)
                {
                    this.RefreshIconButton(this.AvailablePlugins.Count > 1);
                }
                else
                {
                    this.RefreshIconButton(false);
                }
            }
            catch
            {
            }

        }

        private void optCrmImage_Click(object sender, EventArgs e)
        {
            if (this.OnClick != null)
            {
                // The sender is the inner tile panel whose Tag was set to its plugin.
                this.OnClick((ILinePlugin)(sender as Panel).Tag);
            }
        }

        private void pnlDefaultInterface_Click(object sender, EventArgs e)
        {
            if (this.OnClick != null)
            {
                // Clicks on the control itself also dial with the default plugin, which may be
                // null if none was set.
                this.OnClick(this._DefaultPlugin);
            }
        }

        private void cboCrmAdditionalInterfaces_SelectedIndexChanged(object sender, EventArgs e)
        { //*Handles cboCrmAdditionalInterfaces.SelectedIndexChanged
            if (pnlCrmAdditionalInterfaces.SelectedItem != null && this.OnClick != null)
            {
                // A dropdown choice is reported to the host directly; it does not change
                // DefaultPlugin.
                this.OnClick((ILinePlugin)((cboItem)this.pnlCrmAdditionalInterfaces.SelectedItem).DataValue);
            }
        }

        private void pnlCrmAdditionalInterfaces_Click(object sender, EventArgs e)
        {
            // Wired to the icon panel's click, so clicking the icon dials with the default plugin.
            if (this.OnClick != null)
            {
                this.OnClick(this._DefaultPlugin);
            }
        }

        private void lblOriginalCrmINterfaceFMT_Click(object sender, EventArgs e)
        {
            if (this.OnClick != null)
            {
                this.OnClick(this._DefaultPlugin);
            }
        }



        private void optCrmImage_MouseMove(object sender, MouseEventArgs e)
        {
            // The parent is the 22-wide tile panel; the check avoids reassigning the image, and
            // repainting, on every mouse move.
            if (((Panel)sender).Parent.BackgroundImage == this.pDefaultInterfaceHover)
            {
                return;
            }

            ((Panel)sender).Parent.BackgroundImage = this.pDefaultInterfaceHover;
        }

        private void optCrmImage_MouseLeave(object sender, EventArgs e)
        {
            // Only a tile currently showing the hover image is reset, back to the CRM image.
            if (((Panel)sender).Parent.BackgroundImage == this.pDefaultInterfaceHover)
            {
                ((Panel)sender).Parent.BackgroundImage = this.pDefaultInterfaceCRM;
            }
        }


        private void ucClickToDialCrm_MouseMove(object sender, MouseEventArgs e)
        {
            // Avoids reassigning the same image on every mouse move over the label or icon.
            if (pnlDefaultInterface.BackgroundImage == this.pDefaultInterfaceHover)
            {
                return;
            }

            pnlDefaultInterface.BackgroundImage = this.pDefaultInterfaceHover;
        }

        private void ucClickToDialCrm_MouseLeave(object sender, EventArgs e)
        {
            if (pnlDefaultInterface.BackgroundImage == this.pDefaultInterfaceHover)
            {
                // The image to restore depends on the style: the CRM image, or no image in icon
                // style, where the panel has none.
                if (this.DisplayStyle == eVisualStyle.crmButtonStyle)
                {
                    pnlDefaultInterface.BackgroundImage = this.pDefaultInterfaceCRM;
                }
                else
                {
                    pnlDefaultInterface.BackgroundImage = null; ;
                    pnlDefaultInterface.BackColor = System.Drawing.Color.Transparent;
                }
            }
        }
    }
}
