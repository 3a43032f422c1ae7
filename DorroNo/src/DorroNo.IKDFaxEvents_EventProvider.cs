/*
 * Connects .NET handlers for the fax events of a COM object to that object's connection point, and
 * disconnects them again. The first add_ call runs Init, which looks up the connection point and
 * creates the helper list. Each add_ call then advises a new IKDFaxEvents_SinkHelper, so every
 * subscribed handler has its own COM connection and cookie. Each remove_ call unadvises one
 * matching helper, and removing the last helper releases the connection point so a later add_
 * starts over through Init. Every add_ and remove_ method holds a Monitor lock on this instance.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DorroNo
{
	internal sealed partial class IKDFaxEvents_EventProvider: DorroNo.IKDFaxEvents_Event, IDisposable
	{
		/// <summary>
		/// Holds one sink helper per subscription, for all four event kinds together. It is null
		/// before the first add_ and again after the last helper is removed.
		/// </summary>
		private ArrayList m_aEventSinkHelpers;

		private IConnectionPoint m_ConnectionPoint;

		/// <summary>
		/// Set once by the constructor and never cleared here, so Init can run again after the
		/// connection point has been released.
		/// </summary>
		private IConnectionPointContainer m_ConnectionPointContainer;

		/// <summary>
		/// Runs only under the lock, while m_ConnectionPoint is null. If FindConnectionPoint
		/// throws, neither field is assigned, so the next add_ tries again.
		/// </summary>
		private void Init()
		{
			IConnectionPoint tmpConnectionPoint = null;
            // These sixteen bytes form the interface ID whose connection point the container is
            // asked for.
            Guid tmpIID = new Guid(new byte[] { 27, 67, 222, 36, 146, 214, 164, 64, 132, 1, 24, 188, 166, 233, 68, 146 });
			m_ConnectionPointContainer.FindConnectionPoint(ref tmpIID, out tmpConnectionPoint);
			m_ConnectionPoint = tmpConnectionPoint;
			m_aEventSinkHelpers = new ArrayList();
		}

		/// <summary>
		/// Subscribing the same handler twice advises two helpers, and each remove_ call takes away
		/// only one of them.
		/// </summary>
		public void add_OnFaxState(DorroNo.IKDFaxEvents_OnFaxStateEventHandler value)
		{
			bool lockTaken = false;
			try
			{
				// Enter sets lockTaken itself, so the finally block exits the monitor only when
				// the lock was really acquired.
				System.Threading.Monitor.Enter(this, ref lockTaken);
				if (m_ConnectionPoint == null)
				{
					Init();
				}
				DorroNo.IKDFaxEvents_SinkHelper helper = new DorroNo.IKDFaxEvents_SinkHelper();
				int dwCookie = 0;
				m_ConnectionPoint.Advise(helper, out dwCookie);
				helper.m_dwCookie = dwCookie;
				// The delegate is stored only after Advise. An event that reaches the helper
				// before this line finds a null field and is skipped.
				helper.m_OnFaxStateDelegate = value;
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

		/// <summary>
		/// Finds the first helper whose OnFaxState delegate equals value, removes it and unadvises
		/// its cookie. A value that was never added, or null, matches nothing, and the call does
		/// nothing.
		/// </summary>
		public void remove_OnFaxState(DorroNo.IKDFaxEvents_OnFaxStateEventHandler value)
		{
			bool lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(this, ref lockTaken);
				if (m_aEventSinkHelpers != null)
				{
					int cEventSinks = m_aEventSinkHelpers.Count;
					for (int i = 0; i < cEventSinks; i++)
					{
						DorroNo.IKDFaxEvents_SinkHelper helper = (DorroNo.IKDFaxEvents_SinkHelper)m_aEventSinkHelpers[i];
						// Helpers made by the other add_ methods leave this field null and are
						// skipped. Delegate Equals compares the target and the method, so a new
						// delegate built from the same method and object still matches.
						if (helper.m_OnFaxStateDelegate != null && helper.m_OnFaxStateDelegate.Equals(value))
						{
							m_aEventSinkHelpers.RemoveAt(i);
							m_ConnectionPoint.Unadvise(helper.m_dwCookie);
							// cEventSinks counts helpers of every kind before RemoveAt, so 1 means
							// the list is now empty. Example: one OnFaxState and one
							// OnPageProgress helper give a count of 2, so the first removal keeps
							// the connection point and the second sees 1 and releases it.
							if (cEventSinks == 1)
							{
								Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							// Leaving the loop is needed here, because the list has shrunk while
							// cEventSinks still holds the old count.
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
		/// Follows the same scheme as add_OnFaxState, but stores the handler in the OnPageProgress
		/// slot.
		/// </summary>
		public void add_OnPageProgress(DorroNo.IKDFaxEvents_OnPageProgressEventHandler value)
		{
			bool lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(this, ref lockTaken);
				if (m_ConnectionPoint == null)
				{
					Init();
				}
				DorroNo.IKDFaxEvents_SinkHelper helper = new DorroNo.IKDFaxEvents_SinkHelper();
				int dwCookie = 0;
				m_ConnectionPoint.Advise(helper, out dwCookie);
				helper.m_dwCookie = dwCookie;
				helper.m_OnPageProgressDelegate = value;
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

		/// <summary>
		/// Matches only OnPageProgress delegates, but the release still depends on helpers of all
		/// kinds.
		/// </summary>
		public void remove_OnPageProgress(DorroNo.IKDFaxEvents_OnPageProgressEventHandler value)
		{
			bool lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(this, ref lockTaken);
				if (m_aEventSinkHelpers != null)
				{
					int cEventSinks = m_aEventSinkHelpers.Count;
					for (int i = 0; i < cEventSinks; i++)
					{
						DorroNo.IKDFaxEvents_SinkHelper helper = (DorroNo.IKDFaxEvents_SinkHelper)m_aEventSinkHelpers[i];
						if (helper.m_OnPageProgressDelegate != null && helper.m_OnPageProgressDelegate.Equals(value))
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
		/// Subscribes an OnControlEvents handler through its own new helper and cookie.
		/// </summary>
		public void add_OnControlEvents(DorroNo.IKDFaxEvents_OnControlEventsEventHandler value)
		{
			bool lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(this, ref lockTaken);
				if (m_ConnectionPoint == null)
				{
					Init();
				}
				DorroNo.IKDFaxEvents_SinkHelper helper = new DorroNo.IKDFaxEvents_SinkHelper();
				int dwCookie = 0;
				m_ConnectionPoint.Advise(helper, out dwCookie);
				helper.m_dwCookie = dwCookie;
				helper.m_OnControlEventsDelegate = value;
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

		/// <summary>
		/// Unsubscribes one OnControlEvents handler. The connection point goes only when no helper
		/// of any kind remains.
		/// </summary>
		public void remove_OnControlEvents(DorroNo.IKDFaxEvents_OnControlEventsEventHandler value)
		{
			bool lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(this, ref lockTaken);
				if (m_aEventSinkHelpers != null)
				{
					int cEventSinks = m_aEventSinkHelpers.Count;
					for (int i = 0; i < cEventSinks; i++)
					{
						DorroNo.IKDFaxEvents_SinkHelper helper = (DorroNo.IKDFaxEvents_SinkHelper)m_aEventSinkHelpers[i];
						if (helper.m_OnControlEventsDelegate != null && helper.m_OnControlEventsDelegate.Equals(value))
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
		/// Subscribes an OnTiffFaxPageReceived handler, running Init first when no connection point
		/// is held.
		/// </summary>
		public void add_OnTiffFaxPageReceived(DorroNo.IKDFaxEvents_OnTiffFaxPageReceivedEventHandler value)
		{
			bool lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(this, ref lockTaken);
				if (m_ConnectionPoint == null)
				{
					Init();
				}
				DorroNo.IKDFaxEvents_SinkHelper helper = new DorroNo.IKDFaxEvents_SinkHelper();
				int dwCookie = 0;
				m_ConnectionPoint.Advise(helper, out dwCookie);
				helper.m_dwCookie = dwCookie;
				helper.m_OnTiffFaxPageReceivedDelegate = value;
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

		/// <summary>
		/// Unsubscribes the first helper whose OnTiffFaxPageReceived delegate equals value.
		/// </summary>
		public void remove_OnTiffFaxPageReceived(DorroNo.IKDFaxEvents_OnTiffFaxPageReceivedEventHandler value)
		{
			bool lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(this, ref lockTaken);
				if (m_aEventSinkHelpers != null)
				{
					int cEventSinks = m_aEventSinkHelpers.Count;
					for (int i = 0; i < cEventSinks; i++)
					{
						DorroNo.IKDFaxEvents_SinkHelper helper = (DorroNo.IKDFaxEvents_SinkHelper)m_aEventSinkHelpers[i];
						if (helper.m_OnTiffFaxPageReceivedDelegate != null && helper.m_OnTiffFaxPageReceivedDelegate.Equals(value))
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
		/// The cast throws InvalidCastException if pContainer does not implement
		/// IConnectionPointContainer. A null pContainer passes the cast and fails only when the
		/// first add_ calls Init.
		/// </summary>
		public IKDFaxEvents_EventProvider(object pContainer)
		{
			m_ConnectionPointContainer = (IConnectionPointContainer) pContainer;
		}

		/// <summary>
		/// Calls Release on this instance, then tells the garbage collector not to run a finalizer
		/// for it.
		/// </summary>
		public void Dispose()
		{
			this.Release();
			System.GC.SuppressFinalize(this);
		}
	}
}
