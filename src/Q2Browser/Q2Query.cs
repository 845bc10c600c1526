using System;
using System.Net;
using System.Diagnostics;
using System.Collections;
using System.Text.RegularExpressions;

namespace Q2Browser {
    /**
     *  Class for holding a combined response from the status query.
     * This includes the player scores and most of the info. Ping data
     * is also listed.
     */
     public class Q2Query {
        private bool pDone;
        private long pPing;
        private IPEndPoint server;
        private Stopwatch queryTime = new Stopwatch();
        public Hashtable statusFields = new Hashtable();
        public ArrayList Players = new ArrayList();
        private int pPlayerCount;

        public int playerCount {
            get { return pPlayerCount; }
        }
        public int ping {
            get { return (int) pPing; }
        }
        public IPEndPoint remoteHost {
            get { return server; }
        }
        public bool done {
            get { return pDone; }
        }

        /// <summary>
        /// Ping is the stopwatch time between BeginTimer and Done. If BeginTimer is never called,
        /// ping stays 0.
        /// </summary>
        public void BeginTimer() {
            queryTime.Start();
        }

        public void SetPlayerCount(int count) {
            pPlayerCount = count;
        }

        public Q2Query (IPEndPoint dest) {
            pDone = false;
            server = dest;
            pPlayerCount = 0;
        }
        
        /**
         *  Given one of these values: [key]
         * it will print the value for "key" in the info string list.
         */
        public string Format(String text) {
            // The lazy match lets "[a][b]" yield two keys, "a" and "b", rather than one.
            Regex infoRegex = new Regex(@"\[(.+?)\]");
            MatchCollection statusFormats = infoRegex.Matches(text);
            for (int i = 0; i < statusFormats.Count; i++) {
                Match m = statusFormats[i];
                String keyName = m.Value;
                String keyValue = m.Groups[1].Captures[0].Value;
                // A key missing from statusFields gives null, and Replace with null deletes every
                // occurrence of the placeholder.
                text = text.Replace(keyName, (String) statusFields[keyValue]);
            }
            // Brace placeholders are replaced after the bracket keys, so a status value that
            // itself contains "{IP}" is substituted too.
            text = text.Replace("{IP}", remoteHost.Address.ToString());
            text = text.Replace("{Port}", remoteHost.Port.ToString());
            text = text.Replace("{Ping}", ping.ToString());
            text = text.Replace("{NumPlayers}", playerCount.ToString());
            return text;
        }

        public void Done() {
            queryTime.Stop();
            // The stopwatch is stopped before reading, so the ping no longer changes once Done has
            // run.
            pPing = queryTime.ElapsedMilliseconds;
            pDone = true;
        }
    }
}
