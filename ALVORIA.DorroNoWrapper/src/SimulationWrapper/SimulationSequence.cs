/*
 * Holds a named, ordered event queue and a delay cap. It is written and read as XML with
 * XmlSerializer, or built by parsing a log file's text. Since ParentSequence is not serialized,
 * both builders set it on every event they create.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using ALVORIA.DorroNoWrapper;
using DorroNo;

namespace ALVORIA.SimulationWrapper
{
	public class SimulationSequence
	{
		/// <summary>
		/// Not saved to XML; the form sets it each time it refreshes the list.
		/// </summary>
		[XmlIgnore( )]
		public DorroNoCtrl _lineWrapper;

        /// <summary>
        /// Defaults to int.MaxValue; the form lowers it to 5000 when the limit checkbox is ticked.
        /// </summary>
        public int MaxDelay { get; set; } = int.MaxValue;

        private string theSeqName;
		public string SequenceName
		{
			get
			{
				return theSeqName;
			}
			set
			{
				theSeqName = value;
			}
		}

        private List<SimulationEvent> evtQueue = new List<SimulationEvent>();
		/// <summary>
		/// These attributes let the serializer write each list item as an element named after its
		/// runtime type and read both subclasses back into the one list.
		/// </summary>
		[XmlElement( Type = typeof( TapiEvent ) )]
		[XmlElement( Type = typeof( CallStateEvent ) )]
		public List<SimulationEvent> EventQueue
		{
			get { return evtQueue; }
			set { evtQueue = value; }
		}

		/// <summary>
		/// Save the event queue to an xml file
		/// </summary>
		public void Save( String inTarget )
		{
			// Creates or overwrites the target; the using block closes the writer even if
			// serialization throws.
			TextWriter writer = new StreamWriter( inTarget );
			using ( writer )
			{
				XmlSerializer xmls = new XmlSerializer( typeof( SimulationSequence ) );
				xmls.Serialize( writer, this );
			}
		}

		/// <summary>
		/// Load the event queue from an xml file
		/// </summary>
		public static SimulationSequence Load( String inLogFile )
		{
			// After deserializing, every event gets ParentSequence set to the new sequence,
			// because that link is not in the XML.
			XmlSerializer xmls = new XmlSerializer( typeof( SimulationSequence ) );
			TextReader reader = new StreamReader( inLogFile );
			SimulationSequence theSequence = ( SimulationSequence )( xmls.Deserialize( reader ) );
			foreach ( SimulationEvent evt in theSequence.EventQueue )
			{
				evt.ParentSequence = theSequence;
			}
			reader.Close( );
			return theSequence;
		}

		/// <summary>
		/// Load the event queue from a kamailio debug log file
		/// </summary>
		public static SimulationSequence FromLogFile( String inLogFile )
		{
			// Returns null for a missing file. The whole text is split on "DEBUG:", and each chunk
			// is one entry whose fields are separated by '|': field 0 holds the timestamp and
			// field 3 the message.
			if ( File.Exists( inLogFile ) )
			{
				string[ ] tmpSplit = File.ReadAllText( inLogFile ).Split( new String[ ] { "DEBUG:" }, StringSplitOptions.RemoveEmptyEntries );
				if ( tmpSplit != null )
				{
					DateTime? prevDate = null;
					SimulationSequence theNewSequence = new SimulationSequence( );
					theNewSequence.SequenceName = "Sequence of events read from " + Path.GetFileName( inLogFile );
					// Index of the current chunk; it advances in the finally block, so skipped or
					// failing entries still move it on.
					int offset = 0;
					foreach ( string one in tmpSplit )
					{
						try
						{
							// Any entry with fewer than four fields throws on the index and is
							// skipped by the catch.
							String[ ] logSplit = one.Split( '|' );

							// Determine log entry type
							if ( logSplit[ 3 ].StartsWith( @" SEPAC_TSP[" ) )
							{
								// SKIP, This is a line of code not a message
								String[ ] lineInfo = tmpSplit[ offset - 1 ].Split( '|' )[ 3 ].Split( new string[ ] { " " }, StringSplitOptions.RemoveEmptyEntries );
								int lineNumber = int.Parse( lineInfo[ lineInfo.Length - 1 ] );
								String commandName = logSplit[ 3 ].Substring( 37 ).Trim( new char[ ] { ' ' } );
							}
							else if ( logSplit[ 3 ].StartsWith( @" SEPAC_TSP:" ) )
							{
								// Could be a TAPI message or a piece of debug output
								if ( logSplit[ 3 ].Contains( @"(MAIN->TSP)Worker() event" ) || logSplit[ 3 ].Contains( @"(MAIN->TSP)Worker: a pending event" ) )
								{
									// This is our message
									String logMsg = logSplit[ 3 ].Substring( 32 );
									// The message starts at character 32, and everything from
									// "HANDLE" onward is cut off before splitting.
									if ( logMsg.IndexOf( @"HANDLE" ) > -1 )
									{
										logMsg = logMsg.Remove( logMsg.IndexOf( @"HANDLE" ) );
									}

									// Exactly seven '/' parts are needed, in order: event code,
									// four ints and two strings. Anything else is skipped, and the
									// finally block still runs.
									string[ ] tapiParams = logMsg.Split( '/' );
									if ( tapiParams.Length != 7 )
										continue;

									// Field 0, trimmed of CR, LF and spaces and split on '-', ' '
									// and ':', must give seven numbers: year, month, day, hour,
									// minute, second, millisecond, read as UTC. Otherwise the
									// parse throws and the entry is skipped.
									DateTime timestamp = DateTime.MinValue;
									// Extract date/time if there is any
									String[ ] datetime = logSplit[ 0 ].Trim( new char[ ] { '\r', '\n', ' ' } ).Split( new char[ ] { '-', ' ', ':' } );
									timestamp = new DateTime( int.Parse( datetime[ 0 ] ), int.Parse( datetime[ 1 ] ), int.Parse( datetime[ 2 ] ), int.Parse( datetime[ 3 ] ), int.Parse( datetime[ 4 ] ), int.Parse( datetime[ 5 ] ), int.Parse( datetime[ 6 ] ), DateTimeKind.Utc );

									TapiEvent theEvent = new TapiEvent( );
									// The code is the text from the first '(' with parentheses and
									// spaces trimmed, so "NAME (12)" gives 12, which is cast to
									// the enum without a range check.
									theEvent.Event = ( TxKDPhoneEvents )int.Parse( tapiParams[ 0 ].Substring( tapiParams[ 0 ].IndexOf( '(' ) ).Trim( new char[ ] { '(', ')', ' ' } ) );
									theEvent.ParamInt1 = int.Parse( tapiParams[ 1 ] );
									theEvent.ParamInt2 = int.Parse( tapiParams[ 2 ] );
									theEvent.ParamInt3 = int.Parse( tapiParams[ 3 ] );
									theEvent.ParamInt4 = int.Parse( tapiParams[ 4 ] );
									theEvent.ParamString1 = tapiParams[ 5 ];
									theEvent.ParamString2 = tapiParams[ 6 ];
									theEvent.ParentSequence = theNewSequence;

									// Set delay
									// The first event keeps the default delay. Later events get
									// the gap to the previous timestamp, for example 00:00:01.250
									// minus 00:00:00.900 gives 350.
									if ( prevDate != null && timestamp != DateTime.MinValue )
									{
										// The cast drops the fraction, so a gap of 350.6 ms
										// becomes 350.
										theEvent.DelayMilliseconds = ( int )( timestamp - prevDate.Value ).TotalMilliseconds;
									}
									theNewSequence.EventQueue.Add( theEvent );

									// The previous timestamp is updated only after the delay is
									// computed, so each delay is measured from the last added
									// event.
									if ( timestamp != DateTime.MinValue )
										prevDate = timestamp;
								}
							}
						}
						catch ( Exception )
						{
							// Skip this line
						}
						finally
						{
							offset++;
						}
					}

					// Returned even when no entry matched, in which case the queue is empty.
					return theNewSequence;
				}
			}
			return null;
		}
	}
}
