// A stand-in for the USPTO's two full-text search sites, patft.uspto.gov (patents) and
// appft1.uspto.gov (published patent applications), which these machines cannot reach. It is an
// HTTP proxy on this machine: with http_proxy=http://127.0.0.1:PORT the library's requests come here
// with the site's host in their URL, and every page is rendered from UsptoSiteData.xml, holding just
// what the library's patterns read.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace UsptoSite
{
	/// <summary>
	/// The stand-in itself: UsptoSite.exe [port] [pageSize], by default 8080 and 50 hits a result page.
	/// </summary>
	public class UsptoSite
	{
		private static XElement xData;
		private static int iPageSize;

		public static void Main(string[] args)
		{
			int iPort = (args.Length > 0) ? Int32.Parse(args[0]) : 8080;
			Start(iPort, (args.Length > 1) ? Int32.Parse(args[1]) : 50);
			Console.WriteLine("USPTO stand-in answering on 127.0.0.1:" + iPort);
			Thread.Sleep(Timeout.Infinite);
		}

		/// <summary>
		/// Starts answering on the port, on threads of its own, and returns.
		/// </summary>
		public static void Start(int iPort, int iPageSize)
		{
			xData = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UsptoSiteData.xml"));
			UsptoSite.iPageSize = iPageSize;
			HttpListener listener = new HttpListener();
			// A proxied request names the site's host, not this one's, so the prefix takes any host.
			listener.Prefixes.Add("http://*:" + iPort + "/");
			listener.Start();
			Thread listenThread = new Thread(delegate() { while (true) ThreadPool.QueueUserWorkItem(Answer, listener.GetContext()); });
			listenThread.IsBackground = true;
			listenThread.Start();
		}

		private static void Answer(object oContext)
		{
			HttpListenerContext context = (HttpListenerContext)oContext;
			bool bPatents = !context.Request.Url.Host.StartsWith("appft");
			NameValueCollection query = context.Request.QueryString;
			// Keys are compared ignoring case, so this is s1 of a fetch or S1 of the issued check.
			string strS1 = query["s1"] ?? "";
			Match matchIssued = new Regex(@"\((.*?)\.APN\. AND (.*?)\.INZZ\.\)").Match(strS1);
			XElement xRecord = null;
			string strPage;

			if (context.Request.Url.AbsolutePath.Contains("search-adv"))
				strPage = Freshness(bPatents);
			else if (query["Query"] != null)
				strPage = Results(bPatents, query["Query"], Int32.Parse(query["p"] ?? "1"));
			else
			{
				if (matchIssued.Success)
					xRecord = xData.Elements("Patent").FirstOrDefault(x => Field(x, "ApplicationNumber") == matchIssued.Groups[1].Value && x.Elements("Inventor").Any(xInventor => Field(xInventor, "Name").StartsWith(matchIssued.Groups[2].Value + ",")));
				else
					xRecord = xData.Elements(bPatents ? "Patent" : "Application").FirstOrDefault(x => Field(x, "Number") == strS1.Replace(".WKU.", ""));
				if (xRecord == null)
					strPage = "<HTML><HEAD><TITLE>Single Document</TITLE></HEAD><BODY>No documents have matched your query.</BODY></HTML>";
				else
					strPage = bPatents ? PatentPage(xRecord) : ApplicationPage(xRecord);
			}

			byte[] arrayBytes = Encoding.ASCII.GetBytes(strPage);
			context.Response.ContentType = "text/html";
			context.Response.ContentLength64 = arrayBytes.Length;
			context.Response.OutputStream.Write(arrayBytes, 0, arrayBytes.Length);
			context.Response.Close();
		}

		/// <summary>
		/// The search page, which tells the newest issue date (patents) or publication date
		/// (applications) in the data.
		/// </summary>
		private static string Freshness(bool bPatents)
		{
			DateTime dateNewest = xData.Elements(bPatents ? "Patent" : "Application").Max(x => DateTime.Parse(Field(x, bPatents ? "IssueDate" : "PublicationDate"), CultureInfo.InvariantCulture));
			if (bPatents)
				return "<HTML><BODY><I>Data current through " + dateNewest.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) + " </I></BODY></HTML>";
			return "<HTML><BODY><I>Data current through <Status_Date>" + Date(dateNewest) + ".</I></BODY></HTML>";
		}

		/// <summary>
		/// One page of the records whose title or abstract holds every word of the query, two links
		/// a hit, and a NEXT_LIST link while hits remain.
		/// </summary>
		private static string Results(bool bPatents, string strQuery, int iPage)
		{
			// Hits are found word by word in title and abstract only, with every word required and
			// case ignored; the real search sites' query syntax, with field codes and operators
			// such as AND and OR, is not parsed, so such terms are looked for as plain words.
			string[] arrayWords = Regex.Split(strQuery, @"\W+").Where(strWord => strWord.Length > 0).ToArray();
			XElement[] arrayHits = xData.Elements(bPatents ? "Patent" : "Application").Where(x => arrayWords.All(strWord => Regex.IsMatch(x.Element("Title").Value + " " + x.Element("Abstract").Value, @"\b" + Regex.Escape(strWord) + @"\b", RegexOptions.IgnoreCase))).ToArray();
			int iFirst = (iPage - 1) * iPageSize;
			int iLast = Math.Min(iFirst + iPageSize, arrayHits.Length);
			string strDatabase = bPatents ? "PTXT" : "PG01";

			StringBuilder sbPage = new StringBuilder("<HTML><HEAD><TITLE>Search Results</TITLE></HEAD><BODY>\n");
			if (arrayHits.Length == 0)
				sbPage.Append("No documents have matched your query.\n");
			else
				sbPage.Append("<BR><I>Hits <strong>" + (iFirst + 1) + "</strong> through <strong>" + iLast + "\n</strong> out of <strong>" + arrayHits.Length + "</strong></I>\n<TABLE>\n");
			for (int i = iFirst; i < iLast; i++)
			{
				string strNumber = Field(arrayHits[i], "Number");
				string strLink = "/netacgi/nph-Parser?Sect1=PTO1&Sect2=HITOFF&r=" + (i + 1) + "&f=G&l=50&d=" + strDatabase + "&s1=" + strNumber + (bPatents ? ".WKU." : "");
				sbPage.Append("<TR><TD valign=top>" + (i + 1) + "</TD>\n<TD valign=top><A  HREF=" + strLink + ">" + (bPatents ? Int32.Parse(strNumber).ToString("N0", CultureInfo.InvariantCulture) : strNumber) + "</A></TD>\n");
				sbPage.Append("<TD valign=top><A  HREF=" + strLink + ">" + arrayHits[i].Element("Title").Value + "</A></TD></TR>\n");
			}
			sbPage.Append("</TABLE>\n");
			if (iLast < arrayHits.Length)
				sbPage.Append("<A HREF=/netacgi/nph-Parser?Sect1=PTO2&Sect2=HITOFF&r=0&f=S&l=50&d=" + strDatabase + "&p=" + (iPage + 1) + "&Query=" + Uri.EscapeDataString(strQuery) + "><IMG ALT=\"[NEXT_LIST]\"></A>\n");
			return sbPage.Append("</BODY></HTML>").ToString();
		}

		private static string PatentPage(XElement xPatent)
		{
			StringBuilder sbPage = new StringBuilder("<HTML><HEAD><TITLE>United States Patent: " + Field(xPatent, "Number") + "</TITLE></HEAD><BODY>\n");
			sbPage.Append("<TABLE><TR><TD ALIGN=\"LEFT\" WIDTH=\"50%\"><B>United States Patent</B></TD><TD ALIGN=\"RIGHT\" WIDTH=\"50%\"> <B>" + Date(xPatent, "IssueDate") + "</B></TD></TR></TABLE>\n");
			sbPage.Append("<font size=\"+1\"> " + xPatent.Element("Title").Value + "</font>\n");
			sbPage.Append("<CENTER><B>Abstract</B></CENTER>\n<P>" + xPatent.Element("Abstract").Value + "</P>\n<TABLE>\n");
			sbPage.Append("<TR><TD>Inventors:</TD><TD ALIGN=\"LEFT\">" + String.Join(", ", xPatent.Elements("Inventor").Select(x => "<B>" + Field(x, "Name").Replace(",", ";") + "</B> (" + Field(x, "Location") + ")")) + "</TD></TR>\n");
			if (xPatent.Elements("Assignee").Any())
				sbPage.Append("<TR><TD>Assignee:</TD><TD ALIGN=\"LEFT\">" + String.Join(", ", xPatent.Elements("Assignee").Select(x => "<B>" + Field(x, "Name") + "</B> (" + Field(x, "Location") + ")")) + "  </TD></TR>\n");
			sbPage.Append("<TR><TD>Appl. No.:</TD><TD><B> " + Field(xPatent, "ApplicationNumber") + "</B></TD></TR>\n");
			sbPage.Append("<TR><TD>Filed:</TD><TD><B>" + Date(xPatent, "FileDate") + "</B></TD></TR>\n</TABLE>\n<TABLE>\n");
			sbPage.Append("<TR><TD>Current U.S. Class:</TD><TD ALIGN=\"RIGHT\" WIDTH=\"80%\"><B>" + Field(xPatent, "USClass") + "</B>  </TD></TR>\n");
			sbPage.Append("<TR><TD>Intern'l Class:</TD><TD ALIGN=\"RIGHT\" WIDTH=\"60%\">" + Field(xPatent, "InternationalClass") + "</TD></TR>\n");
			sbPage.Append("<TR><TD>Field of Search:</TD><TD ALIGN=\"RIGHT\" WIDTH=\"60%\">" + Field(xPatent, "FieldOfSearch") + "</TD></TR>\n</TABLE>\n");
			sbPage.Append("<CENTER><B>References Cited</B></CENTER>\n<TABLE>\n");
			foreach (XElement xReference in xPatent.Elements("USReference"))
				sbPage.Append("<TR><TD><A HREF=\"/netacgi/nph-Parser?Sect2=PTO1&Sect2=HITOFF&d=PALL&Query=PN%2F" + xReference.Value + "\">" + xReference.Value + "</A></TD></TR>\n");
			if (xPatent.Elements("ForeignReference").Any())
				sbPage.Append("<TR><TD><CENTER><B>Foreign Patent Documents</B></CENTER></TD></TR>\n");
			foreach (XElement xReference in xPatent.Elements("ForeignReference"))
				sbPage.Append("<TR><TD WIDTH=\"25%\">" + Field(xReference, "Number") + "</TD><TD ALIGN=\"LEFT\">" + Field(xReference, "Country") + "</TD></TR>\n");
			sbPage.Append("</TABLE>\n");
			if (xPatent.Elements("OtherReference").Any())
				sbPage.Append("<CENTER><B>Other References</B></CENTER>\n<TABLE><TR><TD ALIGN=LEFT><br>" + String.Join("<br>", xPatent.Elements("OtherReference").Select(x => x.Value)) + "</TD></TR></TABLE>\n");
			sbPage.Append("<I>Primary Examiner:</I> " + Field(xPatent, "PrimaryExaminer") + "<BR>\n<I>Attorney, Agent or Firm:</I> " + Field(xPatent, "LawFirm") + "<BR>\n");
			return sbPage.Append(Texts(xPatent, " Description")).ToString();
		}

		private static string ApplicationPage(XElement xApplication)
		{
			StringBuilder sbPage = new StringBuilder("<HTML><HEAD><TITLE>United States Patent Application " + Field(xApplication, "Number") + "</TITLE></HEAD><BODY>\n");
			sbPage.Append("<TABLE><TR><TD ALIGN=\"LEFT\" WIDTH=\"50%\"><B>United States Patent Application</B></TD><TD ALIGN=\"RIGHT\" WIDTH=\"50%\"><B><B><I>" + Field(xApplication, "Number") + "</I></B></TD></TR></TABLE>\n");
			sbPage.Append("<font size=\"+1\"> " + xApplication.Element("Title").Value + "</font>\n");
			sbPage.Append("<CENTER><B>Abstract</B></CENTER>\n<P>" + xApplication.Element("Abstract").Value + "</P>\n<TABLE>\n");
			sbPage.Append("<TR><TD>Inventors:</TD><TD ALIGN=\"LEFT\">" + String.Join("; ", xApplication.Elements("Inventor").Select(x => "<B>" + Field(x, "Name") + "</B>; <I>(" + Field(x, "Location") + ")</I>")) + "</TD></TR>\n");
			sbPage.Append("<TR><TD>Serial No.:</TD><TD><B> " + Field(xApplication, "SerialNumber") + "</B></TD></TR>\n");
			sbPage.Append("<TR><TD>Filed:</TD><TD><B>" + Date(xApplication, "FileDate") + "</B></TD></TR>\n");
			sbPage.Append("<TR><TD>U.S. Current Class:</TD><TD><B>" + Field(xApplication, "USClass") + "</B></TD></TR>\n");
			sbPage.Append("<TR><TD>Intern'l Class:</TD><TD>" + Field(xApplication, "InternationalClass") + "</TD></TR>\n</TABLE>\n");
			sbPage.Append("<CENTER><B>Correspondence Name and Address:</B></CENTER>\n<PRE>" + Field(xApplication, "LawFirm") + "</PRE>\n");
			return sbPage.Append(Texts(xApplication, "Description")).ToString();
		}

		/// <summary>
		/// The numbered claims and the description, each between two rules under its heading.
		/// </summary>
		private static string Texts(XElement xRecord, string strDescriptionHeading)
		{
			string strClaims = "";
			int iClaim = 0;
			foreach (XElement xClaim in xRecord.Elements("Claim"))
				strClaims += "<BR><BR>" + (++iClaim) + ". " + xClaim.Value;
			return "<CENTER><B><I>Claims</B></I></CENTER>\n<HR>" + strClaims + "\n<HR>\n<CENTER><B><I>" + strDescriptionHeading + "</B></I></CENTER>\n<HR>" + xRecord.Element("Description").Value + "\n<HR>\n</BODY></HTML>";
		}

		private static string Field(XElement x, string strName)
		{
			return (string)x.Attribute(strName) ?? "";
		}

		private static string Date(XElement x, string strName)
		{
			return Date(DateTime.Parse(Field(x, strName), CultureInfo.InvariantCulture));
		}

		private static string Date(DateTime date)
		{
			return date.ToString("MMMM d, yyyy", CultureInfo.InvariantCulture);
		}
	}
}
