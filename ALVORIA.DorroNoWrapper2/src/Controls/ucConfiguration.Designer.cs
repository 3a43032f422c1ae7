using ALVORIA.DorroNoWrapper2.SetupControl;
using ALVORIA.PluginInterfaces.Interfaces;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ALVORIA.DorroNoWrapper2.Controls
{
	public class ucConfiguration : UserControl, IPluginConfiguration
	{
		private ILinePlugin plugin;

		private bool changed;

		private bool enabledChanged;

		private ISetupPlugin setupPlugin;

		private IContainer components;

		private GroupBox grpPlugin;

		private CheckBox chkDefault;

		private CheckBox chkEnabled;

		private Panel pnlLogo;

		private Panel pnlState;

		private GroupBox grpState;

		private Label lblState;

		private GroupBox grpSetup;

		public ucConfiguration(ILinePlugin ilPlugin, string appRegRoot)
		{
			this.plugin = ilPlugin;
			this.InitializeComponent();
			this.chkDefault.CheckedChanged -= this.chkDefault_CheckedChanged;
			this.chkDefault.Checked = ilPlugin.IsDefaultInterface;
			this.chkDefault.CheckedChanged += this.chkDefault_CheckedChanged;
			if (this.chkDefault.Checked)
			{
				this.chkDefault.Enabled = false;
				this.chkEnabled.Enabled = false;
			}
			this.chkEnabled.CheckedChanged -= this.chkEnabled_CheckedChanged;
			this.chkEnabled.Checked = !ilPlugin.Disabled;
			this.chkEnabled.CheckedChanged += this.chkEnabled_CheckedChanged;
			this.lblState.Text = (StringLookup.cq(1579074093) + ilPlugin.CurrentState);
			UserControl userControl = new ucTapiSelector(ilPlugin.PluginLocation, ilPlugin.PluginTypeName, appRegRoot);
			this.setupPlugin = (ISetupPlugin)userControl;
			((ISetupPlugin)userControl).SetMaintainanceMode();
			userControl.Dock = DockStyle.Fill;
			this.grpSetup.Controls.Add(userControl);
		}

		public event PluginUpdateEvent PluginUpdated;

		public event PluginDefaultEvent PluginDefault;

		public event PluginChangedEvent OnConfigurationChanged;

		public event LocalizedStringRequest OnTranslationRequest;

		public void Save()
		{
			this.plugin.Disabled = !this.chkEnabled.Checked;
			this.plugin.IsDefaultInterface = this.chkDefault.Checked;
			if (this.setupPlugin != null)
			{
				this.setupPlugin.StoreSelection(this.setupPlugin.RegistryRoot);
			}
			if (this.PluginUpdated != null)
			{
				this.PluginUpdated(this.plugin);
			}
		}

		public bool Changed
		{
			get
			{
				return this.HasChanges();
			}
		}

		public string PluginName
		{
			get
			{
				return this.plugin.PluginName;
			}
		}

		public bool PluginEnabledChanged
		{
			get
			{
				return this.enabledChanged || this.setupPlugin.PluginEnabledChanged;
			}
		}

		internal bool HasChanges()
		{
			if (this.setupPlugin != null && this.setupPlugin.PluginEnabledChanged)
			{
				return true;
			}
			return this.changed;
		}

		internal void SetChanged(bool value)
		{
			this.changed = value;
			if (this.changed && this.OnConfigurationChanged != null)
			{
				this.OnConfigurationChanged();
			}
		}

		public bool DefaultPlugin
		{
			get
			{
				return this.chkDefault.Checked;
			}
			set
			{
				this.chkDefault.Checked = value;
			}
		}

		public bool PluginEnabled
		{
			get
			{
				return this.chkEnabled.Checked;
			}
			set
			{
				this.chkEnabled.Checked = value;
			}
		}

		public CheckBox DefaultPluginCheckbox
		{
			get
			{
				return this.chkDefault;
			}
		}

		public CheckBox PluginEnabledCheckbox
		{
			get
			{
				return this.chkEnabled;
			}
		}

		private void chkDefault_CheckedChanged(object sender, EventArgs e)
		{
			if (this.chkDefault.Checked && !this.chkEnabled.Checked)
			{
				this.chkDefault.Checked = false;
				this.SetChanged(true);
				return;
			}
			this.SetChanged(true);
			if (((CheckBox)sender).Checked && this.PluginDefault != null)
			{
				this.PluginDefault(this.plugin);
			}
			if (this.chkDefault.Checked)
			{
				this.chkEnabled.Checked = true;
			}
			this.chkEnabled.Enabled = !this.chkDefault.Checked;
		}

		private void chkEnabled_CheckedChanged(object sender, EventArgs e)
		{
			this.SetChanged(true);
			this.enabledChanged = true;
			if (!this.chkEnabled.Checked || this.setupPlugin.IsValid)
			{
				return;
			}
			string text = StringLookup.cq(1579074108);
			if (this.OnTranslationRequest != null)
			{
				text = this.OnTranslationRequest(StringLookup.cq(1579074162), text);
			}
			MessageBox.Show(text, StringLookup.cq(1579074120));
		}

		public bool Validate()
		{
			if (!this.chkEnabled.Checked || this.setupPlugin.IsValid)
			{
				return true;
			}
			string text = StringLookup.cq(1579074108);
			if (this.OnTranslationRequest != null)
			{
				text = this.OnTranslationRequest(StringLookup.cq(1579074162), text);
			}
			MessageBox.Show(text, StringLookup.cq(1579074120));
			return false;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(ucConfiguration));
			this.grpPlugin = new GroupBox();
			this.pnlLogo = new Panel();
			this.chkDefault = new CheckBox();
			this.chkEnabled = new CheckBox();
			this.pnlState = new Panel();
			this.grpState = new GroupBox();
			this.lblState = new Label();
			this.grpSetup = new GroupBox();
			this.grpPlugin.SuspendLayout();
			this.pnlState.SuspendLayout();
			this.grpState.SuspendLayout();
			base.SuspendLayout();
			this.grpPlugin.BackColor = Color.Transparent;
			this.grpPlugin.BackgroundImageLayout = ImageLayout.Zoom;
			this.grpPlugin.Controls.Add(this.pnlLogo);
			this.grpPlugin.Controls.Add(this.chkDefault);
			this.grpPlugin.Controls.Add(this.chkEnabled);
			this.grpPlugin.Dock = DockStyle.Top;
			this.grpPlugin.Location = new Point(8, 8);
			this.grpPlugin.Name = StringLookup.cq(1579074142);
			this.grpPlugin.Size = new Size(508, 100);
			this.grpPlugin.TabIndex = 10;
			this.grpPlugin.TabStop = false;
			this.grpPlugin.Text = StringLookup.cq(1579074221);
			this.pnlLogo.BackgroundImage = (Image)componentResourceManager.GetObject(StringLookup.cq(1579074177));
			this.pnlLogo.BackgroundImageLayout = ImageLayout.Center;
			this.pnlLogo.Dock = DockStyle.Right;
			this.pnlLogo.Location = new Point(411, 16);
			this.pnlLogo.Name = StringLookup.cq(1579074274);
			this.pnlLogo.Size = new Size(94, 81);
			this.pnlLogo.TabIndex = 16;
			this.chkDefault.Location = new Point(20, 56);
			this.chkDefault.Name = StringLookup.cq(1579074287);
			this.chkDefault.Size = new Size(142, 24);
			this.chkDefault.TabIndex = 12;
			this.chkDefault.Text = StringLookup.cq(1579074303);
			this.chkDefault.CheckedChanged += this.chkDefault_CheckedChanged;
			this.chkEnabled.Location = new Point(20, 28);
			this.chkEnabled.Name = StringLookup.cq(1579074249);
			this.chkEnabled.Size = new Size(142, 24);
			this.chkEnabled.TabIndex = 12;
			this.chkEnabled.Text = StringLookup.cq(1579074265);
			this.chkEnabled.CheckedChanged += this.chkEnabled_CheckedChanged;
			this.pnlState.Controls.Add(this.grpState);
			this.pnlState.Dock = DockStyle.Top;
			this.pnlState.Location = new Point(8, 108);
			this.pnlState.Margin = new Padding(3, 5, 3, 5);
			this.pnlState.Name = StringLookup.cq(1579074347);
			this.pnlState.Padding = new Padding(0, 5, 0, 5);
			this.pnlState.Size = new Size(508, 100);
			this.pnlState.TabIndex = 13;
			this.grpState.BackColor = Color.Transparent;
			this.grpState.BackgroundImageLayout = ImageLayout.Zoom;
			this.grpState.Controls.Add(this.lblState);
			this.grpState.Dock = DockStyle.Fill;
			this.grpState.Location = new Point(0, 5);
			this.grpState.Margin = new Padding(3, 5, 3, 5);
			this.grpState.Name = StringLookup.cq(1579074356);
			this.grpState.Size = new Size(508, 90);
			this.grpState.TabIndex = 12;
			this.grpState.TabStop = false;
			this.grpState.Text = StringLookup.cq(1579074315);
			this.lblState.Location = new Point(20, 28);
			this.lblState.Name = StringLookup.cq(1579074329);
			this.lblState.Size = new Size(257, 23);
			this.lblState.TabIndex = 17;
			this.lblState.Text = StringLookup.cq(1579074093);
			this.lblState.TextAlign = ContentAlignment.MiddleLeft;
			this.grpSetup.Dock = DockStyle.Fill;
			this.grpSetup.Location = new Point(8, 208);
			this.grpSetup.Name = StringLookup.cq(1579074408);
			this.grpSetup.Size = new Size(508, 304);
			this.grpSetup.TabIndex = 14;
			this.grpSetup.TabStop = false;
			this.grpSetup.Text = StringLookup.cq(1579074428);
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.BackColor = SystemColors.Control;
			base.Controls.Add(this.grpSetup);
			base.Controls.Add(this.pnlState);
			base.Controls.Add(this.grpPlugin);
			base.Name = StringLookup.cq(1579074392);
			base.Padding = new Padding(8);
			base.Size = new Size(524, 520);
			this.grpPlugin.ResumeLayout(false);
			this.pnlState.ResumeLayout(false);
			this.grpState.ResumeLayout(false);
			base.ResumeLayout(false);
		}
	}
}
