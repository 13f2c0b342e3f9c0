/*
 * Polls one network interface on an SNMP agent and turns its MIB-II ifTable counters into rates.
 * GetInterfaces must run first: it walks the interface descriptions into a ComboBox and fills
 * ifMap, which maps a list position to the agent's interface index. Each GetBandwidth call then
 * fetches nine counters in one request. CalcSpan measures the milliseconds since the previous
 * sample, CalcBandwidth folds the octet deltas into smoothed kbit/s values, and
 * CalcCounterAverages turns the other counter deltas into per-second rates. These steps share the
 * last_ fields, last_time, ms and second_sample, so rates appear only from the second sample on;
 * Clear resets that state and Stop also drops the session.
 */
using System;
using System.Windows.Forms;
using Snmp;
using X690;
using Asn1;

namespace monitor
{
	/*
	 * ixtara_snmp - the main worker class
	 */ 
	public class ixtara_snmp
	{
        /// <summary>
        /// Exponentially weighted moving averages of the octet rates in bytes per second, updated
        /// by CalcBandwidth; in_bw and out_bw are these values scaled to kbit/s.
        /// </summary>
        internal long in_ewma = 0;
        internal long out_ewma = 0;

        /// <summary>
        /// Latest raw counter readings; a counter whose reply is empty or NULL keeps its previous
        /// reading.
        /// </summary>
        internal long inDiscards = 0;   // inbound discards (raw)
        internal long inErrors = 0;     // etc...
        internal long outDiscards = 0;
        internal long outErrors = 0;
        internal long outQLen = 0;
        internal long inUcast = 0;
        internal long inNUcast = 0;

        /// <summary>
        /// Per-second rates from CalcCounterAverages, clamped at 0, so a counter that went down
        /// gives 0 for that interval.
        /// </summary>
        internal long persec_inDiscards = 0;
        internal long persec_inErrors = 0;
        internal long persec_outDiscards = 0;
        internal long persec_outErrors = 0;
        internal long persec_outQLen = 0;
        internal long persec_inUcast = 0;
        internal long persec_inNUcast = 0;

        /// <summary>
        /// Baseline from the previous sample that each new sample is subtracted from; last_time
        /// starts at DateTime.MinValue, so the first span is enormous.
        /// </summary>
        private DateTime last_time;
        private long last_inDiscards = 0;
        private long last_inErrors = 0;
        private long last_outDiscards = 0;
        private long last_outErrors = 0;
        private long last_outQLen = 0;
        private long last_inUcast = 0;
        private long last_inNUcast = 0;

        private long last_inoctets = 0;
        private long last_outoctets = 0;
        /// <summary>
        /// Smoothed bandwidth in kbit/s, derived from in_ewma and out_ewma.
        /// </summary>
        internal long in_bw = 0;
        internal long out_bw = 0;
        /// <summary>
        /// Set by the first CalcBandwidth call after construction or Clear; before that there is no
        /// earlier sample to subtract, so no rate is computed.
        /// </summary>
        private bool second_sample = false;
        /// <summary>
        /// Milliseconds between the previous sample and the current one, set by CalcSpan.
        /// </summary>
        long ms = 0;
        /// <summary>
        /// Maps a ComboBox position to the agent's ifIndex and is filled by GetInterfaces; while it
        /// is null, GetBandwidth returns false.
        /// </summary>
        int[] ifMap;
        /// <summary>
        /// Reused across calls: once created, later ip and community arguments are ignored until a
        /// failure or Stop sets it back to null.
        /// </summary>
        ManagerSession sess;

        // the objects we need from the interface
        uint[] oid_inoctets =   { 1, 3, 6, 1, 2, 1, 2, 2, 1, 10, 1 };
        /// <summary>
        /// Like oid_inoctets, each of these arrays ends in the interface index, and GetBandwidth
        /// overwrites that last component in place before every request.
        /// </summary>
        uint[] oid_outoctets =  { 1, 3, 6, 1, 2, 1, 2, 2, 1, 16, 1 };
        uint[] oid_inDiscards = { 1, 3, 6, 1, 2, 1, 2, 2, 1, 13, 1 };
        uint[] oid_inErrors =   { 1, 3, 6, 1, 2, 1, 2, 2, 1, 14, 1 };
        uint[] oid_outDiscards ={ 1, 3, 6, 1, 2, 1, 2, 2, 1, 19, 1 };
        uint[] oid_outErrors = {  1, 3, 6, 1, 2, 1, 2, 2, 1, 20, 1 };
        uint[] oid_outQLen =    { 1, 3, 6, 1, 2, 1, 2, 2, 1, 21, 1 };
        uint[] oid_inUcast = {    1, 3, 6, 1, 2, 1, 2, 2, 1, 11, 1 };
        uint[] oid_inNUcast = {   1, 3, 6, 1, 2, 1, 2, 2, 1, 12, 1 };

