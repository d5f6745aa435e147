using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using USPTOProxy_Namespace;

namespace USPTO_Proxy_Demo_Application
{
	/// <summary>
	/// The window that ShowPatentQueryResults and ShowPatentApplicationQueryResults share: once it
	/// is loaded it runs the query, then lists each hit's number and title under the search's status.
	/// </summary>
	public abstract class ShowQueryResults : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblStatus;
		private System.Windows.Forms.ListBox lstResults;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		protected string strQuery;

		public ShowQueryResults(string strQuery)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.strQuery = strQuery;
			this.Text = "Query: " + strQuery;
		}

		#region Windows Form Designer generated code


		private void InitializeComponent()
		{
			this.lblStatus = new System.Windows.Forms.Label();
			this.lstResults = new System.Windows.Forms.ListBox();
			this.SuspendLayout();
			// 
			// lblStatus
			// 
			this.lblStatus.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new System.Drawing.Size(480, 23);
			this.lblStatus.TabIndex = 0;
			this.lblStatus.Text = "Searching...";
			this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lstResults
			// 
			this.lstResults.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lstResults.Name = "lstResults";
			this.lstResults.TabIndex = 1;
			// 
			// ShowQueryResults
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(480, 320);
			this.Controls.Add(this.lstResults);
			this.Controls.Add(this.lblStatus);
			this.Name = "ShowQueryResults";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.ShowQueryResults_Closing);
			this.Load += new System.EventHandler(this.ShowQueryResults_Load);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Starts the search with the window's query and QueryComplete as its completion delegate.
		/// </summary>
		protected abstract void StartQuery();

		/// <summary>
		/// Aborts the search; the search itself ignores this unless it is running.
		/// </summary>
		protected abstract void AbortQuery();

		/// <summary>
		/// Hands the search's status, counts and results to ShowResults.
		/// </summary>
		protected abstract void ShowResults();

		private void ShowQueryResults_Load(object sender, System.EventArgs e)
		{
			StartQuery();
		}

		/// <summary>
		/// An aborted search raises no completion event, so none reaches a closed window.
		/// </summary>
		private void ShowQueryResults_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			AbortQuery();
		}

		/// <summary>
		/// Raised on the search thread, or for a blank query before the start call returns, so the
		/// results are shown later on the window's own thread.
		/// </summary>
		protected void QueryComplete(string strQuery, QueryResultsFormatEnum enumResultsFormat, ArrayList arrayResults)
		{
			this.BeginInvoke(new MethodInvoker(this.ShowResults));
		}

		protected void ShowResults(SearchStatusEnum searchStatus, int iFetchedResults, int iTotalResults, ArrayList arrayResults)
		{
			lblStatus.Text = "Search " + searchStatus + ": " + iFetchedResults + " of " + iTotalResults + " hits fetched";
			foreach (QueryReference queryReference in arrayResults)
			{
				lstResults.Items.Add(queryReference.strSerial + "  " + queryReference.strTitle);
			}
		}
	}
}
