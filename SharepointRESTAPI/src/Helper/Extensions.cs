/*
 * String and byte helpers: SQL-style LIKE matching, truncation, reading a stream into an array,
 * and BinaryFormatter serialization with optional GZip compression. Serialize and Deserialize work
 * as a pair, so compress and isCompressed must agree for a round trip to succeed.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;

namespace SharepointRESTAPI.Helper
{
	public static class Extensions
	{
		/// <summary>
		/// Compares a string with a SQL 'LIKE' style pattern, ignoring case.
		/// '_' matches a single character, '%' matches any sequence of characters.
		/// </summary>
		/// <param name="str">String that should be checked for</param>
		/// <param name="pattern">Pattern that should be searched for to match with.</param>
		/// <returns></returns>
		public static bool Like(this String str, string pattern)
		{
			// Two nulls match each other; a single null never matches.
			if (str == null || pattern == null) return str == pattern;
			// Regex.Escape leaves '_' and '%' as they are, so they can be swapped for wildcards:
			// 'a_c%' becomes '^a.c.*$', which matches 'ABCdef'.
			return new Regex("^" + Regex.Escape(pattern).Replace("_", ".").Replace("%", ".*") + "$", RegexOptions.Singleline | RegexOptions.IgnoreCase).IsMatch(str);
		}

		public static string UpTo(this string inValue, int inMaxCharacters = 80)
		{
			return inValue.Substring(0, Math.Min(inValue.Length, inMaxCharacters));
		}

		public static byte[] ToBuffer(this Stream inStream)
		{
			using (BinaryReader br = new BinaryReader(inStream))
			{
				// Reads Length bytes, so the stream must support Length; disposing the reader also
				// closes the stream.
				return br.ReadBytes((int)inStream.Length);
			}
		}

		public static byte[] Serialize(this Object source, bool compress = true)
		{
			BinaryFormatter bf = new BinaryFormatter();
			MemoryStream ms = new MemoryStream();
			bf.Serialize(ms, source);

			if (!compress)
				return ms.ToArray();

			using (MemoryStream outStream = new MemoryStream())
			{
				// The GZip stream is disposed before ToArray so that its final compressed block is
				// written to outStream.
				using (GZipStream gzip = new GZipStream(outStream, CompressionMode.Compress))
				{
					ms.Position = 0;
					ms.CopyTo(gzip);
				}

				return outStream.ToArray();
			}
		}

		public static T Deserialize<T>(this byte[] inSerialized, bool isCompressed = true)
		{
			var deserializer = new BinaryFormatter();

			if (isCompressed)
			{
				using (var inStream = new MemoryStream(inSerialized))
				{
					using (GZipStream gzip = new GZipStream(inStream, CompressionMode.Decompress))
					{
						using (var outStream = new MemoryStream())
						{
							gzip.CopyTo(outStream);
							outStream.Position = 0;

							return (T)deserializer.Deserialize(outStream);
						}
					}
				}
			}

			return (T)deserializer.Deserialize(new MemoryStream(inSerialized));
		}
	}
}
