/*
 * Drives the demo program's main window as a user would, by setting text, checking radio buttons,
 * clicking buttons or raising Enter, and then asserts on the windows that result. Each test shows
 * and disposes its own main window. WaitFor pumps messages on the test thread so that windows
 * opened or updated by background work appear before the assertions run. The tests belong to the
 * UsptoSite collection, so every request goes to the fixture's loopback site.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using USPTO_Proxy_Demo_Application;
using Xunit;

namespace USPTOProxyTests
{
	/// <summary>
	/// The program's jobs, through the main window's own controls and read back from the windows
	/// they open.
	/// </summary>
	[Collection("UsptoSite")]
	public class WindowTests
	{
		private static Control Find(Form form, string strName)
		{
			// Searches child controls at every depth and takes the first match, so a misspelled
			// name throws IndexOutOfRangeException rather than returning null.
			return form.Controls.Find(strName, true)[0];
		}

		/// <summary>
		/// Pumps the window messages until the newest open window of type T meets the condition.
		/// </summary>
		private static T WaitFor<T>(Func<T, bool> condition) where T : Form
		{
			// 600 checks with 100 ms sleeps give about one minute before the timeout.
			for (int i = 0; i < 600; i++)
			{
				// Lets queued messages run, such as a window shown from a callback or a status
				// label change, before the check.
				Application.DoEvents();
				// Takes the last window of the type in OpenForms and skips any earlier one still
				// open.
				T form = Application.OpenForms.OfType<T>().LastOrDefault();
				if (form != null && condition(form))
					return form;
				Thread.Sleep(100);
			}
			throw new TimeoutException("no " + typeof(T).Name + " window");
		}

		/// <summary>
		/// Raises the text box's KeyDown event for Enter, as a key press does.
		/// </summary>
		private static void PressEnter(Form formMain, string strTextBox)
		{
			// OnKeyDown is protected, so reflection calls it on the text box. This runs the
			// KeyDown handlers without focus or a real keystroke.
			typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Find(formMain, strTextBox), new object[] { new KeyEventArgs(Keys.Enter) });
		}

		[Fact]
		public void FreshnessAppearsBesideTheButton()
		{
			using (Form formMain = new USPTOProxyDemoApplication())
			{
				formMain.Show();
				((Button)Find(formMain, "btnFetchDatabaseFreshness")).PerformClick();

				// The assertion follows the click at once, so the test relies on the click filling
				// the box before PerformClick returns.
				Assert.Equal("09/12/2006", Find(formMain, "txtDatabaseFreshness").Text);
			}
		}

		[Fact]
		public void FetchBySerialOpensTheRecord()
		{
			using (Form formMain = new USPTOProxyDemoApplication())
			{
				formMain.Show();
				Find(formMain, "txtFetchBySerial").Text = "7000001";
				((Button)Find(formMain, "btnFetchBySerial")).PerformClick();
				ShowPatent showPatent = WaitFor<ShowPatent>(form => true);
				Assert.Equal("Patent 7000001", showPatent.Text);
				Assert.Contains("Title: Mail sorting machine with optical reader", Find(showPatent, "txtRecord").Text);
				Assert.Contains("\tParcel Systems Inc. (Austin, TX)", Find(showPatent, "txtRecord").Text);
				showPatent.Close();

				((RadioButton)Find(formMain, "radioDatabasePatentApplications")).Checked = true;
				Find(formMain, "txtFetchBySerial").Text = "20040023456";
				// With applications selected, the same box fetches an application, and here Enter
				// starts the fetch instead of the button.
				PressEnter(formMain, "txtFetchBySerial");
				ShowPatentApplication showApplication = WaitFor<ShowPatentApplication>(form => true);
				Assert.Contains("Title: Sorting bin with weight sensor", Find(showApplication, "txtRecord").Text);
				showApplication.Close();
			}
		}

		[Fact]
		public void FetchAsynchronouslyOpensTheRecordWhenDone()
		{
			using (Form formMain = new USPTOProxyDemoApplication())
			{
				formMain.Show();
				Find(formMain, "txtFetchBySerial").Text = "7100003";
				((Button)Find(formMain, "btnFetchBySerialAsynchronous")).PerformClick();

				// Waits for Visible, not only for the window to be listed in OpenForms.
				ShowPatent showPatent = WaitFor<ShowPatent>(form => form.Visible);
				Assert.Contains("Title: Parcel sorting conveyor", Find(showPatent, "txtRecord").Text);
				// Invoke runs Close on the thread that owns the window.
				showPatent.Invoke(new MethodInvoker(showPatent.Close));
			}
		}

		[Fact]
		public void QueryListsEveryHit()
		{
			using (Form formMain = new USPTOProxyDemoApplication())
			{
				formMain.Show();
				((RadioButton)Find(formMain, "radioDatabasePatentApplications")).Checked = true;
				Find(formMain, "txtQueryString").Text = "sorting";
				PressEnter(formMain, "txtQueryString");

				// Waits for the status to show completion because the list fills over several
				// requests. At two hits a page, three hits take two pages.
				ShowPatentApplicationQueryResults showResults = WaitFor<ShowPatentApplicationQueryResults>(form => Find(form, "lblStatus").Text.Contains("Complete"));
				Assert.Equal("Search Complete: 3 of 3 hits fetched", Find(showResults, "lblStatus").Text);
				Assert.Equal(new object[] { "20040012345  Mail sorting machine with optical reader", "20040023456  Sorting bin with weight sensor", "20050034567  Automated sorting of returned parcels" }, ((ListBox)Find(showResults, "lstResults")).Items.Cast<object>().ToArray());
				showResults.Close();
			}
		}

		[Fact]
		public void BlankQueryOpensAResultsWindowThatSaysTheSearchFailed()
		{
			using (Form formMain = new USPTOProxyDemoApplication())
			{
				formMain.Show();
				Find(formMain, "txtQueryString").Text = "";
				((Button)Find(formMain, "btnQueryAsynchronously")).PerformClick();

				// A blank query still opens a results window. The test waits for the failure
				// status and then checks that no hits were listed.
				ShowPatentQueryResults showResults = WaitFor<ShowPatentQueryResults>(form => Find(form, "lblStatus").Text.Contains("Failed"));
				Assert.Empty(((ListBox)Find(showResults, "lstResults")).Items);
				showResults.Close();
			}
		}
	}
}
