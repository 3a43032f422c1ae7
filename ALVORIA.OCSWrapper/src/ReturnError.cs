/*
 * Turns an integer COM error code into text, and splits a delimited contact string into a list of
 * trimmed pieces. To translate a code, it converts the code to uppercase hexadecimal with
 * Conversion.Hex, adds a fixed lookup prefix, and looks the result up in a dictionary that belongs
 * to the instance. A code with no entry gets a fallback text: a second fixed prefix followed by
 * the same hex digits. The constructor fills the dictionary once, so a caller just constructs the
 * object and can then call returnComError any number of times. Contact parsing uses none of the
 * error table's state. It walks the input with IndexOf, cuts out the text between successive
 * separator matches and trims each piece.
 */
using Microsoft.VisualBasic;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;

namespace ALVORIA.OCSWrapper
{
    /// <summary>
    /// Class returns a readable error message for an OCS error code, if the code can be translated.
    /// If it can not verbose Hex-code is returned.
    /// </summary>
    public class ReturnError
    {
        /// <summary>
        /// Maps prefixed hexadecimal code strings to message strings. Each instance builds and owns
        /// its own table in the constructor. Lookups use the default ordinal, case-sensitive string
        /// comparer, so a key matches only when it is exactly the prefix followed by the uppercase
        /// digits, with no leading zeros.
        /// </summary>
        private Dictionary<string, string> errorDictionary = new Dictionary<string, string>();

        /// <summary>
        /// Builds the table immediately, so returnComError never works against an empty dictionary.
        /// If two of the fixed keys came out equal, Dictionary.Add would throw ArgumentException
        /// here and construction would fail.
        /// </summary>
        public ReturnError()
        {
            InitializeDictionary();
        }

        /// <summary>
        /// Always returns a message built from the code. It is the mapped text when the prefixed
        /// hex key exists, and otherwise the fallback prefix plus the digits, so a caller needs no
        /// separate check for unknown codes.
        /// </summary>
        public string returnComError(int comErrorCode)
        {
            string ret;
            // Conversion.Hex writes the int in uppercase hexadecimal without leading zeros, and
            // writes a negative value as its full 32-bit two's-complement form. So 255 gives "FF",
            // 4096 gives "1000" and -1 gives "FFFFFFFF". The same digits are used both as the key
            // suffix and in the fallback text.
            string errorCode = Conversion.Hex(comErrorCode);

            try
            {
                // A miss shows up as KeyNotFoundException from the indexer, not through
                // TryGetValue, and the catch below turns it into the fallback. Only this one exact
                // form of the key is tried, so an entry stored in lower case or with leading zeros
                // is never found.
                ret = errorDictionary[StringLookup.bu(544046848) + errorCode];
            }
            catch (KeyNotFoundException)
            {
                // An unmapped code still produces a usable message: the second fixed prefix
                // followed by the raw hex digits, for example "FF" when the code is 255. Calling
                // ToString on a string returns the same text, so this is plain concatenation.
                ret = StringLookup.bu(544046857) + errorCode.ToString();

            }

            // By this point exactly one of the two branches has assigned ret, either the mapped
            // text or the fallback.
            return ret;
        }

