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
    /// Same paging, retry and completion rules as the patent search, against the
    /// published-application database.
    /// </summary>
    public class QueryPatentApplicationsAsync
    {
        public ArrayList arrayQueryResults;
        public int iTotalResults = 0;
        public int iFetchedResults = 0;
        public event QueryPatentApplicationsCompleteDelegate QueryPatentApplicationsCompleteEvent;

        public string strQuery = "";
        public QueryResultsFormatEnum enumResultsFormat = QueryResultsFormatEnum.ReferencesOnly;
        public SearchStatusEnum searchStatus = SearchStatusEnum.Created;
        // search thread
        private Thread searchThread = null;

        internal QueryPatentApplicationsAsync(string strQuery, QueryResultsFormatEnum enumResultsFormat, QueryPatentApplicationsCompleteDelegate completeDelegate)
        {
            // data vars
            this.strQuery = strQuery;
            this.enumResultsFormat = enumResultsFormat;
            if (completeDelegate != null) this.QueryPatentApplicationsCompleteEvent += completeDelegate;
            arrayQueryResults = new ArrayList();

            // A blank query marks Failed and raises the completion event synchronously with an
            // empty list, without starting a thread.
            if (strQuery.Trim().Length == 0)
            {
                searchStatus = SearchStatusEnum.Failed;
                if (QueryPatentApplicationsCompleteEvent != null) QueryPatentApplicationsCompleteEvent(strQuery, enumResultsFormat, arrayQueryResults);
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
            // The query is encoded as in the patent search.
            string strURL = "http://appft1.uspto.gov/netacgi/nph-Parser?Sect1=PTO2&Sect2=HITOFF&u=%2Fnetahtml%2FPTO%2Fsearch-adv.html&r=0&p=1&f=S&l=50&Query=" + Uri.EscapeDataString(strQuery).Replace("%20", "+") + "&d=PG01";

            // handle multiple page results
            int iRetries = 0;
            // The number of results that the pages read in full have added.
            int iPageStart = 0;
            // Loops until a page carries no NEXT_LIST link, which leaves strURL empty.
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
                    // Newlines become CRLF so the hits pattern ending in "\r\n" can match.
                    String strBuffer = new StreamReader(responseStream, Encoding.ASCII).ReadToEnd().Replace("\n", "\r\n");
                    responseStream.Close();
                    Regex regexLinks = new Regex("<TD valign=top><A  HREF=[\\s\\S]*?>([\\s\\S]*?)</A></TD>", RegexOptions.Multiline | RegexOptions.CultureInvariant);
                    MatchCollection matchesLinks = regexLinks.Matches(strBuffer);

                    // number and title pairs, or full records, depending on enumResultsFormat
                    if (enumResultsFormat == QueryResultsFormatEnum.ReferencesOnly)
                    {
                        // Hits arrive as number and title match pairs; an odd count throws on i +
                        // 1 and the page is retried.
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
                        // Each hit triggers a separate blocking fetch with its number, the first of
                        // its pair of matches; null records are skipped.
                        for (int i = 0; i < matchesLinks.Count; i += 2)
                        {
                            PatentApplication patentApplication = USPTOProxy.GetPatentApplication(matchesLinks[i].Groups[1].Value.Replace(",", "").Trim());
                            if (patentApplication != null) arrayQueryResults.Add(patentApplication);
                        }
                    }

                    // next portion
                    Regex regexHits = new Regex("<BR><I>Hits.*?through.*?<strong>(.*?)\r\n");
                    Match matchHits = regexHits.Match(strBuffer);
                    // A non-numeric capture here throws and counts as a failed attempt.
                    if (matchHits.Groups[1].Value.Length > 0) iFetchedResults = Int32.Parse(matchHits.Groups[1].Value);

                    // total hits
                    Regex regexTotalHits = new Regex("out of <strong>(.*?)</strong>", RegexOptions.Multiline | RegexOptions.CultureInvariant);
                    Match matchTotalHits = regexTotalHits.Match(strBuffer);
                    if (matchTotalHits.Groups[1].Value.Length > 0) iTotalResults = Int32.Parse(matchTotalHits.Groups[1].Value);

                    // next page
                    Regex regexURL = new Regex("HREF=(.*?)>.*?NEXT_LIST", RegexOptions.Multiline | RegexOptions.CultureInvariant);
                    strURL = regexURL.Match(strBuffer).Groups[1].Value;
                    // The next-page link is relative and needs the host prefixed.
                    if (strURL.Length > 0) strURL = "http://appft1.uspto.gov" + strURL;
                    // Only consecutive failures count toward the limit.
                    iRetries = 0;
                    iPageStart = arrayQueryResults.Count;
                }
                catch (Exception)
                {
                    // The same URL is requested again; entries already added from the failing page
                    // are taken out when the next try starts.
                    if (++iRetries >= 10)
                    {
                        // Ten consecutive failures discard all collected results.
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
            // Raised on the background thread once the loop exits normally or by failure.
            if (QueryPatentApplicationsCompleteEvent != null) QueryPatentApplicationsCompleteEvent(strQuery, enumResultsFormat, arrayQueryResults);
        }

        /// <summary>
        /// Only a Running search is stopped; the completion event is not raised afterwards.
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
    public delegate void QueryPatentApplicationsCompleteDelegate(string strQuery, QueryResultsFormatEnum enumResultsFormat, ArrayList arrayResults);

}
