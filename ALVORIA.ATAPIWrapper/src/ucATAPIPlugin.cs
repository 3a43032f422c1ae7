/*
 * A configuration page for a line plugin that must be an ATAPIWrapper. The ILinePlugin constructor
 * takes the wrapper's ATAPIConfigClass and fills the list box with its detected lines, running
 * detection on a background thread when none are cached. It selects the stored line and loads the
 * default and enabled flags while their handlers are detached. Later list and checkbox changes
 * update the config object and set the changed flags. Save writes the config to the registry,
 * copies both checkbox states onto the plugin and raises PluginUpdated.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using ALVORIA.CrmDataProvider.BrimeZa;
using System.Windows.Forms;
using ALVORIA.PluginInterfaces.Interfaces;

namespace ALVORIA.ATAPIWrapper
{
  public class ucATAPIPlugin : UserControl, IPluginConfiguration
  {
    private ATAPIWrapper _atapiWrapper;
    private ATAPIConfigClass _atapiConfigClass;
    private ILinePlugin iPlugin; 
    #region IPluginConfiguration

    public event PluginUpdateEvent PluginUpdated;

    public event PluginDefaultEvent PluginDefault;

    public event PluginChangedEvent OnConfigurationChanged;

    /// <summary>
    /// Needs iPlugin, which only the ILinePlugin constructor sets. The registry write and both flag
    /// copies finish before PluginUpdated subscribers run.
    /// </summary>
    public void Save()
    {
      if (_atapiConfigClass != null)
        _atapiConfigClass.SaveConfigToRegistry();
      // The plugin stores a disabled flag, so it gets the inverse of the Enabled box.
      iPlugin.Disabled = !cbEnabled.Checked;
      iPlugin.IsDefaultInterface = cbDefault.Checked;

      if (PluginUpdated != null)
      {
        PluginUpdated(iPlugin);
      }
    }

    /// <summary>
    /// Set by any line or checkbox change made after the handlers are attached; Save does not clear
    /// it.
    /// </summary>
    private bool ctrlChanged;
    public bool Changed
    {
      get
      {
        return ctrlChanged;
      }
    }

    public string PluginName
    {
      get
      {
        return iPlugin.PluginName;
      }
    }

    private bool pluginEnabledChanged; 
    public bool DefaultPlugin
    {
      get
      {
        return cbDefault.Checked;
      }
      set
      {
        cbDefault.Checked = value;
      }
    }

    public bool PluginEnabled
    {
      get
      {
        return cbEnabled.Checked;
      }
      set
      {
        cbEnabled.Checked = value;
      }
    }

    public bool PluginEnabledChanged
    {
      get
      {
        return pluginEnabledChanged;
      }
    }

    public CheckBox DefaultPluginCheckbox
    {
      get { return cbDefault; }
    }

    public CheckBox PluginEnabledCheckbox
    {
      get { return cbEnabled; }
    }

    private void cbEnabled_CheckedChanged(object sender, EventArgs e)
    {
      ctrlChanged = true;
      pluginEnabledChanged = true;
    }

    private void cbDefault_CheckedChanged(object sender, EventArgs e)
    {
      ctrlChanged = true;
      // When the user checks default, PluginDefault is raised, enabled is forced on and the
      // enabled box is locked; unchecking default unlocks it.
      if (((CheckBox)sender).Checked)
      {
        if (PluginDefault != null)
          PluginDefault(iPlugin);
      }     

      if (cbDefault.Checked)
      {
        cbEnabled.Checked = true;
      }

      cbEnabled.Enabled = !cbDefault.Checked;
    }

    /// <summary>
    /// Always reports valid, so no line selection is required on this page.
    /// </summary>
    public bool Validate()
    {
      return true;
    }

    #endregion

    public ucATAPIPlugin()
    {
      InitializeComponent();

      // _atapiConfigClass is still null at this point, so this constructor only builds the
      // controls.
      if (_atapiConfigClass == null || _atapiConfigClass.DetectedTAPILines == null)
        return;

      int index = 0;
      foreach (string line in _atapiConfigClass.DetectedTAPILines)
      {
        lbLines.Items.Insert(index++, line);
      }
    }

    [MethodName("ucATAPIPlugin_constr")]
    public ucATAPIPlugin(ILinePlugin ilPlugin)
    {
      IDebugger dbg = null;
      if (Debugger.DebuggingIsActive)
        dbg = Debugger.UserDebugger.StartMemberDebugging("ucATAPIPlugin_constr", null);

      try
      {
        InitializeComponent();

        iPlugin = ilPlugin;
        // This is a direct cast. A plugin that is not an ATAPIWrapper throws InvalidCastException,
        // which the catch below handles. A null plugin casts to null and takes the else branch.
        _atapiWrapper = (ATAPIWrapper)ilPlugin;

        if (_atapiWrapper != null && _atapiWrapper.ATAPIConfigClassInstance != null)
        {
          _atapiConfigClass = (_atapiWrapper.ATAPIConfigClassInstance);

          if (_atapiConfigClass == null)
          {
            if (Debugger.DebuggingIsActive && dbg != null)
              dbg.Information("Warning: this._atapiConfigClass is null");

            return;
          }
          // When no lines are cached, detection runs on a worker thread that writes
          // DetectedTAPILines. The constructor waits 2000 ms and aborts the thread if it is still
          // running, so the list can stay empty.
          if ((_atapiConfigClass.DetectedTAPILines == null) || (_atapiConfigClass.DetectedTAPILines.Count == 0))
          {
            System.Threading.Thread detLineList = new System.Threading.Thread
              (() =>
              {

                InitializeLines();
              }
              );
            detLineList.Start();
            System.Threading.Thread.Sleep(2000);
            if (detLineList.ThreadState == System.Threading.ThreadState.Running)
            {
              detLineList.Abort();
            }

          }
          else if (Debugger.DebuggingIsActive && dbg != null)
            dbg.Information("DetectedTAPILines not null");

          if (Debugger.DebuggingIsActive && dbg != null)
            dbg.Information("before InitializeComponent");

          // Child controls are created at the start of the constructor, on every path.

          if (Debugger.DebuggingIsActive && dbg != null)
            dbg.Information("after InitializeComponent");


          int i = 0;

          if (Debugger.DebuggingIsActive && dbg != null)
            dbg.Information("detected tapi lines: " + _atapiConfigClass.DetectedTAPILines);

          // Checked again because detection may not have finished or may have returned null.
          if (_atapiConfigClass.DetectedTAPILines != null)
          {
            foreach (string line in _atapiConfigClass.DetectedTAPILines)
            {
              // Items are inserted at increasing indexes, so list order matches detection order
              // and i is the index of the line just added.
              lbLines.Items.Insert(i, line);
              //Auswählen der gespeicherten Line
              if (line == _atapiConfigClass.SelectedATAPILine)
              {
                lbLines.SelectedIndex = i;
              }

              ++i;
            }
          }
          else
          {
            if (Debugger.DebuggingIsActive && dbg != null)
              dbg.Error("detected tapi lines: null");
          }

          // Removing the handler before adding it keeps exactly one subscription. Because it is
          // attached only after the list is filled, the initial selection neither sets ctrlChanged
          // nor overwrites SelectedATAPILine.
          lbLines.SelectedValueChanged -= new System.EventHandler(SelectedValueChangedHandleMethod);
          lbLines.SelectedValueChanged += new System.EventHandler(SelectedValueChangedHandleMethod);

          if (Debugger.DebuggingIsActive && dbg != null)
            dbg.Information("lbLines populated: " + lbLines.Items.Count);

          // A single detected line is selected automatically. The handler is already attached at
          // this point, so this does mark the page as changed and stores that line in the config.
          if (lbLines.Items.Count == 1)
            lbLines.SelectedIndex = 0;


          if (Debugger.DebuggingIsActive && dbg != null)
            dbg.Information("A");

          // The handler is detached while the stored flag loads, so PluginDefault is not raised
          // and ctrlChanged stays false.
          cbDefault.CheckedChanged -= new System.EventHandler(this.cbDefault_CheckedChanged);

          cbDefault.Checked = ilPlugin.IsDefaultInterface;

          if (Debugger.DebuggingIsActive && dbg != null)
            dbg.Information("B");

          // A plugin that is already the default cannot be changed here, because both boxes are
          // disabled.
          if (cbDefault.Checked)
          {
            cbDefault.Enabled = false;
            cbEnabled.Enabled = false;
          }

          if (Debugger.DebuggingIsActive && dbg != null)
            dbg.Information("C");

          cbDefault.CheckedChanged += new System.EventHandler(this.cbDefault_CheckedChanged);

          // The same detach pattern applies here, so loading the enabled state does not set
          // pluginEnabledChanged.
          cbEnabled.CheckedChanged -= new System.EventHandler(this.cbEnabled_CheckedChanged);
          cbEnabled.Checked = !ilPlugin.Disabled;
          cbEnabled.CheckedChanged += new System.EventHandler(this.cbEnabled_CheckedChanged);

          if (Debugger.DebuggingIsActive && dbg != null)
            dbg.Information("D");

          lbATAPIStatus.Text = "Status: " + ilPlugin.CurrentState;

          if (Debugger.DebuggingIsActive && dbg != null)
            dbg.Information("E");
        }
        else
        {
          if (Debugger.DebuggingIsActive && dbg != null)
            dbg.Error("AtapiWrapper object is null");
        }

        if (Debugger.DebuggingIsActive && dbg != null)
          dbg.Information("finished");
      }
      catch (Exception ex)
      {
        if (Debugger.DebuggingIsActive && dbg != null)
        {
          dbg.Error(ex);
          for (Exception innerEx = ex.InnerException; innerEx != null; innerEx = innerEx.InnerException)
          {
            dbg.InnerError(innerEx);
          }
          dbg.LastException = ex;
        }
        // Rethrows only when ThrowOnException is set; otherwise construction ends with the control
        // only partly initialized.
        if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.ThrowOnException)
          throw ex;
        else
        {
          if (Debugger.DebuggingIsActive && dbg != null)
            dbg.Information("ExceptionHandling returning");
        }
      }
      finally
      {
        // Runs on every path, including the early return when the config object is null.
        if (Debugger.DebuggingIsActive && dbg != null)
          dbg.StopMemberDebugging();
      }
    }

    private void InitializeLines()
    {
      // Runs on the worker thread and writes to the config object the constructor reads
      // afterwards.
      _atapiConfigClass.DetectedTAPILines = _atapiWrapper.GetATAPILines();
    }

    /// <summary>
    /// Stores the newly selected item's text as the config's selected line. A deselection, which
    /// leaves a null item, keeps the stored value unchanged.
    /// </summary>
    private void SelectedValueChangedHandleMethod(Object sender, EventArgs e)
    {
      ctrlChanged = true;

      if (this._atapiConfigClass != null)
      {
        ListBox listBox = sender as ListBox;
        if(listBox != null)
        {
          if(listBox.SelectedItem != null)
            this._atapiConfigClass.SelectedATAPILine = listBox.SelectedItem.ToString();
        }
        
      }
    }

    #region IPluginConfiguration Members


    public event LocalizedStringRequest OnTranslationRequest;


    #endregion

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ucATAPIPlugin));
      this.panel1 = new System.Windows.Forms.Panel();
      this.cbEnabled = new System.Windows.Forms.CheckBox();
      this.cbDefault = new System.Windows.Forms.CheckBox();
      this.gbPluginName = new System.Windows.Forms.GroupBox();
      this.lbATAPIStatus = new System.Windows.Forms.Label();
      this.gbATAPIStatus = new System.Windows.Forms.GroupBox();
      this.gbLineList = new System.Windows.Forms.GroupBox();
      this.lbLines = new System.Windows.Forms.ListBox();
      this.gbPluginName.SuspendLayout();
      this.gbATAPIStatus.SuspendLayout();
      this.gbLineList.SuspendLayout();
      this.SuspendLayout();
      // 
      // panel1
      // 
      this.panel1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel1.BackgroundImage")));
      this.panel1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
      this.panel1.Dock = System.Windows.Forms.DockStyle.Right;
      this.panel1.Location = new System.Drawing.Point(405, 16);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(94, 81);
      this.panel1.TabIndex = 15;
      // 
      // cbEnabled
      // 
      this.cbEnabled.Location = new System.Drawing.Point(20, 28);
      this.cbEnabled.Name = "cbEnabled";
      this.cbEnabled.Size = new System.Drawing.Size(142, 24);
      this.cbEnabled.TabIndex = 12;
      this.cbEnabled.Text = "Enabled";
      // 
      // cbDefault
      // 
      this.cbDefault.Location = new System.Drawing.Point(20, 56);
      this.cbDefault.Name = "cbDefault";
      this.cbDefault.Size = new System.Drawing.Size(142, 24);
      this.cbDefault.TabIndex = 12;
      this.cbDefault.Text = "Default";
      // 
      // gbPluginName
      // 
      this.gbPluginName.BackColor = System.Drawing.Color.Transparent;
      this.gbPluginName.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
      this.gbPluginName.Controls.Add(this.panel1);
      this.gbPluginName.Controls.Add(this.cbDefault);
      this.gbPluginName.Controls.Add(this.cbEnabled);
      this.gbPluginName.Dock = System.Windows.Forms.DockStyle.Top;
      this.gbPluginName.Location = new System.Drawing.Point(8, 8);
      this.gbPluginName.Name = "gbPluginName";
      this.gbPluginName.Size = new System.Drawing.Size(502, 100);
      this.gbPluginName.TabIndex = 9;
      this.gbPluginName.TabStop = false;
      this.gbPluginName.Text = "ATAPI-Plugin Settings";
      // 
      // lbATAPIStatus
      // 
      this.lbATAPIStatus.Location = new System.Drawing.Point(20, 28);
      this.lbATAPIStatus.Name = "lbATAPIStatus";
      this.lbATAPIStatus.Size = new System.Drawing.Size(312, 23);
      this.lbATAPIStatus.TabIndex = 17;
      this.lbATAPIStatus.Text = "Status: ";
      this.lbATAPIStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // gbATAPIStatus
      // 
      this.gbATAPIStatus.BackColor = System.Drawing.Color.Transparent;
      this.gbATAPIStatus.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
      this.gbATAPIStatus.Controls.Add(this.lbATAPIStatus);
      this.gbATAPIStatus.Dock = System.Windows.Forms.DockStyle.Top;
      this.gbATAPIStatus.Location = new System.Drawing.Point(8, 108);
      this.gbATAPIStatus.Name = "gbATAPIStatus";
      this.gbATAPIStatus.Size = new System.Drawing.Size(502, 69);
      this.gbATAPIStatus.TabIndex = 9;
      this.gbATAPIStatus.TabStop = false;
      this.gbATAPIStatus.Text = "ATAPI Status";
      // 
      // gbLineList
      // 
      this.gbLineList.Controls.Add(this.lbLines);
      this.gbLineList.Location = new System.Drawing.Point(8, 178);
      this.gbLineList.Name = "gbLineList";
      this.gbLineList.Size = new System.Drawing.Size(502, 343);
      this.gbLineList.TabIndex = 10;
      this.gbLineList.TabStop = false;
      this.gbLineList.Text = "Select a line";
      // 
      // lbLines
      // 
      this.lbLines.Dock = System.Windows.Forms.DockStyle.Fill;
      this.lbLines.FormattingEnabled = true;
      this.lbLines.Location = new System.Drawing.Point(3, 16);
      this.lbLines.Name = "lbLines";
      this.lbLines.Size = new System.Drawing.Size(496, 324);
      this.lbLines.TabIndex = 0;
      // 
      // ucATAPIPlugin
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
      this.Controls.Add(this.gbLineList);
      this.Controls.Add(this.gbATAPIStatus);
      this.Controls.Add(this.gbPluginName);
      this.DoubleBuffered = true;
      this.Name = "ucATAPIPlugin";
      this.Padding = new System.Windows.Forms.Padding(8);
      this.Size = new System.Drawing.Size(518, 521);
      this.gbPluginName.ResumeLayout(false);
      this.gbATAPIStatus.ResumeLayout(false);
      this.gbLineList.ResumeLayout(false);
      this.ResumeLayout(false);

    }

    #endregion

    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.CheckBox cbEnabled;
    private System.Windows.Forms.CheckBox cbDefault;
    private System.Windows.Forms.GroupBox gbPluginName;
    private System.Windows.Forms.Label lbATAPIStatus;
    private System.Windows.Forms.GroupBox gbATAPIStatus;
    private System.Windows.Forms.GroupBox gbLineList;
    private System.Windows.Forms.ListBox lbLines;
  }
}
