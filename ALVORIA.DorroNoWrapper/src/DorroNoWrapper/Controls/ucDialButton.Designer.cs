namespace ALVORIA.DorroNoWrapper.Controls
{
    partial class ucDialButton
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ucDialButton));
            this.ddl_Dial = new System.Windows.Forms.ComboBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.lbl_button = new System.Windows.Forms.Label();
            this.btn_default = new System.Windows.Forms.Panel();
            this.pnl_plugins = new System.Windows.Forms.Panel();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // ddl_Dial
            // 
            this.ddl_Dial.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(207)))), ((int)(((byte)(221)))), ((int)(((byte)(244)))));
            this.ddl_Dial.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ddl_Dial.DropDownWidth = 19;
            this.ddl_Dial.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.ddl_Dial.FormattingEnabled = true;
            this.ddl_Dial.Items.AddRange(new object[] {
            "Dial",
            "Tele"});
            this.ddl_Dial.Location = new System.Drawing.Point(0, 0);
            this.ddl_Dial.Margin = new System.Windows.Forms.Padding(0);
            this.ddl_Dial.Name = "ddl_Dial";
            this.ddl_Dial.Size = new System.Drawing.Size(102, 21);
            this.ddl_Dial.TabIndex = 1;
            this.ddl_Dial.Visible = false;
            this.ddl_Dial.SelectedIndexChanged += new System.EventHandler(this.ddl_Dial_SelectedIndexChanged);
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.Transparent;
            this.panel2.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel2.BackgroundImage")));
            this.panel2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.panel2.Controls.Add(this.panel3);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(102, 22);
            this.panel2.TabIndex = 2;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.lbl_button);
            this.panel3.Controls.Add(this.btn_default);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(102, 22);
            this.panel3.TabIndex = 0;
            // 
            // lbl_button
            // 
            this.lbl_button.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbl_button.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_button.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lbl_button.Location = new System.Drawing.Point(32, 0);
            this.lbl_button.Name = "lbl_button";
            this.lbl_button.Size = new System.Drawing.Size(70, 22);
            this.lbl_button.TabIndex = 1;
            this.lbl_button.Text = "Enquiry";
            this.lbl_button.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lbl_button.MouseLeave += new System.EventHandler(this.panel3_MouseLeave);
            this.lbl_button.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panel3_MouseMove);
            this.lbl_button.Click += new System.EventHandler(this.lbl_button_Click);
            // 
            // btn_default
            // 
            this.btn_default.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btn_default.BackgroundImage")));
            this.btn_default.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btn_default.Dock = System.Windows.Forms.DockStyle.Left;
            this.btn_default.Location = new System.Drawing.Point(0, 0);
            this.btn_default.Name = "btn_default";
            this.btn_default.Size = new System.Drawing.Size(32, 22);
            this.btn_default.TabIndex = 0;
            this.btn_default.MouseLeave += new System.EventHandler(this.panel3_MouseLeave);
            this.btn_default.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panel3_MouseMove);
            this.btn_default.Click += new System.EventHandler(this.btn_default_Click);
            // 
            // pnl_plugins
            // 
            this.pnl_plugins.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(119)))), ((int)(((byte)(188)))));
            this.pnl_plugins.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnl_plugins.Location = new System.Drawing.Point(102, 0);
            this.pnl_plugins.Name = "pnl_plugins";
            this.pnl_plugins.Size = new System.Drawing.Size(0, 22);
            this.pnl_plugins.TabIndex = 3;
            this.pnl_plugins.Visible = false;
            // 
            // ucDialButton
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(119)))), ((int)(((byte)(188)))));
            this.Controls.Add(this.pnl_plugins);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.ddl_Dial);
            this.Name = "ucDialButton";
            this.Size = new System.Drawing.Size(102, 22);
            this.Click += new System.EventHandler(this.panel3_Click);
            this.panel2.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ComboBox ddl_Dial;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Label lbl_button;
        private System.Windows.Forms.Panel btn_default;
        private System.Windows.Forms.Panel pnl_plugins;
    }
}
