/*
 * Bridges COM connection-point events from the voice component to .NET delegates. Each handler
 * registered through an add_ method gets its own IKDVoiceEvents_SinkHelper, which is advised on
 * the connection point, and the returned cookie is kept on that helper. When the COM source fires
 * a callback, the helper forwards it to its one stored delegate. The matching remove_ method
 * unadvises that helper, and when the last helper goes it releases the connection point, so the
 * next add starts over through Init. All registration state lives in the provider's list and
 * connection-point fields and is changed only under lock(this).
 */
namespace DorroNo {
	using System;
	using System.Runtime.InteropServices;
	using System.Runtime.CompilerServices;
	/// <summary>
	/// FHidden hides this sink from type-library browsers, and ClassInterfaceType.None stops a
	/// class interface from being generated, so COM reaches the sink only through IKDVoiceEvents.
	/// Each instance built by the provider has exactly one delegate field set, and every callback
	/// forwards to that field.
	/// </summary>
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	[ClassInterface(ClassInterfaceType.None)]
	public sealed class IKDVoiceEvents_SinkHelper : IKDVoiceEvents {         
		
		/// <summary>
		/// Left null on helpers that were registered for a different event, so OnSoundState on
		/// those helpers returns without doing anything.
		/// </summary>
		public IKDVoiceEvents_OnSoundStateEventHandler m_OnSoundStateDelegate = null;
		public IKDVoiceEvents_OnTimerPlayEventHandler m_OnTimerPlayDelegate = null;
		public IKDVoiceEvents_OnTimerRecEventHandler m_OnTimerRecDelegate = null;
		public IKDVoiceEvents_OnSilenceDetectedEventHandler m_OnSilenceDetectedDelegate = null;
		public IKDVoiceEvents_OnVUMeterEventHandler m_OnVUMeterDelegate = null;
		public IKDVoiceEvents_OnControlEventsEventHandler m_OnControlEventsDelegate = null;
		public IKDVoiceEvents_OnBeforeFileOpenEventHandler m_OnBeforeFileOpenDelegate = null;
		public IKDVoiceEvents_OnDTMFDetectedEventHandler m_OnDTMFDetectedDelegate = null;
		public IKDVoiceEvents_OnCustomToneDetectedEventHandler m_OnCustomToneDetectedDelegate = null;
		public IKDVoiceEvents_OnVoiceDetectedEventHandler m_OnVoiceDetectedDelegate = null;
		public IKDVoiceEvents_OnAudioDataAfterReadEventHandler m_OnAudioDataAfterReadDelegate = null;
		public IKDVoiceEvents_OnAudioDataBeforeWriteEventHandler m_OnAudioDataBeforeWriteDelegate = null;
		/// <summary>
		/// Advise cookie written by the provider right after Advise succeeds; remove_ methods pass
		/// it to Unadvise to detach exactly this sink from the connection point.
		/// </summary>
		public int m_dwCookie = 0;
		
		/// <summary>
		/// Internal, so only code in this assembly, such as the provider's add_ methods, can create
		/// sinks.
		/// </summary>
		internal IKDVoiceEvents_SinkHelper() {
		}
		
		/// <summary>
		/// Called by the COM source. The arguments are forwarded unchanged. A helper whose
		/// sound-state delegate is null drops the event, so a source that broadcasts to every
		/// advised sink reaches only the helpers registered for this event.
		/// </summary>
		public void OnSoundState(TxSoundState a, int b, int c) {
			if (this.m_OnSoundStateDelegate != null) {
				this.m_OnSoundStateDelegate(a, b, c);
				return;
			}
		}
		
		/// <summary>
		/// Same forwarding pattern as OnSoundState: one int passed through, and nothing happens
		/// when no timer-play handler is stored on this helper.
		/// </summary>
		public void OnTimerPlay(int a) {
			if (this.m_OnTimerPlayDelegate != null) {
				this.m_OnTimerPlayDelegate(a);
				return;
			}
		}
		
		public void OnTimerRec(int a) {
			if (this.m_OnTimerRecDelegate != null) {
				this.m_OnTimerRecDelegate(a);
				return;
			}
		}
		
		/// <summary>
		/// Takes no arguments, so the call carries only the fact that the event fired.
		/// </summary>
		public void OnSilenceDetected() {
			if (this.m_OnSilenceDetectedDelegate != null) {
				this.m_OnSilenceDetectedDelegate();
				return;
			}
		}
		