        /// <summary>
        /// Fills the table from pairs of StringLookup.bu results. In each pair the first value is
        /// the key and the second is the message returned for it. Every key must be distinct,
        /// because Dictionary.Add throws on a duplicate instead of overwriting it.
        /// </summary>
        private void InitializeDictionary()
        {
            // Clearing first means a second call on the same instance starts from an empty table,
            // instead of throwing on the first key it adds again.
            errorDictionary.Clear();
            // Every line below has the same shape. To add a translation, append another Add whose
            // key equals the prefix used in returnComError followed by the code's uppercase hex
            // digits; otherwise the lookup will never reach it.
            errorDictionary.Add(StringLookup.bu(544046307), StringLookup.bu(544046313));
            errorDictionary.Add(StringLookup.bu(544046331), StringLookup.bu(544046280));
            errorDictionary.Add(StringLookup.bu(544046215), StringLookup.bu(544046228));
            errorDictionary.Add(StringLookup.bu(544046173), StringLookup.bu(544046130));
            errorDictionary.Add(StringLookup.bu(544046587), StringLookup.bu(544046536));
            errorDictionary.Add(StringLookup.bu(544046516), StringLookup.bu(544046469));
            errorDictionary.Add(StringLookup.bu(544046459), StringLookup.bu(544046408));
            errorDictionary.Add(StringLookup.bu(544046366), StringLookup.bu(544045807));
            errorDictionary.Add(StringLookup.bu(544045747), StringLookup.bu(544045696));
            errorDictionary.Add(StringLookup.bu(544045686), StringLookup.bu(544045639));
            errorDictionary.Add(StringLookup.bu(544045579), StringLookup.bu(544045592));
            errorDictionary.Add(StringLookup.bu(544046035), StringLookup.bu(544045984));
            errorDictionary.Add(StringLookup.bu(544045932), StringLookup.bu(544045949));
            errorDictionary.Add(StringLookup.bu(544045826), StringLookup.bu(544045843));
            errorDictionary.Add(StringLookup.bu(544045255), StringLookup.bu(544045268));
            errorDictionary.Add(StringLookup.bu(544045203), StringLookup.bu(544045152));
            errorDictionary.Add(StringLookup.bu(544045117), StringLookup.bu(544045074));
            errorDictionary.Add(StringLookup.bu(544045491), StringLookup.bu(544045440));
            errorDictionary.Add(StringLookup.bu(544045355), StringLookup.bu(544045368));
            errorDictionary.Add(StringLookup.bu(544048890), StringLookup.bu(544048843));
            errorDictionary.Add(StringLookup.bu(544048770), StringLookup.bu(544048787));
            errorDictionary.Add(StringLookup.bu(544048684), StringLookup.bu(544048701));
            errorDictionary.Add(StringLookup.bu(544049110), StringLookup.bu(544049063));
            errorDictionary.Add(StringLookup.bu(544048962), StringLookup.bu(544048979));
            errorDictionary.Add(StringLookup.bu(544048918), StringLookup.bu(544048359));
            errorDictionary.Add(StringLookup.bu(544048314), StringLookup.bu(544048267));
            errorDictionary.Add(StringLookup.bu(544048219), StringLookup.bu(544048168));
            errorDictionary.Add(StringLookup.bu(544048623), StringLookup.bu(544048636));
            errorDictionary.Add(StringLookup.bu(544048480), StringLookup.bu(544048497));
            errorDictionary.Add(StringLookup.bu(544048411), StringLookup.bu(544047848));
            errorDictionary.Add(StringLookup.bu(544047802), StringLookup.bu(544047755));
            errorDictionary.Add(StringLookup.bu(544047696), StringLookup.bu(544047649));
            errorDictionary.Add(StringLookup.bu(544048096), StringLookup.bu(544048113));
            errorDictionary.Add(StringLookup.bu(544048018), StringLookup.bu(544047971));
            errorDictionary.Add(StringLookup.bu(544047957), StringLookup.bu(544047914));
            errorDictionary.Add(StringLookup.bu(544047351), StringLookup.bu(544047300));
            errorDictionary.Add(StringLookup.bu(544047249), StringLookup.bu(544047206));
            errorDictionary.Add(StringLookup.bu(544047190), StringLookup.bu(544047143));
            errorDictionary.Add(StringLookup.bu(544047595), StringLookup.bu(544047608));
            errorDictionary.Add(StringLookup.bu(544047546), StringLookup.bu(544047499));
            errorDictionary.Add(StringLookup.bu(544047437), StringLookup.bu(544047394));
            errorDictionary.Add(StringLookup.bu(544050912), StringLookup.bu(544050929));
            errorDictionary.Add(StringLookup.bu(544050857), StringLookup.bu(544050878));
            errorDictionary.Add(StringLookup.bu(544050806), StringLookup.bu(544050759));
            errorDictionary.Add(StringLookup.bu(544050749), StringLookup.bu(544050706));
            errorDictionary.Add(StringLookup.bu(544051149), StringLookup.bu(544051106));
            errorDictionary.Add(StringLookup.bu(544051042), StringLookup.bu(544051059));
            errorDictionary.Add(StringLookup.bu(544051039), StringLookup.bu(544050988));
            errorDictionary.Add(StringLookup.bu(544050972), StringLookup.bu(544050413));
            errorDictionary.Add(StringLookup.bu(544050354), StringLookup.bu(544050307));
            errorDictionary.Add(StringLookup.bu(544050285), StringLookup.bu(544050242));
            errorDictionary.Add(StringLookup.bu(544050226), StringLookup.bu(544050179));
            errorDictionary.Add(StringLookup.bu(544050682), StringLookup.bu(544050635));
            errorDictionary.Add(StringLookup.bu(544050566), StringLookup.bu(544050583));
            errorDictionary.Add(StringLookup.bu(544050514), StringLookup.bu(544050467));
            errorDictionary.Add(StringLookup.bu(544049907), StringLookup.bu(544049856));
            errorDictionary.Add(StringLookup.bu(544049814), StringLookup.bu(544049767));
            errorDictionary.Add(StringLookup.bu(544049722), StringLookup.bu(544049675));
            errorDictionary.Add(StringLookup.bu(544050102), StringLookup.bu(544050055));
            errorDictionary.Add(StringLookup.bu(544050002), StringLookup.bu(544049955));
            errorDictionary.Add(StringLookup.bu(544049393), StringLookup.bu(544049350));
            errorDictionary.Add(StringLookup.bu(544049289), StringLookup.bu(544049310));
            errorDictionary.Add(StringLookup.bu(544049193), StringLookup.bu(544049214));
            errorDictionary.Add(StringLookup.bu(544049611), StringLookup.bu(544049624));
            errorDictionary.Add(StringLookup.bu(544049488), StringLookup.bu(544049441));
            errorDictionary.Add(StringLookup.bu(544052931), StringLookup.bu(544052944));
            errorDictionary.Add(StringLookup.bu(544052854), StringLookup.bu(544052807));
            errorDictionary.Add(StringLookup.bu(544052756), StringLookup.bu(544053221));
            errorDictionary.Add(StringLookup.bu(544053139), StringLookup.bu(544053088));
            errorDictionary.Add(StringLookup.bu(544053036), StringLookup.bu(544053053));
            errorDictionary.Add(StringLookup.bu(544052429), StringLookup.bu(544052386));
            errorDictionary.Add(StringLookup.bu(544052348), StringLookup.bu(544052301));
            errorDictionary.Add(StringLookup.bu(544052711), StringLookup.bu(544052724));
            errorDictionary.Add(StringLookup.bu(544052632), StringLookup.bu(544052585));
            errorDictionary.Add(StringLookup.bu(544052532), StringLookup.bu(544052485));
            errorDictionary.Add(StringLookup.bu(544051902), StringLookup.bu(544051855));
            errorDictionary.Add(StringLookup.bu(544051778), StringLookup.bu(544051795));
            errorDictionary.Add(StringLookup.bu(544051722), StringLookup.bu(544051739));
            errorDictionary.Add(StringLookup.bu(544052161), StringLookup.bu(544052182));
            errorDictionary.Add(StringLookup.bu(544052084), StringLookup.bu(544052037));
            errorDictionary.Add(StringLookup.bu(544052025), StringLookup.bu(544051982));
            errorDictionary.Add(StringLookup.bu(544051393), StringLookup.bu(544051414));
            errorDictionary.Add(StringLookup.bu(544051333), StringLookup.bu(544051354));
            errorDictionary.Add(StringLookup.bu(544051270), StringLookup.bu(544051287));
            errorDictionary.Add(StringLookup.bu(544051210), StringLookup.bu(544051227));
            errorDictionary.Add(StringLookup.bu(544051679), StringLookup.bu(544051628));
            errorDictionary.Add(StringLookup.bu(544051608), StringLookup.bu(544051561));
            errorDictionary.Add(StringLookup.bu(544051545), StringLookup.bu(544051502));
            errorDictionary.Add(StringLookup.bu(544051473), StringLookup.bu(544055014));
            errorDictionary.Add(StringLookup.bu(544054970), StringLookup.bu(544054923));
            errorDictionary.Add(StringLookup.bu(544054848), StringLookup.bu(544054865));
            errorDictionary.Add(StringLookup.bu(544054806), StringLookup.bu(544055271));
            errorDictionary.Add(StringLookup.bu(544055221), StringLookup.bu(544055178));
            errorDictionary.Add(StringLookup.bu(544055119), StringLookup.bu(544055132));
            errorDictionary.Add(StringLookup.bu(544055059), StringLookup.bu(544054496));
            errorDictionary.Add(StringLookup.bu(544054463), StringLookup.bu(544054412));
            errorDictionary.Add(StringLookup.bu(544054334), StringLookup.bu(544054287));
            errorDictionary.Add(StringLookup.bu(544054746), StringLookup.bu(544054699));
            errorDictionary.Add(StringLookup.bu(544054602), StringLookup.bu(544054619));
            errorDictionary.Add(StringLookup.bu(544054000), StringLookup.bu(544053953));
            errorDictionary.Add(StringLookup.bu(544053940), StringLookup.bu(544053893));
            errorDictionary.Add(StringLookup.bu(544053882), StringLookup.bu(544053835));
            errorDictionary.Add(StringLookup.bu(544053777), StringLookup.bu(544054246));
            errorDictionary.Add(StringLookup.bu(544054236), StringLookup.bu(544054189));
            errorDictionary.Add(StringLookup.bu(544054169), StringLookup.bu(544054126));
            errorDictionary.Add(StringLookup.bu(544054052), StringLookup.bu(544054069));
            errorDictionary.Add(StringLookup.bu(544053459), StringLookup.bu(544053408));
            errorDictionary.Add(StringLookup.bu(544053406), StringLookup.bu(544053359));
            errorDictionary.Add(StringLookup.bu(544053296), StringLookup.bu(544053249));
            errorDictionary.Add(StringLookup.bu(544053702), StringLookup.bu(544053719));
            errorDictionary.Add(StringLookup.bu(544053572), StringLookup.bu(544053589));
            errorDictionary.Add(StringLookup.bu(544053529), StringLookup.bu(544057070));
            errorDictionary.Add(StringLookup.bu(544057049), StringLookup.bu(544057006));
            errorDictionary.Add(StringLookup.bu(544056987), StringLookup.bu(544056936));
            errorDictionary.Add(StringLookup.bu(544056869), StringLookup.bu(544056890));
            errorDictionary.Add(StringLookup.bu(544057285), StringLookup.bu(544057306));
            errorDictionary.Add(StringLookup.bu(544057185), StringLookup.bu(544057206));
            errorDictionary.Add(StringLookup.bu(544057094), StringLookup.bu(544057111));
            errorDictionary.Add(StringLookup.bu(544056491), StringLookup.bu(544056504));
            errorDictionary.Add(StringLookup.bu(544056447), StringLookup.bu(544056396));
            errorDictionary.Add(StringLookup.bu(544056329), StringLookup.bu(544056350));
            errorDictionary.Add(StringLookup.bu(544056741), StringLookup.bu(544056762));
            errorDictionary.Add(StringLookup.bu(544056677), StringLookup.bu(544056698));
            errorDictionary.Add(StringLookup.bu(544056638), StringLookup.bu(544056591));
            errorDictionary.Add(StringLookup.bu(544056020), StringLookup.bu(544055973));
            errorDictionary.Add(StringLookup.bu(544055923), StringLookup.bu(544055872));
            errorDictionary.Add(StringLookup.bu(544055808), StringLookup.bu(544055825));
            errorDictionary.Add(StringLookup.bu(544056209), StringLookup.bu(544056166));
            errorDictionary.Add(StringLookup.bu(544056085), StringLookup.bu(544055530));
            errorDictionary.Add(StringLookup.bu(544055483), StringLookup.bu(544055432));
            errorDictionary.Add(StringLookup.bu(544055339), StringLookup.bu(544055352));
            errorDictionary.Add(StringLookup.bu(544055724), StringLookup.bu(544055741));
            errorDictionary.Add(StringLookup.bu(544055670), StringLookup.bu(544055623));
            errorDictionary.Add(StringLookup.bu(544055558), StringLookup.bu(544055575));
            errorDictionary.Add(StringLookup.bu(544059064), StringLookup.bu(544059017));
            errorDictionary.Add(StringLookup.bu(544058930), StringLookup.bu(544058883));
            errorDictionary.Add(StringLookup.bu(544059388), StringLookup.bu(544059341));
            errorDictionary.Add(StringLookup.bu(544059264), StringLookup.bu(544059281));
            errorDictionary.Add(StringLookup.bu(544058593), StringLookup.bu(544058614));
            errorDictionary.Add(StringLookup.bu(544058448), StringLookup.bu(544058401));
            errorDictionary.Add(StringLookup.bu(544058847), StringLookup.bu(544058796));
            errorDictionary.Add(StringLookup.bu(544058703), StringLookup.bu(544058716));
            errorDictionary.Add(StringLookup.bu(544058647), StringLookup.bu(544058084));
            errorDictionary.Add(StringLookup.bu(544058044), StringLookup.bu(544057997));
            errorDictionary.Add(StringLookup.bu(544057892), StringLookup.bu(544057909));
            errorDictionary.Add(StringLookup.bu(544058273), StringLookup.bu(544058294));
            errorDictionary.Add(StringLookup.bu(544058187), StringLookup.bu(544058200));
            errorDictionary.Add(StringLookup.bu(544057547), StringLookup.bu(544057560));
            errorDictionary.Add(StringLookup.bu(544057441), StringLookup.bu(544057462));
            errorDictionary.Add(StringLookup.bu(544057406), StringLookup.bu(544057359));
            errorDictionary.Add(StringLookup.bu(544057772), StringLookup.bu(544057789));
            errorDictionary.Add(StringLookup.bu(544057635), StringLookup.bu(544057648));
            errorDictionary.Add(StringLookup.bu(544061170), StringLookup.bu(544061123));
            errorDictionary.Add(StringLookup.bu(544061056), StringLookup.bu(544061073));
            errorDictionary.Add(StringLookup.bu(544061020), StringLookup.bu(544060973));
            errorDictionary.Add(StringLookup.bu(544061437), StringLookup.bu(544061394));
            errorDictionary.Add(StringLookup.bu(544061335), StringLookup.bu(544061284));
            errorDictionary.Add(StringLookup.bu(544061243), StringLookup.bu(544061192));
            errorDictionary.Add(StringLookup.bu(544060631), StringLookup.bu(544060580));
            errorDictionary.Add(StringLookup.bu(544060516), StringLookup.bu(544060533));
            errorDictionary.Add(StringLookup.bu(544060471), StringLookup.bu(544060420));
            errorDictionary.Add(StringLookup.bu(544060850), StringLookup.bu(544060803));
            errorDictionary.Add(StringLookup.bu(544060762), StringLookup.bu(544060715));
            errorDictionary.Add(StringLookup.bu(544060102), StringLookup.bu(544060119));
            errorDictionary.Add(StringLookup.bu(544060057), StringLookup.bu(544060014));
            errorDictionary.Add(StringLookup.bu(544059910), StringLookup.bu(544059927));
            errorDictionary.Add(StringLookup.bu(544060401), StringLookup.bu(544060358));
            errorDictionary.Add(StringLookup.bu(544060330), StringLookup.bu(544060347));
            errorDictionary.Add(StringLookup.bu(544060266), StringLookup.bu(544060283));
            errorDictionary.Add(StringLookup.bu(544060199), StringLookup.bu(544060212));
            errorDictionary.Add(StringLookup.bu(544060186), StringLookup.bu(544059627));
            errorDictionary.Add(StringLookup.bu(544059593), StringLookup.bu(544059614));
            errorDictionary.Add(StringLookup.bu(544059583), StringLookup.bu(544059532));
            errorDictionary.Add(StringLookup.bu(544059500), StringLookup.bu(544059517));
            errorDictionary.Add(StringLookup.bu(544059425), StringLookup.bu(544059446));
            errorDictionary.Add(StringLookup.bu(544059419), StringLookup.bu(544059880));
            errorDictionary.Add(StringLookup.bu(544059851), StringLookup.bu(544059864));
            errorDictionary.Add(StringLookup.bu(544059838), StringLookup.bu(544059791));
            errorDictionary.Add(StringLookup.bu(544059753), StringLookup.bu(544059774));
            errorDictionary.Add(StringLookup.bu(544059687), StringLookup.bu(544059700));
            errorDictionary.Add(StringLookup.bu(544059679), StringLookup.bu(544063212));
            errorDictionary.Add(StringLookup.bu(544063189), StringLookup.bu(544063146));
            errorDictionary.Add(StringLookup.bu(544063118), StringLookup.bu(544063135));
            errorDictionary.Add(StringLookup.bu(544063043), StringLookup.bu(544063056));
            errorDictionary.Add(StringLookup.bu(544063025), StringLookup.bu(544062982));
            errorDictionary.Add(StringLookup.bu(544063466), StringLookup.bu(544063483));
            errorDictionary.Add(StringLookup.bu(544063453), StringLookup.bu(544063410));
            errorDictionary.Add(StringLookup.bu(544063381), StringLookup.bu(544063338));
            errorDictionary.Add(StringLookup.bu(544063315), StringLookup.bu(544063264));
            errorDictionary.Add(StringLookup.bu(544063250), StringLookup.bu(544062691));
            errorDictionary.Add(StringLookup.bu(544062656), StringLookup.bu(544062673));
            errorDictionary.Add(StringLookup.bu(544062649), StringLookup.bu(544062606));
            errorDictionary.Add(StringLookup.bu(544062573), StringLookup.bu(544062530));
            errorDictionary.Add(StringLookup.bu(544062499), StringLookup.bu(544062512));
            errorDictionary.Add(StringLookup.bu(544062479), StringLookup.bu(544062492));
            errorDictionary.Add(StringLookup.bu(544062975), StringLookup.bu(544062924));
            errorDictionary.Add(StringLookup.bu(544062907), StringLookup.bu(544062856));
            errorDictionary.Add(StringLookup.bu(544062834), StringLookup.bu(544062787));
            errorDictionary.Add(StringLookup.bu(544062753), StringLookup.bu(544062774));
            errorDictionary.Add(StringLookup.bu(544062746), StringLookup.bu(544062187));
            errorDictionary.Add(StringLookup.bu(544062156), StringLookup.bu(544062173));
            errorDictionary.Add(StringLookup.bu(544062094), StringLookup.bu(544062111));
            errorDictionary.Add(StringLookup.bu(544062019), StringLookup.bu(544062032));
            errorDictionary.Add(StringLookup.bu(544062009), StringLookup.bu(544061966));
            errorDictionary.Add(StringLookup.bu(544062446), StringLookup.bu(544062463));
            errorDictionary.Add(StringLookup.bu(544062428), StringLookup.bu(544062381));
            errorDictionary.Add(StringLookup.bu(544062307), StringLookup.bu(544062320));
            errorDictionary.Add(StringLookup.bu(544062247), StringLookup.bu(544062260));
            errorDictionary.Add(StringLookup.bu(544061675), StringLookup.bu(544061688));
            errorDictionary.Add(StringLookup.bu(544061607), StringLookup.bu(544061620));
            errorDictionary.Add(StringLookup.bu(544061539), StringLookup.bu(544061552));
            errorDictionary.Add(StringLookup.bu(544061477), StringLookup.bu(544061498));
            errorDictionary.Add(StringLookup.bu(544061921), StringLookup.bu(544061942));
            errorDictionary.Add(StringLookup.bu(544061858), StringLookup.bu(544061875));
            errorDictionary.Add(StringLookup.bu(544061795), StringLookup.bu(544061808));
            errorDictionary.Add(StringLookup.bu(544061785), StringLookup.bu(544061742));
            errorDictionary.Add(StringLookup.bu(544061719), StringLookup.bu(544065252));
            errorDictionary.Add(StringLookup.bu(544065242), StringLookup.bu(544065195));
            errorDictionary.Add(StringLookup.bu(544065173), StringLookup.bu(544065130));
            errorDictionary.Add(StringLookup.bu(544065063), StringLookup.bu(544065076));
            errorDictionary.Add(StringLookup.bu(544065511), StringLookup.bu(544065524));
            errorDictionary.Add(StringLookup.bu(544065500), StringLookup.bu(544065453));
            errorDictionary.Add(StringLookup.bu(544065425), StringLookup.bu(544065382));
            errorDictionary.Add(StringLookup.bu(544065361), StringLookup.bu(544065318));
            errorDictionary.Add(StringLookup.bu(544065310), StringLookup.bu(544064751));
            errorDictionary.Add(StringLookup.bu(544064672), StringLookup.bu(544064689));
            errorDictionary.Add(StringLookup.bu(544064619), StringLookup.bu(544064632));
            errorDictionary.Add(StringLookup.bu(544064549), StringLookup.bu(544064570));
            errorDictionary.Add(StringLookup.bu(544065000), StringLookup.bu(544065017));
            errorDictionary.Add(StringLookup.bu(544064950), StringLookup.bu(544064903));
            errorDictionary.Add(StringLookup.bu(544064893), StringLookup.bu(544064850));
            errorDictionary.Add(StringLookup.bu(544064831), StringLookup.bu(544064780));
            errorDictionary.Add(StringLookup.bu(544064249), StringLookup.bu(544064206));
            errorDictionary.Add(StringLookup.bu(544064188), StringLookup.bu(544064141));
            errorDictionary.Add(StringLookup.bu(544064122), StringLookup.bu(544064075));
            errorDictionary.Add(StringLookup.bu(544064048), StringLookup.bu(544064001));
            errorDictionary.Add(StringLookup.bu(544064492), StringLookup.bu(544064509));
            errorDictionary.Add(StringLookup.bu(544064424), StringLookup.bu(544064441));
            errorDictionary.Add(StringLookup.bu(544064357), StringLookup.bu(544064378));
            errorDictionary.Add(StringLookup.bu(544064290), StringLookup.bu(544064307));
            errorDictionary.Add(StringLookup.bu(544064285), StringLookup.bu(544063730));
            errorDictionary.Add(StringLookup.bu(544063709), StringLookup.bu(544063666));
            errorDictionary.Add(StringLookup.bu(544063641), StringLookup.bu(544063598));
            errorDictionary.Add(StringLookup.bu(544063581), StringLookup.bu(544063538));
            errorDictionary.Add(StringLookup.bu(544063516), StringLookup.bu(544063981));
            errorDictionary.Add(StringLookup.bu(544063910), StringLookup.bu(544063927));
            errorDictionary.Add(StringLookup.bu(544063901), StringLookup.bu(544063858));
            errorDictionary.Add(StringLookup.bu(544063837), StringLookup.bu(544063794));
            errorDictionary.Add(StringLookup.bu(544063765), StringLookup.bu(544067306));
            errorDictionary.Add(StringLookup.bu(544067293), StringLookup.bu(544067250));
            errorDictionary.Add(StringLookup.bu(544067168), StringLookup.bu(544067185));
            errorDictionary.Add(StringLookup.bu(544067107), StringLookup.bu(544067120));
            errorDictionary.Add(StringLookup.bu(544067098), StringLookup.bu(544067563));
            errorDictionary.Add(StringLookup.bu(544067533), StringLookup.bu(544067490));
            errorDictionary.Add(StringLookup.bu(544067458), StringLookup.bu(544067475));
            errorDictionary.Add(StringLookup.bu(544067446), StringLookup.bu(544067399));
            // Last pair in the table. The order of the Add calls does not affect lookups, because
            // finding a key in a Dictionary does not depend on insertion order.
            errorDictionary.Add(StringLookup.bu(544067375), StringLookup.bu(544067388));
        }

