using System;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using USPTOProxy_Namespace;

namespace USPTO_Proxy_Demo_Application
{
	/// <summary>
	/// The window that ShowPatent and ShowPatentApplication share: one read-only text box that
	/// holds every field of a record.
	/// </summary>
	public class ShowRecord : System.Windows.Forms.Form
	{
		protected System.Windows.Forms.TextBox txtRecord;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ShowRecord()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		#region Windows Form Designer generated code


		private void InitializeComponent()
		{
			this.txtRecord = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// txtRecord
			// 
			this.txtRecord.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txtRecord.Multiline = true;
			this.txtRecord.Name = "txtRecord";
			this.txtRecord.ReadOnly = true;
			this.txtRecord.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtRecord.TabIndex = 0;
			this.txtRecord.Text = "";
			// 
			// ShowRecord
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(600, 480);
			this.Controls.Add(this.txtRecord);
			this.Name = "ShowRecord";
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
		/// Shows the fields given as pairs of a label and a value, a line a field; a list gives its
		/// label and then one item a line, an inventor or assignee with its location.
		/// </summary>
		protected void ShowFields(params object[] arrayFields)
		{
			StringBuilder sbRecord = new StringBuilder();
			for (int i = 0; i < arrayFields.Length; i += 2)
			{
				if (arrayFields[i + 1] is ArrayList)
				{
					sbRecord.Append(arrayFields[i] + ":\r\n");
					foreach (object item in (ArrayList)arrayFields[i + 1])
					{
						if (item is Inventor)
							sbRecord.Append("\t" + ((Inventor)item).strName + " (" + ((Inventor)item).strLocation + ")\r\n");
						else if (item is Assignee)
							sbRecord.Append("\t" + ((Assignee)item).strName + " (" + ((Assignee)item).strLocation + ")\r\n");
						else
							sbRecord.Append("\t" + item + "\r\n");
					}
				}
				else
				{
					sbRecord.Append(arrayFields[i] + ": " + arrayFields[i + 1] + "\r\n");
				}
			}
			txtRecord.Text = sbRecord.ToString();
		}
	}
}
