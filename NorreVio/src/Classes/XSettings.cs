/*
 * Supplies fixed strings under short field names, each value being the letter X followed by the
 * field name, for example A0 holds "XA0". The class keeps no other state and has no methods.
 */
namespace NorreVio.Classes
{
    /// <summary>
    /// Hidden strings of the call item (log texts, separators, an entity name): each field holds
    /// a placeholder built from its name; nothing is decoded.
    /// </summary>
    internal static class XSettings
    {
        /// <summary>
        /// The fields are static readonly, not const, so callers read each value at run time
        /// instead of having it copied into their own code.
        /// </summary>
        public static readonly string A = "XA";
        /// <summary>
        /// Field names mix single letters and two-character names, but the value rule is the same
        /// for all, so AD is "XAD" and Z is "XZ".
        /// </summary>
        public static readonly string A0 = "XA0";
        public static readonly string A1 = "XA1";
        public static readonly string AD = "XAD";
        public static readonly string AE = "XAE";
        public static readonly string AF = "XAF";
        public static readonly string AG = "XAG";
        public static readonly string AH = "XAH";
        public static readonly string AI = "XAI";
        public static readonly string AJ = "XAJ";
        public static readonly string AK = "XAK";
        public static readonly string AL = "XAL";
        public static readonly string AM = "XAM";
        public static readonly string AN = "XAN";
        public static readonly string AO = "XAO";
        public static readonly string AP = "XAP";
        /// <summary>
        /// The single-letter fields run on from B in alphabetical order, each set once during type
        /// initialization.
        /// </summary>
        public static readonly string B = "XB";
        public static readonly string C = "XC";
        public static readonly string D = "XD";
        public static readonly string E = "XE";
        public static readonly string F = "XF";
        public static readonly string G = "XG";
        public static readonly string H = "XH";
        public static readonly string I = "XI";
        public static readonly string J = "XJ";
        public static readonly string K = "XK";
        public static readonly string L = "XL";
        public static readonly string M = "XM";
        public static readonly string N = "XN";
        public static readonly string O = "XO";
        public static readonly string P = "XP";
        public static readonly string Q = "XQ";
        public static readonly string R = "XR";
        public static readonly string T = "XT";
        public static readonly string U = "XU";
        public static readonly string V = "XV";
        public static readonly string W = "XW";
        public static readonly string X = "XX";
        public static readonly string Y = "XY";
        public static readonly string Z = "XZ";
    }
}