		public void OnVUMeter(int a) {
			if (this.m_OnVUMeterDelegate != null) {
				this.m_OnVUMeterDelegate(a);
				return;
			}
		}
		
		/// <summary>
		/// Forwards four ints and a string in the same order as received. The string comes from the
		/// COM side as-is and may be null.
		/// </summary>
		public void OnControlEvents(int a, int b, int c, int d, string e) {
			if (this.m_OnControlEventsDelegate != null) {
				this.m_OnControlEventsDelegate(a, b, c, d, e);
				return;
			}
		}
		
		public void OnBeforeFileOpen(string a, int b) {
			if (this.m_OnBeforeFileOpenDelegate != null) {
				this.m_OnBeforeFileOpenDelegate(a, b);
				return;
			}
		}
		
		public void OnDTMFDetected(string a, int b) {
			if (this.m_OnDTMFDetectedDelegate != null) {
				this.m_OnDTMFDetectedDelegate(a, b);
				return;
			}
		}
		
		/// <summary>
		/// Argument order is int, string, int, int, which differs from OnDTMFDetected's
		/// string-first order, so the delegate signature must match exactly.
		/// </summary>
		public void OnCustomToneDetected(int a, string b, int c, int d) {
			if (this.m_OnCustomToneDetectedDelegate != null) {
				this.m_OnCustomToneDetectedDelegate(a, b, c, d);
				return;
			}
		}
		
		public void OnVoiceDetected(TxTypeOfVoice a) {
			if (this.m_OnVoiceDetectedDelegate != null) {
				this.m_OnVoiceDetectedDelegate(a);
				return;
			}
		}
		
		/// <summary>
		/// The two ints are passed straight through. This helper does not interpret them and does
		/// not copy any data they may refer to.
		/// </summary>
		public void OnAudioDataAfterRead(int a, int b) {
			if (this.m_OnAudioDataAfterReadDelegate != null) {
				this.m_OnAudioDataAfterReadDelegate(a, b);
				return;
			}
		}
		
		public void OnAudioDataBeforeWrite(int a, int b) {
			if (this.m_OnAudioDataBeforeWriteDelegate != null) {
				this.m_OnAudioDataBeforeWriteDelegate(a, b);
				return;
			}
		}
	}
	
	internal sealed partial class IKDVoiceEvents_EventProvider : IKDVoiceEvents_Event, IDisposable {
		
		/// <summary>
		/// Cast from the object handed to the constructor; Init asks it for the one connection
		/// point this provider uses.
		/// </summary>
		private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
		
		/// <summary>
		/// One entry per registered handler, holding IKDVoiceEvents_SinkHelper objects. It is null
		/// before the first add and again after the last remove, and it is created together with
		/// m_ConnectionPoint.
		/// </summary>
		private System.Collections.ArrayList m_aEventSinkHelpers;
		
		/// <summary>
		/// Null means not yet initialised, or fully torn down by the last remove. Every add_ method
		/// tests this field to decide whether to call Init.
		/// </summary>
		private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
		
		/// <summary>
		/// Runs lazily from the first add_ call, and again after a full teardown. Callers hold
		/// lock(this), so two threads cannot both initialise.
		/// </summary>
		private void Init() {
			System.Runtime.InteropServices.ComTypes.IConnectionPoint tmpConnectionPoint = default(System.Runtime.InteropServices.ComTypes.IConnectionPoint);
			// Interface ID of the outgoing event interface, built from its 16 raw bytes;
			// FindConnectionPoint matches it against the points the container exposes.
			Guid tmpIID = new Guid(new byte[] { 0xe5, 0x56, 0x7e, 0x5e, 0x18, 0xd8, 0x90, 0x4d, 0x80, 0x84, 0x8a, 0x65, 0xe2, 0x30, 0x87, 0x7e });
			// If the container has no connection point for this ID, the COM call fails and the
			// exception passes out through the add_ method before any sink is created.
			this.m_ConnectionPointContainer.FindConnectionPoint(ref tmpIID, out tmpConnectionPoint);
			this.m_ConnectionPoint = ((System.Runtime.InteropServices.ComTypes.IConnectionPoint)(tmpConnectionPoint));
			// A new list replaces any earlier one, which after a full teardown is already null, so
			// no old helpers carry over.
			this.m_aEventSinkHelpers = new System.Collections.ArrayList();
		}
		
