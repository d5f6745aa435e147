using System.Net;
using System.Net.Sockets;
using Xunit;

namespace USPTOProxyTests
{
	/// <summary>
	/// Starts the stand-in for the two USPTO sites once, on a free loopback port with two hits a
	/// result page, and sends every request of the library there. Every test class is in this
	/// collection, so the tests, windows among them, run one at a time.
	/// </summary>
	public class UsptoSiteFixture
	{
		public UsptoSiteFixture()
		{
			TcpListener tcpListener = new TcpListener(IPAddress.Loopback, 0);
			tcpListener.Start();
			int iPort = ((IPEndPoint)tcpListener.LocalEndpoint).Port;
			tcpListener.Stop();
			UsptoSite.UsptoSite.Start(iPort, 2);
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + iPort);
		}
	}

	[CollectionDefinition("UsptoSite")]
	public class UsptoSiteCollection : ICollectionFixture<UsptoSiteFixture>
	{
	}
}
