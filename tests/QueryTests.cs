using System.Collections;
using USPTOProxy_Namespace;
using Xunit;

namespace USPTOProxyTests
{
	public class QueryTests
	{
		[Fact]
		public void BlankQueryFailsAtOnceWithAnEmptyList()
		{
			ArrayList arrayResults = null;
			QueryPatentsAsync queryPatents = USPTOProxy.QueryPatents_Start("  ", QueryResultsFormatEnum.ReferencesOnly, delegate(string strQuery, QueryResultsFormatEnum enumResultsFormat, ArrayList arrayQueryResults) { arrayResults = arrayQueryResults; });

			Assert.NotNull(arrayResults);
			Assert.Empty(arrayResults);
			Assert.Equal(SearchStatusEnum.Failed, queryPatents.searchStatus);
		}
	}
}
