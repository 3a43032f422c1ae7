/*
 * Provides a modal window that drives a simulation plugin by hand. The Call button ends any active
 * call and then raises a fake incoming call for the number typed in the combo box, while the Drop
 * button forces the current call to end. Numbers used before are kept newest first and refill the
 * combo box after each call.
 */
using ALVORIA.CrmDataProvider.UserControls;
using ALVORIA.PluginInterfaces.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace ALVORIA.SimulationWrapper
{
    /// <summary>
    /// Window for simulating calls on the simulation plugin.
    /// </summary>
    public class Simulator : System.Windows.Forms.Form
    {
        /// <summary>
        /// Set once by the public constructor; both button handlers call into it, so the window
        /// works only when built through that constructor.
        /// </summary>
        private SimulationWrapper plugin;
        private IContainer components;
        private Label label1;
        private Button btnDrop;
        private Button btnCall;
        private ComboBox cboNumber;
        private InfoListItem ilbCaller;
        /// <summary>
        /// Holds each dialled number once, newest first, and lives only as long as this window.
        /// </summary>
        System.Collections.Generic.List<string> previousNumbers = new System.Collections.Generic.List<string>(); 


        private Simulator()
        {
            // This call is required by the Windows Form Designer.
            this.InitializeComponent();
        }

        /// <summary>
        /// Creates a simulator window for the given plugin.
        /// </summary>
        /// <param name="inPLugin">The simulation plugin to drive.</param>
        public Simulator(ILinePlugin inPLugin) 
            : this()
        {
            // The cast throws InvalidCastException when the given plugin is not a
            // SimulationWrapper.
            plugin = (SimulationWrapper)inPLugin;
        }

        #region Clean up 

        /// <summary>
        /// Clean up any resources being used
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
        #region Events
        private void btnCall_Click(object sender, EventArgs e)
        {
            // drop current call if present

            if (plugin.CallActive)
            {
                plugin.DropCall();
            }


            // place the new call
            if (!plugin.CallActive)
            {
                string inCaller = cboNumber.Text;

                // Moving a repeated number to the front keeps the list free of duplicates; for
                // example, with the list [B, A], calling A gives [A, B].
                if (previousNumbers.Contains(inCaller))
                {
                    previousNumbers.Remove(inCaller);
                }
                previousNumbers.Insert(0, inCaller);
                cboNumber.Items.Clear();
                cboNumber.Items.AddRange(previousNumbers.ToArray());

                plugin.RaiseIncomingCall(inCaller);
            }
        }

        private void btnDrop_Click(object sender, EventArgs e)
        {
            plugin.ForceDropCall();
        }
        #endregion
        #region Methods
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Simulator));
            this.label1 = new System.Windows.Forms.Label();
            this.btnDrop = new System.Windows.Forms.Button();
            this.btnCall = new System.Windows.Forms.Button();
            this.cboNumber = new System.Windows.Forms.ComboBox();
            this.ilbCaller = new ALVORIA.CrmDataProvider.UserControls.InfoListItem();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(27, 104);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(73, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Phone number:";
            // 
            // btnDrop
            // 
            this.btnDrop.Image = ((System.Drawing.Image)(resources.GetObject("btnDrop.Image")));
            this.btnDrop.Location = new System.Drawing.Point(194, 170);
            this.btnDrop.Name = "btnDrop";
            this.btnDrop.Size = new System.Drawing.Size(82, 28);
            this.btnDrop.TabIndex = 2;
            this.btnDrop.Text = "Drop";
            this.btnDrop.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnDrop.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnDrop.UseVisualStyleBackColor = true;
            this.btnDrop.Click += new System.EventHandler(this.btnDrop_Click);
            // 
            // btnCall
            // 
            this.btnCall.Image = ((System.Drawing.Image)(resources.GetObject("btnCall.Image")));
            this.btnCall.Location = new System.Drawing.Point(285, 170);
            this.btnCall.Name = "btnCall";
            this.btnCall.Size = new System.Drawing.Size(82, 28);
            this.btnCall.TabIndex = 3;
            this.btnCall.Text = "Call";
            this.btnCall.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnCall.UseVisualStyleBackColor = true;
            this.btnCall.Click += new System.EventHandler(this.btnCall_Click);
            // 
            // cboNumber
            // 
            this.cboNumber.FormattingEnabled = true;
            this.cboNumber.Location = new System.Drawing.Point(106, 101);
            this.cboNumber.Name = "cboNumber";
            this.cboNumber.Size = new System.Drawing.Size(242, 21);
            this.cboNumber.TabIndex = 4;
            // 
            // ilbCaller
            // 
            this.ilbCaller.BackColor = System.Drawing.Color.White;
            this.ilbCaller.Details = "Start a fake incoming call.";
            this.ilbCaller.Dock = System.Windows.Forms.DockStyle.Top;
            this.ilbCaller.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ilbCaller.Header = "Simulated Caller";
            this.ilbCaller.IsChecked = false;
            this.ilbCaller.LinkName = "";
            this.ilbCaller.LinkTarget = null;
            this.ilbCaller.LinkVisible = false;
            this.ilbCaller.Location = new System.Drawing.Point(0, 0);
            this.ilbCaller.Name = "ilbCaller";
            this.ilbCaller.ShowCheckbox = false;
            this.ilbCaller.Size = new System.Drawing.Size(392, 66);
            this.ilbCaller.TabIndex = 5;
            this.ilbCaller.Tag2 = null;
            // 
            // Simulator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(392, 210);
            this.Controls.Add(this.ilbCaller);
            this.Controls.Add(this.cboNumber);
            this.Controls.Add(this.btnCall);
            this.Controls.Add(this.btnDrop);
            this.Controls.Add(this.label1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Simulator";
            this.Text = "Simulator";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
