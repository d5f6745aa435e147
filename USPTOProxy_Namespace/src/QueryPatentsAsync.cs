using System;
using System.Threading;
using System.Collections;
using System.Net;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace USPTOProxy_Namespace 
{
    /// <summary>
    /// Search states
    /// </summary>
    public enum SearchStatusEnum
    {
        Created,
        Running,
        Complete,
        Aborted,
        Failed
    }

    /// <summary>
    /// Runs one keyword search on a background thread, appending results page by page to
    /// arrayQueryResults and raising QueryPatentsCompleteEvent once when the loop ends or the query
    /// is blank.
    /// </summary>
    public class QueryPatentsAsync
    {
        public ArrayList arrayQueryResults;
        public int iTotalResults = 0;
        public int iFetchedResults = 0;
        public event QueryPatentsCompleteDelegate QueryPatentsCompleteEvent;

        public string strQuery = "";
        public QueryResultsFormatEnum enumResultsFormat = QueryResultsFormatEnum.ReferencesOnly;
        public SearchStatusEnum searchStatus = SearchStatusEnum.Created;
        // search thread
        private Thread searchThread = null;  

        internal QueryPatentsAsync(string strQuery, QueryResultsFormatEnum enumResultsFormat, QueryPatentsCompleteDelegate completeDelegate)
        {
            // data vars
            this.strQuery = strQuery;
            this.enumResultsFormat = enumResultsFormat;
            if (completeDelegate != null) 
                this.QueryPatentsCompleteEvent += completeDelegate;
            arrayQueryResults = new ArrayList();

            // A blank or whitespace-only query never starts a thread: status becomes Failed and
            // the completion event fires synchronously, before the constructor returns, with an
            // empty list.
            if (strQuery.Trim().Length == 0)
            {
                searchStatus = SearchStatusEnum.Failed;
                if (QueryPatentsCompleteEvent != null) QueryPatentsCompleteEvent(strQuery, enumResultsFormat, arrayQueryResults);
                return;
            }

            // start async search
            searchThread = new Thread(new ThreadStart(Go));
            searchThread.IsBackground = true;
            // Running is set before the thread starts, so that an Abort straight after the start
            // is not ignored.
            searchStatus = SearchStatusEnum.Running;
            searchThread.Start();
        }

        /// <summary>
        /// Run search and build results
        /// </summary>
        internal void Go()
        {
            // run query
            string strURL = "http://patft.uspto.gov/netacgi/nph-Parser?Sect1=PTO2&Sect2=HITOFF&u=%2Fnetahtml%2Fsearch-adv.htm&r=0&f=S&l=50&d=PTXT&RS=TTL%2Fcomputerized&Refine=Refine+Search&Refine=Refine+Search&Query=" + Uri.EscapeDataString(strQuery).Replace("%20", "+");

            // handle multiple page results
            int iRetries = 0;
            // The number of results that the pages read in full have added.
            int iPageStart = 0;
            // An empty strURL ends the loop; it becomes empty when a page has no NEXT_LIST link.
            while (strURL.Length > 0)
            {
                WebRequest webRequest = WebRequest.Create(strURL);
                webRequest.Timeout = 60000;
                try
                {
                    // Results that a failed try of this page added are taken out before it is read
                    // again.
                    arrayQueryResults.RemoveRange(iPageStart, arrayQueryResults.Count - iPageStart);
                    Stream responseStream = webRequest.GetResponse().GetResponseStream();
                    // Newlines are widened to CRLF so the hits pattern, which ends on "\r\n", can
                    // match.
                    String strBuffer = new StreamReader(responseStream, Encoding.ASCII).ReadToEnd().Replace("\n", "\r\n");
                    responseStream.Close();
                    Regex regexLinks = new Regex("<TD valign=top><A  HREF=[\\s\\S]*?>([\\s\\S]*?)</A></TD>", RegexOptions.Multiline | RegexOptions.CultureInvariant);
                    MatchCollection matchesLinks = regexLinks.Matches(strBuffer);

                    // number and title pairs, or full records, depending on enumResultsFormat
                    if (enumResultsFormat == QueryResultsFormatEnum.ReferencesOnly)
                    {
                        // Matches come in pairs per hit, number then title, so the index steps by
                        // two; an odd match count makes matchesLinks[i + 1] throw and the page
                        // counts as a failed try.
                        for (int i = 0; i < matchesLinks.Count; i += 2)
                        {
                            string strPatentNumber = matchesLinks[i].Groups[1].Value.Replace(",", "").Trim();
                            string strTitle = matchesLinks[i + 1].Groups[1].Value.Replace("\r\n", " ").Trim();
                            while (strTitle.IndexOf("  ") != -1) strTitle = strTitle.Replace("  ", " ");
                            arrayQueryResults.Add(new QueryReference(strPatentNumber, strTitle));
                        }
                    }
                    else if (enumResultsFormat == QueryResultsFormatEnum.FullResults)
                    {
                        // Each hit costs a further blocking GetPatent call with its number, the
                        // first of its pair of matches; null records are dropped, so the list can be
                        // shorter than the hit count.
                        for (int i = 0; i < matchesLinks.Count; i += 2)
                        {
                            Patent patent = USPTOProxy.GetPatent(matchesLinks[i].Groups[1].Value.Replace(",", "").Trim());
                            if (patent != null) arrayQueryResults.Add(patent);
                        }
                    }

                    // next portion
                    Regex regexHits = new Regex("<BR><I>Hits.*?through.*?<strong>(.*?)\r\n");
                    Match matchHits = regexHits.Match(strBuffer);
                    // Holds the upper bound of the current page's range; a non-numeric capture
                    // throws and the page is retried.
                    if (matchHits.Groups[1].Value.Length > 0) iFetchedResults = Int32.Parse(matchHits.Groups[1].Value);

                    // total hits
                    Regex regexTotalHits = new Regex("out of <strong>(.*?)</strong>", RegexOptions.Multiline | RegexOptions.CultureInvariant);
                    Match matchTotalHits = regexTotalHits.Match(strBuffer);
                    if (matchTotalHits.Groups[1].Value.Length > 0) iTotalResults = Int32.Parse(matchTotalHits.Groups[1].Value);

                    // next page
                    Regex regexURL = new Regex("HREF=(.*?)>.*?NEXT_LIST", RegexOptions.Multiline | RegexOptions.CultureInvariant);
                    // The captured link is relative, so the host is prefixed; no match yields an
                    // empty string.
                    strURL = regexURL.Match(strBuffer).Groups[1].Value;
                    if (strURL.Length > 0) strURL = "http://patft.uspto.gov" + strURL;
                    // The retry counter counts consecutive failures only and resets after each
                    // good page.
                    iRetries = 0;
                    iPageStart = arrayQueryResults.Count;
                }
                catch (Exception) 
                {
                    // A failed page is requested again with the same URL; the results it already
                    // added are taken out when the next try starts.
                    if (++iRetries >= 10)
                    {
                        // After 10 consecutive failures everything gathered so far is discarded
                        // and the search is marked Failed.
                        arrayQueryResults.Clear();
                        searchStatus = SearchStatusEnum.Failed;
                        break;
                    }
                }
            }
            // The lock keeps Abort from aborting a search whose result is already set.
            lock (this)
            {
                if (arrayQueryResults != null && searchStatus != SearchStatusEnum.Failed)
                    searchStatus = SearchStatusEnum.Complete;
            }
            // Fires on the search thread, not the caller's; an aborted thread does not reach here.
            if (QueryPatentsCompleteEvent != null) QueryPatentsCompleteEvent(strQuery, enumResultsFormat, arrayQueryResults);
        }

        /// <summary>
        /// Acts only while Running; Thread.Abort stops the loop, so no completion event follows an
        /// abort.
        /// </summary>
        public void Abort() 
        {
            lock (this)
            {
                if (searchThread != null) 
                {
                    if (searchStatus == SearchStatusEnum.Running)
                    {
                        searchThread.Abort();
                        searchStatus = SearchStatusEnum.Aborted;
                        arrayQueryResults.Clear();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Delegate to be used by completed event
    /// </summary>
    public delegate void QueryPatentsCompleteDelegate(string strQuery, QueryResultsFormatEnum enumResultsFormat, ArrayList arrayResults);

}
