/*
 * Mutable record of one call entry: identifiers, separate date and time values, status, number,
 * caller name, duration, three text sync fields, direction flags, and optional links to a related
 * activity, a related entity and an originating entity. Every property only reads and writes its
 * own private field, so nothing here keeps related properties consistent with each other.
 */
using System;

namespace NorreVio.Models
{
    public class HistoryItem
    {
        private Guid bjh;

        public Guid ID
        {
            get { return this.bjh; }
            set { this.bjh = value; }
        }

        private string bji;

        public string PluginCallID
        {
            get { return this.bji; }
            set { this.bji = value; }
        }

        private DateTime bjj;

        /// <summary>
        /// Date and Time are both full DateTime values; nothing here strips the time from Date or
        /// the date from Time, so callers decide which part of each is meaningful.
        /// </summary>
        public DateTime Date
        {
            get { return this.bjj; }
            set { this.bjj = value; }
        }

        private DateTime bjk;

        public DateTime Time
        {
            get { return this.bjk; }
            set { this.bjk = value; }
        }

        private string bjl;

        public string Status
        {
            get { return this.bjl; }
            set { this.bjl = value; }
        }

        private string bjm;

        public string PhoneNumber
        {
            get { return this.bjm; }
            set { this.bjm = value; }
        }

        private string bjn;

        public string CallerName
        {
            get { return this.bjn; }
            set { this.bjn = value; }
        }

        private TimeSpan bjo;

        public TimeSpan Duration
        {
            get { return this.bjo; }
            set { this.bjo = value; }
        }

        private string bjp;

        /// <summary>
        /// The sync fields, including Syncdate, are plain strings, so no date parsing or format is
        /// enforced here.
        /// </summary>
        public string Syncstate
        {
            get { return this.bjp; }
            set { this.bjp = value; }
        }

        private string bjq;

        public string Syncdate
        {
            get { return this.bjq; }
            set { this.bjq = value; }
        }

        private string bjr;

        public string Syncmessage
        {
            get { return this.bjr; }
            set { this.bjr = value; }
        }

        private bool bjs;

        /// <summary>
        /// IsOutgoingCall and Direction are stored separately; setting one never updates the other,
        /// so a caller that changes one must also set the other.
        /// </summary>
        public bool IsOutgoingCall
        {
            get { return this.bjs; }
            set { this.bjs = value; }
        }

        private bool bjt;

        public bool WasConnected
        {
            get { return this.bjt; }
            set { this.bjt = value; }
        }

        /// <summary>
        /// A null value means no link, which is distinct from a link to Guid.Empty.
        /// </summary>
        private Guid? bju;

        public Guid? LinkedActivityID
        {
            get { return this.bju; }
            set { this.bju = value; }
        }

        private Guid? bjv;

        public Guid? LinkedEntityID
        {
            get { return this.bjv; }
            set { this.bjv = value; }
        }

        private int? bjw;

        /// <summary>
        /// The type code is nullable on its own, so it can be set or cleared without touching
        /// LinkedEntityID.
        /// </summary>
        public int? LinkedEntityTypeCode
        {
            get { return this.bjw; }
            set { this.bjw = value; }
        }

        private bool bjx;

        /// <summary>
        /// HasCrmEntity is a stored flag, not derived from LinkedEntityID or CrmUrl, so it can
        /// disagree with them unless the caller keeps them in step.
        /// </summary>
        public bool HasCrmEntity
        {
            get { return this.bjx; }
            set { this.bjx = value; }
        }

        private string bjy;

        public string CrmUrl
        {
            get { return this.bjy; }
            set { this.bjy = value; }
        }

        private DirectionEnum bjz;

        public DirectionEnum Direction
        {
            get { return this.bjz; }
            set { this.bjz = value; }
        }

        private string bka;

        public string OriginatedFromName
        {
            get { return this.bka; }
            set { this.bka = value; }
        }

        private string bkb;

        public string OriginatedCrmUrl
        {
            get { return this.bkb; }
            set { this.bkb = value; }
        }

        /// <summary>
        /// The originating entity uses the same nullable ID plus type code pattern as the linked
        /// entity, with its own name and URL strings.
        /// </summary>
        private Guid? bkc;

        public Guid? OriginatedFromID
        {
            get { return this.bkc; }
            set { this.bkc = value; }
        }

        private int? bkd;

        public int? OriginatedEntityTypeCode
        {
            get { return this.bkd; }
            set { this.bkd = value; }
        }
    }
}
