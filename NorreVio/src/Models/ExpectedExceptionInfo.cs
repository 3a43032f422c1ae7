/*
 * Plain data holder for an error shown to a user: a message, details, an optional link, three
 * button labels and a numeric code, each kept in its own backing field without validation.
 */
namespace NorreVio.Models
{
    public class ExpectedExceptionInfo
    {
        public string UserMessage { get => bix; set => bix = value; }
        public string Details { get => biy; set => biy = value; }
        public string LinkText { get => biz; set => biz = value; }
        public string LinkUri { get => bja; set => bja = value; }
        public string Button1Label { get => bjb; set => bjb = value; }
        public string Button2Label { get => bjc; set => bjc = value; }
        public string Button3Label { get => bjd; set => bjd = value; }
        /// <summary>
        /// Until set, ErrorCode reads as 0 and each string reads as null.
        /// </summary>
        public int ErrorCode { get => bje; set => bje = value; }

        private string bix;
        private string biy;
        private string biz;
        private string bja;
        private string bjb;
        private string bjc;
        private string bjd;
        private int bje;
    }
}