        public ixtara_snmp()
        {
        }

        // --------------------------------------------------------------------------
        // CalcSpan - how many miliseconds are between the sample times captured from the device
        // --------------------------------------------------------------------------
        private void CalcSpan()
        {
            DateTime dt = DateTime.Now;
            TimeSpan ts = dt - last_time;

            // Whole milliseconds, truncated; two samples less than 1 ms apart give 0, which the
            // rate code skips to avoid dividing by zero.
            ms = ts.Ticks / TimeSpan.TicksPerMillisecond;
        }

        // --------------------------------------------------------------------------
        // CalcBandwidth - pump the received current bandwidth value into a moving average we can read later
        // --------------------------------------------------------------------------
        private void CalcBandwidth(long inoctets, long outoctets)
        {
            long ibytes, obytes, rate_in, rate_out;
            // Shifting by alpha halves the gap between the average and the new rate, so each new
            // rate gets weight 1/2.
            byte alpha = 1;
            
            if (second_sample) {
                if (ms > 0)
                {
                    ibytes = inoctets - last_inoctets;
                    obytes = outoctets - last_outoctets;
                    // The octet counters are 32 bits wide; a smaller value than the last one has
                    // wrapped past 2^32.
                    if (ibytes < 0) ibytes += 0x100000000L;
                    // For example, a last value of 4294967000 and a current value of 200 give
                    // -4294966800, and adding 2^32 yields 496 bytes.
                    if (obytes < 0) obytes += 0x100000000L;

                    // Bytes per second, truncated: 250000 bytes over 2000 ms gives 125000.
                    rate_in = (ibytes * 1000) / ms;
                    rate_out = (obytes * 1000) / ms;

                    // Starting from 0, a steady rate of 1000 moves the average to 500, then 750,
                    // then 875; on a negative difference the shift rounds toward negative
                    // infinity.
                    in_ewma += (rate_in - in_ewma) >> alpha;
                    out_ewma += (rate_out - out_ewma) >> alpha;

                    // Bytes per second times 8, divided by 1000, gives kbit/s: 125000 bytes/s
                    // becomes 1000.
                    in_bw = (in_ewma * 8) / 1000;
                    out_bw = (out_ewma * 8) / 1000;

                    Console.WriteLine("ibytes={0} obytes={1} span={2}", ibytes, obytes, ms);
                    Console.WriteLine("EWMA inbandwidth={0}kbits/s outbandwidth={1}kbits/s", in_bw, out_bw);

                    Console.WriteLine("CURR inbandwidth={0}kbits/s outbandwidth={1}kbits/s",
                        (rate_in * 8) / 1000, (rate_out * 8) / 1000);

                }
            }
            else {
                // The first sample only records the baseline below.
                second_sample = true;
            }

            // The baseline is updated on every call, even when ms is 0 and no rate was computed.
            last_inoctets = inoctets;
            last_outoctets = outoctets;
            last_time = DateTime.Now;
        }