		/// <summary>
		/// Creates a dedicated helper for this handler and advises it. Registering the same
		/// delegate twice gives two helpers and two cookies, so it will be invoked twice per event
		/// until removed twice.
		/// </summary>
		public void add_OnSoundState(IKDVoiceEvents_OnSoundStateEventHandler a) {
			IKDVoiceEvents_SinkHelper sinkHelper = default(IKDVoiceEvents_SinkHelper);
			int cookie = 0;
			// Locks the provider instance itself, so all add_ and remove_ methods for every event
			// kind are serialised against one another.
			lock (this) {
				if ((this.m_ConnectionPoint == null)) {
					this.Init();
				}
				sinkHelper = new IKDVoiceEvents_SinkHelper();
				cookie = 0;
				// Advise happens before the delegate is assigned just below. A callback raised in
				// between reaches a helper whose field is still null and is dropped by its null
				// check.
				this.m_ConnectionPoint.Advise(sinkHelper, out cookie);
				sinkHelper.m_dwCookie = cookie;
				sinkHelper.m_OnSoundStateDelegate = a;
				// The helper is stored only after Advise has returned a cookie. If Advise throws,
				// nothing is added and the list stays as it was.
				this.m_aEventSinkHelpers.Add(sinkHelper);
			}
		}
		
