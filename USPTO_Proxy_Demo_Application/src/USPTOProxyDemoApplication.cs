/*
 * A Windows Forms dialog for looking up records through the USPTOProxy calls. The two radio
 * buttons choose between the patent and patent-application databases, and every handler checks
 * them to pick which proxy call to make. The freshness text, serial number or query text is passed
 * to that call or window. Waiting fetches open a modeless record window. Background fetches hand a
 * completion method to the proxy, and that method opens a modal window.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using USPTOProxy_Namespace;					// for access to USPTOProxy functions
												// New compiler rules mean the fully-qualified path 
                                                // to USPTOProxy is no longer used by default.
namespace USPTO_Proxy_Demo_Application
{
	/// <summary>
	/// Summary description for USPTOProxyDemoApplication.
	/// </summary>
	public class USPTOProxyDemoApplication : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// Both radio buttons are added straight to the form, so they form one group and checking
		/// one clears the other; Patents starts checked.
		/// </summary>
		private System.Windows.Forms.RadioButton radioDatabasePatents;
		private System.Windows.Forms.RadioButton radioDatabasePatentApplications;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtFetchBySerial;
		private System.Windows.Forms.Button btnFetchBySerialAsynchronous;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox txtQueryString;
		private System.Windows.Forms.Button btnQueryAsynchronously;
		private System.Windows.Forms.TextBox txtDatabaseFreshness;
		private System.Windows.Forms.Button btnFetchDatabaseFreshness;
		private System.Windows.Forms.Button btnFetchBySerial;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public USPTOProxyDemoApplication()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		#region Windows Form Designer generated code


		/// <summary>
		/// SuspendLayout and ResumeLayout bracket the setup so layout runs once after all controls
		/// are placed. Enter in either text box does the same work as the matching button.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.radioDatabasePatents = new System.Windows.Forms.RadioButton();
			this.radioDatabasePatentApplications = new System.Windows.Forms.RadioButton();
			this.label2 = new System.Windows.Forms.Label();
			this.txtFetchBySerial = new System.Windows.Forms.TextBox();
			this.btnFetchBySerial = new System.Windows.Forms.Button();
			this.btnFetchBySerialAsynchronous = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.txtQueryString = new System.Windows.Forms.TextBox();
			this.btnQueryAsynchronously = new System.Windows.Forms.Button();
			this.btnFetchDatabaseFreshness = new System.Windows.Forms.Button();
			this.txtDatabaseFreshness = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.TabIndex = 0;
			this.label1.Text = "USPTO database:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// radioDatabasePatents
			// 
			this.radioDatabasePatents.Checked = true;
			this.radioDatabasePatents.Location = new System.Drawing.Point(120, 8);
			this.radioDatabasePatents.Name = "radioDatabasePatents";
			this.radioDatabasePatents.Size = new System.Drawing.Size(72, 24);
			this.radioDatabasePatents.TabIndex = 0;
			this.radioDatabasePatents.TabStop = true;
			this.radioDatabasePatents.Text = "Patents";
			// 
			// radioDatabasePatentApplications
			// 
			this.radioDatabasePatentApplications.Location = new System.Drawing.Point(192, 8);
			this.radioDatabasePatentApplications.Name = "radioDatabasePatentApplications";
			this.radioDatabasePatentApplications.Size = new System.Drawing.Size(120, 24);
			this.radioDatabasePatentApplications.TabIndex = 1;
			this.radioDatabasePatentApplications.Text = "Patent Applications";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 80);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(144, 23);
			this.label2.TabIndex = 3;
			this.label2.Text = "Fetch by serial:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// txtFetchBySerial
			// 
			this.txtFetchBySerial.Location = new System.Drawing.Point(160, 80);
			this.txtFetchBySerial.Name = "txtFetchBySerial";
			this.txtFetchBySerial.Size = new System.Drawing.Size(144, 20);
			this.txtFetchBySerial.TabIndex = 2;
			this.txtFetchBySerial.Text = "";
			this.txtFetchBySerial.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtFetchBySerial_KeyDown);
			// 
			// btnFetchBySerial
			// 
			this.btnFetchBySerial.Location = new System.Drawing.Point(8, 104);
			this.btnFetchBySerial.Name = "btnFetchBySerial";
			this.btnFetchBySerial.Size = new System.Drawing.Size(144, 23);
			this.btnFetchBySerial.TabIndex = 3;
			this.btnFetchBySerial.Text = "Fetch Synchronously";
			this.btnFetchBySerial.Click += new System.EventHandler(this.btnFetchBySerial_Click);
			// 
			// btnFetchBySerialAsynchronous
			// 
			this.btnFetchBySerialAsynchronous.Location = new System.Drawing.Point(160, 104);
			this.btnFetchBySerialAsynchronous.Name = "btnFetchBySerialAsynchronous";
			this.btnFetchBySerialAsynchronous.Size = new System.Drawing.Size(144, 23);
			this.btnFetchBySerialAsynchronous.TabIndex = 4;
			this.btnFetchBySerialAsynchronous.Text = "Fetch Asynchronously";
			this.btnFetchBySerialAsynchronous.Click += new System.EventHandler(this.btnFetchBySerialAsynchronous_Click);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 144);
			this.label3.Name = "label3";
			this.label3.TabIndex = 7;
			this.label3.Text = "Query database:";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// txtQueryString
			// 
			this.txtQueryString.Location = new System.Drawing.Point(120, 144);
			this.txtQueryString.Name = "txtQueryString";
			this.txtQueryString.Size = new System.Drawing.Size(184, 20);
			this.txtQueryString.TabIndex = 5;
			this.txtQueryString.Text = "";
			this.txtQueryString.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtQueryString_KeyDown);
			// 
			// btnQueryAsynchronously
			// 
			this.btnQueryAsynchronously.Location = new System.Drawing.Point(160, 168);
			this.btnQueryAsynchronously.Name = "btnQueryAsynchronously";
			this.btnQueryAsynchronously.Size = new System.Drawing.Size(144, 23);
			this.btnQueryAsynchronously.TabIndex = 6;
			this.btnQueryAsynchronously.Text = "Query Asynchronously";
			this.btnQueryAsynchronously.Click += new System.EventHandler(this.btnQueryAsynchronously_Click);
			// 
			// btnFetchDatabaseFreshness
			// 
			this.btnFetchDatabaseFreshness.Location = new System.Drawing.Point(8, 40);
			this.btnFetchDatabaseFreshness.Name = "btnFetchDatabaseFreshness";
			this.btnFetchDatabaseFreshness.Size = new System.Drawing.Size(144, 23);
			this.btnFetchDatabaseFreshness.TabIndex = 8;
			this.btnFetchDatabaseFreshness.Text = "Fetch database freshness";
			this.btnFetchDatabaseFreshness.Click += new System.EventHandler(this.btnFetchDatabaseFreshness_Click);
			// 
			// txtDatabaseFreshness
			// 
			this.txtDatabaseFreshness.Location = new System.Drawing.Point(160, 40);
			this.txtDatabaseFreshness.Name = "txtDatabaseFreshness";
			this.txtDatabaseFreshness.ReadOnly = true;
			this.txtDatabaseFreshness.Size = new System.Drawing.Size(144, 20);
			this.txtDatabaseFreshness.TabIndex = 9;
			this.txtDatabaseFreshness.Text = "";
			// 
			// USPTOProxyDemoApplication
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(312, 203);
			this.Controls.Add(this.txtDatabaseFreshness);
			this.Controls.Add(this.btnFetchDatabaseFreshness);
			this.Controls.Add(this.btnQueryAsynchronously);
			this.Controls.Add(this.txtQueryString);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.btnFetchBySerialAsynchronous);
			this.Controls.Add(this.btnFetchBySerial);
			this.Controls.Add(this.txtFetchBySerial);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.radioDatabasePatentApplications);
			this.Controls.Add(this.radioDatabasePatents);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "USPTOProxyDemoApplication";
			this.Text = "USPTO Proxy Demo Application";
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components is never assigned in InitializeComponent, so the null check stops a
			// dispose call on a missing container.
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// Runs the message loop with this form as the main window and returns when it closes;
			// Windows Forms needs the STAThread attribute on Main.
			Application.Run( new USPTOProxyDemoApplication() );
		}

		private void btnFetchDatabaseFreshness_Click(object sender, System.EventArgs e)
		{
			// If neither radio button is checked, the text box keeps its old value.
			if (radioDatabasePatents.Checked)
				txtDatabaseFreshness.Text = USPTOProxy.GetPatentDatabaseFreshness();
			else if (radioDatabasePatentApplications.Checked)
				txtDatabaseFreshness.Text = USPTOProxy.GetPatentApplicationDatabaseFreshness();
		}

		/// <summary>
		/// Blocks the form until the proxy returns. A null result opens no window and shows no
		/// message.
		/// </summary>
		private void btnFetchBySerial_Click(object sender, System.EventArgs e)
		{
			if (radioDatabasePatents.Checked)
			{
				Patent		FetchedPatent = USPTOProxy.GetPatent(txtFetchBySerial.Text);
				
				// Show is modeless, so each fetch opens another window next to the form.
				if (FetchedPatent != null)
					new ShowPatent(FetchedPatent).Show();
			}
			else if (radioDatabasePatentApplications.Checked)
			{
				PatentApplication		FetchedPatentApplication = USPTOProxy.GetPatentApplication(txtFetchBySerial.Text);

				if (FetchedPatentApplication != null)
					new ShowPatentApplication(FetchedPatentApplication).Show();
			}				
		}

		private void txtFetchBySerial_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Other keys are ignored; Enter repeats the synchronous fetch of the click handler.
			if (e.KeyCode == Keys.Enter)
			{
				if (radioDatabasePatents.Checked)
				{
					Patent		FetchedPatent = USPTOProxy.GetPatent(txtFetchBySerial.Text);
					
					if (FetchedPatent != null)
						new ShowPatent(FetchedPatent).Show();
				}
				else if (radioDatabasePatentApplications.Checked)
				{
					PatentApplication		FetchedPatentApplication = USPTOProxy.GetPatentApplication(txtFetchBySerial.Text);

					if (FetchedPatentApplication != null)
						new ShowPatentApplication(FetchedPatentApplication).Show();
				}		
			}
		}

		/// <summary>
		/// Returns as soon as the proxy has the request. The result arrives later through the
		/// delegate passed here, which is given the serial and the record.
		/// </summary>
		private void btnFetchBySerialAsynchronous_Click(object sender, System.EventArgs e)
		{
			if (radioDatabasePatents.Checked)
				USPTOProxy.GetPatent_Start(txtFetchBySerial.Text, new GetPatentCompleteDelegate(this.FetchPatentAsynchronouslyComplete));
			else if (radioDatabasePatentApplications.Checked)
				USPTOProxy.GetPatentApplication_Start(txtFetchBySerial.Text, new GetPatentApplicationCompleteDelegate(this.FetchPatentApplicationAsynchronouslyComplete));
		}

		/// <summary>
		/// Runs when the background fetch begins by GetPatent_Start finishes; strSerial is the
		/// serial that was requested. ShowDialog keeps this call from returning until the record
		/// window is closed. As with the waiting fetch, a null result opens no window.
		/// </summary>
		public void FetchPatentAsynchronouslyComplete( string			strSerial,
													   Patent			patent)
		{
			if (patent != null)
				new ShowPatent(patent).ShowDialog();
		}

		/// <summary>
		/// Counterpart of the patent completion method: a null application opens nothing, and
		/// ShowDialog keeps this call from returning until its window closes.
		/// </summary>
		public void FetchPatentApplicationAsynchronouslyComplete( string				strSerial,
													              PatentApplication		patentApplication)
		{
			if (patentApplication != null)
				new ShowPatentApplication(patentApplication).ShowDialog();
		}

		/// <summary>
		/// No proxy call is made here. The query text goes to a new modeless results window, one
		/// per click.
		/// </summary>
		private void btnQueryAsynchronously_Click(object sender, System.EventArgs e)
		{
			if (radioDatabasePatents.Checked)
				new ShowPatentQueryResults(txtQueryString.Text).Show();
			else if (radioDatabasePatentApplications.Checked)
				new ShowPatentApplicationQueryResults(txtQueryString.Text).Show();
		}

		private void txtQueryString_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
			{
				if (radioDatabasePatents.Checked)
					new ShowPatentQueryResults(txtQueryString.Text).Show();
				else if (radioDatabasePatentApplications.Checked)
					new ShowPatentApplicationQueryResults(txtQueryString.Text).Show();
			}
		}
	}
}
