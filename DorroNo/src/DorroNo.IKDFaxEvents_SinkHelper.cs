/*
 * Receives fax events from a COM connection point and forwards each one to the .NET delegate
 * stored for it. The fax event provider creates one instance per subscription, sets only the
 * delegate for that event and keeps m_dwCookie for Unadvise. Calls for events whose delegate is
 * null return without doing anything.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DorroNo
{
	/// <summary>
	/// ClassInterfaceType.None exposes only the implemented event interface to COM, and FHidden
	/// marks the type as hidden in a type library.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FHidden)]
	public sealed class IKDFaxEvents_SinkHelper : DorroNo.IKDFaxEvents
	{
		public DorroNo.IKDFaxEvents_OnFaxStateEventHandler m_OnFaxStateDelegate;
		public DorroNo.IKDFaxEvents_OnPageProgressEventHandler m_OnPageProgressDelegate;
		public DorroNo.IKDFaxEvents_OnControlEventsEventHandler m_OnControlEventsDelegate;
		public DorroNo.IKDFaxEvents_OnTiffFaxPageReceivedEventHandler m_OnTiffFaxPageReceivedDelegate;
		/// <summary>
		/// Holds the cookie returned by Advise, and stays zero until the provider assigns it.
		/// </summary>
		public int m_dwCookie;

		internal IKDFaxEvents_SinkHelper()
		{
			this.m_dwCookie = 0;
			this.m_OnFaxStateDelegate = null;
			this.m_OnPageProgressDelegate = null;
			this.m_OnControlEventsDelegate = null;
			this.m_OnTiffFaxPageReceivedDelegate = null;
		}

		public void OnFaxState(TxFaxState ntxState, int nValue, string bstrPhoneNumber)
		{
			if (this.m_OnFaxStateDelegate != null)
			{
				this.m_OnFaxStateDelegate(ntxState, nValue, bstrPhoneNumber);
			}
		}

		public void OnPageProgress(TxFaxOperation ntxOperation, int nPage, int uTotalSize, int uTransferredSize)
		{
			if (this.m_OnPageProgressDelegate != null)
			{
				this.m_OnPageProgressDelegate(ntxOperation, nPage, uTotalSize, uTransferredSize);
			}
		}

		public void OnControlEvents(int uMsg, int wParam, int lParam, int nWindowHandle, int nItemHandle, string bstrString)
		{
			if (this.m_OnControlEventsDelegate != null)
			{
				this.m_OnControlEventsDelegate(uMsg, wParam, lParam, nWindowHandle, nItemHandle, bstrString);
			}
		}

		public void OnTiffFaxPageReceived(int nPageIndex, int nPagesCount, int nPageStatus)
		{
			if (this.m_OnTiffFaxPageReceivedDelegate != null)
			{
				this.m_OnTiffFaxPageReceivedDelegate(nPageIndex, nPagesCount, nPageStatus);
			}
		}
	}
}
