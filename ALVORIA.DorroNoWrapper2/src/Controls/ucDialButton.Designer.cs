namespace ALVORIA.DorroNoWrapper2.Controls
{
    partial class ucDialButton
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ucDialButton));
            this.pnlCrmAdditionalInterfaces = new System.Windows.Forms.ComboBox();
            this.pnlDefaultInterface = new System.Windows.Forms.Panel();
            this.pnlCrmInterface = new System.Windows.Forms.Panel();
            this.lblOriginalCrmINterfaceFMT = new System.Windows.Forms.Label();
            this.icoCrm = new System.Windows.Forms.Panel();
            this.pnlAdditionalPlugins = new System.Windows.Forms.Panel();
            this.pnlDefaultInterface.SuspendLayout();
            this.pnlCrmInterface.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlCrmAdditionalInterfaces
            // 
            this.pnlCrmAdditionalInterfaces.BackColor = System.Drawing.Color.FromArgb(207, 221, 244);
            this.pnlCrmAdditionalInterfaces.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlCrmAdditionalInterfaces.DropDownWidth = 19;
            this.pnlCrmAdditionalInterfaces.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.pnlCrmAdditionalInterfaces.FormattingEnabled = true;
            this.pnlCrmAdditionalInterfaces.Items.AddRange(new object[] {
            StringLookup.cq(1579074462),
            StringLookup.cq(1579074533)});
            this.pnlCrmAdditionalInterfaces.Location = new System.Drawing.Point(0, 0);
            this.pnlCrmAdditionalInterfaces.Margin = new System.Windows.Forms.Padding(0);
            this.pnlCrmAdditionalInterfaces.Name = StringLookup.cq(1579074544);
            this.pnlCrmAdditionalInterfaces.Size = new System.Drawing.Size(102, 21);
            this.pnlCrmAdditionalInterfaces.TabIndex = 1;
            this.pnlCrmAdditionalInterfaces.Visible = false;
            this.pnlCrmAdditionalInterfaces.SelectedIndexChanged += new System.EventHandler(this.cboCrmAdditionalInterfaces_SelectedIndexChanged);
            // 
            // pnlDefaultInterface
            // 
            this.pnlDefaultInterface.BackColor = System.Drawing.Color.Transparent;
            this.pnlDefaultInterface.BackgroundImage = ((System.Drawing.Image)(resources.GetObject(StringLookup.cq(1579074496))));
            this.pnlDefaultInterface.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnlDefaultInterface.Controls.Add(this.pnlCrmInterface);
            this.pnlDefaultInterface.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlDefaultInterface.Location = new System.Drawing.Point(0, 0);
            this.pnlDefaultInterface.Name = StringLookup.cq(1579073582);
            this.pnlDefaultInterface.Size = new System.Drawing.Size(102, 22);
            this.pnlDefaultInterface.TabIndex = 2;
            // 
            // pnlCrmInterface
            // 
            this.pnlCrmInterface.Controls.Add(this.lblOriginalCrmINterfaceFMT);
            this.pnlCrmInterface.Controls.Add(this.icoCrm);
            this.pnlCrmInterface.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlCrmInterface.Location = new System.Drawing.Point(0, 0);
            this.pnlCrmInterface.Name = StringLookup.cq(1579073540);
            this.pnlCrmInterface.Size = new System.Drawing.Size(102, 22);
            this.pnlCrmInterface.TabIndex = 0;
            // 
            // lblOriginalCrmINterfaceFMT
            // 
            this.lblOriginalCrmINterfaceFMT.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblOriginalCrmINterfaceFMT.Font = new System.Drawing.Font(StringLookup.cq(1579073561), 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblOriginalCrmINterfaceFMT.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblOriginalCrmINterfaceFMT.Location = new System.Drawing.Point(32, 0);
            this.lblOriginalCrmINterfaceFMT.Name = StringLookup.cq(1579073643);
            this.lblOriginalCrmINterfaceFMT.Size = new System.Drawing.Size(70, 22);
            this.lblOriginalCrmINterfaceFMT.TabIndex = 1;
            this.lblOriginalCrmINterfaceFMT.Text = StringLookup.cq(1579073652);
            this.lblOriginalCrmINterfaceFMT.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblOriginalCrmINterfaceFMT.MouseLeave += new System.EventHandler(this.ucClickToDialCrm_MouseLeave);
            this.lblOriginalCrmINterfaceFMT.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ucClickToDialCrm_MouseMove);
            this.lblOriginalCrmINterfaceFMT.Click += new System.EventHandler(this.lblOriginalCrmINterfaceFMT_Click);
            // 
            // icoCrm
            // 
            this.icoCrm.BackgroundImage = ((System.Drawing.Image)(resources.GetObject(StringLookup.cq(1579073603))));
            this.icoCrm.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.icoCrm.Dock = System.Windows.Forms.DockStyle.Left;
            this.icoCrm.Location = new System.Drawing.Point(0, 0);
            this.icoCrm.Name = StringLookup.cq(1579073629);
            this.icoCrm.Size = new System.Drawing.Size(32, 22);
            this.icoCrm.TabIndex = 0;
            this.icoCrm.MouseLeave += new System.EventHandler(this.ucClickToDialCrm_MouseLeave);
            this.icoCrm.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ucClickToDialCrm_MouseMove);
            this.icoCrm.Click += new System.EventHandler(this.pnlCrmAdditionalInterfaces_Click);
            // 
            // pnlAdditionalPlugins
            // 
            this.pnlAdditionalPlugins.BackColor = System.Drawing.Color.FromArgb(64, 119, 188);
            this.pnlAdditionalPlugins.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlAdditionalPlugins.Location = new System.Drawing.Point(102, 0);
            this.pnlAdditionalPlugins.Name = StringLookup.cq(1579073711);
            this.pnlAdditionalPlugins.Size = new System.Drawing.Size(0, 22);
            this.pnlAdditionalPlugins.TabIndex = 3;
            this.pnlAdditionalPlugins.Visible = false;
            // 
            // ucDialButton
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(64, 119, 188);
            this.Controls.Add(this.pnlAdditionalPlugins);
            this.Controls.Add(this.pnlDefaultInterface);
            this.Controls.Add(this.pnlCrmAdditionalInterfaces);
            this.Name = StringLookup.cq(1579073674);
            this.Size = new System.Drawing.Size(102, 22);
            this.Click += new System.EventHandler(this.pnlDefaultInterface_Click);
            this.pnlDefaultInterface.ResumeLayout(false);
            this.pnlCrmInterface.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ComboBox pnlCrmAdditionalInterfaces;
        private System.Windows.Forms.Panel pnlDefaultInterface;
        private System.Windows.Forms.Panel pnlCrmInterface;
        private System.Windows.Forms.Label lblOriginalCrmINterfaceFMT;
        private System.Windows.Forms.Panel icoCrm;
        private System.Windows.Forms.Panel pnlAdditionalPlugins;
    }
}