        /// <summary>
        /// Parses the string of selected contacts from the OCS picker.
        /// </summary>
        /// <param name="stringToParse">The string to parse.</param>
        /// <returns>An array of numbers stripped of the SIP portion</returns>
        public ArrayList parseSelectedContacts(string stringToParse)
        {
            // Results are collected as untyped objects in an ArrayList. Every element added is a
            // string, so callers cast each item back to string.
            ArrayList parsedList = new ArrayList();
            // curr holds the position of the latest separator match, or -1 once no match remains.
            // It starts at 0 only so that the loop body runs at least once.
            int curr = 0;
            // len is the number of characters cut for the current piece, worked out separately in
            // each branch.
            int len = 0;
            // last holds the position of the previous separator match. While it is 0, no match has
            // been used yet and the current piece begins at the start of the string.
            int last = 0;

            // Each pass takes one piece. A pass that finds a match adds the text before it. The
            // pass that finds none adds the remaining tail, and because curr is then negative,
            // that pass is also the last.
            while (curr >= 0)
            {
                // Searching from last + 1 steps past the match just recorded, so the same
                // separator is not found again. Math.Min keeps the start index no greater than the
                // length, because IndexOf throws ArgumentOutOfRangeException for a larger start; a
                // start equal to the length simply finds nothing. Because the first search starts
                // at 1, a separator at position 0 is never a split point and stays inside the
                // first piece. A null input throws NullReferenceException here, outside the try.
                curr = stringToParse.IndexOf(StringLookup.bu(544026435), System.Math.Min(last + 1, stringToParse.Length));
                try
                {
                    // A match was found, so the piece that ends just before it is cut.
                    if (curr >= 0)
                    {
                        // Computed before last is advanced. For a middle segment the start moves
                        // one past the previous separator, so one is subtracted and the cut stops
                        // just before the next separator.
                        len = curr - last - (last > 0 ? 1 : 0);
                        // Moves the start past the previous separator for every piece except the
                        // first, which starts at index 0.
                        if (last > 0)
                        {
                            last += 1;
                        }
                        // Trace for a 10-character input with matches at 3 and 7. First pass: len
                        // = 3 - 0 - 0 = 3, so Substring(0, 3) takes positions 0 to 2. Second pass:
                        // len = 7 - 3 - 1 = 3, last becomes 4, and Substring(4, 3) takes positions
                        // 4 to 6. Two matches one position apart give len 0 and add an empty
                        // entry. Any exception from Substring is discarded by the empty catch
                        // below, and that piece is not added.
                        string s = stringToParse.Substring(last, len);

                        // Each piece is trimmed of surrounding whitespace before it is stored.
                        // Nothing else is done to it, so an entry keeps whatever text sat between
                        // the separators.
                        parsedList.Add(s.Trim());
                        // Records this match, so the next search starts after it and the next
                        // length is measured from it.
                        last = curr;
                    }
                    else
                    {
                        // No further match. The text after the last separator becomes the final
                        // entry, or the whole string does when there was no separator.
                        if (last > 0)
                        {
                            last += 1;
                        }
                        // Continuing the trace, last goes from 7 to 8 and len = 10 - 8 = 2, so
                        // positions 8 and 9 form the final entry. A separator in the very last
                        // position leaves last equal to the length, giving len 0 and an empty
                        // final entry. An empty input finds no match and yields one empty entry.
                        len = stringToParse.Length - last;
                        string s = stringToParse.Substring(last, len);

                        // After this add the loop condition fails, because curr is negative, so
                        // the tail is always the last piece added.
                        parsedList.Add(s.Trim());


                    }

                }
                catch (System.Exception)
                {

                }

            }

            // Entries come back in the order they appear in the input, each already trimmed.
            return parsedList;
        }
    }
}
