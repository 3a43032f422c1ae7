/*
 * Shows and edits the settings of one line plugin: the constructor loads the plugin's default and
 * disabled flags into two checkboxes and embeds a ucTapiSelector sub-control below them. The
 * checkbox handlers mark the panel as changed, raise OnConfigurationChanged and PluginDefault, and
 * keep the rule that the default plugin is also enabled. Save writes both flags back to the
 * plugin, has the selector store its own selection, and then raises PluginUpdated. Validate, and
 * turning the plugin on, warn when the selector reports an invalid device. A hidden button, shown
 * by double-clicking the logo or status label, opens a simulation dialog on its own thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using ALVORIA.PluginInterfaces.Interfaces;

namespace ALVORIA.DorroNoWrapper.Controls
{
	/// <summary>
	///		Summary description for ucConfiguration.
	/// </summary>
	public class ucConfiguration : System.Windows.Forms.UserControl, IPluginConfiguration
	{
		private ILinePlugin m_pCommPlugin;
		/// <summary>
		/// Dirty flag set through SetChanged; read by IsChanged together with the selector's own
		/// change flag.
		/// </summary>
		private bool m_bChanged;
		/// <summary>
		/// Set once the enable checkbox is toggled by anything after construction;
		/// PluginEnabledChanged reports it.
		/// </summary>
		private bool m_bPluginEnabledChanged;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// The embedded selector seen through ISetupPlugin; it is only assigned near the end of the
		/// constructor.
		/// </summary>
		private ISetupPlugin m_iTapiSelector;
		private PluginUpdateEvent PluginUpdateHandlers;
		private PluginDefaultEvent PluginDefaultHandlers;
		private PluginChangedEvent PluginChangedHandlers;
		private LocalizedStringRequest TranslationHandlers;
		private System.Windows.Forms.GroupBox gbPlugins;
		private System.Windows.Forms.CheckBox cbDefPlugin;
		private System.Windows.Forms.CheckBox cbPluginEnable;
		private Panel pCompanyImage;
		private Panel panel1;
		private GroupBox groupBox2;
		private Label lblStatus;
		private GroupBox gbTapiSelector;
    private System.Windows.Forms.Button button1;

		#region Constructor / Destructor

		#region Constructor methods

		public ucConfiguration(ILinePlugin ilPlugin, string appRegRoot)
		{	
			m_pCommPlugin = ilPlugin;
			InitializeComponent();
			// The handler is detached so that loading the stored value does not call
			// SetChanged(true) or raise PluginDefault as if the user had clicked.
			cbDefPlugin.CheckedChanged -= new EventHandler(configChanged);
			cbDefPlugin.Checked = ilPlugin.IsDefaultInterface;
			cbDefPlugin.CheckedChanged += new EventHandler(configChanged);

			// A plugin that is already the default is locked here: it can neither lose the default
			// role nor be disabled from this panel.
			if(cbDefPlugin.Checked)
			{
				cbDefPlugin.Enabled = false;
				cbPluginEnable.Enabled = false;
			}

			// Detaching matters here: the enable handler reads m_iTapiSelector.IsValid, and that
			// field is still null at this point.
			cbPluginEnable.CheckedChanged -= new EventHandler(cbPluginEnable_CheckedChanged);
			cbPluginEnable.Checked = (!ilPlugin.Disabled);
			cbPluginEnable.CheckedChanged += new EventHandler(cbPluginEnable_CheckedChanged);
			lblStatus.Text = "None" + ilPlugin.CurrentState;
    	//Add TAPI Sub-Control
    	System.Windows.Forms.UserControl sub = new ALVORIA.DorroNoWrapper.SetupControl.ucTapiSelector(ilPlugin.PluginLocation, ilPlugin.PluginTypeName, appRegRoot);
    	// Kept as an interface so that Save, Validate and the change checks can reach the selector
    	// later.
    	m_iTapiSelector = (ISetupPlugin) sub;
			(sub as ISetupPlugin).SetMaintainanceMode();
			sub.Dock = DockStyle.Fill;
			gbTapiSelector.Controls.Add(sub);
		}
		#endregion Constructor methods

		#region Delegate and Event methods
		/// <summary>
		/// Each accessor reads the current delegate list, builds a combined copy, and swaps it in
		/// only if the field still holds what was read. If another thread changed it in between,
		/// the loop retries with the newer list, so concurrent subscriptions are not lost.
		/// </summary>
		public event PluginUpdateEvent PluginUpdated
		{
			add
			{
				PluginUpdateEvent current = PluginUpdateHandlers;
				PluginUpdateEvent handlers;

				do
				{
					handlers = current;
					PluginUpdateEvent newValue = (PluginUpdateEvent)Delegate.Combine(handlers, value);
					current = Interlocked.CompareExchange(ref PluginUpdateHandlers, newValue, handlers);
				}
				while(current != handlers);
			}
			remove
			{
				PluginUpdateEvent current = PluginUpdateHandlers;
				PluginUpdateEvent handlers;

				do
				{
					handlers = current;
					PluginUpdateEvent newValue  = (PluginUpdateEvent)Delegate.Remove(handlers, value);
					current = Interlocked.CompareExchange(ref PluginUpdateHandlers, newValue, handlers);
				}
				while( current != handlers );
			}
		}
		
		/// <summary>
		/// Same compare-exchange loop as PluginUpdated, applied to the PluginDefault handlers.
		/// </summary>
		public event PluginDefaultEvent PluginDefault
		{
			add
			{
				PluginDefaultEvent current = PluginDefaultHandlers;
				PluginDefaultEvent handlers;

				do
				{
					handlers = current;
					PluginDefaultEvent newValue = (PluginDefaultEvent)Delegate.Combine(handlers, value);
					current = Interlocked.CompareExchange(ref PluginDefaultHandlers, newValue, handlers);
				}
				while(current != handlers);
			}
			remove
			{
				PluginDefaultEvent current = PluginDefaultHandlers;
				PluginDefaultEvent handlers;

				do
				{
					handlers = current;
					PluginDefaultEvent newValue  = (PluginDefaultEvent)Delegate.Remove(handlers, value);
					current = Interlocked.CompareExchange(ref PluginDefaultHandlers, newValue, handlers);
				}
				while( current != handlers );
			}
		}
		public event PluginChangedEvent OnConfigurationChanged
		{
			add
			{
				PluginChangedEvent current = PluginChangedHandlers;
				PluginChangedEvent handlers;

				do
				{
					handlers = current;
					PluginChangedEvent newValue = (PluginChangedEvent)Delegate.Combine(handlers, value);
					current = Interlocked.CompareExchange(ref PluginChangedHandlers, newValue, handlers);
				}
				while(current != handlers);
			}
			remove
			{
				PluginChangedEvent current = PluginChangedHandlers;
				PluginChangedEvent handlers;

				do
				{
					handlers = current;
					PluginChangedEvent newValue  = (PluginChangedEvent)Delegate.Remove(handlers, value);
					current = Interlocked.CompareExchange(ref PluginChangedHandlers, newValue, handlers);
				}
				while( current != handlers );
			}
		}
		public event LocalizedStringRequest OnTranslationRequest
		{
			add
			{
				LocalizedStringRequest current = TranslationHandlers;
				LocalizedStringRequest handlers;

				do
				{
					handlers = current;
					LocalizedStringRequest newValue = (LocalizedStringRequest)Delegate.Combine(handlers, value);
					current = Interlocked.CompareExchange(ref TranslationHandlers, newValue, handlers);
				}
				while(current != handlers);
			}
			remove
			{
				LocalizedStringRequest current = TranslationHandlers;
				LocalizedStringRequest handlers;

				do
				{
					handlers = current;
					LocalizedStringRequest newValue  = (LocalizedStringRequest)Delegate.Remove(handlers, value);
					current = Interlocked.CompareExchange(ref TranslationHandlers, newValue, handlers);
				}
				while( current != handlers );
			}
		}

		/// <summary>
		/// Order matters: the plugin's flags are set before PluginUpdated fires, so subscribers see
		/// the saved values. The dirty flag is left as it is.
		/// </summary>
		public void Save()
		{
			m_pCommPlugin.Disabled = !cbPluginEnable.Checked;
			m_pCommPlugin.IsDefaultInterface = cbDefPlugin.Checked;
			if(m_iTapiSelector != null)
				m_iTapiSelector.StoreSelection(m_iTapiSelector.RegistryRoot);

			if(PluginUpdateHandlers != null)
				PluginUpdateHandlers(m_pCommPlugin);
		}

		public bool Changed
		{
			get
			{
				// Also true when only the selector reports a change, because IsChanged checks that
				// first.
				return IsChanged();
			}
		}
		#endregion Delegate and Event methods

		#region Gets/Sets

		public string PluginName
		{
			get
			{
				return "TAPI";
			}
		}

		public bool PluginEnabledChanged
		{
			get
			{
				// Dereferences the selector without a null check, so it relies on the constructor
				// having finished.
				return m_bPluginEnabledChanged || m_iTapiSelector.PluginEnabledChanged;
			}
		}

		internal bool IsChanged()
		{
			if(m_iTapiSelector != null && m_iTapiSelector.PluginEnabledChanged)
				return true;

			return m_bChanged;
		}

		/// <summary>
		/// Only a transition to true raises OnConfigurationChanged; passing false clears the flag
		/// silently.
		/// </summary>
		internal void SetChanged(bool bValue)
		{
			m_bChanged = bValue;
			if(m_bChanged && PluginChangedHandlers != null)
				PluginChangedHandlers();
		}

		public bool PluginEnabled
		{
			get
			{
				return cbPluginEnable.Checked;
			}
			set
			{
				cbPluginEnable.Checked = value;
			}
		}

		public bool DefaultPlugin
		{
			get
			{
				return cbDefPlugin.Checked;
			}
			set
			{
				cbDefPlugin.Checked = value;
			}
		}
		public CheckBox DefaultPluginCheckbox
		{
			get
			{
				return this.cbDefPlugin;
			}
		}
		public CheckBox PluginEnabledCheckbox
		{
			get
			{
				return this.cbPluginEnable;
			}
		}
		#endregion Gets/Sets

		#region CheckBox Event Handlers
		/// <summary>
		/// Wired only to cbDefPlugin. If the user checks it while the plugin is disabled, the first
		/// branch unchecks it again. That re-enters this handler with Checked false, which marks
		/// the panel changed and unlocks the enable box, and then the outer call returns.
		/// </summary>
		private void configChanged(object sender, System.EventArgs e)
		{
			if(cbDefPlugin.Checked && !cbPluginEnable.Checked)
			{
				cbDefPlugin.Checked = false;
				SetChanged(true);
				return;
			}
			SetChanged(true);

			// PluginDefault is raised only when the box becomes checked, never on unchecking.
			if(((CheckBox)sender).Checked && PluginDefaultHandlers != null)
				PluginDefaultHandlers(m_pCommPlugin);

			if(cbDefPlugin.Checked)
				cbPluginEnable.Checked = true;
			// While the plugin is the default, the enable box is locked so the plugin cannot be
			// switched off. Unchecking the default unlocks it.
			cbPluginEnable.Enabled = !cbDefPlugin.Checked;
		}

		private void cbPluginEnable_CheckedChanged(object sender, System.EventArgs e)
		{
			// The change is recorded before validation, and an invalid device only produces a
			// warning; the checkbox stays checked.
			SetChanged(true);
			m_bPluginEnabledChanged = true;

			if(cbPluginEnable.Checked && !m_iTapiSelector.IsValid)
			{
				string msg = "Invalid Line Device Selected.  Please correct the Device information before proceeding...";
				// A subscriber may replace the English text; the first argument is the category
				// key and the second is the fallback message.
				if(TranslationHandlers != null)
					msg = TranslationHandlers("err", msg);
				IAMessageBox.Show(msg, "Invalid Line Device...");
			}
		}
		#endregion CheckBox Event Handlers

		#region Validation
		/// <summary>
		/// Same test as the enable handler, but it returns false so the caller can stop, for
		/// example before Save.
		/// </summary>
		public bool Validate()
		{
			if(cbPluginEnable.Checked && !m_iTapiSelector.IsValid)
			{
				string msg = "Invalid Line Device Selected.  Please correct the Device information before proceeding...";
				if(TranslationHandlers != null)
					msg = TranslationHandlers("err", msg);
				IAMessageBox.Show(msg, "Invalid Line Device...");
				return false;
			}
			return true;
		}
		#endregion Validation

    #endregion Constructor / Destructor

    #region Display Methods
    private void pCompanyImage_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
		}

    private void ShowDebugWindow(object sender, EventArgs e)
    {
      // Nothing in this class hides the button again once it is shown.
      button1.Visible = true;
    }

    private void lblStatus_DoubleClick(object sender, EventArgs e)
    {
      button1.Visible = true;
    }

    #endregion Display Methods

    #region Dispose methods
    /// <summary>
    /// Standard dispose pattern: designer components are released only on an explicit Dispose, and
    /// then the base class finishes.
    /// </summary>
    protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion Dispose methods

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ucConfiguration));
      this.gbPlugins = new System.Windows.Forms.GroupBox();
      this.pCompanyImage = new System.Windows.Forms.Panel();
      this.cbDefPlugin = new System.Windows.Forms.CheckBox();
      this.cbPluginEnable = new System.Windows.Forms.CheckBox();
      this.panel1 = new System.Windows.Forms.Panel();
      this.groupBox2 = new System.Windows.Forms.GroupBox();
      this.button1 = new System.Windows.Forms.Button();
      this.lblStatus = new System.Windows.Forms.Label();
      this.gbTapiSelector = new System.Windows.Forms.GroupBox();
      this.gbPlugins.SuspendLayout();
      this.panel1.SuspendLayout();
      this.groupBox2.SuspendLayout();
      this.SuspendLayout();
      // 
      // gbPlugins
      // 
      this.gbPlugins.BackColor = System.Drawing.Color.Transparent;
      this.gbPlugins.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
      this.gbPlugins.Controls.Add(this.pCompanyImage);
      this.gbPlugins.Controls.Add(this.cbDefPlugin);
      this.gbPlugins.Controls.Add(this.cbPluginEnable);
      this.gbPlugins.Dock = System.Windows.Forms.DockStyle.Top;
      this.gbPlugins.Location = new System.Drawing.Point(8, 8);
      this.gbPlugins.Name = "gbPlugins";
      this.gbPlugins.Size = new System.Drawing.Size(508, 100);
      this.gbPlugins.TabIndex = 10;
      this.gbPlugins.TabStop = false;
      this.gbPlugins.Text = "CommApp Plugin";
      // 
      // pCompanyImage
      // 
      this.pCompanyImage.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pCompanyImage.BackgroundImage")));
      this.pCompanyImage.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
      this.pCompanyImage.Dock = System.Windows.Forms.DockStyle.Right;
      this.pCompanyImage.Location = new System.Drawing.Point(411, 16);
      this.pCompanyImage.Name = "pCompanyImage";
      this.pCompanyImage.Size = new System.Drawing.Size(94, 81);
      this.pCompanyImage.TabIndex = 16;
      this.pCompanyImage.Paint += new System.Windows.Forms.PaintEventHandler(this.pCompanyImage_Paint);
      this.pCompanyImage.DoubleClick += new System.EventHandler(this.ShowDebugWindow);
      // 
      // cbDefPlugin
      // 
      this.cbDefPlugin.Location = new System.Drawing.Point(20, 56);
      this.cbDefPlugin.Name = "cbDefPlugin";
      this.cbDefPlugin.Size = new System.Drawing.Size(142, 24);
      this.cbDefPlugin.TabIndex = 12;
      this.cbDefPlugin.Text = "Default Config Interface (!)";
      this.cbDefPlugin.CheckedChanged += new System.EventHandler(this.configChanged);
      // 
      // cbPluginEnable
      // 
      this.cbPluginEnable.Location = new System.Drawing.Point(20, 28);
      this.cbPluginEnable.Name = "cbPluginEnable";
      this.cbPluginEnable.Size = new System.Drawing.Size(142, 24);
      this.cbPluginEnable.TabIndex = 12;
      this.cbPluginEnable.Text = "Plugin Enabled (!)";
      this.cbPluginEnable.CheckedChanged += new System.EventHandler(this.cbPluginEnable_CheckedChanged);
      // 
      // panel1
      // 
      this.panel1.Controls.Add(this.groupBox2);
      this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
      this.panel1.Location = new System.Drawing.Point(8, 108);
      this.panel1.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
      this.panel1.Name = "panel1";
      this.panel1.Padding = new System.Windows.Forms.Padding(0, 5, 0, 5);
      this.panel1.Size = new System.Drawing.Size(508, 100);
      this.panel1.TabIndex = 13;
      // 
      // groupBox2
      // 
      this.groupBox2.BackColor = System.Drawing.Color.Transparent;
      this.groupBox2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
      this.groupBox2.Controls.Add(this.button1);
      this.groupBox2.Controls.Add(this.lblStatus);
      this.groupBox2.Dock = System.Windows.Forms.DockStyle.Fill;
      this.groupBox2.Location = new System.Drawing.Point(0, 5);
      this.groupBox2.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
      this.groupBox2.Name = "groupBox2";
      this.groupBox2.Size = new System.Drawing.Size(508, 90);
      this.groupBox2.TabIndex = 12;
      this.groupBox2.TabStop = false;
      this.groupBox2.Text = "Status && Statistics";
      // 
      // button1
      // 
      this.button1.Location = new System.Drawing.Point(411, 38);
      this.button1.Name = "button1";
      this.button1.Size = new System.Drawing.Size(82, 28);
      this.button1.TabIndex = 18;
      this.button1.Text = "Sim Sequence";
      this.button1.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
      this.button1.UseVisualStyleBackColor = true;
      this.button1.Visible = false;
      this.button1.Click += new System.EventHandler(this.button1_Click);
      // 
      // lblStatus
      // 
      this.lblStatus.Location = new System.Drawing.Point(20, 28);
      this.lblStatus.Name = "lblStatus";
      this.lblStatus.Size = new System.Drawing.Size(257, 23);
      this.lblStatus.TabIndex = 17;
      this.lblStatus.Text = "None";
      this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.lblStatus.DoubleClick += new System.EventHandler(this.lblStatus_DoubleClick);
      // 
      // gbTapiSelector
      // 
      this.gbTapiSelector.Dock = System.Windows.Forms.DockStyle.Fill;
      this.gbTapiSelector.Location = new System.Drawing.Point(8, 208);
      this.gbTapiSelector.Name = "gbTapiSelector";
      this.gbTapiSelector.Size = new System.Drawing.Size(508, 304);
      this.gbTapiSelector.TabIndex = 14;
      this.gbTapiSelector.TabStop = false;
      this.gbTapiSelector.Text = "Tapi Line Device Configuration";
      // 
      // ucConfiguration
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.SystemColors.Control;
      this.Controls.Add(this.gbTapiSelector);
      this.Controls.Add(this.panel1);
      this.Controls.Add(this.gbPlugins);
      this.Name = "ucConfiguration";
      this.Padding = new System.Windows.Forms.Padding(8);
      this.Size = new System.Drawing.Size(524, 520);
      this.gbPlugins.ResumeLayout(false);
      this.panel1.ResumeLayout(false);
      this.groupBox2.ResumeLayout(false);
      this.ResumeLayout(false);

    }

    private void button1_Click(object sender, EventArgs e)
    {
      // The dialog gets a separate STA thread with its own ShowDialog message loop, so the host UI
      // stays responsive. As a foreground thread, it keeps the process alive until the dialog
      // closes.
      Thread simThread = new Thread(new ThreadStart(ShowSimSequence));
      simThread.SetApartmentState(ApartmentState.STA);
      simThread.Start();
    }

    /// <summary>
    /// The cast assumes the line plugin is a DorroNoCtrl; any failure, including that cast, is
    /// swallowed so the simulation tool cannot bring down the host.
    /// </summary>
    private void ShowSimSequence()
    {
      try
      {
	      ALVORIA.SimulationWrapper.Controls.FrmSimSeq frmWizard = new ALVORIA.SimulationWrapper.Controls.FrmSimSeq((DorroNoCtrl)m_pCommPlugin);
	      frmWizard.ShowDialog();
      }
      catch { }
    }
    #endregion Component Designer generated code

  } // class ucConfiguration
}
