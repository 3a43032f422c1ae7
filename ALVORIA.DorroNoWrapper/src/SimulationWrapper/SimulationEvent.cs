/*
 * Abstract base for one replayable step: subclasses implement Execute and report success, and
 * ParentSequence links back to the owning sequence without being written to XML.
 */
using System.Xml.Serialization;

namespace ALVORIA.SimulationWrapper
{
	/// <summary>
	/// Simulated event class.
	/// </summary>
	public abstract class SimulationEvent
	{
		protected SimulationEvent( )
		{
		}

		private SimulationSequence theParentSequence;
		[XmlIgnore( )]
		public SimulationSequence ParentSequence
		{
			get
			{
				return theParentSequence;
			}

			set
			{
				theParentSequence = value;
			}
		}

		public abstract bool Execute( );
	}
}
