/*
 * A WinForms list row that shows a bold header, a details text, an optional checkbox on the left
 * and an optional link that opens its target through the shell. When the user toggles the
 * checkbox, OnCheckedChanged is raised, but setting IsChecked from code is kept silent by a flag.
 * Setting LinkName or LinkTarget runs showLink, which decides whether the link is shown. It is
 * shown only when a target exists and LinkVisible is true.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace ALVORIA.CrmDataProvider.UserControls
{
    public class InfoListItem : UserControl, IInfoListItem
    {
        public event EventHandler OnCheckedChanged;
        public event EventHandler OnButtonClick;

        private object tag2;
        public object Tag2
        {
            get { return tag2; }
            set { tag2 = value; }
        }

        public InfoListItem()
        {
            InitializeComponent();
            checkBox1.CheckedChanged += new EventHandler(this.onCheckChanged);
        }

        /// <summary>
        /// Returns early in the designer, and also while the IsChecked setter is writing the
        /// checkbox, so only user toggles reach OnCheckedChanged subscribers.
        /// </summary>
        private void onCheckChanged(object sender, EventArgs e)
        {
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime) return;
            if (!updatesuspended)
            {
                if (OnCheckedChanged != null) OnCheckedChanged(this, e);
            }
        }

        private bool updatesuspended = false;
        public bool IsChecked
        {
            get { return checkBox1.Checked; }
            set
            {
                if (checkBox1.Checked != value)
                {
                    // CheckedChanged fires synchronously inside the assignment, so the flag must
                    // be raised before it and lowered after it; lowering it afterwards lets later
                    // user clicks notify again.
                    updatesuspended = true;
                    checkBox1.Checked = value;
                    updatesuspended = false;
                }
            }
        }

        /// <summary>
        /// A second gate beside the link target; showLink ANDs the two, so the link stays hidden
        /// when either is missing or false.
        /// </summary>
        private bool linkVisible = true;
        public bool LinkVisible
        {
            get { return this.linkVisible; }
            set
            {
                linkVisible = value;
                // In the designer only the field is stored and the child label's visibility is
                // left alone.
                if (LicenseManager.UsageMode != LicenseUsageMode.Designtime)
                    linkLabel.Visible = value;
            }
        }

        private bool showcheckbox = true;
        public bool ShowCheckbox
        { get { return showcheckbox; } set { showcheckbox = value; if (LicenseManager.UsageMode != LicenseUsageMode.Designtime) panel1.Visible = value; } }
        public string Header
        {
            get { return this.header.Text; }
            set { header.Text = value; }
        }

        public string Details
        {
            get { return details.Text; }
            set {
                // Null passes through unchanged. Doubled quotes are collapsed first, then
                // backslash-escaped quotes, so a""b and a\"b both display as a"b.
                string s = value;
                if(s != null)
                {
                    s = s.Replace("\"\"", "\"");
                    s = s.Replace("\\\"", "\"");
                }
                details.Text = s; 
            }
        }

        public string LinkName
        {
            get { return linkLabel.Text; }
            set
            {
                linkLabel.Text = value;
                showLink();
            }
        }

        private string link;
        public string LinkTarget
        {
            get { return this.link; }
            set { link = value; showLink(); }
        }

        /// <summary>
        /// An empty or null target hides the link; otherwise an empty link text falls back to the
        /// target itself, so a visible link is never blank.
        /// </summary>
        private void showLink()
        {
            bool visible = true;
            if (String.IsNullOrEmpty(LinkTarget))
            {
                visible = false;
            }
            else
            {
                if (String.IsNullOrEmpty(linkLabel.Text)) linkLabel.Text = LinkTarget;
                visible = true;
            }
            linkLabel.Visible = visible && linkVisible;
        }

        /// <summary>
        /// The target is handed to the shell. Failures of kind Win32Exception or
        /// FileNotFoundException are shown in a message box instead of propagating out of the click
        /// handler.
        /// </summary>
        private void linkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start(LinkTarget);
            }
            catch (Win32Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            catch (System.IO.FileNotFoundException ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public bool ShowButton { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public string ButtonText { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public event EventHandler OnOptionCheckedChanged;
        public Image Image { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public bool ShowOption { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public string OptionText { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public bool OptionChecked { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

        private IContainer components = null;
        private Panel panel1;
        private CheckBox checkBox1;
        private Panel panel2;
        private Label header;
        private LinkLabel linkLabel;
        private Label details;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.panel1 = new Panel();
            this.checkBox1 = new CheckBox();
            this.panel2 = new Panel();
            this.details = new Label();
            this.linkLabel = new LinkLabel();
            this.header = new Label();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // panel1
            this.panel1.Controls.Add(this.checkBox1);
            this.panel1.Dock = DockStyle.Left;
            this.panel1.Location = new Point(0, 0);
            this.panel1.Padding = new Padding(15, 0, 0, 0);
            this.panel1.Size = new Size(45, 83);
            this.panel1.TabIndex = 0;
            // checkBox1
            this.checkBox1.AutoSize = true;
            this.checkBox1.Dock = DockStyle.Fill;
            this.checkBox1.Location = new Point(15, 0);
            this.checkBox1.Size = new Size(30, 83);
            this.checkBox1.TabIndex = 0;
            this.checkBox1.TextAlign = ContentAlignment.MiddleCenter;
            this.checkBox1.UseVisualStyleBackColor = true;
            // panel2
            this.panel2.Controls.Add(this.details);
            this.panel2.Controls.Add(this.linkLabel);
            this.panel2.Controls.Add(this.header);
            this.panel2.Dock = DockStyle.Fill;
            this.panel2.Location = new Point(45, 0);
            this.panel2.Padding = new Padding(3);
            this.panel2.Size = new Size(459, 83);
            this.panel2.TabIndex = 1;
            // details
            this.details.Dock = DockStyle.Fill;
            this.details.Font = new Font(Control.DefaultFont.FontFamily, 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.details.Location = new Point(3, 20);
            this.details.Size = new Size(453, 47);
            this.details.TabIndex = 3;
            // linkLabel
            this.linkLabel.Dock = DockStyle.Bottom;
            this.linkLabel.Location = new Point(3, 67);
            this.linkLabel.Size = new Size(453, 13);
            this.linkLabel.TabIndex = 2;
            this.linkLabel.TabStop = true;
            this.linkLabel.Visible = false;
            this.linkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
            // header
            this.header.AutoSize = true;
            this.header.Dock = DockStyle.Top;
            this.header.Font = new Font(Control.DefaultFont.FontFamily, 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.header.Location = new Point(3, 3);
            this.header.Size = new Size(45, 17);
            this.header.TabIndex = 0;
            // InfoListItem
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Transparent;
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Font = new Font(Control.DefaultFont.FontFamily, 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.Size = new Size(504, 83);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// The interface's Tag maps onto the control's own Tag; Tag2 is a separate slot and is not
        /// touched here.
        /// </summary>
        object IInfoListItem.Tag { get { return this.Tag; } set { this.Tag = value; } }
    }
}
