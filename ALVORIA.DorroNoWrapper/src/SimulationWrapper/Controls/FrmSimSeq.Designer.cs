namespace ALVORIA.SimulationWrapper.Controls
{
    using ALVORIA.DorroNoWrapper;

    partial class FrmSimSeq
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose( bool disposing )
		{
			if ( disposing && ( this.components != null ) )
			{
				this.components.Dispose( );
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent( )
		{
			this.components = new System.ComponentModel.Container( );
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( FrmSimSeq ) );
			this.pnlTop = new System.Windows.Forms.Panel( );
			this.lblSequenceName = new System.Windows.Forms.Label( );
			this.pnlBottom = new System.Windows.Forms.Panel( );
			this.chkNoMaxDelay = new System.Windows.Forms.CheckBox( );
			this.btnStartSim = new System.Windows.Forms.Button( );
			this.btnSave = new System.Windows.Forms.Button( );
			this.btnLoad = new System.Windows.Forms.Button( );
			this.pnlContent = new System.Windows.Forms.Panel( );
			this.pnlEdit = new System.Windows.Forms.Panel( );
			this.lvSequence = new System.Windows.Forms.ListView( );
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader( );
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader( );
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader( );
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader( );
			this.columnHeader5 = new System.Windows.Forms.ColumnHeader( );
			this.columnHeader6 = new System.Windows.Forms.ColumnHeader( );
			this.columnHeader7 = new System.Windows.Forms.ColumnHeader( );
			this.columnHeader8 = new System.Windows.Forms.ColumnHeader( );
			this.imageList1 = new System.Windows.Forms.ImageList( this.components );
			this.pnlSeqDetail = new System.Windows.Forms.Panel( );
			this.label12 = new System.Windows.Forms.Label( );
			this.numDelay = new System.Windows.Forms.NumericUpDown( );
			this.panel2 = new System.Windows.Forms.Panel( );
			this.btnEventUpdate = new System.Windows.Forms.Button( );
			this.tbEventStr2 = new System.Windows.Forms.TextBox( );
			this.label11 = new System.Windows.Forms.Label( );
			this.tbEventStr = new System.Windows.Forms.TextBox( );
			this.label10 = new System.Windows.Forms.Label( );
			this.label6 = new System.Windows.Forms.Label( );
			this.numInt4 = new System.Windows.Forms.NumericUpDown( );
			this.label7 = new System.Windows.Forms.Label( );
			this.numInt3 = new System.Windows.Forms.NumericUpDown( );
			this.label8 = new System.Windows.Forms.Label( );
			this.numInt2 = new System.Windows.Forms.NumericUpDown( );
			this.label9 = new System.Windows.Forms.Label( );
			this.numInt1 = new System.Windows.Forms.NumericUpDown( );
			this.label5 = new System.Windows.Forms.Label( );
			this.cbEventType = new System.Windows.Forms.ComboBox( );
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog( );
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog( );
			this.pnlTop.SuspendLayout( );
			this.pnlBottom.SuspendLayout( );
			this.pnlContent.SuspendLayout( );
			this.pnlSeqDetail.SuspendLayout( );
			this.pnlEdit.SuspendLayout( );
			( (System.ComponentModel.ISupportInitialize)( this.numDelay ) ).BeginInit( );
			this.panel2.SuspendLayout( );
			( (System.ComponentModel.ISupportInitialize)( this.numInt4 ) ).BeginInit( );
			( (System.ComponentModel.ISupportInitialize)( this.numInt3 ) ).BeginInit( );
			( (System.ComponentModel.ISupportInitialize)( this.numInt2 ) ).BeginInit( );
			( (System.ComponentModel.ISupportInitialize)( this.numInt1 ) ).BeginInit( );
			this.SuspendLayout( );
			// 
			// pnlTop
			// 
			this.pnlTop.Controls.Add( this.lblSequenceName );
			this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlTop.Location = new System.Drawing.Point( 0, 0 );
			this.pnlTop.Name = "pnlTop";
			this.pnlTop.Padding = new System.Windows.Forms.Padding( 3 );
			this.pnlTop.Size = new System.Drawing.Size( 953, 42 );
			this.pnlTop.TabIndex = 0;
			// 
			// lblSequenceName
			// 
			this.lblSequenceName.AutoEllipsis = true;
			this.lblSequenceName.Dock = System.Windows.Forms.DockStyle.Left;
			this.lblSequenceName.Location = new System.Drawing.Point( 3, 3 );
			this.lblSequenceName.Name = "lblSequenceName";
			this.lblSequenceName.Size = new System.Drawing.Size( 637, 36 );
			this.lblSequenceName.TabIndex = 2;
			this.lblSequenceName.Text = "Event";
			this.lblSequenceName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// pnlBottom
			// 
			this.pnlBottom.Controls.Add( this.chkNoMaxDelay );
			this.pnlBottom.Controls.Add( this.btnStartSim );
			this.pnlBottom.Controls.Add( this.btnSave );
			this.pnlBottom.Controls.Add( this.btnLoad );
			this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlBottom.Location = new System.Drawing.Point( 0, 550 );
			this.pnlBottom.Name = "pnlBottom";
			this.pnlBottom.Size = new System.Drawing.Size( 953, 50 );
			this.pnlBottom.TabIndex = 2;
			// 
			// chkNoMaxDelay
			// 
			this.chkNoMaxDelay.AutoSize = true;
			this.chkNoMaxDelay.Checked = true;
			this.chkNoMaxDelay.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkNoMaxDelay.Location = new System.Drawing.Point( 121, 20 );
			this.chkNoMaxDelay.Name = "chkNoMaxDelay";
			this.chkNoMaxDelay.Size = new System.Drawing.Size( 141, 17 );
			this.chkNoMaxDelay.TabIndex = 5;
			this.chkNoMaxDelay.Text = "Limit delay to 5 seconds";
			this.chkNoMaxDelay.UseVisualStyleBackColor = true;
			// 
			// btnStartSim
			// 
			this.btnStartSim.Anchor = ( ( System.Windows.Forms.AnchorStyles )( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left ) ) );
			this.btnStartSim.Location = new System.Drawing.Point( 12, 15 );
			this.btnStartSim.Name = "btnStartSim";
			this.btnStartSim.Size = new System.Drawing.Size( 75, 23 );
			this.btnStartSim.TabIndex = 4;
			this.btnStartSim.Text = "Start Sim";
			this.btnStartSim.UseVisualStyleBackColor = true;
			this.btnStartSim.Click += new System.EventHandler( this.btnStartSim_Click );
			// 
			// btnSave
			// 
			this.btnSave.Anchor = ( ( System.Windows.Forms.AnchorStyles )( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.btnSave.Location = new System.Drawing.Point( 785, 15 );
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new System.Drawing.Size( 75, 23 );
			this.btnSave.TabIndex = 3;
			this.btnSave.Text = "&Save";
			this.btnSave.UseVisualStyleBackColor = true;
			this.btnSave.Click += new System.EventHandler( this.btnSave_Click );
			// 
			// btnLoad
			// 
			this.btnLoad.Anchor = ( ( System.Windows.Forms.AnchorStyles )( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.btnLoad.Location = new System.Drawing.Point( 866, 15 );
			this.btnLoad.Name = "btnLoad";
			this.btnLoad.Size = new System.Drawing.Size( 75, 23 );
			this.btnLoad.TabIndex = 2;
			this.btnLoad.Text = "&Load";
			this.btnLoad.UseVisualStyleBackColor = true;
			this.btnLoad.Click += new System.EventHandler( this.btnLoad_Click );
			// 
			// pnlContent
			// 
			this.pnlContent.Controls.Add( this.pnlSeqDetail );
			this.pnlContent.Controls.Add( this.pnlEdit );
			this.pnlContent.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlContent.Location = new System.Drawing.Point( 0, 42 );
			this.pnlContent.Name = "pnlContent";
			this.pnlContent.Size = new System.Drawing.Size( 953, 508 );
			this.pnlContent.TabIndex = 3;
			// 
			// pnlEdit
			// 
			this.pnlEdit.Controls.Add( this.label12 );
			this.pnlEdit.Controls.Add( this.numDelay );
			this.pnlEdit.Controls.Add( this.panel2 );
			this.pnlEdit.Controls.Add( this.tbEventStr2 );
			this.pnlEdit.Controls.Add( this.label11 );
			this.pnlEdit.Controls.Add( this.tbEventStr );
			this.pnlEdit.Controls.Add( this.label10 );
			this.pnlEdit.Controls.Add( this.label6 );
			this.pnlEdit.Controls.Add( this.numInt4 );
			this.pnlEdit.Controls.Add( this.label7 );
			this.pnlEdit.Controls.Add( this.numInt3 );
			this.pnlEdit.Controls.Add( this.label8 );
			this.pnlEdit.Controls.Add( this.numInt2 );
			this.pnlEdit.Controls.Add( this.label9 );
			this.pnlEdit.Controls.Add( this.numInt1 );
			this.pnlEdit.Controls.Add( this.label5 );
			this.pnlEdit.Controls.Add( this.cbEventType );
			this.pnlEdit.Dock = System.Windows.Forms.DockStyle.Right;
			this.pnlEdit.Location = new System.Drawing.Point( 735, 0 );
			this.pnlEdit.Name = "pnlEdit";
			this.pnlEdit.Size = new System.Drawing.Size( 218, 508 );
			this.pnlEdit.TabIndex = 0;
			// 
			// lvSequence
			// 
			this.lvSequence.Activation = System.Windows.Forms.ItemActivation.OneClick;
			this.lvSequence.AllowColumnReorder = true;
			this.lvSequence.CheckBoxes = true;
			this.lvSequence.Columns.AddRange( new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4,
            this.columnHeader5,
            this.columnHeader6,
            this.columnHeader7,
            this.columnHeader8} );
			this.lvSequence.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvSequence.FullRowSelect = true;
			this.lvSequence.HoverSelection = true;
			this.lvSequence.Location = new System.Drawing.Point( 6, 6 );
			this.lvSequence.MultiSelect = false;
			this.lvSequence.Name = "lvSequence";
			this.lvSequence.Size = new System.Drawing.Size( 723, 496 );
			this.lvSequence.SmallImageList = this.imageList1;
			this.lvSequence.TabIndex = 0;
			this.lvSequence.UseCompatibleStateImageBehavior = false;
			this.lvSequence.View = System.Windows.Forms.View.Details;
			this.lvSequence.SelectedIndexChanged += new System.EventHandler( this.lvSequence_SelectedIndexChanged );
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Event";
			this.columnHeader1.Width = 160;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "CallHandle";
			this.columnHeader2.Width = 112;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Param2";
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "Param3";
			// 
			// columnHeader5
			// 
			this.columnHeader5.Text = "Param4";
			// 
			// columnHeader6
			// 
			this.columnHeader6.Text = "String 1";
			this.columnHeader6.Width = 94;
			// 
			// columnHeader7
			// 
			this.columnHeader7.Text = "String 2";
			this.columnHeader7.Width = 90;
			// 
			// columnHeader8
			// 
			this.columnHeader8.Text = "Delay";
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ( (System.Windows.Forms.ImageListStreamer)( resources.GetObject( "imageList1.ImageStream" ) ) );
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName( 0, "event.ico" );
			this.imageList1.Images.SetKeyName( 1, "state.ico" );
			this.imageList1.Images.SetKeyName( 2, "on_return(87).bmp" );
			this.imageList1.Images.SetKeyName( 3, "statechange_offering(112).bmp" );
			this.imageList1.Images.SetKeyName( 4, "state_ringing(111).bmp" );
			// 
			// pnlSeqDetail
			// 
			this.pnlSeqDetail.Controls.Add( this.lvSequence );
			this.pnlSeqDetail.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlSeqDetail.Location = new System.Drawing.Point( 0, 0 );
			this.pnlSeqDetail.Name = "pnlSeqDetail";
			this.pnlSeqDetail.Padding = new System.Windows.Forms.Padding( 6 );
			this.pnlSeqDetail.Size = new System.Drawing.Size( 735, 508 );
			this.pnlSeqDetail.TabIndex = 4;
			// 
			// label12
			// 
			this.label12.AutoSize = true;
			this.label12.Location = new System.Drawing.Point( 20, 299 );
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size( 34, 13 );
			this.label12.TabIndex = 16;
			this.label12.Text = "Delay";
			// 
			// numDelay
			// 
			this.numDelay.Location = new System.Drawing.Point( 84, 297 );
			this.numDelay.Maximum = new decimal( new int[] {
            100000,
            0,
            0,
            0} );
			this.numDelay.Name = "numDelay";
			this.numDelay.Size = new System.Drawing.Size( 86, 20 );
			this.numDelay.TabIndex = 15;
			// 
			// panel2
			// 
			this.panel2.Controls.Add( this.btnEventUpdate );
			this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel2.Location = new System.Drawing.Point( 0, 455 );
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size( 218, 53 );
			this.panel2.TabIndex = 14;
			// 
			// btnEventUpdate
			// 
			this.btnEventUpdate.Location = new System.Drawing.Point( 131, 13 );
			this.btnEventUpdate.Name = "btnEventUpdate";
			this.btnEventUpdate.Size = new System.Drawing.Size( 75, 23 );
			this.btnEventUpdate.TabIndex = 0;
			this.btnEventUpdate.Text = "Update";
			this.btnEventUpdate.UseVisualStyleBackColor = true;
			this.btnEventUpdate.Click += new System.EventHandler( this.btnEventUpdate_Click );
			// 
			// tbEventStr2
			// 
			this.tbEventStr2.Location = new System.Drawing.Point( 23, 253 );
			this.tbEventStr2.Name = "tbEventStr2";
			this.tbEventStr2.Size = new System.Drawing.Size( 159, 20 );
			this.tbEventStr2.TabIndex = 13;
			// 
			// label11
			// 
			this.label11.AutoSize = true;
			this.label11.Location = new System.Drawing.Point( 20, 236 );
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size( 73, 13 );
			this.label11.TabIndex = 12;
			this.label11.Text = "Event String 2";
			// 
			// tbEventStr
			// 
			this.tbEventStr.Location = new System.Drawing.Point( 23, 209 );
			this.tbEventStr.Name = "tbEventStr";
			this.tbEventStr.Size = new System.Drawing.Size( 159, 20 );
			this.tbEventStr.TabIndex = 11;
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point( 20, 192 );
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size( 73, 13 );
			this.label10.TabIndex = 10;
			this.label10.Text = "Event String 1";
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point( 20, 151 );
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size( 58, 13 );
			this.label6.TabIndex = 9;
			this.label6.Text = "Event Int 4";
			// 
			// numInt4
			// 
			this.numInt4.Location = new System.Drawing.Point( 84, 149 );
			this.numInt4.Maximum = new decimal( new int[] {
            2000000000,
            0,
            0,
            0} );
			this.numInt4.Minimum = new decimal( new int[] {
            2000000000,
            0,
            0,
            -2147483648} );
			this.numInt4.Name = "numInt4";
			this.numInt4.Size = new System.Drawing.Size( 86, 20 );
			this.numInt4.TabIndex = 8;
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point( 20, 125 );
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size( 58, 13 );
			this.label7.TabIndex = 7;
			this.label7.Text = "Event Int 3";
			// 
			// numInt3
			// 
			this.numInt3.Location = new System.Drawing.Point( 84, 123 );
			this.numInt3.Maximum = new decimal( new int[] {
            2000000000,
            0,
            0,
            0} );
			this.numInt3.Minimum = new decimal( new int[] {
            2000000000,
            0,
            0,
            -2147483648} );
			this.numInt3.Name = "numInt3";
			this.numInt3.Size = new System.Drawing.Size( 86, 20 );
			this.numInt3.TabIndex = 6;
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point( 20, 99 );
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size( 58, 13 );
			this.label8.TabIndex = 5;
			this.label8.Text = "Event Int 2";
			// 
			// numInt2
			// 
			this.numInt2.Location = new System.Drawing.Point( 84, 97 );
			this.numInt2.Maximum = new decimal( new int[] {
            2000000000,
            0,
            0,
            0} );
			this.numInt2.Minimum = new decimal( new int[] {
            2000000000,
            0,
            0,
            -2147483648} );
			this.numInt2.Name = "numInt2";
			this.numInt2.Size = new System.Drawing.Size( 86, 20 );
			this.numInt2.TabIndex = 4;
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point( 20, 73 );
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size( 58, 13 );
			this.label9.TabIndex = 3;
			this.label9.Text = "Event Int 1";
			// 
			// numInt1
			// 
			this.numInt1.Location = new System.Drawing.Point( 84, 71 );
			this.numInt1.Maximum = new decimal( new int[] {
            2000000000,
            0,
            0,
            0} );
			this.numInt1.Minimum = new decimal( new int[] {
            2000000000,
            0,
            0,
            -2147483648} );
			this.numInt1.Name = "numInt1";
			this.numInt1.Size = new System.Drawing.Size( 86, 20 );
			this.numInt1.TabIndex = 2;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point( 20, 15 );
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size( 54, 13 );
			this.label5.TabIndex = 1;
			this.label5.Text = "Event";
			// 
			// cbEventType
			// 
			this.cbEventType.FormattingEnabled = true;
			this.cbEventType.Location = new System.Drawing.Point( 20, 34 );
			this.cbEventType.Name = "cbEventType";
			this.cbEventType.Size = new System.Drawing.Size( 162, 21 );
			this.cbEventType.TabIndex = 0;
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.FileName = "openFileDialog1";
			this.openFileDialog1.Filter = "ALVORIA Event Queue (*.xml)|*.xml| Kamailio Logs (*.txt)|*.txt";
			// 
			// saveFileDialog1
			// 
			this.saveFileDialog1.Filter = "ALVORIA Event Queue (*.xml)|*.xml|All Files (*.*)|*.*";
			// 
			// FrmSimSeq
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size( 953, 600 );
			this.Controls.Add( this.pnlContent );
			this.Controls.Add( this.pnlBottom );
			this.Controls.Add( this.pnlTop );
			this.Icon = ( (System.Drawing.Icon)( resources.GetObject( "$this.Icon" ) ) );
			this.Name = "FrmSimSeq";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.Text = "FrmSimSeq";
			this.pnlTop.ResumeLayout( false );
			this.pnlBottom.ResumeLayout( false );
			this.pnlBottom.PerformLayout( );
			this.pnlContent.ResumeLayout( false );
			this.pnlSeqDetail.ResumeLayout( false );
			this.pnlEdit.ResumeLayout( false );
			this.pnlEdit.PerformLayout( );
			( (System.ComponentModel.ISupportInitialize)( this.numDelay ) ).EndInit( );
			this.panel2.ResumeLayout( false );
			( (System.ComponentModel.ISupportInitialize)( this.numInt4 ) ).EndInit( );
			( (System.ComponentModel.ISupportInitialize)( this.numInt3 ) ).EndInit( );
			( (System.ComponentModel.ISupportInitialize)( this.numInt2 ) ).EndInit( );
			( (System.ComponentModel.ISupportInitialize)( this.numInt1 ) ).EndInit( );
			this.ResumeLayout( false );

		}

		#endregion

		private System.Windows.Forms.Panel pnlTop;
		private System.Windows.Forms.Panel pnlBottom;
		private System.Windows.Forms.Panel pnlContent;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
		private System.Windows.Forms.Panel pnlEdit;
		private System.Windows.Forms.ListView lvSequence;
		private System.Windows.Forms.Panel pnlSeqDetail;
		private System.Windows.Forms.ComboBox cbEventType;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.NumericUpDown numInt4;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.NumericUpDown numInt3;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.NumericUpDown numInt2;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.NumericUpDown numInt1;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox tbEventStr2;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.TextBox tbEventStr;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Button btnEventUpdate;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.NumericUpDown numDelay;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.ColumnHeader columnHeader5;
		private System.Windows.Forms.ColumnHeader columnHeader6;
		private System.Windows.Forms.ColumnHeader columnHeader7;
		private System.Windows.Forms.ColumnHeader columnHeader8;
		private System.Windows.Forms.Label lblSequenceName;
		private System.Windows.Forms.Button btnLoad;
		private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.Button btnStartSim;
		private System.Windows.Forms.CheckBox chkNoMaxDelay;
    }
}
