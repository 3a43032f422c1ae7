/*
 * Receives serial port events from a COM source and forwards each one to the matching .NET
 * delegate, when that delegate is not null. Every delegate and the cookie start out empty, and an
 * event whose delegate is unset is ignored.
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
	public sealed class IKDSerialPortEvents_SinkHelper : DorroNo.IKDSerialPortEvents
	{
		public DorroNo.IKDSerialPortEvents_OnTimerEventHandler m_OnTimerDelegate;
		public DorroNo.IKDSerialPortEvents_OnReceiveDataEventHandler m_OnReceiveDataDelegate;
		public DorroNo.IKDSerialPortEvents_OnPortStateEventHandler m_OnPortStateDelegate;
		public DorroNo.IKDSerialPortEvents_OnReceiveDataMemEventHandler m_OnReceiveDataMemDelegate;
		public DorroNo.IKDSerialPortEvents_OnControlEventsEventHandler m_OnControlEventsDelegate;
		/// <summary>
		/// Holds the connection cookie, and is zero until something assigns it.
		/// </summary>
		public int m_dwCookie;

		internal IKDSerialPortEvents_SinkHelper()
		{
			this.m_dwCookie = 0;
			this.m_OnTimerDelegate = null;
			this.m_OnReceiveDataDelegate = null;
			this.m_OnPortStateDelegate = null;
			this.m_OnReceiveDataMemDelegate = null;
			this.m_OnControlEventsDelegate = null;
		}

		public void OnTimer()
		{
			if (this.m_OnTimerDelegate != null)
			{
				this.m_OnTimerDelegate();
			}
		}

		/// <summary>
		/// pSavedLength and pFlagStopReceive are passed by ref, so values the handler writes flow
		/// back to the COM caller. With no handler set, both keep the values the caller passed in.
		/// </summary>
		public void OnReceiveData(object pData, int lArrayLength, ref int pSavedLength, ref bool pFlagStopReceive)
		{
			if (this.m_OnReceiveDataDelegate != null)
			{
				this.m_OnReceiveDataDelegate(pData, lArrayLength, ref pSavedLength, ref pFlagStopReceive);
			}
		}

		public void OnPortState(TxPortState ntxState, int nValue)
		{
			if (this.m_OnPortStateDelegate != null)
			{
				this.m_OnPortStateDelegate(ntxState, nValue);
			}
		}

		public void OnReceiveDataMem(int nMemSize, int nMemSavedSize)
		{
			if (this.m_OnReceiveDataMemDelegate != null)
			{
				this.m_OnReceiveDataMemDelegate(nMemSize, nMemSavedSize);
			}
		}

		/// <summary>
		/// lParam and pFlagStopReceive are by ref, so the handler can return values through them.
		/// They stay unchanged when no handler is set.
		/// </summary>
		public void OnControlEvents(int uMsg, int wParam, ref int lParam, object pData, ref bool pFlagStopReceive)
		{
			if (this.m_OnControlEventsDelegate != null)
			{
				this.m_OnControlEventsDelegate(uMsg, wParam, ref lParam, pData, ref pFlagStopReceive);
			}
		}
	}
}
