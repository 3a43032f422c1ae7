using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Newtonsoft.Json;

namespace SharepointRESTAPI
{
    /// <summary>
    /// Address and name helpers of the library.
    /// </summary>
    public static class Tools
    {
        /// <summary>
        /// Joins address parts with one '/' between them; empty parts are skipped.
        /// </summary>
        public static string ConcatinateUri(params string[] inParts)
        {
            var tRes = inParts[0];
            foreach (var tPart in inParts.Skip(1).Where(p => !string.IsNullOrEmpty(p)))
                tRes = tRes.TrimEnd('/') + "/" + tPart.TrimStart('/');
            return tRes;
        }

        /// <summary>
        /// Removes inStart from the front of inUri, keeping a leading '/'.
        /// </summary>
        public static string CutUriStart(string inUri, string inStart)
        {
            if (!inUri.StartsWith(inStart, StringComparison.OrdinalIgnoreCase)) return inUri;
            return "/" + inUri.Substring(inStart.Length).TrimStart('/');
        }

        /// <summary>
        /// Unescapes until nothing escaped is left.
        /// </summary>
        public static string DecodeUriFull(string inUri)
        {
            string tPrevious;
            do
            {
                tPrevious = inUri;
                inUri = Uri.UnescapeDataString(inUri);
            } while (inUri != tPrevious);
            return inUri;
        }

        public static Dictionary<string, object> DeserializeJsonToDictionary(string inJson)
        {
            return JsonConvert.DeserializeObject<Dictionary<string, object>>(inJson);
        }

        /// <summary>
        /// The service's internal field names escape as XML names do (a space becomes _x0020_).
        /// </summary>
        public static string EncodeSharepointSchemaName(string inName)
        {
            return XmlConvert.EncodeName(inName);
        }

        /// <summary>
        /// Replaces the characters the service refuses in names and drops trailing dots and
        /// blanks; '/' is left, so whole paths pass.
        /// </summary>
        public static string EnsureItemNameIsValid(string inName)
        {
            foreach (var tChar in "\"*:<>?\\|") inName = inName.Replace(tChar, '_');
            return inName.TrimEnd('.', ' ');
        }

        public static string FormatBytes(long inBytes)
        {
            string[] tUnits = { "B", "KB", "MB", "GB", "TB" };
            double tValue = inBytes;
            int tUnit = 0;
            for (; tValue >= 1024 && tUnit < tUnits.Length - 1; tUnit++) tValue /= 1024;
            return $"{tValue:0.##} {tUnits[tUnit]}";
        }

        /// <summary>
        /// Last part of an address (inIsUri) or of a file path.
        /// </summary>
        public static string GetFileName(string inPath, bool inIsUri)
        {
            return inIsUri ? inPath.Substring(inPath.LastIndexOf('/') + 1) : Path.GetFileName(inPath);
        }

        /// <summary>
        /// An address (inIsUri) or file path without its last part.
        /// </summary>
        public static string GetFolderName(string inPath, bool inIsUri)
        {
            return inIsUri ? inPath.Substring(0, Math.Max(0, inPath.LastIndexOf('/'))) : Path.GetDirectoryName(inPath);
        }
    }
}