        // snmpget IP $community .1.3.6.1.2.1.2.2.1.10.7 .1.3.6.1.2.1.2.2.1.16.7
        /*
         * GetBandwidth - makes the arguments for getting the interface counters for an interface number and then makes the ManagerSession
         */
        internal bool GetBandwidth(string ip, string community, uint ifnum)
        {
            Universal[] vb;
            string str;
            long inoctets = 0, outoctets = 0;

            try { 
                if (ifMap == null)
                    return false;
                // Turns the ComboBox position into the agent's ifIndex; a position outside ifMap
                // throws, and the catch below handles it.
                ifnum = (uint)ifMap[ifnum];

                // create the session if there is none yet
                if (sess == null)
                    sess = new ManagerSession(ip, community);

                // All nine OIDs end in the same interface index, so every object is read from the
                // one chosen interface.
                oid_inoctets[oid_inoctets.Length - 1] = ifnum;
                oid_outoctets[oid_outoctets.Length - 1] = ifnum;
                oid_inDiscards[oid_inDiscards.Length - 1] = ifnum;
                oid_inErrors[oid_inErrors.Length - 1] = ifnum;
                oid_outDiscards[oid_outDiscards.Length - 1] = ifnum;
                oid_outErrors[oid_outErrors.Length - 1] = ifnum;
                oid_outQLen[oid_outQLen.Length - 1] = ifnum;
                oid_inUcast[oid_inUcast.Length - 1] = ifnum;
                oid_inNUcast[oid_inNUcast.Length - 1] = ifnum;

                // A single request for all nine objects; the replies are read as vb[0] through
                // vb[8] in this same order.
                vb = sess.Get(sess.VarBind(oid_inoctets),
                                    sess.VarBind(oid_outoctets),
                                    sess.VarBind(oid_inDiscards),
                                    sess.VarBind(oid_inErrors),
                                    sess.VarBind(oid_outDiscards),
                                    sess.VarBind(oid_outErrors),
                                    sess.VarBind(oid_outQLen),
                                    sess.VarBind(oid_inUcast),
                                    sess.VarBind(oid_inNUcast));

                if (vb != null)
                {
                    // Measured before CalcBandwidth, because CalcBandwidth moves last_time to the
                    // present.
                    CalcSpan(); // how much time 

                    inoctets = 0;
                    outoctets = 0;

                    object o1 = ((SnmpBER[])vb[0].Value).GetValue(1);
                    object o2 = ((SnmpBER[])vb[1].Value).GetValue(1);

                    object o3 = ((SnmpBER[])vb[2].Value).GetValue(1);
                    object o4 = ((SnmpBER[])vb[3].Value).GetValue(1);
                    object o5 = ((SnmpBER[])vb[4].Value).GetValue(1);
                    object o6 = ((SnmpBER[])vb[5].Value).GetValue(1);
                    object o7 = ((SnmpBER[])vb[6].Value).GetValue(1);
                    object o8 = ((SnmpBER[])vb[7].Value).GetValue(1);
                    object o9 = ((SnmpBER[])vb[8].Value).GetValue(1);

                    str = o1.ToString();
                    // An empty reply or a NULL value leaves the counter at 0, which is then taken for
                    // a wrap against the previous sample.
                    if (str.Length > 0 && !str.Equals("NULL"))
                        inoctets = long.Parse(str);

                    str = o2.ToString();
                    if (str.Length > 0 && !str.Equals("NULL"))
                        outoctets = long.Parse(str);

                    // Runs before CalcCounterAverages, which depends on second_sample being set
                    // here on the first sample.
                    CalcBandwidth(inoctets, outoctets);  // calculate the bandwidth from the delta inoctets and outoctets

                    /* now pump out the error counters... if they exist */
                    str = o3.ToString(); if (str.Length > 0 && !str.Equals("NULL")) inDiscards = long.Parse(str);
                    str = o4.ToString(); if (str.Length > 0 && !str.Equals("NULL")) inErrors = long.Parse(str);
                    str = o5.ToString(); if (str.Length > 0 && !str.Equals("NULL")) outDiscards = long.Parse(str);
                    str = o6.ToString(); if (str.Length > 0 && !str.Equals("NULL")) outErrors = long.Parse(str);
                    str = o7.ToString(); if (str.Length > 0 && !str.Equals("NULL")) outQLen = long.Parse(str);
                    str = o8.ToString(); if (str.Length > 0 && !str.Equals("NULL")) inUcast = long.Parse(str);
                    str = o9.ToString(); if (str.Length > 0 && !str.Equals("NULL")) inNUcast = long.Parse(str);

                    CalcCounterAverages(); //   number of (error) events per second
                    
                    /* and return true it all worked */
                    return true;
                }
                else {
                    // With no reply, the session is dropped so the next call opens a new one with
                    // the ip and community it is given.
                    sess = null;
                    return false;
                } /* else */
            }
            catch (Exception e)
            {
                sess = null; // close the session and reopen on the next call
                throw e;
            }
        }

