/*
 * Attaches and detaches .NET handlers for the single speaking event of a COM object through its
 * connection point. The first add_OnSpeakState runs Init to find the connection point and create
 * the helper list. Each subscription then advises its own IKDSpeakEvents_SinkHelper and records
 * the cookie. Removing the last one releases the connection point and nulls both fields. Both
 * methods hold a Monitor lock on this instance.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DorroNo
{
	internal sealed partial class IKDSpeakEvents_EventProvider: DorroNo.IKDSpeakEvents_Event, IDisposable
	{
		private ArrayList m_aEventSinkHelpers;

		private IConnectionPoint m_ConnectionPoint;

		private IConnectionPointContainer m_ConnectionPointContainer;

		private void Init()
		{
			IConnectionPoint tmpConnectionPoint = null;
            // These bytes form the interface ID whose connection point is requested.
            Guid tmpIID = new Guid(new byte[] { 235, 220, 103, 2, 211, 20, 99, 78, 170, 104, 65, 175, 124, 213, 147, 10 });
			m_ConnectionPointContainer.FindConnectionPoint(ref tmpIID, out tmpConnectionPoint);
			m_ConnectionPoint = tmpConnectionPoint;
			m_aEventSinkHelpers = new ArrayList();
		}

		public void add_OnSpeakState(DorroNo.IKDSpeakEvents_OnSpeakStateEventHandler value)
		{
			bool lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(this, ref lockTaken);
				if (m_ConnectionPoint == null)
				{
					Init();
				}
				DorroNo.IKDSpeakEvents_SinkHelper helper = new DorroNo.IKDSpeakEvents_SinkHelper();
				int dwCookie = 0;
				m_ConnectionPoint.Advise(helper, out dwCookie);
				helper.m_dwCookie = dwCookie;
				helper.m_OnSpeakStateDelegate = value;
				m_aEventSinkHelpers.Add(helper);
			}
			finally
			{
				if (lockTaken)
				{
					System.Threading.Monitor.Exit(this);
				}
			}
		}

		public void remove_OnSpeakState(DorroNo.IKDSpeakEvents_OnSpeakStateEventHandler value)
		{
			bool lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(this, ref lockTaken);
				if (m_aEventSinkHelpers != null)
				{
					// Every helper here belongs to OnSpeakState, so a count of 1 before removal
					// means the last speaking handler is going away.
					int cEventSinks = m_aEventSinkHelpers.Count;
					for (int i = 0; i < cEventSinks; i++)
					{
						DorroNo.IKDSpeakEvents_SinkHelper helper = (DorroNo.IKDSpeakEvents_SinkHelper)m_aEventSinkHelpers[i];
						if (helper.m_OnSpeakStateDelegate != null && helper.m_OnSpeakStateDelegate.Equals(value))
						{
							m_aEventSinkHelpers.RemoveAt(i);
							m_ConnectionPoint.Unadvise(helper.m_dwCookie);
							if (cEventSinks == 1)
							{
								Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
			finally
			{
				if (lockTaken)
				{
					System.Threading.Monitor.Exit(this);
				}
			}
		}

		/// <summary>
		/// The cast throws if pContainer does not implement IConnectionPointContainer. A null one
		/// fails on the first subscription.
		/// </summary>
		public IKDSpeakEvents_EventProvider(object pContainer)
		{
			m_ConnectionPointContainer = (IConnectionPointContainer) pContainer;
		}

		/// <summary>
		/// Calls Release on this instance, then suppresses finalization.
		/// </summary>
		public void Dispose()
		{
			this.Release();
			System.GC.SuppressFinalize(this);
		}
	}
}
