/*
 * A settings page that fills a read-only three-column grid with configuration values, and lets the
 * user export the grid or open a folder. On Load it reads each eRegKeys member name, then a fixed
 * list of further names, from a per-user registry key. When the user value is empty it falls back
 * to the machine-wide key and marks such values "Information" in the third column. The rows are
 * sorted by key, and then values from ServerSettingsController are added with "Question" in the
 * third column. The save button writes every grid row as comma-joined text to a CSV file under
 * Debugger.DebugFolderLocation, and the open button starts that folder path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using NorreVio.Controller;
using Debugger = ALVORIA.CrmDataProvider.PerfectCoding.Debugger;

namespace NorreVio.SettingsWindow
{
	/// <summary>
	/// form to display the data is written to the registry.
	/// </summary>
	public class ucRegistry : ucBase
	{
		/// <summary>
		/// Container released in Dispose when it is non-null.
		/// </summary>
		System.ComponentModel.IContainer components;
		System.Windows.Forms.PictureBox pb_Icon;
		private System.Windows.Forms.Label lblDesc;
		private System.Windows.Forms.Label lblHeader;
        /// <summary>
        /// The grid is read-only and disallows user-added rows, so it has no empty new-row
        /// placeholder and Rows.Count in btn_Save_Click counts only rows added by ucRegistry_Load.
        /// </summary>
        private System.Windows.Forms.DataGridView dgvData;
        private System.Windows.Forms.DataGridViewTextBoxColumn key;
        private System.Windows.Forms.DataGridViewTextBoxColumn value;
        private System.Windows.Forms.DataGridViewTextBoxColumn type;
        private System.Windows.Forms.Button btn_Save;
        private System.Windows.Forms.Button btn_Open;
        /// <summary>
        /// The panel's 65-pixel top padding leaves room for the icon and the two labels, which sit
        /// directly on the control above it.
        /// </summary>
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;

        /// <summary>
        /// Scratch fields reused by both loops in ucRegistry_Load; after loading they hold only the
        /// last key and value processed, not any selection.
        /// </summary>
        private string _key = string.Empty;
        private string _value = string.Empty;

        /// <summary>
        /// ctor
        /// </summary>
        public ucRegistry()
		{
            // Besides building the controls, this wires Load to ucRegistry_Load and the two button
            // click handlers, so the grid is filled when the control first loads.
            InitializeComponent ();
		}

        /// <summary>
        /// load the data grid with values from the registry
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ucRegistry_Load(object sender, EventArgs e)
        {
            // Per-row description, reset on each iteration so a fallback mark from one key does
            // not carry over to the next.
            string vtype;

            // CreateSubKey opens the per-user key and creates it if it is missing, so loading this
            // page can create it. The machine key is opened read-only and is null when absent,
            // which is why every machine read checks for null.
            RegistryKey hkeyUser = Registry.CurrentUser.CreateSubKey(RegistryController.Instance.CallInfoRoot);
            RegistryKey hkeyLocalMatch = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RegistryController.Instance.CallInfoRoot);
            
            // One row per enum member, using the member's name as the registry value name.
            foreach (RegistryController.eRegKeys val in Enum.GetValues(typeof(RegistryController.eRegKeys)))
            {
                this._key = val.ToString();
                this._value = string.Empty;
                vtype = string.Empty;

                if (hkeyUser != null)
                {
                    // Passing string.Empty as the default makes a missing value come back as ""
                    // rather than null, so ToString is safe here.
                    this._value = hkeyUser.GetValue(_key, string.Empty).ToString();
                }

                //NOTE: if the value is null or empty - maybe it's assigned globally
                if (_value == string.Empty && hkeyLocalMatch != null)
                {
                    // The machine value is consulted only when the user value is empty. For
                    // example, if TMO is missing for the user but is "5" on the machine, the row
                    // becomes TMO, 5, Information. A value present in neither key stays empty with
                    // an empty description.
                    this._value = hkeyLocalMatch.GetValue(_key, string.Empty).ToString();
                    if (_value.Length > 0)
                    {
                        vtype = "Information";
                    }
                }

                // CreateCells builds cells that match dgvData's three columns, so indexes 0, 1 and
                // 2 map to Key, Value and Description.
                DataGridViewRow row = new DataGridViewRow();
                row.CreateCells(this.dgvData);
                row.Cells[0].Value = _key;
                row.Cells[1].Value = _value;
                row.Cells[2].Value = vtype;
                dgvData.Rows.Add(row);
            }

            // The remaining names are read one by one with the same user-then-machine lookup as
            // the enum loop, one block per name.
            string type = string.Empty;
            string val1 = hkeyUser.GetValue("TMO", string.Empty).ToString();
            if (val1 == string.Empty && hkeyLocalMatch != null)
            {
                val1 = hkeyLocalMatch.GetValue("TMO", string.Empty).ToString();
                if (val1.Length > 0)
                {
                    type = "Information";
                }
            }
            DataGridViewRow row1;
            row1 = new DataGridViewRow();
            row1.CreateCells(this.dgvData);
            row1.Cells[0].Value = "TMO";
            row1.Cells[1].Value = val1;
            row1.Cells[2].Value = type;
            dgvData.Rows.Add(row1);

            // Resetting type before each block is required; without it, an "Information" mark from
            // the previous name would also label this row.
            type = string.Empty;
            string val2 = hkeyUser.GetValue("TMOPhone", string.Empty).ToString();
            if (val2 == string.Empty && hkeyLocalMatch != null)
            {
                val2 = hkeyLocalMatch.GetValue("TMOPhone", string.Empty).ToString();
                if (val2.Length > 0)
                {
                    type = "Information";
                }
            }
            DataGridViewRow row2;
            row2 = new DataGridViewRow();
            row2.CreateCells(this.dgvData);
            row2.Cells[0].Value = "TMOPhone";
            row2.Cells[1].Value = val2;
            row2.Cells[2].Value = type;
            dgvData.Rows.Add(row2);


            type = string.Empty;
            string val4 = hkeyUser.GetValue("Extension", string.Empty).ToString();
            if (val4 == string.Empty && hkeyLocalMatch != null)
            {
                val4 = hkeyLocalMatch.GetValue("Extension", string.Empty).ToString();
                if (val4.Length > 0)
                {
                    type = "Information";
                }
            }
            DataGridViewRow row4;
            row4 = new DataGridViewRow();
            row4.CreateCells(this.dgvData);
            row4.Cells[0].Value = "Extension";
            row4.Cells[1].Value = val4;
            row4.Cells[2].Value = type;
            dgvData.Rows.Add(row4);


            type = string.Empty;
            string val5 = hkeyUser.GetValue("LastNumber", string.Empty).ToString();
            if (val5 == string.Empty && hkeyLocalMatch != null)
            {
                val5 = hkeyLocalMatch.GetValue("LastNumber", string.Empty).ToString();
                if (val5.Length > 0)
                {
                    type = "Information";
                }
            }
            DataGridViewRow row5;
            row5 = new DataGridViewRow();
            row5.CreateCells(this.dgvData);
            row5.Cells[0].Value = "LastNumber";
            row5.Cells[1].Value = val5;
            row5.Cells[2].Value = type;
            dgvData.Rows.Add(row5);

            type = string.Empty;
            string val6 = hkeyUser.GetValue("LogDir", string.Empty).ToString();
            if (val6 == string.Empty && hkeyLocalMatch != null)
            {
                val6 = hkeyLocalMatch.GetValue("LogDir", string.Empty).ToString();
                if (val6.Length > 0)
                {
                    type = "Information";
                }
            }
            DataGridViewRow row6;
            row6 = new DataGridViewRow();
            row6.CreateCells(this.dgvData);
            row6.Cells[0].Value = "LogDir";
            row6.Cells[1].Value = val6;
            row6.Cells[2].Value = type;
            dgvData.Rows.Add(row6);

            type = string.Empty;
            string val7 = hkeyUser.GetValue("InstallDir", string.Empty).ToString();
            if (val7 == string.Empty && hkeyLocalMatch != null)
            {
                val7 = hkeyLocalMatch.GetValue("InstallDir", string.Empty).ToString();
                if (val7.Length > 0)
                {
                    type = "Information";
                }
            }
            DataGridViewRow row7;
            row7 = new DataGridViewRow();
            row7.CreateCells(this.dgvData);
            row7.Cells[0].Value = "InstallDir";
            row7.Cells[1].Value = val7;
            row7.Cells[2].Value = type;
            dgvData.Rows.Add(row7);

            type = string.Empty;
            string val8 = hkeyUser.GetValue("LogLevel", string.Empty).ToString();
            if (val8 == string.Empty && hkeyLocalMatch != null)
            {
                val8 = hkeyLocalMatch.GetValue("LogLevel", string.Empty).ToString();
                if (val8.Length > 0)
                {
                    type = "Information";
                }
            }
            DataGridViewRow row8;
            row8 = new DataGridViewRow();
            row8.CreateCells(this.dgvData);
            row8.Cells[0].Value = "LogLevel";
            row8.Cells[1].Value = val8;
            row8.Cells[2].Value = type;
            dgvData.Rows.Add(row8);

            type = string.Empty;
            string val9 = hkeyUser.GetValue("LogName", string.Empty).ToString();
            if (val9 == string.Empty && hkeyLocalMatch != null)
            {
                val9 = hkeyLocalMatch.GetValue("LogName", string.Empty).ToString();
                if (val9.Length > 0)
                {
                    type = "Information";
                }
            }
            DataGridViewRow row9;
            row9 = new DataGridViewRow();
            row9.CreateCells(this.dgvData);
            row9.Cells[0].Value = "LogName";
            row9.Cells[1].Value = val9;
            row9.Cells[2].Value = type;
            dgvData.Rows.Add(row9);
            
            type = string.Empty;
            string val10 = hkeyUser.GetValue("TeleSales", string.Empty).ToString();
            if (val10 == string.Empty && hkeyLocalMatch != null)
            {
                val10 = hkeyLocalMatch.GetValue("TeleSales",string.Empty).ToString();
                if (val10.Length > 0)
                {
                    type = "Information";
                }
            }
            DataGridViewRow row10;
            row10 = new DataGridViewRow();
            row10.CreateCells(this.dgvData);
            row10.Cells[0].Value = "TeleSales";
            row10.Cells[1].Value = val10;
            row10.Cells[2].Value = type;
            dgvData.Rows.Add(row10);

            type = string.Empty;
            // Phone is read last, but the sort below places it by name among the other rows.
            string val3 = hkeyUser.GetValue("Phone", string.Empty).ToString();
            if (val3 == string.Empty && hkeyLocalMatch != null)
            {
                val3 = hkeyLocalMatch.GetValue("Phone", string.Empty).ToString();
                if (val3.Length > 0)
                {
                    type = "Information";
                }
            }
            DataGridViewRow row3;
            row3 = new DataGridViewRow();
            row3.CreateCells(this.dgvData);
            row3.Cells[0].Value = "Phone";
            row3.Cells[1].Value = val3;
            row3.Cells[2].Value = type;
            dgvData.Rows.Add(row3);

            ///sort rows
            DataGridViewColumn column = dgvData.Columns[0];
            // Sorts the rows ascending by the Key text, so the order in which the registry rows
            // were added does not affect their display. For example, Extension comes before
            // LastNumber, which comes before Phone.
            dgvData.Sort(column, ListSortDirection.Ascending);

            // The empty catch means any exception while reading server settings silently stops
            // adding further server rows. The registry rows and any server rows already added
            // remain in the grid.
            try
            {
                foreach (object value in Enum.GetValues(typeof(ServerSettingsController.eServerConfigStrings)))
                {
                    _key = value.ToString();
                    // Replace removes every "_s" in the name, not only the suffix. For example,
                    // "A_sB_s" becomes "AB".
                    if (_key.EndsWith("_s"))
                    {
                        //NOTE: F-ing eServerConfigStrings and the members with the seeded '_s' that is removed later
                        _key = _key.Replace("_s", "");
                    }

                    // The stripped name is the key passed to ServerSettingsController's
                    // ReadSetting.
                    _value = ServerSettingsController.Instance.ReadSetting(_key);

                    DataGridViewRow row;
                    row = new DataGridViewRow();
                    row.CreateCells(this.dgvData);
                    row.Cells[0].Value = _key;
                    row.Cells[1].Value = _value;
                    // "Question" marks rows that come from server settings rather than from the
                    // registry.
                    row.Cells[2].Value = "Question";
                    dgvData.Rows.Add(row);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// override when a cell in the data grid is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
        }

        /// <summary>
        /// Handler to save the entire grid to a CSV file on the local disk.
        /// </summary>
        private void btn_Save_Click(object sender, EventArgs e)
        {
            System.IO.TextWriter writer = null;
            // The file name is appended directly to DebugFolderLocation, so that string must end
            // with a path separator for the file to land inside the folder. StreamWriter created
            // this way overwrites any existing file.
            string savePath = Debugger.DebugFolderLocation + @"CRMCacheRegistryValues.csv";
            try
            {
                var output = new System.IO.StreamWriter(savePath);
                writer = output;

                int rowCount = dgvData.Rows.Count;
                int i;
                // Each row becomes one line of its cell texts joined by commas, with no quoting.
                // For example, a row TMO, 5, Information is written as "TMO,5,Information". A
                // value that contains a comma therefore adds extra fields to that line.
                for (i = 0; i < rowCount; i++)
                {
                    int columnCount = dgvData.Rows[i].Cells.Count;
                    string value = string.Empty;
                    for (int j = 0; j < columnCount; j++)
                    {
                        if (j > 0)
                        {
                            value += ",";
                        }
                        // A cell whose Value is null throws here; the exception is handled by the
                        // catch below.
                        value += dgvData.Rows[i].Cells[j].Value.ToString();
                    }
                    writer.WriteLine(value);
                }
                writer.Close();
                // Shown only after the writer is closed, so the reported file is complete when the
                // user opens it.
                MessageBox.Show("Configuration values are available at: " + savePath + ".", "Export to CSV");
            }
            catch (Exception ex)
            {
                // Failures to create the file, write to it, or read a cell are all reported as a
                // message box with the exception text.
                MessageBox.Show(ex.Message, "Oops");
            }
        }

        /// <summary>
        /// Handler to open the debug folder
        /// </summary>
        private void btn_Open_Click(object sender, EventArgs e)
        {
            //open a windows explorer to the debug folder
            var proc1 = new ProcessStartInfo();
            // The folder path itself is used as the file name to start.
            proc1.FileName = Debugger.DebugFolderLocation; ;
            Process.Start(proc1);
        }

        /// <summary>
        /// dispose of components
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose( bool disposing )
		{
			// Managed components are released only when called with disposing true, following the
			// standard dispose pattern.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			// The base class is disposed on both the disposing and the finalizer path.
			base.Dispose( disposing );
		}

        /// <summary>
        /// create the form
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ucRegistry));
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.btn_Open = new System.Windows.Forms.Button();
            this.btn_Save = new System.Windows.Forms.Button();
            this.dgvData = new System.Windows.Forms.DataGridView();
            this.key = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.value = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.type = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.pb_Icon = new System.Windows.Forms.PictureBox();
            this.lblHeader = new System.Windows.Forms.Label();
            this.lblDesc = new System.Windows.Forms.Label();
            this.tableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvData)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_Icon)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.AutoSize = true;
            this.tableLayoutPanel.ColumnCount = 3;
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 120F));
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 120F));
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.Controls.Add(this.btn_Open, 1, 1);
            this.tableLayoutPanel.Controls.Add(this.btn_Save, 0, 1);
            this.tableLayoutPanel.Controls.Add(this.dgvData, 0, 0);
            this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.Padding = new System.Windows.Forms.Padding(0, 65, 0, 0);
            this.tableLayoutPanel.RowCount = 2;
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel.Size = new System.Drawing.Size(585, 577);
            this.tableLayoutPanel.TabIndex = 102;
            // 
            // btn_Open
            // 
            this.btn_Open.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btn_Open.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Open.Location = new System.Drawing.Point(123, 550);
            this.btn_Open.Name = "btn_Open";
            this.btn_Open.Size = new System.Drawing.Size(114, 24);
            this.btn_Open.TabIndex = 101;
            this.btn_Open.Text = "Debug Folder";
            this.btn_Open.UseVisualStyleBackColor = true;
            this.btn_Open.Click += new System.EventHandler(this.btn_Open_Click);
            // 
            // btn_Save
            // 
            this.btn_Save.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btn_Save.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Save.Location = new System.Drawing.Point(3, 550);
            this.btn_Save.Name = "btn_Save";
            this.btn_Save.Size = new System.Drawing.Size(114, 24);
            this.btn_Save.TabIndex = 100;
            this.btn_Save.Text = "Export to CSV";
            this.btn_Save.UseVisualStyleBackColor = true;
            this.btn_Save.Click += new System.EventHandler(this.btn_Save_Click);
            // 
            // dgvData
            // 
            this.dgvData.AllowUserToAddRows = false;
            this.dgvData.AllowUserToDeleteRows = false;
            this.dgvData.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvData.BackgroundColor = System.Drawing.Color.White;
            this.dgvData.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvData.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.key,
            this.value,
            this.type});
            this.tableLayoutPanel.SetColumnSpan(this.dgvData, 3);
            this.dgvData.Location = new System.Drawing.Point(3, 68);
            this.dgvData.MultiSelect = false;
            this.dgvData.Name = "dgvData";
            this.dgvData.ReadOnly = true;
            this.dgvData.RowTemplate.DefaultCellStyle.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dgvData.Size = new System.Drawing.Size(579, 476);
            this.dgvData.TabIndex = 99;
            this.dgvData.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellContentClick);
            // 
            // key
            // 
            this.key.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.key.HeaderText = "Key";
            this.key.Name = "key";
            this.key.ReadOnly = true;
            this.key.Width = 50;
            // 
            // value
            // 
            this.value.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.value.HeaderText = "Value";
            this.value.Name = "value";
            this.value.ReadOnly = true;
            this.value.Width = 59;
            // 
            // type
            // 
            this.type.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            this.type.HeaderText = "Description";
            this.type.Name = "Description";
            this.type.ReadOnly = true;
            this.type.Width = 73;
            // 
            // pb_Icon
            // 
            this.pb_Icon.Image = ((System.Drawing.Image)(resources.GetObject("pb_Icon.Image")));
            this.pb_Icon.Location = new System.Drawing.Point(13, 0);
            this.pb_Icon.Name = "pb_Icon";
            this.pb_Icon.Size = new System.Drawing.Size(32, 32);
            this.pb_Icon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pb_Icon.TabIndex = 98;
            this.pb_Icon.TabStop = false;
            // 
            // lblHeader
            // 
            this.lblHeader.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblHeader.BackColor = System.Drawing.Color.Gainsboro;
            this.lblHeader.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHeader.Location = new System.Drawing.Point(3, 45);
            this.lblHeader.Name = "lblHeader";
            this.lblHeader.Size = new System.Drawing.Size(579, 17);
            this.lblHeader.TabIndex = 97;
            this.lblHeader.Text = "Debug CRM C8 Client Configuration Values";
            // 
            // lblDesc
            // 
            this.lblDesc.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDesc.Location = new System.Drawing.Point(51, 0);
            this.lblDesc.Name = "lblDesc";
            this.lblDesc.Size = new System.Drawing.Size(520, 28);
            this.lblDesc.TabIndex = 96;
            this.lblDesc.Text = "View all the configuration values that have been read from the registry.";
            this.lblDesc.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // ucRegistry
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pb_Icon);
            this.Controls.Add(this.lblHeader);
            this.Controls.Add(this.lblDesc);
            this.Controls.Add(this.tableLayoutPanel);
            this.Name = "ucRegistry";
            this.Load += new System.EventHandler(this.ucRegistry_Load);
            this.tableLayoutPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvData)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_Icon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
    }
}