        /* CalcCounterAverages -- calculate the per second average for lost packets errors and compatible counters on interfaces */
        private void CalcCounterAverages()
        {
            // Rates come only from the second sample on; on the first call after construction or
            // Clear, ms spans from DateTime.MinValue, so every persec_ value comes out as zero.
            if (second_sample) {
                // When the span is zero, the last_ values stay unchanged, so the next sample
                // measures its delta against the older baseline.
                if (ms > 0)
                {
                    // For example, 30 more discards over 1500 ms give 20 per second.
                    persec_inDiscards = ((inDiscards - last_inDiscards) * 1000) / ms;
                    if (persec_inDiscards < 0)
                        persec_inDiscards = 0;

                    persec_inErrors = ((inErrors - last_inErrors) * 1000) / ms;
                    if (persec_inErrors < 0)
                        persec_inErrors = 0;

                    persec_outDiscards = ((outDiscards - last_outDiscards) * 1000) / ms;
                    if (persec_outDiscards < 0)
                        persec_outDiscards = 0;

                    persec_outErrors = ((outErrors - last_outErrors) * 1000) / ms;
                    if (persec_outErrors < 0)
                        persec_outErrors = 0;

                    persec_outQLen = ((outQLen - last_outQLen) * 1000) / ms;
                    if (persec_outQLen < 0)
                        persec_outQLen = 0;

                    persec_inUcast = ((inUcast - last_inUcast) * 1000) / ms;
                    if (persec_inUcast < 0)
                        persec_inUcast = 0;

                    persec_inNUcast = ((inNUcast - last_inNUcast) * 1000) / ms;
                    if (persec_inNUcast < 0)
                        persec_inNUcast = 0;

                    // These baselines are stored only after a rate was computed, unlike the octet
                    // baseline in CalcBandwidth.
                    last_inDiscards = inDiscards;
                    last_inErrors = inErrors;
                    last_inUcast = inUcast;
                    last_inNUcast = inNUcast;
                    last_outErrors = outErrors;
                    last_outDiscards = outDiscards;
                    last_outErrors = outErrors;
                    last_outQLen = outQLen;
                }
            }
        }


        /* 
         * GetInterfaces -- browse the interface names and remember the interface index of each
         */
        internal bool GetInterfaces(string ip, string community, ComboBox combo)
        {
            // The list is cleared first, so a walk that finds nothing leaves it empty.
            combo.Items.Clear();
            // create the session if there is none yet
            if (sess == null)
                sess = new ManagerSession(ip, community);
            uint[] ifDescr = { 1, 3, 6, 1, 2, 1, 2, 2, 1, 2 };

            // Walks the ifDescr column of ifTable; the OID of each row ends in that interface's
            // ifIndex.
            ManagerSubTree st = new ManagerSubTree(sess, ifDescr);

            if (st.Length > 0)
            {
                ifMap = new int[st.Length];
            }
            else
            {
                // With no rows, ifMap becomes null and GetBandwidth returns false until a later
                // walk finds interfaces.
                ifMap = null;
                return false;
            }

            for (int i = 0; i < st.Length; i++)
            {
                combo.Items.Add(st[i].Value.ToString());
                if (i == 0)
                    combo.SelectedIndex = 0;
              
                // Stored at the same position as the ComboBox item, which is the index
                // GetBandwidth looks up.
                ifMap[i] = (int)st[i].Oid[st[i].Oid.Length - 1];
                 
                Console.WriteLine(st[i].Value.ToString());
            }
            return true;
        }

        /* Clean up the session state */
        internal void Clear()
        {
            // Leaves sess and ifMap untouched, so polling can resume on the same interface list.
            in_ewma = 0;
            out_ewma = 0;

            inDiscards = 0;   // inbound discards (raw)
            inErrors = 0;     // etc...
            outDiscards = 0;
            outErrors = 0;
            outQLen = 0;
            inUcast = 0;
            inNUcast = 0;

            persec_inDiscards = 0;
            persec_inErrors = 0;
            persec_outDiscards = 0;
            persec_outErrors = 0;
            persec_outQLen = 0;
            persec_inUcast = 0;
            persec_inNUcast = 0;

            last_inDiscards = 0;
            last_inErrors = 0;
            last_outDiscards = 0;
            last_outErrors = 0;
            last_outQLen = 0;
            last_inUcast = 0;
            last_inNUcast = 0;

            last_inoctets = 0;
            last_outoctets = 0;
            in_bw = 0;
            out_bw = 0;
            ms = 0;
            // Returns to the starting state, so the next sample again only sets the baseline.
            last_time = DateTime.MinValue;
            second_sample = false;
        }

        /// <summary>
        /// Resets all counters and drops the session, so the next call connects again with whatever
        /// ip and community it is given.
        /// </summary>
        internal void Stop()
        {
            Clear();
            sess = null;
        }
	} /* ixtara_snmp */
} /* monitor */
