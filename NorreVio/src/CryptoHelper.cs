/*
 * Wraps text and image data for a licensing component. Strings are encrypted with Triple DES and
 * marked with a prefix. Incoming strings go through DecryptText, which picks Triple DES for
 * '#'-prefixed text and otherwise AES with a key and IV derived from a passphrase. Most key
 * material is built from the licensing resource string, sometimes with a looked-up suffix. The
 * public wrappers turn any failure into a null result, and LastException keeps a chain of the
 * errors seen so far. Bitmaps are turned into raw bytes by a fast locked-memory copy, with a
 * per-pixel fallback.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

internal sealed class CryptoHelper
{
	/// <summary>
	/// Shared across all callers. DecryptText wraps each new failure around the earlier value, so
	/// it grows as an exception chain until something resets it.
	/// </summary>
	public static Exception LastException = null;

	/// <summary>
	/// Tri-state cache: null means not yet probed. IsMd5Supported fills it once, and
	/// ResetMd5Supported clears it so the next call probes again.
	/// </summary>
	private static bool? md5Supported = default(bool?);

	private static string hashPrefix = StringLookup.Get(-1439177617);

	private static readonly byte[] DerivationSalt = Encoding.ASCII.GetBytes("REPLACE_SALT_");

	/// <summary>
	/// Encoding.ASCII turns bytes above 127 into '?', and invalid Base64 throws FormatException.
	/// </summary>
	public static string DecodeBase64Text(string text)
	{
		return DecodeAsciiBase64(text);
	}

	/// <summary>
	/// Any exception, including a key shorter than 24 UTF-8 bytes, is turned into null.
	/// </summary>
	public static string DecryptWithDefaultKey(string text)
	{
		string result;
		try
		{
			if (text != null)
			{
				result = EncryptText(text, Encoding.UTF8.GetBytes(DefaultKey()));
			}
			else
			{
				result = null;
			}
		}
		catch (Exception)
		{
			result = null;
		}
		return result;
	}

	public static string DecryptWithAlternateKey(string text)
	{
		string result;
		try
		{
			if (text != null)
			{
				result = EncryptText(text, Encoding.UTF8.GetBytes(AlternateKey()));
			}
			else
			{
				result = null;
			}
		}
		catch (Exception)
		{
			result = null;
		}
		return result;
	}

	public static string DecryptWithLegacyKey(string text)
	{
		string result;
		try
		{
			if (text != null)
			{
				result = EncryptText(text, Encoding.UTF8.GetBytes(LegacyKey()));
			}
			else
			{
				result = null;
			}
		}
		catch (Exception)
		{
			result = null;
		}
		return result;
	}

	/// <summary>
	/// The key lookup failing is ignored and leaves key null; DecryptText then falls back to
	/// DefaultKey itself.
	/// </summary>
	public static string DecryptSafely(string text)
	{
		string result;
		try
		{
			if (text != null)
			{
				string key = null;
				try
				{
					key = DefaultKey();
				}
				catch (Exception)
				{
				}
				result = DecryptText(text, key);
			}
			else
			{
				result = null;
			}
		}
		catch (Exception)
		{
			result = null;
		}
		return result;
	}

	public static string DecryptSafelyAlternate(string text)
	{
		string result;
		try
		{
			if (text != null)
			{
				string key = null;
				try
				{
					key = AlternateKey();
				}
				catch (Exception)
				{
				}
				result = DecryptText(text, key);
			}
			else
			{
				result = null;
			}
		}
		catch (Exception)
		{
			result = null;
		}
		return result;
	}

	/// <summary>
	/// Unlike the other wrappers, a failed key lookup is recorded in LastException before
	/// decryption goes ahead with a null key.
	/// </summary>
	public static string DecryptSafelyLegacy(string text)
	{
		try
		{
			if (text != null)
			{
				string key = null;
				try
				{
					key = LegacyKey();
				}
				catch (Exception ex)
				{
					LastException = ex;
				}
				return DecryptText(text, key);
			}
			return null;
		}
		catch (Exception)
		{
			return null;
		}
	}

	internal static byte[] ImageToBytes(object image)
	{
		return ImageToBytesSafe(image);
	}

	/// <summary>
	/// Throws InvalidCastException if the object is not a Bitmap. Only failures inside the fast
	/// copy fall back to the slower pixel reader.
	/// </summary>
	internal static byte[] ImageToBytesSafe(object image)
	{
		byte[] result;
		Bitmap bitmap = (Bitmap)image;
		try
		{
			result = CopyBitmapBytes(bitmap);
		}
		catch (Exception)
		{
			result = ReadBitmapPixels(bitmap);
		}
		return result;
	}

	/// <summary>
	/// Returns the bitmap's own pixel format, including stride padding. A 3-pixel-wide 24bpp row,
	/// for example, is 9 bytes padded to a stride of 12.
	/// </summary>
	private static byte[] CopyBitmapBytes(Bitmap bitmap)
	{
		BitmapData bitmapData = null;
		try
		{
			Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
			bitmapData = bitmap.LockBits(rect, ImageLockMode.ReadOnly, bitmap.PixelFormat);
			IntPtr intPtr = bitmapData.Scan0;
			int num = Math.Abs(bitmapData.Stride) * bitmap.Height;
			byte[] array = new byte[num];
			Marshal.Copy(intPtr, array, 0, num);
			bitmap.UnlockBits(bitmapData);
			// Clearing the reference after a successful unlock stops the catch block from
			// unlocking a second time.
			bitmapData = null;
			return array;
		}
		catch (Exception ex)
		{
			try
			{
				if (bitmap != null && bitmapData != null)
				{
					bitmap.UnlockBits(bitmapData);
				}
			}
			catch
			{
			}
			throw ex;
		}
	}

	/// <summary>
	/// Always yields 4 bytes per pixel in B, G, R, A order with no row padding, row by row from the
	/// top. A 3x2 image gives 24 bytes. This layout can differ from CopyBitmapBytes for formats
	/// other than 32bpp.
	/// </summary>
	private static byte[] ReadBitmapPixels(Bitmap a)
	{
		byte[] array = new byte[a.Height * a.Width * 4];
		int num = 0;
		for (int i = 0; i < a.Height; i++)
		{
			for (int j = 0; j < a.Width; j++)
			{
				array[num++] = a.GetPixel(j, i).B;
				array[num++] = a.GetPixel(j, i).G;
				array[num++] = a.GetPixel(j, i).R;
				array[num++] = a.GetPixel(j, i).A;
			}
		}
		return array;
	}

	private static string DecodeAsciiBase64(string text)
	{
		Encoding aSCII = Encoding.ASCII;
		return aSCII.GetString(Convert.FromBase64String(text));
	}

	internal static string DefaultKey()
	{
		return Core.Licensing.Ressources.GetInstance().GetResourceString();
	}

	internal static string AlternateKey()
	{
		return Core.Licensing.Ressources.GetInstance().GetResourceString() + StringLookup.Get(-1439177625);
	}

	public static void ResetMd5Supported()
	{
		md5Supported = default(bool?);
	}

	public static bool IsMd5Supported()
	{
		if (md5Supported.HasValue)
		{
			return md5Supported.Value;
		}
		try
		{
			// The cached value depends only on whether constructing the provider throws, and later
			// calls reuse it.
			new MD5CryptoServiceProvider();
			md5Supported = false;
		}
		catch
		{
			md5Supported = true;
		}
		return md5Supported.Value;
	}

	public static void SetMd5Supported(bool value)
	{
		md5Supported = value;
	}

	internal static string LegacyKey()
	{
		return Core.Licensing.Ressources.GetInstance().GetResourceString() + StringLookup.Get(-1439177639);
	}

	/// <summary>
	/// Triple DES takes a 24-byte key: a 64-bit block / 8 * 3. Only the first 24 bytes of key are
	/// used, and a shorter key makes Array.Copy throw. ECB mode needs no IV.
	/// </summary>
	internal static string EncryptText(string text, byte[] key)
	{
		byte[] bytes = Encoding.UTF8.GetBytes(text);
		TripleDESCryptoServiceProvider tripleDESCryptoServiceProvider = new TripleDESCryptoServiceProvider();
		tripleDESCryptoServiceProvider.Mode = CipherMode.ECB;
		tripleDESCryptoServiceProvider.Padding = PaddingMode.PKCS7;
		byte[] array = new byte[tripleDESCryptoServiceProvider.BlockSize / 8 * 3];
		Array.Copy(key, 0, array, 0, tripleDESCryptoServiceProvider.BlockSize / 8 * 3);
		tripleDESCryptoServiceProvider.Key = array;
		byte[] inArray = tripleDESCryptoServiceProvider.CreateEncryptor().TransformFinalBlock(bytes, 0, bytes.Length);
		tripleDESCryptoServiceProvider.Clear();
		// The result is hashPrefix followed by Base64. DecryptText routes on the first character
		// to choose the Triple DES path.
		return hashPrefix + Convert.ToBase64String(inArray);
	}

	/// <summary>
	/// The ref parameter is never reassigned. A null input is checked against a looked-up string
	/// instead, and an empty string throws because index 0 does not exist.
	/// </summary>
	public static bool HasHashPrefix(ref string text)
	{
		string value = text;
		if (value == null)
		{
			value = StringLookup.Get(-1439177645);
		}
		return value[0] == '#';
	}

	public static string DecryptWithKey(string text, string key)
	{
		if (HasHashPrefix(ref text))
		{
			// Drops a single leading character before Base64 decoding, so prefixed and unprefixed
			// ciphertext both decode.
			text = text.Substring(1);
		}
		TripleDESCryptoServiceProvider tripleDESCryptoServiceProvider = new TripleDESCryptoServiceProvider();
		tripleDESCryptoServiceProvider.Mode = CipherMode.ECB;
		tripleDESCryptoServiceProvider.Padding = PaddingMode.PKCS7;
		byte[] array = new byte[tripleDESCryptoServiceProvider.BlockSize / 8 * 3];
		byte[] inputBuffer = Convert.FromBase64String(text);
		string keyText = DefaultKey();
		// A null or empty key means the resource default key is used.
		if (!string.IsNullOrEmpty(key))
		{
			keyText = key;
		}
		Array.Copy(Encoding.UTF8.GetBytes(keyText), 0, array, 0, tripleDESCryptoServiceProvider.BlockSize / 8 * 3);
		tripleDESCryptoServiceProvider.Key = array;
		byte[] bytes = tripleDESCryptoServiceProvider.CreateDecryptor().TransformFinalBlock(inputBuffer, 0, inputBuffer.Length);
		tripleDESCryptoServiceProvider.Clear();
		return Encoding.UTF8.GetString(bytes);
	}

	private static byte[] EncryptAes(string text, byte[] key, byte[] iv)
	{
		if (text == null || text.Length <= 0)
		{
			throw new ArgumentNullException(StringLookup.Get(-1439177660));
		}
		if (key == null || key.Length == 0)
		{
			throw new ArgumentNullException(StringLookup.Get(-1439177671));
		}
		if (iv == null || iv.Length == 0)
		{
			throw new ArgumentNullException(StringLookup.Get(-1439177678));
		}
		MemoryStream memoryStream = null;
		CryptoStream cryptoStream = null;
		StreamWriter streamWriter = null;
		AesManaged aesManaged = null;
		try
		{
			aesManaged = new AesManaged();
			aesManaged.Key = key;
			aesManaged.IV = iv;
			ICryptoTransform transform = aesManaged.CreateEncryptor(aesManaged.Key, aesManaged.IV);
			memoryStream = new MemoryStream();
			cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
			// The writer uses UTF-8 and pairs with the reader in DecryptAes.
			streamWriter = new StreamWriter(cryptoStream);
			streamWriter.Write(text);
		}
		finally
		{
			if (streamWriter != null)
			{
				streamWriter.Close();
			}
			if (cryptoStream != null)
			{
				cryptoStream.Close();
			}
			if (memoryStream != null)
			{
				memoryStream.Close();
			}
			if (aesManaged != null)
			{
				aesManaged.Clear();
			}
		}
		// ToArray still works on a closed MemoryStream. Closing the writer first flushes the final
		// padded block through the CryptoStream, so this read must come after the finally block.
		return memoryStream.ToArray();
	}

	public static string DecryptText(string text, string key)
	{
		try
		{
			// Empty input is not treated as an exception. It only extends LastException and
			// returns null.
			if (string.IsNullOrEmpty(text))
			{
				try
				{
					if (LastException != null)
					{
						LastException = new Exception(StringLookup.Get(-1439177689), LastException);
					}
					else
					{
						LastException = new Exception(StringLookup.Get(-1439177689));
					}
				}
				catch
				{
				}
				return null;
			}
			string keyText = DefaultKey();
			if (!string.IsNullOrEmpty(key))
			{
				keyText = key;
			}
			if (HasHashPrefix(ref text))
			{
				return DecryptWithKey(text, keyText);
			}
			byte[] inArray = Convert.FromBase64String(text);
			// The derivation uses the fixed salt and the default iteration count. The two GetBytes
			// calls read one continuous output stream: bytes 0-31 become the AES-256 key and bytes
			// 32-47 the IV. Swapping or merging the calls changes both values.
			Rfc2898DeriveBytes rfc2898DeriveBytes = new Rfc2898DeriveBytes(keyText, DerivationSalt);
			return DecryptAes(inArray, rfc2898DeriveBytes.GetBytes(32), rfc2898DeriveBytes.GetBytes(16));
		}
		catch (Exception ex)
		{
			try
			{
				if (LastException != null)
				{
					Exception innerException = new Exception(StringLookup.Get(-1439177715), ex);
					LastException = new Exception(StringLookup.Get(-1439177715), innerException);
				}
				else
				{
					LastException = new Exception(StringLookup.Get(-1439177715), ex);
				}
			}
			catch
			{
			}
			// The check stops the loop. A retry goes through DecryptSafely, which calls this
			// method again with DefaultKey. If that also fails, key equals DefaultKey here and the
			// method returns null instead of retrying forever.
			if (key == DefaultKey() || key == LegacyKey())
			{
				return null;
			}
			try
			{
				return DecryptSafely(text);
			}
			catch
			{
			}
			return null;
		}
	}

	/// <summary>
	/// Padding or key errors come out of ReadToEnd inside the try and still propagate after
	/// cleanup. Only exceptions raised while closing are swallowed.
	/// </summary>
	internal static string DecryptAes(byte[] data, byte[] key, byte[] iv)
	{
		if (data == null || data.Length == 0)
		{
			throw new ArgumentNullException(StringLookup.Get(-1439176712));
		}
		if (key == null || key.Length == 0)
		{
			throw new ArgumentNullException(StringLookup.Get(-1439176725));
		}
		if (iv == null || iv.Length == 0)
		{
			throw new ArgumentNullException(StringLookup.Get(-1439176740));
		}
		MemoryStream memoryStream = null;
		CryptoStream cryptoStream = null;
		StreamReader streamReader = null;
		AesManaged aesManaged = null;
		string text = null;
		try
		{
			aesManaged = new AesManaged();
			aesManaged.Key = key;
			aesManaged.IV = iv;
			ICryptoTransform transform = aesManaged.CreateDecryptor(aesManaged.Key, aesManaged.IV);
			memoryStream = new MemoryStream(data);
			cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Read);
			streamReader = new StreamReader(cryptoStream);
			text = streamReader.ReadToEnd();
		}
		finally
		{
			try
			{
				if (streamReader != null)
				{
					streamReader.Close();
				}
				if (cryptoStream != null)
				{
					cryptoStream.Close();
				}
				if (memoryStream != null)
				{
					memoryStream.Close();
				}
				if (aesManaged != null)
				{
					aesManaged.Clear();
				}
			}
			catch
			{
			}
		}
		// Callers get an empty string rather than null once decryption has run.
		if (text == null)
		{
			text = string.Empty;
		}
		return text;
	}
}
