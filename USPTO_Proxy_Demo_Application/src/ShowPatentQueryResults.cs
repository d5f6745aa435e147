using System;
using USPTOProxy_Namespace;

namespace USPTO_Proxy_Demo_Application
{
	/// <summary>
	/// The window that runs a query of the patent database and lists its hits.
	/// </summary>
	public class ShowPatentQueryResults : ShowQueryResults
	{
		private QueryPatentsAsync queryPatents = null;

		public ShowPatentQueryResults(string strQuery) : base(strQuery)
		{
		}

		protected override void StartQuery()
		{
			queryPatents = USPTOProxy.QueryPatents_Start(strQuery, QueryResultsFormatEnum.ReferencesOnly, new QueryPatentsCompleteDelegate(this.QueryComplete));
		}

		protected override void AbortQuery()
		{
			queryPatents.Abort();
		}

		protected override void ShowResults()
		{
			ShowResults(queryPatents.searchStatus, queryPatents.iFetchedResults, queryPatents.iTotalResults, queryPatents.arrayQueryResults);
		}
	}
}