		/// <summary>
		/// Finds the first helper whose sound-state delegate equals the argument, unadvises it, and
		/// drops it. A handler that was never added, or a call made after a full teardown, changes
		/// nothing.
		/// </summary>
		public void remove_OnSoundState(IKDVoiceEvents_OnSoundStateEventHandler a) {
			int i = 0;
			int cnt = 0;
			IKDVoiceEvents_SinkHelper sinkHelper;
			lock (this) {
				// Null here means either no handler has been added yet or the last one was already
				// removed, and in both cases there is nothing to unadvise.
				if ((this.m_aEventSinkHelpers != null)) {
					// cnt is the count before removal and decides below whether this was the last
					// remaining helper.
					cnt = this.m_aEventSinkHelpers.Count;
					for (
					; (i < cnt); 
					i = (i + 1)) {
						sinkHelper = ((IKDVoiceEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
						// Delegate Equals compares target and method, so a new delegate built from
						// the same instance method matches the one registered. Helpers for other
						// events have null in this field and are skipped.
						if (((sinkHelper.m_OnSoundStateDelegate != null) 
									&& sinkHelper.m_OnSoundStateDelegate.Equals(a))) {
							// Removing while indexing is harmless because every path after a match
							// breaks out of the loop immediately.
							this.m_aEventSinkHelpers.RemoveAt(i);
							this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
							// With cnt = 2, one helper remains after RemoveAt, so the connection
							// point stays alive. With cnt = 1 the list is now empty and execution
							// falls through to the teardown.
							if ((cnt > 1)) {
								break;
							}
							// Last helper gone: the runtime reference to the connection point is
							// released, and both fields are nulled so the next add_ re-enters Init
							// and gets a fresh connection point and list.
							System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
							this.m_ConnectionPoint = null;
							this.m_aEventSinkHelpers = null;
							break;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Same lazy-init, advise and store sequence as add_OnSoundState, but the handler goes into
		/// the timer-play field of a new helper.
		/// </summary>
		public void add_OnTimerPlay(IKDVoiceEvents_OnTimerPlayEventHandler a) {
			IKDVoiceEvents_SinkHelper sinkHelper = default(IKDVoiceEvents_SinkHelper);
			int cookie = 0;
			lock (this) {
				if ((this.m_ConnectionPoint == null)) {
					this.Init();
				}
				sinkHelper = new IKDVoiceEvents_SinkHelper();
				cookie = 0;
				this.m_ConnectionPoint.Advise(sinkHelper, out cookie);
				sinkHelper.m_dwCookie = cookie;
				sinkHelper.m_OnTimerPlayDelegate = a;
				this.m_aEventSinkHelpers.Add(sinkHelper);
			}
		}
		
		/// <summary>
		/// Matches only against each helper's timer-play field. Helpers registered for other events
		/// are never removed here, even when their count keeps the connection point alive.
		/// </summary>
		public void remove_OnTimerPlay(IKDVoiceEvents_OnTimerPlayEventHandler a) {
			int i = 0;
			int cnt = 0;
			IKDVoiceEvents_SinkHelper sinkHelper;
			lock (this) {
				if ((this.m_aEventSinkHelpers != null)) {
					cnt = this.m_aEventSinkHelpers.Count;
					for (
					; (i < cnt); 
					i = (i + 1)) {
						sinkHelper = ((IKDVoiceEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
						if (((sinkHelper.m_OnTimerPlayDelegate != null) 
									&& sinkHelper.m_OnTimerPlayDelegate.Equals(a))) {
							this.m_aEventSinkHelpers.RemoveAt(i);
							this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
							// Teardown happens only when this helper was the only one left of any
							// event kind, because cnt counts every helper in the shared list.
							if ((cnt > 1)) {
								break;
							}
							System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
							this.m_ConnectionPoint = null;
							this.m_aEventSinkHelpers = null;
							break;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Same pattern for the recording-timer event: one helper per registration, advised while
		/// the lock is held.
		/// </summary>
		public void add_OnTimerRec(IKDVoiceEvents_OnTimerRecEventHandler a) {
			IKDVoiceEvents_SinkHelper sinkHelper = default(IKDVoiceEvents_SinkHelper);
			int cookie = 0;
			lock (this) {
				if ((this.m_ConnectionPoint == null)) {
					this.Init();
				}
				sinkHelper = new IKDVoiceEvents_SinkHelper();
				cookie = 0;
				this.m_ConnectionPoint.Advise(sinkHelper, out cookie);
				sinkHelper.m_dwCookie = cookie;
				sinkHelper.m_OnTimerRecDelegate = a;
				this.m_aEventSinkHelpers.Add(sinkHelper);
			}
		}
		
		/// <summary>
		/// Removal for recording-timer handlers, first match only, with the shared last-helper
		/// teardown.
		/// </summary>
		public void remove_OnTimerRec(IKDVoiceEvents_OnTimerRecEventHandler a) {
			int i = 0;
			int cnt = 0;
			IKDVoiceEvents_SinkHelper sinkHelper;
			lock (this) {
				if ((this.m_aEventSinkHelpers != null)) {
					cnt = this.m_aEventSinkHelpers.Count;
					for (
					; (i < cnt); 
					i = (i + 1)) {
						sinkHelper = ((IKDVoiceEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
						if (((sinkHelper.m_OnTimerRecDelegate != null) 
									&& sinkHelper.m_OnTimerRecDelegate.Equals(a))) {
							this.m_aEventSinkHelpers.RemoveAt(i);
							this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
							if ((cnt > 1)) {
								break;
							}
							System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
							this.m_ConnectionPoint = null;
							this.m_aEventSinkHelpers = null;
							break;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Uses the same helper type. Only the silence-detected field is filled, so the helper
		/// ignores every other callback.
		/// </summary>
		public void add_OnSilenceDetected(IKDVoiceEvents_OnSilenceDetectedEventHandler a) {
			IKDVoiceEvents_SinkHelper sinkHelper = default(IKDVoiceEvents_SinkHelper);
			int cookie = 0;
			lock (this) {
				if ((this.m_ConnectionPoint == null)) {
					this.Init();
				}
				sinkHelper = new IKDVoiceEvents_SinkHelper();
				cookie = 0;
				this.m_ConnectionPoint.Advise(sinkHelper, out cookie);
				sinkHelper.m_dwCookie = cookie;
				sinkHelper.m_OnSilenceDetectedDelegate = a;
				this.m_aEventSinkHelpers.Add(sinkHelper);
			}
		}
		
		/// <summary>
		/// A handler added twice needs two calls here, because each call stops after the first
		/// matching helper.
		/// </summary>
		public void remove_OnSilenceDetected(IKDVoiceEvents_OnSilenceDetectedEventHandler a) {
			int i = 0;
			int cnt = 0;
			IKDVoiceEvents_SinkHelper sinkHelper;
			lock (this) {
				if ((this.m_aEventSinkHelpers != null)) {
					cnt = this.m_aEventSinkHelpers.Count;
					for (
					; (i < cnt); 
					i = (i + 1)) {
						sinkHelper = ((IKDVoiceEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
						if (((sinkHelper.m_OnSilenceDetectedDelegate != null) 
									&& sinkHelper.m_OnSilenceDetectedDelegate.Equals(a))) {
							this.m_aEventSinkHelpers.RemoveAt(i);
							this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
							if ((cnt > 1)) {
								break;
							}
							System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
							this.m_ConnectionPoint = null;
							this.m_aEventSinkHelpers = null;
							break;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// VU-meter handlers follow the same registration sequence. Each one holds its own COM
		/// advise cookie.
		/// </summary>
		public void add_OnVUMeter(IKDVoiceEvents_OnVUMeterEventHandler a) {
			IKDVoiceEvents_SinkHelper sinkHelper = default(IKDVoiceEvents_SinkHelper);
			int cookie = 0;
			lock (this) {
				if ((this.m_ConnectionPoint == null)) {
					this.Init();
				}
				sinkHelper = new IKDVoiceEvents_SinkHelper();
				cookie = 0;
				this.m_ConnectionPoint.Advise(sinkHelper, out cookie);
				sinkHelper.m_dwCookie = cookie;
				sinkHelper.m_OnVUMeterDelegate = a;
				this.m_aEventSinkHelpers.Add(sinkHelper);
			}
		}
		
		/// <summary>
		/// Same first-match removal. The connection point is released only when the list drops from
		/// one helper to zero.
		/// </summary>
		public void remove_OnVUMeter(IKDVoiceEvents_OnVUMeterEventHandler a) {
			int i = 0;
			int cnt = 0;
			IKDVoiceEvents_SinkHelper sinkHelper;
			lock (this) {
				if ((this.m_aEventSinkHelpers != null)) {
					cnt = this.m_aEventSinkHelpers.Count;
					for (
					; (i < cnt); 
					i = (i + 1)) {
						sinkHelper = ((IKDVoiceEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
						if (((sinkHelper.m_OnVUMeterDelegate != null) 
									&& sinkHelper.m_OnVUMeterDelegate.Equals(a))) {
							this.m_aEventSinkHelpers.RemoveAt(i);
							this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
							if ((cnt > 1)) {
								break;
							}
							System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
							this.m_ConnectionPoint = null;
							this.m_aEventSinkHelpers = null;
							break;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Registers a control-events handler through a fresh advised helper.
		/// </summary>
		public void add_OnControlEvents(IKDVoiceEvents_OnControlEventsEventHandler a) {
			IKDVoiceEvents_SinkHelper sinkHelper = default(IKDVoiceEvents_SinkHelper);
			int cookie = 0;
			lock (this) {
				if ((this.m_ConnectionPoint == null)) {
					this.Init();
				}
				sinkHelper = new IKDVoiceEvents_SinkHelper();
				cookie = 0;
				this.m_ConnectionPoint.Advise(sinkHelper, out cookie);
				sinkHelper.m_dwCookie = cookie;
				sinkHelper.m_OnControlEventsDelegate = a;
				this.m_aEventSinkHelpers.Add(sinkHelper);
			}
		}
		
		/// <summary>
		/// Removal for control-events handlers. Unadvise uses the cookie stored on the matched
		/// helper, not any value passed in.
		/// </summary>
		public void remove_OnControlEvents(IKDVoiceEvents_OnControlEventsEventHandler a) {
			int i = 0;
			int cnt = 0;
			IKDVoiceEvents_SinkHelper sinkHelper;
			lock (this) {
				if ((this.m_aEventSinkHelpers != null)) {
					cnt = this.m_aEventSinkHelpers.Count;
					for (
					; (i < cnt); 
					i = (i + 1)) {
						sinkHelper = ((IKDVoiceEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
						if (((sinkHelper.m_OnControlEventsDelegate != null) 
									&& sinkHelper.m_OnControlEventsDelegate.Equals(a))) {
							this.m_aEventSinkHelpers.RemoveAt(i);
							this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
							if ((cnt > 1)) {
								break;
							}
							System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
							this.m_ConnectionPoint = null;
							this.m_aEventSinkHelpers = null;
							break;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Registers a before-file-open handler. Init runs here only if no handler of any kind is
		/// currently registered.
		/// </summary>
		public void add_OnBeforeFileOpen(IKDVoiceEvents_OnBeforeFileOpenEventHandler a) {
			IKDVoiceEvents_SinkHelper sinkHelper = default(IKDVoiceEvents_SinkHelper);
			int cookie = 0;
			lock (this) {
				if ((this.m_ConnectionPoint == null)) {
					this.Init();
				}
				sinkHelper = new IKDVoiceEvents_SinkHelper();
				cookie = 0;
				this.m_ConnectionPoint.Advise(sinkHelper, out cookie);
				sinkHelper.m_dwCookie = cookie;
				sinkHelper.m_OnBeforeFileOpenDelegate = a;
				this.m_aEventSinkHelpers.Add(sinkHelper);
			}
		}
		
		/// <summary>
		/// First-match removal for before-file-open handlers, with the same shared teardown when it
		/// empties the list.
		/// </summary>
		public void remove_OnBeforeFileOpen(IKDVoiceEvents_OnBeforeFileOpenEventHandler a) {
			int i = 0;
			int cnt = 0;
			IKDVoiceEvents_SinkHelper sinkHelper;
			lock (this) {
				if ((this.m_aEventSinkHelpers != null)) {
					cnt = this.m_aEventSinkHelpers.Count;
					for (
					; (i < cnt); 
					i = (i + 1)) {
						sinkHelper = ((IKDVoiceEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
						if (((sinkHelper.m_OnBeforeFileOpenDelegate != null) 
									&& sinkHelper.m_OnBeforeFileOpenDelegate.Equals(a))) {
							this.m_aEventSinkHelpers.RemoveAt(i);
							this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
							if ((cnt > 1)) {
								break;
							}
							System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
							this.m_ConnectionPoint = null;
							this.m_aEventSinkHelpers = null;
							break;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Registers a DTMF handler on its own advised helper.
		/// </summary>
		public void add_OnDTMFDetected(IKDVoiceEvents_OnDTMFDetectedEventHandler a) {
			IKDVoiceEvents_SinkHelper sinkHelper = default(IKDVoiceEvents_SinkHelper);
			int cookie = 0;
			lock (this) {
				if ((this.m_ConnectionPoint == null)) {
					this.Init();
				}
				sinkHelper = new IKDVoiceEvents_SinkHelper();
				cookie = 0;
				this.m_ConnectionPoint.Advise(sinkHelper, out cookie);
				sinkHelper.m_dwCookie = cookie;
				sinkHelper.m_OnDTMFDetectedDelegate = a;
				this.m_aEventSinkHelpers.Add(sinkHelper);
			}
		}
		
		/// <summary>
		/// Removal for DTMF handlers. Unmatched delegates leave the list and connection point
		/// untouched.
		/// </summary>
		public void remove_OnDTMFDetected(IKDVoiceEvents_OnDTMFDetectedEventHandler a) {
			int i = 0;
			int cnt = 0;
			IKDVoiceEvents_SinkHelper sinkHelper;
			lock (this) {
				if ((this.m_aEventSinkHelpers != null)) {
					cnt = this.m_aEventSinkHelpers.Count;
					for (
					; (i < cnt); 
					i = (i + 1)) {
						sinkHelper = ((IKDVoiceEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
						if (((sinkHelper.m_OnDTMFDetectedDelegate != null) 
									&& sinkHelper.m_OnDTMFDetectedDelegate.Equals(a))) {
							this.m_aEventSinkHelpers.RemoveAt(i);
							this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
							if ((cnt > 1)) {
								break;
							}
							System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
							this.m_ConnectionPoint = null;
							this.m_aEventSinkHelpers = null;
							break;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Registers a custom-tone handler on its own advised helper.
		/// </summary>
		public void add_OnCustomToneDetected(IKDVoiceEvents_OnCustomToneDetectedEventHandler a) {
			IKDVoiceEvents_SinkHelper sinkHelper = default(IKDVoiceEvents_SinkHelper);
			int cookie = 0;
			lock (this) {
				if ((this.m_ConnectionPoint == null)) {
					this.Init();
				}
				sinkHelper = new IKDVoiceEvents_SinkHelper();
				cookie = 0;
				this.m_ConnectionPoint.Advise(sinkHelper, out cookie);
				sinkHelper.m_dwCookie = cookie;
				sinkHelper.m_OnCustomToneDetectedDelegate = a;
				this.m_aEventSinkHelpers.Add(sinkHelper);
			}
		}
		
		/// <summary>
		/// Removal for custom-tone handlers, following the same count-before-removal rule.
		/// </summary>
		public void remove_OnCustomToneDetected(IKDVoiceEvents_OnCustomToneDetectedEventHandler a) {
			int i = 0;
			int cnt = 0;
			IKDVoiceEvents_SinkHelper sinkHelper;
			lock (this) {
				if ((this.m_aEventSinkHelpers != null)) {
					cnt = this.m_aEventSinkHelpers.Count;
					for (
					; (i < cnt); 
					i = (i + 1)) {
						sinkHelper = ((IKDVoiceEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
						if (((sinkHelper.m_OnCustomToneDetectedDelegate != null) 
									&& sinkHelper.m_OnCustomToneDetectedDelegate.Equals(a))) {
							this.m_aEventSinkHelpers.RemoveAt(i);
							this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
							if ((cnt > 1)) {
								break;
							}
							System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
							this.m_ConnectionPoint = null;
							this.m_aEventSinkHelpers = null;
							break;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Registers a voice-detected handler on its own advised helper.
		/// </summary>
		public void add_OnVoiceDetected(IKDVoiceEvents_OnVoiceDetectedEventHandler a) {
			IKDVoiceEvents_SinkHelper sinkHelper = default(IKDVoiceEvents_SinkHelper);
			int cookie = 0;
			lock (this) {
				if ((this.m_ConnectionPoint == null)) {
					this.Init();
				}
				sinkHelper = new IKDVoiceEvents_SinkHelper();
				cookie = 0;
				this.m_ConnectionPoint.Advise(sinkHelper, out cookie);
				sinkHelper.m_dwCookie = cookie;
				sinkHelper.m_OnVoiceDetectedDelegate = a;
				this.m_aEventSinkHelpers.Add(sinkHelper);
			}
		}
		
		/// <summary>
		/// Removal for voice-detected handlers.
		/// </summary>
		public void remove_OnVoiceDetected(IKDVoiceEvents_OnVoiceDetectedEventHandler a) {
			int i = 0;
			int cnt = 0;
			IKDVoiceEvents_SinkHelper sinkHelper;
			lock (this) {
				if ((this.m_aEventSinkHelpers != null)) {
					cnt = this.m_aEventSinkHelpers.Count;
					for (
					; (i < cnt); 
					i = (i + 1)) {
						sinkHelper = ((IKDVoiceEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
						if (((sinkHelper.m_OnVoiceDetectedDelegate != null) 
									&& sinkHelper.m_OnVoiceDetectedDelegate.Equals(a))) {
							this.m_aEventSinkHelpers.RemoveAt(i);
							this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
							if ((cnt > 1)) {
								break;
							}
							System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
							this.m_ConnectionPoint = null;
							this.m_aEventSinkHelpers = null;
							break;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Registers a handler for the after-read audio callback on its own advised helper.
		/// </summary>
		public void add_OnAudioDataAfterRead(IKDVoiceEvents_OnAudioDataAfterReadEventHandler a) {
			IKDVoiceEvents_SinkHelper sinkHelper = default(IKDVoiceEvents_SinkHelper);
			int cookie = 0;
			lock (this) {
				if ((this.m_ConnectionPoint == null)) {
					this.Init();
				}
				sinkHelper = new IKDVoiceEvents_SinkHelper();
				cookie = 0;
				this.m_ConnectionPoint.Advise(sinkHelper, out cookie);
				sinkHelper.m_dwCookie = cookie;
				sinkHelper.m_OnAudioDataAfterReadDelegate = a;
				this.m_aEventSinkHelpers.Add(sinkHelper);
			}
		}
		
		/// <summary>
		/// Removal for after-read handlers.
		/// </summary>
		public void remove_OnAudioDataAfterRead(IKDVoiceEvents_OnAudioDataAfterReadEventHandler a) {
			int i = 0;
			int cnt = 0;
			IKDVoiceEvents_SinkHelper sinkHelper;
			lock (this) {
				if ((this.m_aEventSinkHelpers != null)) {
					cnt = this.m_aEventSinkHelpers.Count;
					for (
					; (i < cnt); 
					i = (i + 1)) {
						sinkHelper = ((IKDVoiceEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
						if (((sinkHelper.m_OnAudioDataAfterReadDelegate != null) 
									&& sinkHelper.m_OnAudioDataAfterReadDelegate.Equals(a))) {
							this.m_aEventSinkHelpers.RemoveAt(i);
							this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
							if ((cnt > 1)) {
								break;
							}
							System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
							this.m_ConnectionPoint = null;
							this.m_aEventSinkHelpers = null;
							break;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Registers a handler for the before-write audio callback on its own advised helper.
		/// </summary>
		public void add_OnAudioDataBeforeWrite(IKDVoiceEvents_OnAudioDataBeforeWriteEventHandler a) {
			IKDVoiceEvents_SinkHelper sinkHelper = default(IKDVoiceEvents_SinkHelper);
			int cookie = 0;
			lock (this) {
				if ((this.m_ConnectionPoint == null)) {
					this.Init();
				}
				sinkHelper = new IKDVoiceEvents_SinkHelper();
				cookie = 0;
				this.m_ConnectionPoint.Advise(sinkHelper, out cookie);
				sinkHelper.m_dwCookie = cookie;
				sinkHelper.m_OnAudioDataBeforeWriteDelegate = a;
				this.m_aEventSinkHelpers.Add(sinkHelper);
			}
		}
		
		/// <summary>
		/// Removal for before-write handlers. Like every remove_ method here, it ends with the
		/// last-helper teardown that lets a later add_ start again.
		/// </summary>
		public void remove_OnAudioDataBeforeWrite(IKDVoiceEvents_OnAudioDataBeforeWriteEventHandler a) {
			int i = 0;
			int cnt = 0;
			IKDVoiceEvents_SinkHelper sinkHelper;
			lock (this) {
				if ((this.m_aEventSinkHelpers != null)) {
					cnt = this.m_aEventSinkHelpers.Count;
					for (
					; (i < cnt); 
					i = (i + 1)) {
						sinkHelper = ((IKDVoiceEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
						if (((sinkHelper.m_OnAudioDataBeforeWriteDelegate != null) 
									&& sinkHelper.m_OnAudioDataBeforeWriteDelegate.Equals(a))) {
							this.m_aEventSinkHelpers.RemoveAt(i);
							this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
							if ((cnt > 1)) {
								break;
							}
							System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
							this.m_ConnectionPoint = null;
							this.m_aEventSinkHelpers = null;
							break;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Only stores the container. No COM call happens until the first handler is added, so
		/// building a provider with no subscribers does not touch the connection point.
		/// </summary>
		public IKDVoiceEvents_EventProvider(object a) : 
				base() {
			// A direct cast, so an object that does not implement IConnectionPointContainer throws
			// InvalidCastException here rather than on first subscription.
			this.m_ConnectionPointContainer = ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(a));
		}
		
		/// <summary>
		/// Calls Release and then suppresses finalization, so a finalizer declared for this type
		/// does not run again after an explicit Dispose.
		/// </summary>
		public void Dispose() {
			this.Release();
			System.GC.SuppressFinalize(this);
		}
	}
	
	/// <summary>
	/// Sink for the speak-state event, with the same hidden, no-class-interface COM exposure as the
	/// voice sink.
	/// </summary>
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	[ClassInterface(ClassInterfaceType.None)]
	public sealed class IKDSpeakEvents_SinkHelper : IKDSpeakEvents {         
		
		/// <summary>
		/// The single forwarding target for this sink. It is null until assigned, and while null,
		/// speak-state callbacks are dropped.
		/// </summary>
		public IKDSpeakEvents_OnSpeakStateEventHandler m_OnSpeakStateDelegate = null;
		/// <summary>
		/// Advise cookie for this sink, kept so the same sink can later be detached with Unadvise.
		/// </summary>
		public int m_dwCookie = 0;
		
		internal IKDSpeakEvents_SinkHelper() {
		}
		
		/// <summary>
		/// Forwards the state value and string unchanged, and returns without effect when no
		/// delegate is stored.
		/// </summary>
		public void OnSpeakState(TxSpeakState a, string b) {
			if (this.m_OnSpeakStateDelegate != null) {
				this.m_OnSpeakStateDelegate(a, b);
				return;
			}
		}
	}
}
