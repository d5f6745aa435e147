using System.Linq;
using System.Windows.Forms;
using USPTO_Proxy_Demo_Application;
using Xunit;

namespace USPTOProxyTests
{
	public class WindowTests
	{
		[Fact]
		public void BlankQueryOpensAResultsWindowThatSaysTheSearchFailed()
		{
			using (Form formMain = new USPTOProxyDemoApplication())
			{
				formMain.Show();
				formMain.Controls.Find("txtQueryString", true)[0].Text = "";
				((Button)formMain.Controls.Find("btnQueryAsynchronously", true)[0]).PerformClick();
				Application.DoEvents();

				Form formResults = Application.OpenForms.OfType<ShowPatentQueryResults>().Single();
				Assert.Contains("Failed", formResults.Controls.Find("lblStatus", true)[0].Text);
				Assert.Empty(((ListBox)formResults.Controls.Find("lstResults", true)[0]).Items);
				formResults.Close();
			}
		}
	}
}
