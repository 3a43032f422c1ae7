using System;
using System.IO;
using System.Text.RegularExpressions;

namespace ALVORIA.CrmDataProvider.Helper
{
    /// <summary>
    /// Logical names of the CRM entities the program opens and creates.
    /// </summary>
    public static class XrmEntityType
    {
        public const string Contact = "contact";
        public const string Account = "account";
        public const string Lead = "lead";
        public const string Incident = "incident";
        public const string Activity = "phonecall";
    }

    /// <summary>
    /// Type codes of CRM system entities.
    /// </summary>
    public static class Guids
    {
        public const int TaskEntityID = 4212;
    }

    /// <summary>
    /// Names of the CRM form parameters and number prefixes the program uses.
    /// </summary>
    public static class Prefixes
    {
        public const string UnchangedExitCode = "+";
        public const string ExitCodeToken = "00";
        public const string AnnotationEntName = "annotation";
        public const string AccountLogicalName = "account";
        public const string IncidentValueName = "incident";
        public const string TimeStringFormat = "yyyy-MM-ddTHH:mm:ssZ";
        public const string CommencedOnUrl = "actualstart";
        public const string UrlRegarding = "pId";
        public const string UrlRegardingObjectTypeCode = "pType";
        public const string UrlRegardingObjectIdName = "pName";
        public const string UrlRegardingAccId = "partyid";
        public const string UrlRegardingAccType = "partytype";
        public const string UrlRegardingAccValue = "partyname";
    }

    public static class Localizations
    {
        /// <summary>
        /// Names and labels the program looks for in the CRM.
        /// </summary>
        public static class Synonyms
        {
            public const string Lead = "lead";
            public const string CaseOrigin = "caseorigincode";
            public const string Phone = "Phone";
        }
    }

    /// <summary>
    /// Where the icons of CRM entities are found on the server and kept locally.
    /// </summary>
    public static class Constants
    {
        public const string ICO_PATH = "ico_16_";
        public const string ICO = ".gif";
        public const string ISV_CONFIG_PATH = "/_imgs/";
        public const string BITMAP_PATH = "/_Common/icon.aspx?objectTypeCode=";
        public const string TABICONMEDIUM = "&iconType=OutlookLargeIcon&inProduction=1";
        public const string TEMPPATH_ICONAMES = @"ALVORIA\NorreVio\Icons";
    }

    public static class FileIO
    {
        /// <summary>
        /// Creates a folder with all the folders above it that are missing.
        /// </summary>
        public static void CreateDirectoryTree(string path) => Directory.CreateDirectory(path);

        public static void RemoveReadOnlyFlag(string file)
        {
            if (File.Exists(file))
                File.SetAttributes(file, File.GetAttributes(file) & ~FileAttributes.ReadOnly);
        }
    }

    public static class StringExtensions
    {
        /// <summary>
        /// Matches a pattern with * (any text) and ? (one character), ignoring case.
        /// </summary>
        public static bool Like(this string text, string pattern) =>
            Regex.IsMatch(text ?? string.Empty, "^" + Regex.Escape(pattern ?? string.Empty).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    }
}
