/*
 * Subscribes and unsubscribes .NET handlers for the listening events of a COM object through its
 * connection point. The lock on this instance guards two shared fields: the connection point and
 * the list of sink helpers. Init fills both lazily on the first add_. Each add_ advises a fresh
 * IKDListenEvents_SinkHelper carrying one delegate and records its cookie. Each remove_ unadvises
 * the first helper holding an equal delegate, and when the list empties it releases the connection
 * point and nulls both fields, so subscribing again repeats Init.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DorroNo
{
	internal sealed partial class IKDListenEvents_EventProvider: DorroNo.IKDListenEvents_Event, IDisposable
	{
		/// <summary>
		/// Shared by the OnRecognition, OnListenState, OnVUMeter and OnControlEvents subscriptions.
		/// Null means no connection is held.
		/// </summary>
		private ArrayList m_aEventSinkHelpers;

		private IConnectionPoint m_ConnectionPoint;

		/// <summary>
		/// Kept for the lifetime of the provider, so the connection point can be looked up again
		/// after a release.
		/// </summary>
		private IConnectionPointContainer m_ConnectionPointContainer;

		/// <summary>
		/// Called from the add_ methods only while the lock is held and m_ConnectionPoint is null.
		/// It replaces the helper list with an empty one.
		/// </summary>
		private void Init()
		{
			IConnectionPoint tmpConnectionPoint = null;
            // These bytes make up the interface ID passed to FindConnectionPoint.
            Guid tmpIID = new Guid(new byte[] { 116, 142, 193, 245, 239, 149, 40, 67, 189, 80, 183, 119, 157, 195, 26, 13 });
			m_ConnectionPointContainer.FindConnectionPoint(ref tmpIID, out tmpConnectionPoint);
			m_ConnectionPoint = tmpConnectionPoint;
			m_aEventSinkHelpers = new ArrayList();
		}

		/// <summary>
		/// Each call advises a separate helper, so two subscriptions of one handler produce two COM
		/// connections.
		/// </summary>
		public void add_OnRecognition(DorroNo.IKDListenEvents_OnRecognitionEventHandler value)
		{
			bool lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(this, ref lockTaken);
				if (m_ConnectionPoint == null)
				{
					Init();
				}
				DorroNo.IKDListenEvents_SinkHelper helper = new DorroNo.IKDListenEvents_SinkHelper();
				int dwCookie = 0;
				// If Advise throws, the helper never reaches the list and the finally block still
				// releases the lock.
				m_ConnectionPoint.Advise(helper, out dwCookie);
				helper.m_dwCookie = dwCookie;
				// Assigned only after Advise, so an event arriving earlier hits the helper's null
				// check and is dropped.
				helper.m_OnRecognitionDelegate = value;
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
		/// Does nothing when no helper is held, when value is null, or when no stored OnRecognition
		/// delegate equals value.
		/// </summary>
		public void remove_OnRecognition(DorroNo.IKDListenEvents_OnRecognitionEventHandler value)
		{
			bool lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(this, ref lockTaken);
				if (m_aEventSinkHelpers != null)
				{
					// This count covers helpers of all four event kinds, captured before any
					// removal.
					int cEventSinks = m_aEventSinkHelpers.Count;
					for (int i = 0; i < cEventSinks; i++)
					{
						DorroNo.IKDListenEvents_SinkHelper helper = (DorroNo.IKDListenEvents_SinkHelper)m_aEventSinkHelpers[i];
						// Helpers subscribed for other events keep this delegate null, so the null
						// test skips them before Equals.
						if (helper.m_OnRecognitionDelegate != null && helper.m_OnRecognitionDelegate.Equals(value))
						{
							m_aEventSinkHelpers.RemoveAt(i);
							m_ConnectionPoint.Unadvise(helper.m_dwCookie);
							// A count of 1 taken before RemoveAt means the removed helper was the
							// last of any kind. Example: with one OnVUMeter and one OnRecognition
							// helper, removing OnRecognition sees 2 and keeps the connection
							// point.
							if (cEventSinks == 1)
							{
								Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							// Stopping after one removal is needed, because the list is now one
							// shorter than cEventSinks.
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
		/// Subscribes an OnListenState handler, running Init first if no connection point is held.
		/// </summary>
		public void add_OnListenState(DorroNo.IKDListenEvents_OnListenStateEventHandler value)
		{
			bool lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(this, ref lockTaken);
				if (m_ConnectionPoint == null)
				{
					Init();
				}
				DorroNo.IKDListenEvents_SinkHelper helper = new DorroNo.IKDListenEvents_SinkHelper();
				int dwCookie = 0;
				m_ConnectionPoint.Advise(helper, out dwCookie);
				helper.m_dwCookie = dwCookie;
				helper.m_OnListenStateDelegate = value;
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
		/// Unsubscribes one OnListenState handler and releases the connection point once the list
		/// would be empty.
		/// </summary>
		public void remove_OnListenState(DorroNo.IKDListenEvents_OnListenStateEventHandler value)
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
						DorroNo.IKDListenEvents_SinkHelper helper = (DorroNo.IKDListenEvents_SinkHelper)m_aEventSinkHelpers[i];
						if (helper.m_OnListenStateDelegate != null && helper.m_OnListenStateDelegate.Equals(value))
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
		/// Subscribes an OnVUMeter handler through a new helper and cookie.
		/// </summary>
		public void add_OnVUMeter(DorroNo.IKDListenEvents_OnVUMeterEventHandler value)
		{
			bool lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(this, ref lockTaken);
				if (m_ConnectionPoint == null)
				{
					Init();
				}
				DorroNo.IKDListenEvents_SinkHelper helper = new DorroNo.IKDListenEvents_SinkHelper();
				int dwCookie = 0;
				m_ConnectionPoint.Advise(helper, out dwCookie);
				helper.m_dwCookie = dwCookie;
				helper.m_OnVUMeterDelegate = value;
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
		/// Removes only the first helper whose OnVUMeter delegate equals value.
		/// </summary>
		public void remove_OnVUMeter(DorroNo.IKDListenEvents_OnVUMeterEventHandler value)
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
						DorroNo.IKDListenEvents_SinkHelper helper = (DorroNo.IKDListenEvents_SinkHelper)m_aEventSinkHelpers[i];
						if (helper.m_OnVUMeterDelegate != null && helper.m_OnVUMeterDelegate.Equals(value))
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
		/// Subscribes an OnControlEvents handler, whose delegate type is the listening one, not the
		/// fax one.
		/// </summary>
		public void add_OnControlEvents(DorroNo.IKDListenEvents_OnControlEventsEventHandler value)
		{
			bool lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(this, ref lockTaken);
				if (m_ConnectionPoint == null)
				{
					Init();
				}
				DorroNo.IKDListenEvents_SinkHelper helper = new DorroNo.IKDListenEvents_SinkHelper();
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
		/// Unsubscribes one OnControlEvents handler, following the same counting rule as the other
		/// remove_ methods.
		/// </summary>
		public void remove_OnControlEvents(DorroNo.IKDListenEvents_OnControlEventsEventHandler value)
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
						DorroNo.IKDListenEvents_SinkHelper helper = (DorroNo.IKDListenEvents_SinkHelper)m_aEventSinkHelpers[i];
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
		/// A pContainer without IConnectionPointContainer fails this cast at once. A null one fails
		/// later, in Init.
		/// </summary>
		public IKDListenEvents_EventProvider(object pContainer)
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
