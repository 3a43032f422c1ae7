/*
 * Receives listening events from a COM connection point and hands each one to the stored .NET
 * delegate, if that delegate is set. The listen event provider sets one delegate per instance and
 * records the Advise cookie in m_dwCookie for Unadvise.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DorroNo
{
	/// <summary>
	/// ClassInterfaceType.None exposes only the implemented event interface to COM, and FHidden
	/// hides the type in a type library.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FHidden)]
	public sealed class IKDListenEvents_SinkHelper : DorroNo.IKDListenEvents
	{
		public DorroNo.IKDListenEvents_OnRecognitionEventHandler m_OnRecognitionDelegate;
		public DorroNo.IKDListenEvents_OnListenStateEventHandler m_OnListenStateDelegate;
		public DorroNo.IKDListenEvents_OnVUMeterEventHandler m_OnVUMeterDelegate;
		public DorroNo.IKDListenEvents_OnControlEventsEventHandler m_OnControlEventsDelegate;
		/// <summary>
		/// Holds the Advise cookie, and is zero until the provider sets it.
		/// </summary>
		public int m_dwCookie;

		internal IKDListenEvents_SinkHelper()
		{
			this.m_dwCookie = 0;
			this.m_OnRecognitionDelegate = null;
			this.m_OnListenStateDelegate = null;
			this.m_OnVUMeterDelegate = null;
			this.m_OnControlEventsDelegate = null;
		}

		public void OnRecognition(string bstrRecognizedWord)
		{
			if (this.m_OnRecognitionDelegate != null)
			{
				this.m_OnRecognitionDelegate(bstrRecognizedWord);
			}
		}

		public void OnListenState(TxListenState ntxState, int nValue)
		{
			if (this.m_OnListenStateDelegate != null)
			{
				this.m_OnListenStateDelegate(ntxState, nValue);
			}
		}

		public void OnVUMeter(int nValue)
		{
			if (this.m_OnVUMeterDelegate != null)
			{
				this.m_OnVUMeterDelegate(nValue);
			}
		}

		/// <summary>
		/// This overload carries four arguments, unlike the six-argument fax OnControlEvents.
		/// </summary>
		public void OnControlEvents(int uMsg, int wParam, int lParam, string bstrString)
		{
			if (this.m_OnControlEventsDelegate != null)
			{
				this.m_OnControlEventsDelegate(uMsg, wParam, lParam, bstrString);
			}
		}
	}
}
