/*
 * Small helpers for the user-state code: entity name constants, a 16×16 tray icon in a given HTML
 * colour, conversion from UTC to a given time zone, and the running assembly's version.
 */
using System;
using System.Drawing;
using System.Reflection;

namespace NorreVio.Classes
{
    /// <summary>The agent-state activity entity that UserState writes.</summary>
    internal static class PhoneActivity
    {
        public const string EntityLogicalNameOld = "alvoria_callactivity";
        public const string CreationSource = "NorreVio ";
    }

    internal static class SystemUser
    {
        public const string EntityLogicalNameOld = "systemuser";
    }

    /// <summary>Tray icon in the colour of the user state.</summary>
    internal static class AdvIcon
    {
        public static Icon GetImageFromBrush(string color)
        {
            using (Bitmap bitmap = new Bitmap(16, 16))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                using (Brush brush = new SolidBrush(ColorTranslator.FromHtml(color)))
                {
                    // The 14×14 circle at (1,1) leaves a one-pixel margin inside the 16×16 bitmap.
                    g.FillEllipse(brush, 1, 1, 14, 14);
                }
                return Icon.FromHandle(bitmap.GetHicon());
            }
        }
    }

    internal static class DateTimeExtensions
    {
        public static DateTime ConvertTimeFromUtc(this DateTime utc, TimeZoneInfo zone)
        {
            // SpecifyKind to Unspecified lets ConvertTimeFromUtc treat the value as UTC, whatever
            // kind it arrived with.
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Unspecified), zone);
        }
    }

    /// <summary>Version of the running program, as UserState records it.</summary>
    internal static class Version
    {
        /// <summary>
        /// Read once, when the class is first used.
        /// </summary>
        public static readonly VersionInfo CurrentVersion = new VersionInfo(Assembly.GetExecutingAssembly().GetName().Version);

        internal sealed class VersionInfo
        {
            public readonly string Number;
            public readonly string RC;

            public VersionInfo(System.Version version)
            {
                Number = version.ToString();
                RC = version.Revision.ToString();
            }
        }
    }
}
