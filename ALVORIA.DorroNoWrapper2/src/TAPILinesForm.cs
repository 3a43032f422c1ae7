/*
 * Shows a list of names in a single-column details list and lets the user pick one, reporting the
 * pick through ChoosenLineName and DialogResult. The three-argument constructor builds the
 * controls, sets the caption, stores the list and fills the view. The OK button copies the text of
 * the first selected item, and the other button clears the name and cancels.
 */
using ALVORIA.PluginInterfaces.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ALVORIA.DorroNoWrapper2
{
    /// <summary>
    /// Modal picker that returns the chosen name in ChoosenLineName with DialogResult OK, or an
    /// empty name with Cancel.
    /// </summary>
    public class TAPILinesForm : Form
    {
        /// <summary>
        /// Read only by FillLines; later changes to this list reach the view only if FillLines runs
        /// again.
        /// </summary>
        private List<string> allLines;
        private IKDTeleHandler myDorroNoHandler;
        string _choosenLineName = string.Empty;
        /// <summary>
        /// With this constructor the list is never filled.
        /// </summary>
        public TAPILinesForm()
        {
            InitializeComponent();
        }


        /// <summary>
        /// The list must not be null, because FillLines iterates it directly. The handler is stored
        /// but not used by this form.
        /// </summary>
        public TAPILinesForm(List<string> _allLines, IKDTeleHandler iDorroNoHandler, string title)
        {
            InitializeComponent();
            // Set after InitializeComponent because that method assigns its own Text, which would
            // otherwise replace the title.
            this.Text = title;
            allLines = _allLines;
            myDorroNoHandler = iDorroNoHandler;
            FillLines();
        }

        public string ChoosenLineName
        {
            get { return _choosenLineName; }
            set { _choosenLineName = value; }
        }

        private void FillLines()
        {
            // Clearing first makes a repeated call replace the entries rather than append
            // duplicates.
            l_View.Items.Clear();
            foreach (string lineName in allLines)
            {
                l_View.Items.Add(lineName, 0);
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            try
            {
                // With no selection, index 0 throws and is swallowed, so OK is still returned with
                // the previous ChoosenLineName, which is empty unless it was set from outside.
                ChoosenLineName = l_View.SelectedItems[0].Text.ToString();
            }
            catch { }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btn_CLose2_Click(object sender, EventArgs e)
        {
            // Cleared so that Cancel never hands back a name set earlier from outside.
            ChoosenLineName = string.Empty;
            DialogResult = DialogResult.Cancel;
            Close();
        }

        #region Designer
        private IContainer components;
        private GroupBox grp_Lines;
        private ListView l_View;
        private ColumnHeader col_LineName;
        private Panel pnl_Buttons;
        private Button btn_CLose2;
        private Button btnClose;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout is suspended while controls are configured and resumed at the end, so docking is
        /// worked out once.
        /// </summary>
        private void InitializeComponent()
        {
            this.grp_Lines = new GroupBox();
            this.l_View = new ListView();
            this.col_LineName = new ColumnHeader();
            this.pnl_Buttons = new Panel();
            this.btn_CLose2 = new Button();
            this.btnClose = new Button();
            this.grp_Lines.SuspendLayout();
            this.pnl_Buttons.SuspendLayout();
            this.SuspendLayout();
            // 
            // grp_Lines
            // 
            this.grp_Lines.Controls.Add(this.l_View);
            this.grp_Lines.Dock = DockStyle.Top;
            this.grp_Lines.Location = new Point(0, 0);
            this.grp_Lines.Name = StringLookup.cq(1579084962);
            this.grp_Lines.Size = new Size(411, 220);
            this.grp_Lines.TabIndex = 0;
            this.grp_Lines.TabStop = false;
            this.grp_Lines.Text = StringLookup.cq(1579084824);
            // 
            // l_View
            // 
            this.l_View.Columns.AddRange(new ColumnHeader[] { this.col_LineName });
            this.l_View.Dock = DockStyle.Fill;
            this.l_View.Location = new Point(3, 16);
            this.l_View.Name = StringLookup.cq(1579084908);
            this.l_View.Size = new Size(405, 201);
            this.l_View.TabIndex = 0;
            this.l_View.UseCompatibleStateImageBehavior = false;
            this.l_View.View = View.Details;
            // 
            // col_LineName
            // 
            this.col_LineName.Text = StringLookup.cq(1579084926);
            this.col_LineName.Width = 401;
            // 
            // pnl_Buttons
            // 
            this.pnl_Buttons.Controls.Add(this.btn_CLose2);
            this.pnl_Buttons.Controls.Add(this.btnClose);
            this.pnl_Buttons.Dock = DockStyle.Bottom;
            this.pnl_Buttons.Location = new Point(0, 223);
            this.pnl_Buttons.Name = StringLookup.cq(1579074347);
            this.pnl_Buttons.Size = new Size(411, 39);
            this.pnl_Buttons.TabIndex = 1;
            // 
            // btn_CLose2
            // 
            this.btn_CLose2.Location = new Point(336, 3);
            this.btn_CLose2.Name = StringLookup.cq(1579073967);
            this.btn_CLose2.Size = new Size(75, 23);
            this.btn_CLose2.TabIndex = 1;
            this.btn_CLose2.Text = StringLookup.cq(1579084979);
            this.btn_CLose2.UseVisualStyleBackColor = true;
            this.btn_CLose2.Click += new EventHandler(this.btn_CLose2_Click);
            // 
            // btnClose
            // 
            this.btnClose.Location = new Point(252, 3);
            this.btnClose.Name = StringLookup.cq(1579073931);
            this.btnClose.Size = new Size(75, 23);
            this.btnClose.TabIndex = 0;
            this.btnClose.Text = StringLookup.cq(1579084988);
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            // 
            // TAPILinesForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(411, 262);
            this.Controls.Add(this.pnl_Buttons);
            this.Controls.Add(this.grp_Lines);
            this.Name = StringLookup.cq(1579084933);
            this.Text = StringLookup.cq(1579084933);
            this.grp_Lines.ResumeLayout(false);
            this.pnl_Buttons.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
