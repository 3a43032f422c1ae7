/*
 * A setup page that lists ATAPI lines, preselects the stored line and writes the chosen one back
 * to the registry. The three-argument constructor points the shared RegistryController at regRoot
 * and fills the list from a fresh ATAPIWrapper. It then reads the stored line from the
 * current-user hive, falling back to local machine. StoreSelection writes the selected item's text
 * as the SelectedATAPILine value unless maintenance mode is on. GetConfigString packs the DLL
 * location, type name and both checkbox states into one pipe-separated string. The checkboxes stay
 * consistent: checking default checks enable, and unchecking enable unchecks default.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ALVORIA.ATAPIWrapper.Controller;
using ALVORIA.PluginInterfaces.Interfaces;

namespace ALVORIA.ATAPIWrapper.SetupControl
{
  public class ucATapiSelector : UserControl, ISetupPlugin
  {
    private string dllLocation = string.Empty;
    private string typeName = string.Empty;
    private bool isUnavailable;
    /// <summary>
    /// Set by SetMaintainanceMode; while it is set, StoreSelection does nothing.
    /// </summary>
    private bool isMaintainance;
    private bool pluginEnabledChanged;
    private string registryRoot;

    public ucATapiSelector()
    {
      InitializeComponent();
    }

    public ucATapiSelector(string inDllLocation, string inTypeName, string regRoot)
    {
      InitializeComponent();
      // registryRoot must be set before GetRegistrySettings runs, because that method shows a
      // message box and returns when the root is null.
      this.RegistryRoot = regRoot;

      // This also sets the path-less key of the singleton, which every other user of the
      // controller shares.
      RegistryController.Instance.RegistryRoot = regRoot;

      // The list must be filled first, because restoring the selection works by matching the text
      // of items that already exist.
      InitializeListBox();
      GetRegistrySettings();

      dllLocation = inDllLocation;
      typeName = inTypeName;
      // The flag is reset last because selecting the stored line fires SelectedIndexChanged, and
      // that handler sets the flag to true.
      this.PluginEnabledChanged = false;
    }

    public bool PluginEnabledChanged
    {
      get
      {
        return pluginEnabledChanged;
      }

      set
      {
        pluginEnabledChanged = value;
      }
    }

    #region ISetupPlugin Members

    public event LocalizedStringRequest OnTranslationRequest;
    #endregion
    /// <summary>
    /// regRoot is used as the write path here and can differ from the root the control read from at
    /// construction.
    /// </summary>
    public void StoreSelection(string regRoot)
    {
      if (this.isMaintainance)
      {
        return;
      }
      #region Save Settings

      string selectedItem = this.GetSelectedLineItem();
      // An empty selection writes nothing, so any previously stored line is kept.
      if (selectedItem != string.Empty)
      RegistryController.Instance.WriteRegistryKey(RegistryController.eRegKeys.SelectedATAPILine.ToString(), selectedItem, regRoot);

      #endregion
    }

    private void GetRegistrySettings()
    {
      try
      {
        if (RegistryController.Instance == null)
        {
          MessageBox.Show("ERROR GetRegistrySettings():  Controller.RegistryController.Instance == null");
          return;
        }

        if (registryRoot == null)
        {
          MessageBox.Show("ERROR GetRegistrySettings(): this.registryRoot is null");
          return;
        }

        // Both a null result (missing subkey) and an empty one (missing value) trigger the
        // local-machine fallback.
        string selectedLine = RegistryController.Instance.ReadRegistryKey(RegistryController.eRegKeys.SelectedATAPILine.ToString(), registryRoot);
        if (string.IsNullOrEmpty(selectedLine))
          selectedLine = RegistryController.Instance.ReadRegistryKeyLM(RegistryController.eRegKeys.SelectedATAPILine.ToString(), registryRoot);

        if (!string.IsNullOrEmpty(selectedLine))
          this.SetSelectedLineItem(selectedLine);
      }
      catch (Exception ex)
      {
        MessageBox.Show("ERROR GetRegistrySettings(): " + ex.Message + " at " + ex.StackTrace);
      }

    }

    private void SetSelectedLineItem(string lineName)
    {
      if (string.IsNullOrEmpty(lineName))
        return;

      for (int i = 0; i < lvLines.Items.Count; ++i)
      {
        // Exact match: the item whose text is the stored name is selected, and all other items
        // are deselected.
        if (lvLines.Items[i].Text == lineName)
        {
          lvLines.Items[i].Selected = true;
        }
        else
        {
          lvLines.Items[i].Selected = false;
        }
      }
    }

    private string GetSelectedLineItem()
    {
      string sLine = string.Empty;

      // Returns the first selected item's text or an empty string; MultiSelect is off, so at most
      // one item is selected.
      for (int i = 0; i < lvLines.Items.Count; ++i)
      {
        if (lvLines.Items[i].Selected)
        {
          sLine = lvLines.Items[i].Text;
          break;
        }
      }

      return sLine;
    }



    #region ISetupPlugin Members

    public string GetConfigString()
    {
      // The third field is the inverse of cbEnable, a disabled flag. With enable checked and
      // default unchecked, the string ends in "|False|False".
      return this.dllLocation + "|" + this.typeName + "|" + (!cbEnable.Checked).ToString() + "|" + this.cbDefault.Checked.ToString();
    }

    public bool IsDefault
    {
      get
      {
        return cbDefault.Checked;
      }
    }

    public bool IsEnabled
    {
      get
      {
        return cbEnable.Checked;
      }
    }

    public bool IsValid
    {
      get
      {
        // The page is valid when the plugin is unavailable or not enabled. Only an enabled plugin
        // needs a selected line, and a missing line shows a message box each time this property is
        // read.
        if (isUnavailable)
          return true;

        if (!cbEnable.Checked)
          return true;

        int itemCount = 0;
        for (int i = 0; i < lvLines.Items.Count; ++i)
        {
          if (lvLines.Items[i].Selected)
            ++itemCount;
        }

        if (itemCount == 0)
          IAMessageBox.Show("You need to select a line for the TAPI Setup");


        return itemCount > 0;
      }

    }

    public void SetUnregistered()
    {
      cbDefault.Checked = false;
      cbEnable.Checked = false;
      lvLines.Enabled = true;
    }

    public string RegistryRoot
    {
      get
      {
        return this.registryRoot;
      }
      set
      {
        this.registryRoot = value;
      }
    }

    #endregion

    #region ISetupPlugin Members


    public System.Windows.Forms.UserControl UserCtrl()
    {
      return this;
    }
    #endregion

    /// <summary>
    /// Hides both checkboxes and turns StoreSelection into a no-op; nothing here clears the mode
    /// again.
    /// </summary>
    public void SetMaintainanceMode()
    {
      this.isMaintainance = true;
      cbEnable.Visible = false;
      cbDefault.Visible = false;
    }

    #region Initialisierung Root-Controls
    private void InitializeListBox()
    {
      string lastUsedDevice = "";

      ListViewItem itemToSelect = null;

      // The wrapper is built with a null handler only so it can enumerate the available lines.
      ATAPIWrapper atapiWrapper = new ATAPIWrapper((IKDTeleHandler)null, "");
      Dictionary<string, int> deviceIDList = new Dictionary<string, int>();
      List<string> lines = new List<string>();

      if (atapiWrapper != null)
      {
        lines = atapiWrapper.GetATAPILines();
      }
      else
      {
        IAMessageBox.Show("Could not create ATAPIWrapper ctrl instance!");
      }

      // The list sorts ascending, so items appear in name order. A failure on one line is
      // swallowed so the remaining lines are still added.
      foreach (string line in lines)
      {
        try
        {
          ListViewItem newItem = lvLines.Items.Add(line);
          if (lastUsedDevice == line)
          {
            itemToSelect = newItem;
          }
        }
        catch
        { }

      }

      if (itemToSelect != null)
        itemToSelect.Selected = true;

      cbDefault.Enabled = true;
      cbEnable.Enabled = true;
      gbOtherSettings.Enabled = true;
    }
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
      this.gbOtherSettings = new System.Windows.Forms.GroupBox();
      this.cbEnable = new System.Windows.Forms.CheckBox();
      this.cbDefault = new System.Windows.Forms.CheckBox();
      this.gbLineList = new System.Windows.Forms.GroupBox();
      this.lvLines = new System.Windows.Forms.ListView();
      this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
      this.gbOtherSettings.SuspendLayout();
      this.gbLineList.SuspendLayout();
      this.SuspendLayout();
      // 
      // gbOtherSettings
      // 
      this.gbOtherSettings.BackColor = System.Drawing.SystemColors.Control;
      this.gbOtherSettings.Controls.Add(this.cbEnable);
      this.gbOtherSettings.Controls.Add(this.cbDefault);
      this.gbOtherSettings.Dock = System.Windows.Forms.DockStyle.Fill;
      this.gbOtherSettings.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.gbOtherSettings.Location = new System.Drawing.Point(253, 3);
      this.gbOtherSettings.Name = "gbOtherSettings";
      this.gbOtherSettings.Size = new System.Drawing.Size(234, 290);
      this.gbOtherSettings.TabIndex = 4;
      this.gbOtherSettings.TabStop = false;
      this.gbOtherSettings.Text = "Other settings";
      // 
      // cbEnable
      // 
      this.cbEnable.AutoSize = true;
      this.cbEnable.Location = new System.Drawing.Point(11, 172);
      this.cbEnable.Name = "cbEnable";
      this.cbEnable.Size = new System.Drawing.Size(210, 17);
      this.cbEnable.TabIndex = 22;
      this.cbEnable.Text = "Enable the Plugin at systemstart";
      this.cbEnable.UseVisualStyleBackColor = true;
      this.cbEnable.CheckedChanged += new System.EventHandler(this.cbEnable_CheckedChanged);
      // 
      // cbDefault
      // 
      this.cbDefault.AutoSize = true;
      this.cbDefault.Location = new System.Drawing.Point(11, 206);
      this.cbDefault.Name = "cbDefault";
      this.cbDefault.Size = new System.Drawing.Size(219, 17);
      this.cbDefault.TabIndex = 21;
      this.cbDefault.Text = "Select this Plugin as Defaultplugin";
      this.cbDefault.UseVisualStyleBackColor = true;
      this.cbDefault.CheckedChanged += new System.EventHandler(this.cbDefault_CheckedChanged);
      // 
      // gbLineList
      // 
      this.gbLineList.Controls.Add(this.lvLines);
      this.gbLineList.Dock = System.Windows.Forms.DockStyle.Left;
      this.gbLineList.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.gbLineList.Location = new System.Drawing.Point(3, 3);
      this.gbLineList.Name = "gbLineList";
      this.gbLineList.Padding = new System.Windows.Forms.Padding(8);
      this.gbLineList.Size = new System.Drawing.Size(250, 290);
      this.gbLineList.TabIndex = 3;
      this.gbLineList.TabStop = false;
      this.gbLineList.Text = "Select a Line";
      // 
      // lvLines
      // 
      this.lvLines.BackColor = System.Drawing.SystemColors.Window;
      this.lvLines.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
      this.lvLines.Dock = System.Windows.Forms.DockStyle.Fill;
      this.lvLines.HideSelection = false;
      this.lvLines.Location = new System.Drawing.Point(8, 22);
      this.lvLines.MultiSelect = false;
      this.lvLines.Name = "lvLines";
      this.lvLines.Size = new System.Drawing.Size(234, 260);
      this.lvLines.Sorting = System.Windows.Forms.SortOrder.Ascending;
      this.lvLines.TabIndex = 0;
      this.lvLines.UseCompatibleStateImageBehavior = false;
      this.lvLines.View = System.Windows.Forms.View.Details;
      this.lvLines.SelectedIndexChanged += new System.EventHandler(this.lvLines_SelectedIndexChanged);
      // 
      // columnHeader1
      // 
      this.columnHeader1.Text = "Linename";
      this.columnHeader1.Width = 230;
      // 
      // ucATapiSelector
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
      this.Controls.Add(this.gbOtherSettings);
      this.Controls.Add(this.gbLineList);
      this.Font = new System.Drawing.Font("Verdana", 8.25F);
      this.Name = "ucATapiSelector";
      this.Padding = new System.Windows.Forms.Padding(3);
      this.Size = new System.Drawing.Size(490, 296);
      this.gbOtherSettings.ResumeLayout(false);
      this.gbOtherSettings.PerformLayout();
      this.gbLineList.ResumeLayout(false);
      this.ResumeLayout(false);

    }

    #endregion

    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.GroupBox gbOtherSettings;
    private System.Windows.Forms.CheckBox cbEnable;
    private System.Windows.Forms.CheckBox cbDefault;
    private System.Windows.Forms.GroupBox gbLineList;
    private System.Windows.Forms.ListView lvLines;
    private System.Windows.Forms.ColumnHeader columnHeader1;

    private void lvLines_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Any selection change marks the page as changed, including the programmatic one made while
      // restoring the stored line.
      this.PluginEnabledChanged = true;
      if (lvLines != null)
      {
        if (this.lvLines.SelectedItems != null)
        {
          if (this.lvLines.SelectedItems.Count == 0)
            return;
          string test = this.lvLines.SelectedItems[0].Text;
        }
      }
    }

    /// <summary>
    /// This handler and the enable handler trigger each other. Checking default checks enable, and
    /// the enable handler does nothing when enable is checked, so the two cannot loop.
    /// </summary>
    private void cbDefault_CheckedChanged(object sender, EventArgs e)
    {
      if (cbDefault.Checked)
      {
        cbEnable.Checked = true;
      }
    }

    /// <summary>
    /// Unchecking enable clears default. That re-enters cbDefault_CheckedChanged with Checked
    /// false, which stops there.
    /// </summary>
    private void cbEnable_CheckedChanged(object sender, EventArgs e)
    {
      if (!cbEnable.Checked)
      {
        cbDefault.Checked = false;
      }

    }

  }
}
