/*
 * Base for events parsed from one text line. SetLine has AdevtParser split the line into named
 * fields in strParts, then fills EventId, EtValue and Time from fixed field names. It lets the
 * subclass pick its keys through SetKeys, and derives User and Domain from the SUBJOSESSID field.
 * isValidEvent checks EventId against validEvents, which starts empty here.
 */
using System;
using System.Collections.Generic;
using SCMLib.EventAnalysis.Streams;

namespace SCMLib.EventAnalysis
{
    public abstract class ParsedEventBase
    {
        private int eventId;
        private EllaVanLib.DataBase.FS.EventType etValue;
        protected DateTime time;

        protected string user;
        protected string domain;

        public int EventId { get { return eventId; } set { eventId = value; } }
        public EllaVanLib.DataBase.FS.EventType EtValue { get { return etValue; } set { etValue = value; } }
        public DateTime Time { get { return time; } set { time = value; } }

        public string User { get { return user; } set { user = value; } }
        public string Domain { get { return domain; } set { domain = value; } }

        protected Dictionary<string,string> strParts = new Dictionary<string,string>();
        protected AdevtParser parser = new AdevtParser();
        protected List<int> validEvents = new List<int>();

        /// <summary>
        /// SetKeys runs after id, type and time are set, so an override can read them. A field
        /// missing from the line leaves the earlier value of its property in place.
        /// </summary>
        public virtual void SetLine(String line)
        {
            strParts = parser.ParseAdevt(line);
            setEventId();
            setEventType();
            setTime();
            SetKeys();
            InitUser();
            InitDomain();
        }

        private void setEventId()
        {
            string outstr;

            if (!strParts.TryGetValue("EID", out outstr))
                return;

            // Int32.Parse throws on a non-numeric EID.
            eventId = Int32.Parse(outstr);
        }

        private void setEventType()
        {
            string outstr;

            if (!strParts.TryGetValue("TYPE", out outstr))
                return;

            if (outstr == "S")
            {
                etValue = EllaVanLib.DataBase.FS.EventType.SUCCESS;
                return;
            }

            // Any TYPE other than S or F leaves EtValue unchanged.
            if (outstr == "F")
                etValue = EllaVanLib.DataBase.FS.EventType.FAILURE;
        }

        private void setTime()
        {
            string sTime;

            if (!strParts.TryGetValue("TMWRITTEN", out sTime))
                return;

            int Time;
            // TMWRITTEN holds hex seconds counted from the 1970 base below, so "3C" adds 60
            // seconds. If parsing fails, Time stays 0 and the base itself is used; hex 80000000
            // and above parse as negative and land before the base.
            Int32.TryParse(sTime, System.Globalization.NumberStyles.AllowHexSpecifier, null, out Time);

            DateTime dtTime = new DateTime(1970, 1, 1);
            dtTime = dtTime.AddSeconds(Time);
            time = dtTime;
        }

        protected virtual void InitUser()
        {
            user = GetUserFromStrParts();
        }

        protected virtual void InitDomain()
        {
            domain = GetDomainFromStrParts();
        }

        private string GetUserFromStrParts()
        {
            string suser = null;

            if (!strParts.TryGetValue("SUBJOSESSID", out suser) || String.IsNullOrEmpty(suser))
                return suser;

            string[] splitted = suser.Split(new char[]{'\\'});

            if (splitted.Length == 2)
                suser = splitted[1];

            return suser;
        }

        private string GetDomainFromStrParts()
        {
            string suser = null;

            if (!strParts.TryGetValue("SUBJOSESSID", out suser) || String.IsNullOrEmpty(suser))
                return suser;

            string[] splitted = suser.Split(new char[] { '\\' });

            if (splitted.Length == 2)
                suser = splitted[0];

            return suser;
        }

        protected abstract void SetKeys();

        public bool isValidEvent()
        {
            return validEvents.Contains(EventId);
        }
    }
}
