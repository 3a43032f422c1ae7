/*
 * Loads a simulation sequence from XML or from a log file, shows each event as a row in the list
 * view, lets the user edit the selected TapiEvent, saves the sequence to XML and replays it on a
 * background task. Assigning LoadedSequence rebuilds the rows and the eventItemsDictionary that
 * maps each event object to its row. The replay task reads that dictionary, so it relies on the
 * rows built by the last refresh of the current sequence. Edits change the event objects in place,
 * so a later Save or Start Sim uses the edited values.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using DorroNo;
using ALVORIA.DorroNoWrapper;

namespace ALVORIA.SimulationWrapper.Controls
{
	public partial class FrmSimSeq : Form
	{
		/// <summary>
		/// Handed to the loaded sequence as its _lineWrapper on every refresh.
		/// </summary>
		private DorroNoCtrl parentWrapper;

		private SimulationSequence theSequence;

		/// <summary>
		/// Private constructor to be called by Designer
		/// </summary>
		private FrmSimSeq()
		{
			this.InitializeComponent( );
		}

		/// <summary>
		/// Chains to the private constructor so the controls exist before the combobox is filled;
		/// the combobox holds enum names, which btnEventUpdate_Click turns back into values with
		/// Enum.Parse.
		/// </summary>
		public FrmSimSeq( DorroNoCtrl inParentWrapper )
			: this( )
		{
			parentWrapper = inParentWrapper;
			// Load up the event types in the event type combobox
			this.cbEventType.Items.AddRange( Enum.GetNames( typeof( TxKDPhoneEvents ) ) );
		}

		private void btnLoad_Click( object sender, EventArgs e )
		{
			if ( this.openFileDialog1.ShowDialog( this ) == System.Windows.Forms.DialogResult.OK )
			{
				string theFile = this.openFileDialog1.FileName;
				// A name ending in ".xml" in any letter case goes to the XML loader and any other
				// file is parsed as a log. If loading throws, the exception is swallowed and the
				// current sequence stays on screen.
				if ( theFile.ToLower( ).EndsWith( ".xml" ) )
				{
					try
					{
						this.LoadedSequence = ( SimulationSequence.Load( theFile ) );
					}
					catch ( Exception )
					{
					}
				}
				else
				{
					try
					{
						this.LoadedSequence = ( SimulationSequence.FromLogFile( theFile ) );
					}
					catch
					{
					}
				}
			}
		}

		/// <summary>
		/// Rebuilt on every refresh; replay uses it to find the row of each event it executes.
		/// </summary>
		private Dictionary<SimulationEvent, ListViewItem> eventItemsDictionary = new Dictionary<SimulationEvent, ListViewItem>( );

		public SimulationSequence LoadedSequence
		{
			get
			{
				return theSequence;
			}

			set
			{
				// Only a different reference triggers a redraw; assigning the same instance again
				// leaves the rows as they are.
				if ( value != theSequence )
				{
					theSequence = value;

					// Refresh display
					RefreshSequenceList( );
				}
			}
		}

		/// <summary>
		/// Does nothing when no sequence is loaded, so the old rows stay. Otherwise it clears the
		/// rows, attaches the parent wrapper to the sequence and adds one row per event in queue
		/// order.
		/// </summary>
		private void RefreshSequenceList( )
		{
			if ( LoadedSequence != null )
			{
				this.lblSequenceName.Text = LoadedSequence.SequenceName;
				lvSequence.Items.Clear( );
				this.eventItemsDictionary = new Dictionary<SimulationEvent, ListViewItem>( );

				LoadedSequence._lineWrapper = this.parentWrapper;
				foreach ( SimulationEvent seqevt in LoadedSequence.EventQueue )
				{
					int imageIndex = 0;
					ListViewItem anitem = null;

					// CallStateEvent rows use image 2 and fill only the first column; TapiEvent
					// rows use image 0 and fill all eight columns in header order: Event,
					// CallHandle, Param2 to Param4, String 1, String 2, Delay.
					if ( seqevt is CallStateEvent )
					{
						imageIndex = 2;
						anitem = new ListViewItem( new string[] { seqevt.ToString( ) }, imageIndex );
					}
					else if ( seqevt is TapiEvent )
					{
						TapiEvent tapievt = ( TapiEvent )seqevt;
						imageIndex = 0;
						anitem = new ListViewItem( new string[] { tapievt.Event.ToString( ), tapievt.Param1Details, tapievt.ParamInt2.ToString( ), tapievt.ParamInt3.ToString( ), tapievt.ParamInt4.ToString( ), tapievt.ParamString1, tapievt.ParamString2, tapievt.DelayMilliseconds.ToString( ) }, imageIndex );
					}

					anitem.Tag = seqevt;
					lvSequence.Items.Add( anitem );
					// Dictionary.Add throws if the same event object appears twice in the queue.
					eventItemsDictionary.Add( seqevt, anitem );
				}
			}
		}

		/// <summary>
		/// Copies the selected TapiEvent into the edit panel, or blanks the panel for a
		/// CallStateEvent. The designer limits the int fields to plus or minus 2,000,000,000 and
		/// the delay to 0 to 100000, and NumericUpDown throws when a value outside its range is
		/// assigned.
		/// </summary>
		void lvSequence_SelectedIndexChanged( object sender, EventArgs e )
		{
			if ( lvSequence.SelectedItems != null && lvSequence.SelectedItems.Count > 0 )
			{
				if ( lvSequence.SelectedItems[ 0 ].Tag is TapiEvent )
				{
					TapiEvent te = ( TapiEvent )lvSequence.SelectedItems[ 0 ].Tag;
					this.cbEventType.SelectedItem = te.Event.ToString( );
					this.numInt1.Value = te.ParamInt1;
					this.numInt2.Value = te.ParamInt2;
					this.numInt3.Value = te.ParamInt3;
					this.numInt4.Value = te.ParamInt4;
					this.tbEventStr.Text = te.ParamString1;
					this.tbEventStr2.Text = te.ParamString2;
					this.numDelay.Value = te.DelayMilliseconds;
				}
				else if ( lvSequence.SelectedItems[ 0 ].Tag is CallStateEvent )
				{
					CallStateEvent cse = ( CallStateEvent )lvSequence.SelectedItems[ 0 ].Tag;
					this.cbEventType.SelectedItem = string.Empty;
					this.numInt1.Value = 0;
					this.numInt2.Value = 0;
					this.numInt3.Value = 0;
					this.numInt4.Value = 0;
					this.tbEventStr.Text = string.Empty;
					this.tbEventStr2.Text = string.Empty;
					this.numDelay.Value = 0;
				}
			}
		}

		/// <summary>
		/// Save to file
		/// </summary>
		void btnSave_Click( object sender, EventArgs e )
		{
			// Does nothing without a loaded sequence; a failed write is shown in a message box and
			// nothing else changes.
			if ( LoadedSequence != null )
			{
				if ( this.saveFileDialog1.ShowDialog( ) == DialogResult.OK )
				{
					string theFile = this.saveFileDialog1.FileName;
					try
					{
						LoadedSequence.Save( theFile );
					}
					catch ( Exception ex )
					{
						MessageBox.Show( this, ex.Message, "Save failed", MessageBoxButtons.OK, MessageBoxIcon.Error );
					}
				}
			}
		}

		/// <summary>
		/// Only acts on a selected TapiEvent with an event type chosen. The decimal field values
		/// are cast to int and written straight into the event object.
		/// </summary>
		void btnEventUpdate_Click( object sender, EventArgs e )
		{
			if ( lvSequence.SelectedItems != null && lvSequence.SelectedItems.Count > 0 && lvSequence.SelectedItems[ 0 ].Tag is TapiEvent )
			{
				if ( this.cbEventType.SelectedItem == null )
				{
					return;
				}
				TapiEvent te = ( TapiEvent )lvSequence.SelectedItems[ 0 ].Tag;
				te.Event = ( TxKDPhoneEvents )Enum.Parse( typeof( TxKDPhoneEvents ), this.cbEventType.SelectedItem.ToString( ) );
				te.ParamInt1 = ( int )this.numInt1.Value;
				te.ParamInt2 = ( int )this.numInt2.Value;
				te.ParamInt3 = ( int )this.numInt3.Value;
				te.ParamInt4 = ( int )this.numInt4.Value;
				te.ParamString1 = this.tbEventStr.Text;
				te.ParamString2 = this.tbEventStr2.Text;
				te.DelayMilliseconds = ( int )this.numDelay.Value;

				// Update the sub item display
				lvSequence.SelectedItems[ 0 ].Text = te.ToString( );
			}
		}


		private void btnStartSim_Click( object sender, EventArgs e )
		{
			if ( LoadedSequence != null )
			{
				// When checked, the sequence gets a 5000 ms cap; when unchecked, MaxDelay is left
				// as it is.
				if ( this.chkNoMaxDelay.Checked )
					LoadedSequence.MaxDelay = 5000;
				// Runs the events one by one in queue order off the UI thread; the button handler
				// returns as soon as the task starts. Changes to the list go through
				// InvokeIfRequired.
				Task updatetask = new Task( ( ) =>
				{
					foreach ( SimulationEvent sevt in LoadedSequence.EventQueue )
					{
						int resultImageIndex = 3;
						lvSequence.InvokeIfRequired( list =>
						{
							list.SelectedItems.Clear( );
							// The row is found through eventItemsDictionary, so it selects the row
							// built for this exact event object.
							eventItemsDictionary[ sevt ].Selected = true;
							list.SelectedItems[ 0 ].EnsureVisible( );
							lvSequence_SelectedIndexChanged( list, EventArgs.Empty );
						} );
						// The row gets image 4 when Execute returns true and image 3 otherwise.
						if ( sevt.Execute( ) )
							resultImageIndex = 4;
						lvSequence.InvokeIfRequired( list =>
						{
							eventItemsDictionary[ sevt ].ImageIndex = resultImageIndex;
						} );
					}


				} );
				updatetask.Start( );
			}
		}
	}
}
