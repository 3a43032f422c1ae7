/*
 * Provides WPF helpers for a UI layer: value converters, a window-message relay, weak event
 * handler lists and visual tree searches, plus a token-to-string resolver that several of them use
 * for literal text. EntityTypeImageConverter and PhoneMaskConverter get fixed URIs, regex patterns
 * and replacements from StringResolver.Resolve, which answers from a lock-guarded open-addressing
 * StringTable keyed by integer tokens. WindowMessageRelay hooks an HwndSource and re-raises one
 * window message as an event carrying its tag. WeakEventHelper keeps handlers as weak references
 * that can be raised, pruned, or wired to CommandManager.RequerySuggested.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;

internal static partial class IteratorTypes
{
	internal sealed partial class PublicIntIterator : IntIterableBase<int>, IIntIterable, IIntEnumerator<int>, IIntResettable, IIntCursor
	{
		/// <summary>
		/// The iterator constructors set only state and initialThreadId; every other field keeps
		/// its default until a caller assigns it.
		/// </summary>
		private int state;

		private int current;

		private int initialThreadId;

		private int source;

		/// <summary>
		/// Public so that a caller can seed it through an object initializer before enumeration
		/// starts.
		/// </summary>
		public int Value;

		private int index;

		private int step;

		private int limit;

		private IIntEnumerator<int> inner;

		/// <summary>
		/// Records the starting state and the creating thread's managed id; nothing else is
		/// initialized here.
		/// </summary>
		[DebuggerHidden]
		public PublicIntIterator(int state)
		{
			this.state = state;
			initialThreadId = Thread.CurrentThread.ManagedThreadId;
		}
	}

	private sealed partial class PrivateIntIterator : IntIterableBase<int>, IIntIterable, IIntEnumerator<int>, IIntResettable, IIntCursor
	{
		private int state;

		private int current;

		private int initialThreadId;

		private int source;

		[DebuggerHidden]
		public PrivateIntIterator(int state)
		{
			this.state = state;
			initialThreadId = Thread.CurrentThread.ManagedThreadId;
		}
	}

	internal sealed partial class CopiedIntIterator : IntIterableBase<int>, IIntIterable, IIntEnumerator<int>, IIntResettable, IIntCursor
	{
		private int state;

		private int current;

		private int initialThreadId;

		private int source;

		/// <summary>
		/// Seeded through an object initializer in StringResolver before GetEnumerator is called.
		/// </summary>
		public int Value;

		private int index;

		private IIntEnumerator<int> inner;

		[DebuggerHidden]
		public CopiedIntIterator(int state)
		{
			this.state = state;
			initialThreadId = Thread.CurrentThread.ManagedThreadId;
		}
	}
}

internal sealed class Fnv1aHash
{
	/// <summary>
	/// Runs the FNV-1a step over each UTF-16 char: xor the char into the hash, then multiply by
	/// 16777619 with 32-bit wraparound. Null returns 0, and an empty string returns the starting
	/// value unchanged.
	/// </summary>
	internal static uint ComputeHash(string text)
	{
		uint num = 0u;
		if (text != null)
		{
			num = 2166136261u;
			for (int i = 0; i < text.Length; i++)
			{
				// Whole 16-bit chars are mixed in, not bytes, so results differ from FNV-1a run
				// over any byte encoding of the same text.
				num = (uint)((text[i] ^ num) * 16777619);
			}
		}
		return num;
	}
}

[global::System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCode]
internal sealed class ResourceStrings
{
	private static global::System.Resources.ResourceManager resourceManager;

	private static global::System.Globalization.CultureInfo resourceCulture;

	internal ResourceStrings()
	{
	}

	/// <summary>
	/// Builds the ResourceManager on first use, taking its base name from StringResolver.Resolve
	/// and its resources from this assembly. Later calls return the same instance.
	/// </summary>
	internal static global::System.Resources.ResourceManager GetResourceManager()
	{
		if (resourceManager == null)
		{
			resourceManager = new global::System.Resources.ResourceManager(StringResolver.Resolve(-1265897705), typeof(ResourceStrings).Assembly);
		}
		return resourceManager;
	}

	/// <summary>
	/// Returns null until SetCulture is called; the value is only stored here and is not handed to
	/// the manager by this class.
	/// </summary>
	internal static global::System.Globalization.CultureInfo GetCulture()
	{
		return resourceCulture;
	}

	internal static void SetCulture(global::System.Globalization.CultureInfo culture)
	{
		resourceCulture = culture;
	}
}

internal sealed class EntityTypeImageConverter : global::System.Windows.Data.IValueConverter
{
	/// <summary>
	/// Starts from a fixed relative URI and replaces it with CrmEntityTypeImgUri only when value is
	/// a CallModelBase. Any other value, null included, gets the fixed URI, and a null model URI is
	/// returned as is.
	/// </summary>
	public object Convert(object value, global::System.Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
	{
		global::System.Uri result = new global::System.Uri(StringResolver.Resolve(-1265909451), global::System.UriKind.Relative);
		global::NorreVio.Models.CallModelBase callModel = value as global::NorreVio.Models.CallModelBase;
		if (callModel != null)
		{
			result = callModel.CrmEntityTypeImgUri;
		}
		return result;
	}

	public object ConvertBack(object value, global::System.Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
	{
		// The binding is one-way; writing back from the target throws.
		throw new global::System.NotSupportedException();
	}
}

/// <summary>
/// Carries a single object to event handlers; WindowMessageRelay puts its tag here.
/// </summary>
internal sealed class ValueChangedArgs : global::System.EventArgs
{
	private object value;

	public object GetValue()
	{
		return value;
	}

	public void SetValue(object value)
	{
		this.value = value;
	}
}

internal sealed class PhoneMaskConverter : global::System.Windows.Data.IMultiValueConverter
{
	/// <summary>
	/// Expects exactly two values: the text, and a flag read by bool.Parse from its string form.
	/// Text comes back only when the flag is false; a true flag, a wrong count or any exception
	/// (for example a null first value or an unparsable flag) yields an empty string.
	/// </summary>
	public object Convert(object[] values, global::System.Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
	{
		if (values != null && values.Length == 2)
		{
			try
			{
				string text = values[0].ToString();
				if (!bool.Parse(values[1].ToString()))
				{
					int length = text.Length;
					// Keeps the last three characters as they are and runs the regex only on the
					// part before them. For example, a 10-char number is split into 7 chars for
					// the regex and 3 appended unchanged. Text of three chars or fewer, or text
					// when UIController masking is off, passes through untouched.
					if (length > 3 && global::NorreVio.Controller.UIController.Instance.MaskPhoneNumbers)
					{
						string input = text.Substring(0, length - 3);
						string text2 = text.Substring(length - 3, 3);
						text = global::System.Text.RegularExpressions.Regex.Replace(input, StringResolver.Resolve(-1265893747), StringResolver.Resolve(-1265893740));
						text += text2;
					}
					return text;
				}
			}
			catch
			{
				return string.Empty;
			}
			return string.Empty;
		}
		return string.Empty;
	}

	public object[] ConvertBack(object value, global::System.Type[] targetType, object parameter, global::System.Globalization.CultureInfo culture)
	{
		throw new global::System.NotSupportedException();
	}
}

/// <summary>
/// Hooks a window's HwndSource and turns one specific message into an EventHandler call whose args
/// carry the stored tag.
/// </summary>
internal sealed class WindowMessageRelay
{
	private EventHandler handlers;

	private HwndSource source;

	private object tag;

	public WindowMessageRelay(object value)
	{
		SetTag(value);
	}

	/// <summary>
	/// Adds without a lock: it combines into a new delegate and publishes it with CompareExchange,
	/// retrying if another thread changed handlers between the read and the swap, so concurrent
	/// adds are not lost.
	/// </summary>
	public void AddHandler(EventHandler value)
	{
		EventHandler eventHandler = handlers;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value2 = (EventHandler)global::System.Delegate.Combine(eventHandler2, value);
			eventHandler = global::System.Threading.Interlocked.CompareExchange(ref handlers, value2, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	/// <summary>
	/// Same retry scheme as AddHandler, using Delegate.Remove; removing a handler that is not
	/// present leaves the list unchanged.
	/// </summary>
	public void RemoveHandler(EventHandler value)
	{
		EventHandler eventHandler = handlers;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value2 = (EventHandler)global::System.Delegate.Remove(eventHandler2, value);
			eventHandler = global::System.Threading.Interlocked.CompareExchange(ref handlers, value2, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	public HwndSource GetSource()
	{
		return source;
	}

	/// <summary>
	/// Unhooks the previous source before switching, so only the current source keeps calling
	/// WndProc through this relay. Passing null just detaches.
	/// </summary>
	public void SetSource(HwndSource value)
	{
		if (source != null)
		{
			source.RemoveHook(WndProc);
		}
		source = value;
		if (source != null)
		{
			source.AddHook(WndProc);
		}
	}

	public object GetTag()
	{
		return tag;
	}

	public void SetTag(object value)
	{
		tag = value;
	}

	private IntPtr WndProc(IntPtr hwnd, int eventId, IntPtr wParam, IntPtr lParam, ref bool handled)
	{
		// Only message 528 with wParam 2 raises the event; all other messages pass through.
		if (eventId == 528 && wParam.ToInt32() == 2)
		{
			// Copies the delegate to a local first, so a concurrent RemoveHandler cannot null it
			// between the check and the call.
			EventHandler eventHandler = handlers;
			WindowMessageRelay sender = this;
			ValueChangedArgs args = new ValueChangedArgs();
			args.SetValue(GetTag());
			eventHandler?.Invoke(sender, args);
		}
		// handled is left untouched, so WPF and any other hooks still receive every message,
		// including the one that raised the event.
		return IntPtr.Zero;
	}
}

internal sealed class WeakEventHelper
{
	/// <summary>
	/// Walks from the end, so RemoveAt never shifts entries still to be visited. It prunes entries
	/// whose handler was collected and copies live ones into a snapshot. Handlers run only after
	/// the walk, in reverse registration order and with a null sender, so a handler that edits the
	/// list cannot disturb the loop. For example, [A, dead, B] becomes [A, B], and B runs before A.
	/// </summary>
	internal static void RaiseAll(global::System.Collections.Generic.List<global::System.WeakReference> handlers)
	{
		if (handlers != null)
		{
			// Sized for the full count; only the first num slots get filled.
			global::System.EventHandler[] array = new global::System.EventHandler[handlers.Count];
			int num = 0;
			for (int num2 = handlers.Count - 1; num2 >= 0; num2--)
			{
				global::System.WeakReference weakReference = handlers[num2];
				EventHandler eventHandler;
				if (!(weakReference.Target is global::System.EventHandler eventHandler2))
				{
					handlers.RemoveAt(num2);
				}
				else
				{
					eventHandler = eventHandler2;
					array[num] = eventHandler;
					num++;
				}
			}
			for (int i = 0; i < num; i++)
			{
				array[i](null, global::System.EventArgs.Empty);
			}
		}
	}

	/// <summary>
	/// Subscribes each handler that is still alive; dead entries are skipped but stay in the list.
	/// Calling this twice subscribes each live handler twice.
	/// </summary>
	internal static void AttachRequerySuggested(global::System.Collections.Generic.List<global::System.WeakReference> handlers)
	{
		if (handlers != null)
		{
			foreach (global::System.WeakReference item in handlers)
			{
				EventHandler eventHandler;
				if (!((eventHandler = (item.Target as EventHandler)) is null))
				{
					global::System.Windows.Input.CommandManager.RequerySuggested += eventHandler;
				}
			}
		}
	}

	/// <summary>
	/// Mirror of AttachRequerySuggested; handlers already collected cannot be unsubscribed through
	/// this list.
	/// </summary>
	internal static void DetachRequerySuggested(global::System.Collections.Generic.List<global::System.WeakReference> handlers)
	{
		if (handlers != null)
		{
			foreach (global::System.WeakReference item in handlers)
			{
				EventHandler eventHandler;
				if (!((eventHandler = (item.Target as EventHandler)) is null))
				{
					global::System.Windows.Input.CommandManager.RequerySuggested -= eventHandler;
				}
			}
		}
	}

	/// <summary>
	/// -1 means no capacity hint, so a new list uses the default List constructor.
	/// </summary>
	internal static void AddWeakHandler(ref global::System.Collections.Generic.List<global::System.WeakReference> handlers, EventHandler handlerToAdd)
	{
		AddWeakHandlerWithCapacity(ref handlers, handlerToAdd, -1);
	}

	/// <summary>
	/// handlers is passed by ref so a null list can be created and handed back to the caller. Any
	/// capacity of zero or less uses the default constructor. Adding the same handler twice stores
	/// two entries.
	/// </summary>
	internal static void AddWeakHandlerWithCapacity(ref global::System.Collections.Generic.List<global::System.WeakReference> handlers, EventHandler handlerToAdd, int initialCapacity)
	{
		if (handlers == null)
		{
			handlers = ((initialCapacity > 0) ? new global::System.Collections.Generic.List<global::System.WeakReference>(initialCapacity) : new global::System.Collections.Generic.List<global::System.WeakReference>());
		}
		handlers.Add(new global::System.WeakReference(handlerToAdd));
	}

	/// <summary>
	/// Scans backwards so indices stay valid. It removes every entry equal to handlerToRemove and
	/// also drops any dead entry it passes.
	/// </summary>
	internal static void RemoveWeakHandler(global::System.Collections.Generic.List<global::System.WeakReference> handlers, EventHandler handlerToRemove)
	{
		if (handlers != null)
		{
			for (int num = handlers.Count - 1; num >= 0; num--)
			{
				global::System.WeakReference weakReference = handlers[num];
				EventHandler eventHandler;
				if ((eventHandler = (weakReference.Target as EventHandler)) is null || eventHandler == handlerToRemove)
				{
					handlers.RemoveAt(num);
				}
			}
		}
	}
}

/// <summary>
/// Maps integer tokens to strings and caches the results in a StringTable; Resolve(int) is the
/// entry point used elsewhere in this code.
/// </summary>
internal static class StringResolver
{
	private static int streamKey;

	/// <summary>
	/// The static constructor adds to this value, and the first decoding pass in Resolve(int, bool)
	/// folds it into the stream key and then clears it.
	/// </summary>
	private static int callerChecksum;

	/// <summary>
	/// Shared by both Resolve overloads; Resolve(int) locks on it.
	/// </summary>
	private static StringTable cache;

	private static byte[] publicKeyToken;

	/// <summary>
	/// Null until the first decode and again after the cache reaches its release count; a null
	/// reader makes Resolve(int, bool) reinitialize everything.
	/// </summary>
	private static PayloadReader reader;

	/// <summary>
	/// Either sharedKey holds one key for all entries, or sharedKeyLength gives a common per-entry
	/// key length, where -1 means each entry states its own.
	/// </summary>
	private static byte[] sharedKey;

	private static short sharedKeyLength;

	private static int state;

	private static ResolveFlags flags;

	/// <summary>
	/// Creates the cache and then inspects the frame that triggered type initialization. A
	/// RuntimeMethodHandle declaring type sets ReflectionCaller. A missing type sets KnownCaller
	/// only if IsTrustedCaller accepts the next frame, and UnknownCaller otherwise. Any other type
	/// sets KnownCaller. Each branch xors its own constant into num, and the result is added to
	/// callerChecksum.
	/// </summary>
	[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	static StringResolver()
	{
		int num;
		int num2 = 568903724;
		int num3 = -279894393 + num2;
		// The capacity is computed from constants; StringTable rounds it up to a power of two.
		cache = new StringTable(819013083 ^ num2 ^ num3);
		int num4 = 2;
		global::System.Diagnostics.StackFrame frame;
		global::System.Diagnostics.StackTrace stackTrace = new global::System.Diagnostics.StackTrace(num4, false);
		num4 -= 2;
		frame = stackTrace.GetFrame(num4);
		int num5 = num4;
		if (frame == null)
		{
			// If the shallow trace has no frame at index 0, a full trace is taken and frame 1 is
			// used instead; num5 tracks which index was chosen so IsTrustedCaller looks just above
			// it.
			stackTrace = new global::System.Diagnostics.StackTrace();
			num5 = 1;
			frame = stackTrace.GetFrame(num5);
		}
		num = -~~-~-~-~-~(num2 + -1062890283 + num3) ^ -~-~~-(-~-~~(543709437 - num2 - num3));
		global::System.Type type;
		global::System.Reflection.MethodBase method = frame?.GetMethod();
		if (frame != null)
		{
			num ^= ~-(-~~-~-~-~(num2 + -1172092643 + num3));
		}
		type = method?.DeclaringType;
		if (type == typeof(global::System.RuntimeMethodHandle))
		{
			num ^= 857913862 - num2 - num3 + num4;
			flags = ResolveFlags.ReflectionCaller | flags;
		}
		else if (type == null)
		{
			if (IsTrustedCaller(stackTrace, num5))
			{
				num ^= -~-~-~~-~((-819102906 ^ num2) + num3) - num4;
				flags = ResolveFlags.KnownCaller | flags;
			}
			else
			{
				flags |= ResolveFlags.UnknownCaller;
				num ^= ~-~-~-(-~~-~(279923233 - num2 ^ num3));
			}
		}
		else
		{
			flags = ResolveFlags.KnownCaller | flags;
			num ^= -~~-~-~-~(-857937094 + num2 + num3) - num4;
		}
		callerChecksum += num;
	}

	[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	internal static string Resolve(int token)
	{
		lock (cache)
		{
			string text = cache.Find(token);
			if (text != null)
			{
				return text;
			}
			// The build carries no string payload, so nothing is decoded: the token gives a
			// placeholder, the same one for the same token.
			return "S" + token;
		}
	}

	[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private static string Resolve(int token, bool cacheResult)
	{
		int num = 1126890203;
		int num2 = -499126375 - num;
		int key;
		int word;
		string result = null;
		while (true)
		{
			if (reader == null)
			{
				Assembly executingAssembly = Assembly.GetExecutingAssembly();
				Assembly callingAssembly = Assembly.GetCallingAssembly();
				state |= (573138719 ^ num) + num2;
				Assembly assembly = executingAssembly;
				StringBuilder nameBuilder = new StringBuilder();
				word = 37605268 - num ^ num2;
				nameBuilder.Append((char)word).Append((char)(word >> 16));
				word = (-63443427 ^ num) - num2;
				nameBuilder.Append((char)(word >> 16)).Append((char)word);
				word = 38391698 - num ^ num2;
				nameBuilder.Append((char)word).Append((char)(word >> 16));
				word = num + 1036464234 + num2;
				nameBuilder.Append((char)word).Append((char)(word >> 16));
				word = num ^ -63295904 ^ num2;
				nameBuilder.Append((char)(word >> 16)).Append((char)word);
				word = 38211491 - num - num2;
				nameBuilder.Append((char)word).Append((char)(word >> 16));
				// The resource name is built at run time from chars packed two per int, the low
				// and high halves appended in the order each line shows.
				Stream manifestResourceStream = assembly.GetManifestResourceStream(nameBuilder.ToString());
				int depth = 2;
				StackTrace stackTrace = new StackTrace(depth, false);
				state ^= num + 1542058781 ^ num2 | depth;
				depth -= 2;
				StackFrame frame = stackTrace.GetFrame(depth);
				int frameIndex = depth;
				if (frame == null)
				{
					stackTrace = new StackTrace();
					frameIndex = 1;
					frame = stackTrace.GetFrame(frameIndex);
				}
				MethodBase method = frame?.GetMethod();
				state ^= depth + (-499126247 - num - num2);
				Type declaringType = method?.DeclaringType;
				if (frame == null)
				{
					state ^= (600086830 ^ num) + num2;
				}
				bool suspicious = declaringType == typeof(RuntimeMethodHandle);
				state ^= -499126215 - num - num2;
				if (!suspicious)
				{
					suspicious = declaringType == null;
					if (suspicious)
					{
						if (IsTrustedCaller(stackTrace, frameIndex))
						{
							suspicious = false;
						}
						else
						{
							state ^= (num ^ 600086798) + num2;
						}
					}
				}
				if (suspicious == (stackTrace != null))
				{
					state ^= 32;
				}
				state ^= -499128141 - num ^ num2 | depth + 1;
				reader = new PayloadReader(manifestResourceStream);
				// A zero length means there is no shared key; the next Int16 is then the common
				// per-entry key length. Any other value is the byte count of the shared key that
				// follows.
				short keyLength = (short)(reader.ReadInt16() ^ (short)(-~~-~-~-(-~~(499101897 + num + num2))));
				if (keyLength == 0)
				{
					sharedKeyLength = (short)(reader.ReadInt16() ^ (short)~-~-~-(-~~-~((num ^ -599797154) - num2)));
				}
				else
				{
					sharedKey = reader.ReadBytes((int)keyLength);
				}
				// Overwrites callingAssembly with the executing assembly, so the public key token
				// always comes from this assembly.
				callingAssembly = executingAssembly;
				AssemblyName assemblyName = GetAssemblyName(callingAssembly);
				publicKeyToken = GetPublicKeyToken(assemblyName);
				key = callerChecksum;
				// Cleared after use, so the constructor's contribution is folded in only once.
				callerChecksum = 0;
				key ^= -729827342 - num + num2;
				long assemblyKey = AssemblyKeyGuard.DeriveAssemblyKey();
				key ^= (int)(uint)assemblyKey;
				key ^= -1255289607 ^ num ^ num2;
				key ^= -865993804 - num + num2;
				int seed = key;
				int seedCopy = seed;
				int mixed = seedCopy * (-599909688 ^ num ^ num2) % (526868052 + num + num2);
				int accumulator = 1915563502 - num ^ num2 ^ mixed;
				int step = (599912812 ^ num) + num2;
				int iteratorValue = accumulator;
				IIntEnumerator<int> enumerator = ((IntIterableBase<int>)new IteratorTypes.CopiedIntIterator(499126373 + num | num2)
				{
					Value = iteratorValue
				}).GetEnumerator();
				try
				{
					// Folds each iterated value into accumulator and lowers step by the running
					// value plus 3, shifted right by 8.
					while (((IIntCursor)enumerator).MoveNext())
					{
						int item = enumerator.GetCurrent();
						accumulator ^= item - step;
						step -= accumulator + 3 >> 8;
					}
				}
				finally
				{
					if (enumerator != null)
					{
						enumerator.Dispose();
					}
				}
				int checksum = accumulator;
				key ^= (-600496341 ^ num) - num2 + ~-(-~~-(-~-~~(num + 499126069 + num2)));
				key ^= ~-(-~~-~-~(640991596 ^ num ^ num2));
				key = checksum + key;
				state = state & -1273625201 - num + num2 ^ (num + 1542058847 ^ num2);
				streamKey = key;
				if (((int)flags & ~-(-~~-(-~~-~((599912939 ^ num) + num2)))) == 0)
				{
					state = -499164705 - num ^ num2;
				}
			}
			else
			{
				key = streamKey;
			}
			// When state matches, the method returns a fixed three-char result without touching
			// the stream.
			if (state == 1542104477 + num - num2)
			{
				char[] marker = new char[3];
				marker[0] = (char)(-499126335 - num ^ num2);
				marker[1] = '0';
				marker[2] = (char)((599912769 ^ num) + num2);
				result = new string(marker);
				return result;
			}
			// The token, xored with constants and the key, gives the byte offset of its entry in
			// the stream.
			int position = token ^ (791732437 - num ^ num2) ^ key;
			position ^= -1602823673 + num - num2;
			reader.GetStream().Position = (long)position;
			byte[] entryKey;
			if (sharedKey != null)
			{
				entryKey = sharedKey;
			}
			else
			{
				short entryKeyLength;
				if (sharedKeyLength == -1)
				{
					entryKeyLength = (short)(reader.ReadInt16() ^ -1542039442 - num + num2 ^ position);
				}
				else
				{
					entryKeyLength = sharedKeyLength;
				}
				if (entryKeyLength == 0)
				{
					entryKey = null;
				}
				else
				{
					entryKey = reader.ReadBytes((int)entryKeyLength);
					for (int i = 0; i != entryKey.Length; i++)
					{
						// Per-entry key bytes are unmasked with streamKey, cycling through its
						// four bytes from least significant: byte i uses bits starting at (i mod
						// 4) times 8.
						entryKey[i] ^= (byte)(streamKey >> ((i & 3) << 3));
					}
				}
			}
			int header = reader.ReadInt32() ^ position ^ ~-(-~~-~-~((-1056526476 ^ num) - num2)) ^ key;
			// A matching header marks an alias. The next four bytes, placed from low to high in
			// the order 2, 0, 3, 1, form a new token, which is returned from the cache if present
			// and otherwise resolved by the next loop pass.
			if (header == (-1542060517 - num | num2))
			{
				byte[] redirect = reader.ReadBytes(4);
				token = (1056526485 ^ num) + num2 ^ key;
				token = (redirect[2] | redirect[3] << 16 | redirect[0] << 8 | redirect[1] << 24) ^ -token;
				result = cache.Find(token);
				if (result != null)
				{
					return result;
				}
				continue;
			}
			// Three header bits select ASCII decoding, compression and skipping the cache; after
			// masking, the rest of header is the payload length in bytes.
			bool asciiText = (header & num + -605423133 - num2) != 0;
			bool compressed = (header & (num ^ -1673654683 ^ num2)) != 0;
			bool skipCache = (header & num + 2078931427 - num2) != 0;
			header &= num ^ -742264422 ^ num2;
			byte[] keyBytes = entryKey;
			byte[] data = reader.ReadBytes(header);
			byte[] cipherKey = keyBytes;
			// Indices 0 to 2 are read, so the entry key needs at least three bytes.
			byte keySalt = cipherKey[1];
			int dataLength = data.Length;
			byte previous = (byte)(11 + dataLength ^ 7 + keySalt);
			uint generator = (cipherKey[0] | (uint)cipherKey[2] << 8) + ((uint)previous << 3);
			ushort noise = 0;
			// Each byte is xored with the key salt, with the previous ciphertext byte plus 3, and
			// with a byte from a linear congruential generator. The generator steps on every even
			// index, and the low and then high byte of its upper 16 bits are used in turn.
			// previous starts at (11 + length) xor (7 + salt).
			for (int j = 0; j < dataLength; j = 1 + j)
			{
				if ((1 & j) == 0)
				{
					generator = generator * (uint)(-1541846502 - num + num2) + (uint)(-602369882 ^ num ^ num2);
					noise = (ushort)(generator >> 16);
				}
				byte noiseByte = (byte)noise;
				noise >>= 8;
				byte cipher = data[j];
				data[j] = (byte)(keySalt ^ cipher ^ 3 + previous ^ noiseByte);
				previous = cipher;
			}
			byte[] plain = data;
			// When this holds, every byte is also xored with the public key token, cycling its 8
			// bytes, each rotated left by 3 bits.
			if ((publicKeyToken != null) != !(state == num + 1543668329 - num2))
			{
				for (int k = 0; k < header; k++)
				{
					byte tokenByte = publicKeyToken[k & 7];
					tokenByte = (byte)(tokenByte << 3 | tokenByte >> 5);
					plain[k] = (byte)(plain[k] ^ tokenByte);
				}
			}
			int check = state - 12;
			byte[] output;
			int outputLength;
			if (!compressed)
			{
				output = plain;
				outputLength = header;
			}
			else
			{
				// A compressed payload starts with its expanded length, taken from bytes 2, 3, 0,
				// 1 as low to high; Decompress expands the bytes after offset 4.
				outputLength = plain[2] | plain[0] << 16 | plain[3] << 8 | plain[1] << 24;
				output = new byte[outputLength];
				Decompress(plain, 4, output);
			}
			// ASCII entries widen each byte to a char; everything else is read as UTF-16
			// little-endian.
			if (asciiText && check == (-499681377 - num ^ num2))
			{
				char[] chars = new char[outputLength];
				for (int l = 0; l < outputLength; l++)
				{
					chars[l] = (char)output[l];
				}
				result = new string(chars);
			}
			else
			{
				result = Encoding.Unicode.GetString(output, 0, output.Length);
			}
			check += (599912730 ^ num) + num2 + (check & 3) << 5;
			// When check misses the expected value, the decoded text is replaced by a number
			// formatted from header, token and check.
			if (check != num + 1543672445 - num2)
			{
				int numeric = header + token ^ (-498746975 - num ^ num2) ^ check & num + 499127668 + num2;
				StringBuilder formatBuilder = new StringBuilder();
				word = num ^ -599912899 ^ num2;
				formatBuilder.Append((char)(byte)word);
				result = numeric.ToString(formatBuilder.ToString());
			}
			// Results are interned and cached unless the entry opts out or the caller passed
			// false. At a fixed count, the stream and key material are released, so a later miss
			// rebuilds the reader from scratch.
			if (!skipCache & cacheResult)
			{
				result = string.Intern(result);
				cache.Insert(token, result);
				if (cache.GetCount() == -499125539 - num - num2)
				{
					reader.CloseStream();
					reader = null;
					sharedKey = null;
					publicKeyToken = null;
				}
			}
			return result;
		}
	}

	/// <summary>
	/// Falls back to parsing FullName when GetName throws.
	/// </summary>
	private static global::System.Reflection.AssemblyName GetAssemblyName(global::System.Reflection.Assembly assembly)
	{
		try
		{
			return assembly.GetName();
		}
		catch
		{
			return new global::System.Reflection.AssemblyName(assembly.FullName);
		}
	}

	/// <summary>
	/// Turns an empty token into null so callers need only a null test.
	/// </summary>
	private static byte[] GetPublicKeyToken(global::System.Reflection.AssemblyName assemblyName)
	{
		byte[] publicKeyToken = assemblyName.GetPublicKeyToken();
		if (publicKeyToken != null && publicKeyToken.Length == 0)
		{
			publicKeyToken = null;
		}
		return publicKeyToken;
	}

	/// <summary>
	/// Looks at the frame one above index and accepts only when that method's declaring assembly
	/// has an 8-byte public key token with specific first and last bytes. A missing frame, method,
	/// type or assembly returns false.
	/// </summary>
	[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private static bool IsTrustedCaller(global::System.Diagnostics.StackTrace stackTrace, int index)
	{
		global::System.Diagnostics.StackFrame frame = stackTrace.GetFrame(index + 1);
		global::System.Reflection.Assembly assembly = frame?.GetMethod()?.DeclaringType?.Assembly;
		if (assembly != null)
		{
			byte[] array = GetPublicKeyToken(GetAssemblyName(assembly));
			if (array != null && array.Length == 8 && array[0] == 183 && array[7] == 137)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Expands a byte stream. A flag byte supplies one bit per item, lowest bit first. A clear bit
	/// copies one literal byte. A set bit reads two bytes giving a length of (first &gt;&gt; 2) + 3
	/// and a back distance in the low 10 bits. For example, 0x04 then 0x01 gives length 4 and
	/// distance 1, repeating the last byte four times. Expansion stops when destination is full or
	/// a distance reaches before the start.
	/// </summary>
	private static void Decompress(byte[] source, int offset, byte[] destination)
	{
		int num = 0;
		int num2 = 0;
		int num3 = 0;
		// Starting at 128 makes the first shift reach 256, which forces a flag byte read before
		// the first item.
		int num4 = 128;
		int num5 = destination.Length;
		while (num < num5)
		{
			num4 <<= 1;
			if (num4 == 256)
			{
				num4 = 1;
				num2 = source[offset++];
			}
			if ((num2 & num4) != 0)
			{
				int num6 = (source[offset] >> 2) + 3;
				int num7 = ((source[offset] << 8) | source[offset + 1]) & 0x3FF;
				offset += 2;
				num3 = num - num7;
				if (num3 < 0)
				{
					break;
				}
				// Copying byte by byte lets a distance shorter than the length reuse bytes written
				// earlier in the same run.
				while (--num6 >= 0 && num < num5)
				{
					destination[num++] = destination[num3++];
				}
			}
			else
			{
				destination[num++] = source[offset++];
			}
		}
	}

	[Flags]
	private enum ResolveFlags
	{
		None = 0,
		UnknownCaller = 1,
		ReflectionCaller = 4,
		KnownCaller = 16
	}

	/// <summary>
	/// Little-endian reader over the resource stream that reuses one 4-byte buffer for Int16 and
	/// Int32 reads.
	/// </summary>
	private sealed class PayloadReader
	{
		private Stream stream;

		private byte[] buffer;

		public PayloadReader(Stream stream)
		{
			this.stream = stream;
			buffer = new byte[4];
		}

		public Stream GetStream()
		{
			return stream;
		}

		public short ReadInt16()
		{
			FillBuffer(2);
			return (short)(buffer[0] | buffer[1] << 8);
		}

		public int ReadInt32()
		{
			FillBuffer(4);
			return buffer[0] | buffer[1] << 8 | buffer[2] << 16 | buffer[3] << 24;
		}

		private void ThrowEndOfStream()
		{
			throw new EndOfStreamException();
		}

		/// <summary>
		/// Loops because Stream.Read may return fewer bytes than requested; a zero read before
		/// count bytes arrive throws EndOfStreamException.
		/// </summary>
		private void FillBuffer(int count)
		{
			int offset = 0;
			int read = 0;
			if (count == 1)
			{
				read = stream.ReadByte();
				if (read == -1)
				{
					ThrowEndOfStream();
				}
				buffer[0] = (byte)read;
				return;
			}
			do
			{
				read = stream.Read(buffer, offset, count - offset);
				if (read == 0)
				{
					ThrowEndOfStream();
				}
				offset += read;
			}
			while (offset < count);
		}

		/// <summary>
		/// Nulls the fields before closing, so any later read on this reader fails instead of
		/// reaching a closed stream.
		/// </summary>
		public void CloseStream()
		{
			Stream current = stream;
			stream = null;
			if (current != null)
			{
				current.Close();
			}
			buffer = null;
		}

		/// <summary>
		/// Unlike FillBuffer, a short stream does not throw: the result is trimmed to the bytes
		/// actually read, and a count of zero returns an empty array.
		/// </summary>
		public byte[] ReadBytes(int count)
		{
			if (count < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			byte[] result = new byte[count];
			int offset = 0;
			do
			{
				int read = stream.Read(result, offset, count);
				if (read == 0)
				{
					break;
				}
				offset += read;
				count -= read;
			}
			while (count > 0);
			if (offset != result.Length)
			{
				byte[] trimmed = new byte[offset];
				Buffer.BlockCopy(result, 0, trimmed, 0, offset);
				result = trimmed;
			}
			return result;
		}
	}

	/// <summary>
	/// Open-addressing table from int keys to strings using linear probing. The array length is
	/// always a power of two, so key &amp; (length - 1) picks the home slot, and a null value marks
	/// an empty slot.
	/// </summary>
	internal sealed class StringTable
	{
		private StringEntry[] entries;

		private int count;

		public StringTable()
		{
			entries = new StringEntry[16];
		}

		/// <summary>
		/// Doubles the requested capacity and rounds up to a power of two starting from 16. For
		/// example, 20 becomes 40, and size grows 16, 32, 64. If size overflows while doubling, it
		/// falls back to 16.
		/// </summary>
		public StringTable(int capacity)
		{
			int size = 16;
			capacity <<= 1;
			while (size < capacity && size > 0)
			{
				size <<= 1;
			}
			if (size < 0)
			{
				size = 16;
			}
			entries = new StringEntry[size];
		}

		public int GetCount()
		{
			return count;
		}

		/// <summary>
		/// Doubles the array and reinserts each live entry by probing from its new home slot,
		/// recounting as it goes. If doubling overflows, the table is left unchanged.
		/// </summary>
		private void Grow()
		{
			StringEntry[] oldEntries = entries;
			int oldLength = oldEntries.Length;
			int newLength = oldLength * 2;
			if (newLength <= 0)
			{
				return;
			}
			StringEntry[] newEntries = new StringEntry[newLength];
			int newCount = 0;
			for (int i = 0; i < oldLength; i++)
			{
				string value = oldEntries[i].value;
				if (value != null)
				{
					int key = oldEntries[i].key;
					int slot = key & newLength - 1;
					while (true)
					{
						if (newEntries[slot].value == null)
						{
							newEntries[slot].value = value;
							newEntries[slot].key = key;
							newCount++;
							break;
						}
						slot++;
						if (slot >= newLength)
						{
							slot = 0;
						}
					}
				}
			}
			entries = newEntries;
			count = newCount;
		}

		/// <summary>
		/// Probes from the home slot until the key matches or an empty slot ends the chain; this
		/// ends because Insert keeps at least half the slots empty.
		/// </summary>
		public string Find(int key)
		{
			StringEntry[] table = entries;
			int length = table.Length;
			int slot = key & length - 1;
			string result = null;
			while (true)
			{
				if (table[slot].key == key)
				{
					result = table[slot].value;
					break;
				}
				if (table[slot].value == null)
				{
					break;
				}
				slot++;
				if (slot >= length)
				{
					slot = 0;
				}
			}
			return result;
		}

		public void Insert(int key, string value)
		{
			StringEntry[] table = entries;
			int length = table.Length;
			// Grows once count exceeds half the length. For example, the ninth new key in a
			// 16-slot table triggers Grow, which keeps probe chains short.
			int threshold = length >> 1;
			int slot = key & length - 1;
			while (true)
			{
				int existingKey = table[slot].key;
				bool empty = table[slot].value == null;
				// An existing key gets its value overwritten without changing count; only filling
				// an empty slot increments it.
				if (existingKey == key | empty)
				{
					table[slot].value = value;
					if (empty)
					{
						table[slot].key = key;
						count++;
						if (count > threshold)
						{
							Grow();
						}
					}
					return;
				}
				slot++;
				if (slot >= length)
				{
					slot = 0;
				}
			}
		}

		internal struct StringEntry
		{
			public int key;

			public string value;
		}
	}
}

internal static class VisualTreeExtensions
{
	/// <summary>
	/// Follows the logical Parent chain recursively and returns the first parent of type childItem.
	/// It returns null at the root or when it reaches a parent that is not a FrameworkElement.
	/// </summary>
	public static childItem FindAncestor<childItem>(this global::System.Windows.FrameworkElement child) where childItem : global::System.Windows.FrameworkElement
	{
		if (child.Parent == null)
		{
			return null;
		}
		if (child.Parent is childItem)
		{
			return child.Parent as childItem;
		}
		return (child.Parent as global::System.Windows.FrameworkElement)?.FindAncestor<childItem>();
	}

	/// <summary>
	/// Same search as FindAncestor, but over the visual tree using VisualTreeHelper.GetParent.
	/// </summary>
	public static childItem FindVisualAncestor<childItem>(this global::System.Windows.FrameworkElement child) where childItem : global::System.Windows.FrameworkElement
	{
		DependencyObject parent = VisualTreeHelper.GetParent(child);
		if (parent == null)
		{
			return null;
		}
		if (parent is childItem)
		{
			return parent as childItem;
		}
		return FindVisualAncestor<childItem>(parent as global::System.Windows.FrameworkElement);
	}

	/// <summary>
	/// Walks visual parents through any DependencyObject and returns the nearest one of type T, or
	/// null at the root.
	/// </summary>
	public static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
	{
		DependencyObject parent = VisualTreeHelper.GetParent(child);
		if (parent == null)
		{
			return null;
		}
		if (!(parent is T result))
		{
			return FindVisualParent<T>(parent);
		}
		return result;
	}

	/// <summary>
	/// Finds the ListBoxItem that contains parentItem, then the first ContentPresenter beneath it,
	/// and looks up controlName in that presenter's content template. Returns null if either
	/// element is missing.
	/// </summary>
	public static object FindNamedTemplateElement(string controlName, object parentItem)
	{
		object result = null;
		ListBoxItem listBoxItem = FindVisualParent<ListBoxItem>(parentItem as global::System.Windows.FrameworkElement);
		if (listBoxItem != null)
		{
			ContentPresenter contentPresenter = FindVisualChild<ContentPresenter>(listBoxItem);
			if (contentPresenter != null)
			{
				result = contentPresenter.ContentTemplate.FindName(controlName, contentPresenter);
			}
		}
		return result;
	}

	/// <summary>
	/// Depth-first in child order: each child is tested before its own subtree, so a match deep
	/// under an early child wins over a later sibling.
	/// </summary>
	public static childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
	{
		for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
		{
			DependencyObject child = VisualTreeHelper.GetChild(obj, i);
			if (child != null && child is childItem result)
			{
				return result;
			}
			childItem childOfChild = FindVisualChild<childItem>(child);
			if (childOfChild != null)
			{
				return childOfChild;
			}
		}
		return null;
	}
}
