/*
 * A settings panel whose only child is one group box. The panel has no event handlers, and its
 * only logic is building the layout and disposing its container.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.DPController;
using Microsoft.Win32;

namespace NorreVio.SettingsWindow
{
    public class ucDialingRules : ucBase
    {
        private IContainer components;
        private GroupBox grpDialingRules;

        public ucDialingRules()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places the group box at a fixed position and size and adds it to the panel.
        /// </summary>
        private void InitializeComponent()
        {
            this.grpDialingRules = new GroupBox();
            this.SuspendLayout();
            // 
            // grpDialingRules
            // 
            this.grpDialingRules.Location = new Point(37, 82);
            this.grpDialingRules.Name = StringLookup.ii(-1439249100);
            this.grpDialingRules.Size = new Size(500, 110);
            this.grpDialingRules.TabIndex = 0;
            this.grpDialingRules.TabStop = false;
            this.grpDialingRules.Text = StringLookup.ii(-1439244782);
            // 
            // ucDialingRules
            // 
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.grpDialingRules);
            this.Name = StringLookup.ii(-1439245834);
            this.ResumeLayout(false);
        }
    }
}
