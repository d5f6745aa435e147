/*
 * Runs a patent application search for the query window: loading the window starts it with
 * QueryComplete as callback, closing aborts it, and ShowResults passes the finished search's
 * status, counts and hits to the base class.
 */
using System;
using USPTOProxy_Namespace;

namespace USPTO_Proxy_Demo_Application
{
	/// <summary>
	/// The window that runs a query of the patent application database and lists its hits.
	/// </summary>
	public class ShowPatentApplicationQueryResults : ShowQueryResults
	{
		private QueryPatentApplicationsAsync queryPatentApplications = null;

		public ShowPatentApplicationQueryResults(string strQuery) : base(strQuery)
		{
		}

		protected override void StartQuery()
		{
			// ReferencesOnly makes each hit a QueryReference, the type the base ShowResults casts
			// every hit to.
			queryPatentApplications = USPTOProxy.QueryPatentApplications_Start(strQuery, QueryResultsFormatEnum.ReferencesOnly, new QueryPatentApplicationsCompleteDelegate(this.QueryComplete));
		}

		protected override void AbortQuery()
		{
			queryPatentApplications.Abort();
		}

		protected override void ShowResults()
		{
			ShowResults(queryPatentApplications.searchStatus, queryPatentApplications.iFetchedResults, queryPatentApplications.iTotalResults, queryPatentApplications.arrayQueryResults);
		}
	}
}
