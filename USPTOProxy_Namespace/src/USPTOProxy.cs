/*
 * Fetches single patent and patent-application pages from the USPTO full-text search site and
 * scrapes them with regular expressions into Patent and PatentApplication objects, whose lists
 * hold Inventor, Assignee and string entries. GetPatent and GetPatentApplication each download one
 * page, strip its line breaks and fill fields from pattern matches. Each retries the whole request
 * up to 10 times before returning null, and GetPatentApplication then makes one more search to set
 * bIssued. GetPatentAsync and GetPatentApplicationAsync, created through the _Start methods, run
 * that fetch on a background thread started in their constructor; they keep the result and a
 * status that Go and Abort change under a lock on the instance, and they raise a completion event.
 * The two freshness methods make a single request each and return the site's "Data current
 * through" text, or an empty string on failure.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Cache;

namespace USPTOProxy_Namespace
{
	/// <summary>
	/// A class that holds basic information about a patent
	/// </summary>
	public class Patent
	{
		public string strPatentNumber;
		public string strIssueDate;
		public string strTitle;
		public string strAbstract;
		public string strApplicationNumber;
		public string strFileDate;
		public string strSearchField;
		public string strPrimaryExaminer;
		public string strLawFirm;
		public string strClaims;
		public string strDescription;
		/// <summary>
		/// Count of distinct figure numbers, so FIG. 2A and FIG. 2B count once; 0 when no figure
		/// reference matches.
		/// </summary>
		public int iNumberOfFigures;
		/// <summary>
		/// Count of claim starts found in the raw claims HTML; 0 when the claims block is empty.
		/// </summary>
		public int iNumberOfClaims;
		/// <summary>
		/// Holds Inventor objects, and arrayAssignees holds Assignee objects; the class and
		/// reference lists below hold strings.
		/// </summary>
		public ArrayList arrayInventors = new ArrayList();
		public ArrayList arrayAssignees = new ArrayList();
		public ArrayList arrayUSClasses = new ArrayList();
		public ArrayList arrayInternationalClasses = new ArrayList();
		/// <summary>
		/// Digit runs taken from the links in the references table, in page order; a number linked
		/// twice appears twice.
		/// </summary>
		public ArrayList arrayUSPatentReferences = new ArrayList();
		/// <summary>
		/// Each entry is the left-aligned cell text, a space, then the 25%-wide cell text from one
		/// foreign document row.
		/// </summary>
		public ArrayList arrayForeignPatentReferences = new ArrayList();
		public ArrayList arrayOtherReferences = new ArrayList();
		public Patent()
		{}
	}

	/// <summary>
	/// A class that holds basic information about a patent application
	/// </summary>
	public class PatentApplication
	{
		public string strPatentApplicationNumber;
		public string strTitle;
		public string strAbstract;
		public string strFileDate;
		public string strLawFirm;
		public string strClaims;
		public string strDescription;
		public string strPublicationNumber;
		public int iNumberOfFigures;
		public int iNumberOfClaims;
		/// <summary>
		/// Set true only when the follow-up search finds an issued patent page; it stays false when
		/// that search is skipped or fails.
		/// </summary>
		public bool bIssued;
		/// <summary>
		/// Holds Inventor objects filled from the application page's inventor block.
		/// </summary>
		public ArrayList Inventors = new ArrayList();
		/// <summary>
		/// GetPatentApplication adds at most one entry to each of these two class lists.
		/// </summary>
		public ArrayList arrayUSClasses = new ArrayList();
		public ArrayList arrayInternationalClasses = new ArrayList();
		public PatentApplication()
		{}
	}

	/// <summary>
	/// A class to encapsulate information about an inventor
	/// </summary>
	public class Inventor
	{
		public string strName;
		public string strLocation;
		public Inventor(string strName, string strLocation)
		{
			this.strName = strName;
			this.strLocation = strLocation;
		}
	}

	/// <summary>
	/// A class to encapsulate information about an assignee
	/// </summary>
	public class Assignee
	{
		public string strName;
		public string strLocation;
		public Assignee(string strName, string strLocation)
		{
			this.strName = strName;
			this.strLocation = strLocation;
		}
	}

	/// <summary>
	/// A class to encapsulate information about a reference in a patent query result
	/// </summary>
	public class QueryReference
	{
		public string strSerial;
		public string strTitle;
		public QueryReference(string strSerial, string strTitle)
		{
			this.strSerial = strSerial;
			this.strTitle = strTitle;
		}
	}

	/// <summary>
	/// The external interface to the USPTO proxy class.
	/// </summary>
	public class USPTOProxy
	{

		/// <summary>
		/// Retrieve object containing information about a patent 
		/// </summary>
		/// <param name="strSerial">The patent serial number</param>
		/// <returns>Returns a Patent object</returns>
		public static Patent GetPatent(string strSerial)
		{
			// strSerial is inserted three times into the query string exactly as given, and the
			// same URL is requested on every retry.
			string strSearchURL = "http://patft.uspto.gov/netacgi/nph-Parser?Sect1=PTO1&Sect2=HITOFF&d=PALL&p=1&u=/netahtml/srchnum.htm&r=1&f=G&l=50&s1=" + strSerial + ".WKU.&OS=PN/" + strSerial + "&RS=PN/" + strSerial;

			Patent patent = null;

			// strSearchURL is cleared only after a whole page has been parsed, so any exception in
			// the request or the parsing sends the loop round to request the same URL again; after
			// 10 failed tries in a row the method gives up and returns null.
			int iRetries = 0;
			while (strSearchURL.Length > 0)
			{
				// WebRequest.Create sits outside the try, so a URI it rejects throws out of
				// GetPatent instead of counting as a retry.
				WebRequest wrSearch = WebRequest.Create(strSearchURL);
				// Timeout is in milliseconds: 60000 gives each request up to 60 seconds.
				wrSearch.Timeout = 60000;
				try
				{
					WebResponse wrespSearch = wrSearch.GetResponse();

					Stream stream = wrespSearch.GetResponseStream();
					// Read as ASCII, so any byte above 127 decodes as '?' in every field extracted
					// below.
					StreamReader reader = new StreamReader(stream, System.Text.Encoding.ASCII);
					// Removing CR and LF turns the page into one line, so the patterns below can
					// span what were line breaks and the extracted text holds no original
					// newlines.
					string strResponse = reader.ReadToEnd().Replace("\r", "").Replace("\n", "");
					wrespSearch.Close();

					// A fresh Patent on each try means a failed parse never leaves fields from an
					// earlier try.
					patent = new Patent();

					// Get basic information
					patent.strPatentNumber = new Regex(@"<TITLE>United States Patent: (.*?)</TITLE>", RegexOptions.IgnoreCase|RegexOptions.Singleline).Match(strResponse).Groups[1].Value.Trim();
					// Each field is group 1 of the first match; a missing match gives an empty
					// string rather than null, so the string calls that follow never see null.
					patent.strIssueDate = new Regex(@"</TD><TD ALIGN=""RIGHT"" WIDTH=""50%""> <B>(.*?)<", RegexOptions.IgnoreCase|RegexOptions.Singleline).Match(strResponse).Groups[1].Value.Trim();
					patent.strTitle = new Regex(@"font size=.*?> (.*?)</font", RegexOptions.IgnoreCase|RegexOptions.Singleline).Match(strResponse).Groups[1].Value.Trim();
					// Replacing double spaces repeatedly collapses any run: four spaces become
					// two, then one, and the loop stops when none remain.
					while (patent.strTitle.IndexOf("  ") != -1)
					{
						patent.strTitle = patent.strTitle.Replace("  ", " ");
					}

					// Get inventors
					string strInventors = new Regex(@"Inventors:.*?<TD.*?>(.*?)</TD>", RegexOptions.IgnoreCase|RegexOptions.Singleline).Match(strResponse).Groups[1].Value.Trim();
					// Each "<B>name</B> (location)" pair becomes one Inventor with ';' in the name
					// turned into ','; for example "<B>Last; First</B> (City, ST)" gives name
					// "Last, First" and location "City, ST".
					if (strInventors.Length > 0)
					{
						MatchCollection mColl = new Regex(@"<B>(.*?)</B> \((.*?)\)", RegexOptions.IgnoreCase|RegexOptions.Singleline).Matches(strInventors);
						foreach (Match match in mColl)
						{
							patent.arrayInventors.Add(new Inventor(match.Groups[1].Value.Replace(";", ",").Trim(), match.Groups[2].Value.Trim()));
						}
					}

					// Get assignees
					string strAssignees = new Regex(@"Assignee.*?(<B>.*?)  </TD>", RegexOptions.IgnoreCase|RegexOptions.Singleline).Match(strResponse).Groups[1].Value.Trim();
					if (strAssignees.Length > 0)
					{
						MatchCollection mColl = new Regex(@"<B>(.*?)</B> \((.*?)\)", RegexOptions.IgnoreCase|RegexOptions.Singleline).Matches(strAssignees);
						foreach (Match match in mColl)
						{
							patent.arrayAssignees.Add(new Assignee(match.Groups[1].Value.Replace(";", ",").Trim(), match.Groups[2].Value.Trim()));
						}
					}

					// Get application number & file date
					patent.strApplicationNumber = new Regex(@"Appl. No.:.*?<B> (.*?)</B>", RegexOptions.IgnoreCase|RegexOptions.Singleline).Match(strResponse).Groups[1].Value.Trim();
					patent.strFileDate = new Regex(@"Filed:.*?<B>(.*?)</B>", RegexOptions.IgnoreCase|RegexOptions.Singleline).Match(strResponse).Groups[1].Value.Trim();

					// Get US Classifications ; if not provided, check International Classifications
					string strUSClasses = new Regex(@"Current U.S. Class:.*?(<B>.*?)  </TD>", RegexOptions.IgnoreCase|RegexOptions.Singleline).Match(strResponse).Groups[1].Value.Replace("<B>", "").Replace("</B>", "").Trim();
					if (strUSClasses.Length > 0)
					{
						// With Singleline, ".*" runs to the end of the string, so this yields at
						// most one entry: everything from the first digit or '/'. For "514/1 ;
						// 424/9" the list gets the single string "514/1 ; 424/9".
						MatchCollection mColl = new Regex(@"([0-9/].*)", RegexOptions.IgnoreCase|RegexOptions.Singleline).Matches(strUSClasses);
						foreach (Match match in mColl)
						{
							patent.arrayUSClasses.Add(match.Groups[1].Value.Trim());
						}
					}
					// "Intern.l" lets any one character sit between "Intern" and "l"; the value is
					// the text of the first 60%-wide cell after the heading, up to the next tag.
					string strIntClasses = new Regex(@"Intern.l Class:.*?60%"">(.*?)<", RegexOptions.IgnoreCase|RegexOptions.Singleline).Match(strResponse).Groups[1].Value.Trim();
					if (strIntClasses.Length > 0)
					{
						MatchCollection mColl = new Regex(@"([0-9/].*)", RegexOptions.IgnoreCase|RegexOptions.Singleline).Matches(strIntClasses);
						foreach (Match match in mColl)
						{
							patent.arrayInternationalClasses.Add(match.Groups[1].Value.Trim());
						}
					}

					// Get more basic information
					patent.strSearchField = new Regex(@"Field of Search:.*?60%"">(.*?)<", RegexOptions.IgnoreCase|RegexOptions.Singleline).Match(strResponse).Groups[1].Value.Trim();
					// Each of these takes text only up to the next '<', so any markup inside the
					// value cuts it short.
					patent.strPrimaryExaminer = new Regex(@"Primary Examiner:</I>(.*?)<", RegexOptions.IgnoreCase|RegexOptions.Singleline).Match(strResponse).Groups[1].Value.Replace(";", ",").Trim();
					patent.strLawFirm = new Regex(@"Attorney, Agent or Firm:</I>(.*?)<", RegexOptions.IgnoreCase|RegexOptions.Singleline).Match(strResponse).Groups[1].Value.Trim();
					while (patent.strLawFirm.IndexOf("  ") != -1)
					{
						patent.strLawFirm = patent.strLawFirm.Replace("  ", " ");
					}

					// Get references
					string strReferencesCited = new Regex(@"References Cited.*?<TABLE(.*?)</TABLE>", RegexOptions.IgnoreCase|RegexOptions.Singleline).Match(strResponse).Groups[1].Value.Replace("\r", "").Replace("\n", "");
					if (strReferencesCited.Length > 0)
					{						
						MatchCollection mColl = new Regex(@"PN%2F([0-9]*)", RegexOptions.IgnoreCase|RegexOptions.Singleline).Matches(strReferencesCited);
						foreach (Match match in mColl)
						{
							patent.arrayUSPatentReferences.Add(match.Groups[1].Value.Trim());
						}
						if (strReferencesCited.IndexOf("Foreign Patent Documents") != -1)
						{
							// Foreign rows are read only from the first "Foreign Patent Documents"
							// onward, so rows before that heading are not taken as foreign ones.
							string strForeignPatentDocs = strReferencesCited.Substring(strReferencesCited.IndexOf("Foreign Patent Documents"));
							mColl = new Regex(@"<TD WIDTH=""25%"">(.*?)</TD>.*?ALIGN=""LEFT"">(.*?)[\.<]", RegexOptions.IgnoreCase|RegexOptions.Singleline).Matches(strForeignPatentDocs);
							foreach (Match match in mColl)
							{
								// Stored as the left-aligned cell up to its first '.' or '<', a
								// space, then the 25% cell: cells "123" and "XX." give "XX 123".
								patent.arrayForeignPatentReferences.Add(match.Groups[2].Value.Trim() + " " + match.Groups[1].Value.Trim());
							}
						}
					}
					// Group 1 is kept untrimmed here; the split below looks only for the
					// lower-case "<br>" that this pattern also expects.
					string strOtherReferences = new Regex(@"<CENTER><B>Other References</B></CENTER>.*?<TD ALIGN=LEFT><br>(.*?)</TD>", RegexOptions.IgnoreCase|RegexOptions.Singleline).Match(strResponse).Groups[1].Value;
					// Each pass cuts off one piece up to "<br>": "A<br>B<br>" yields "A" and "B"
					// and then stops on the empty remainder, while "A<br><br>B" yields an empty
					// entry between them.
					while (strOtherReferences.Length > 0)
					{
						if (strOtherReferences.IndexOf("<br>") != -1)
						{
							string strOR = strOtherReferences.Substring(0, strOtherReferences.IndexOf("<br>"));
							while (strOR.IndexOf("  ") != -1)
							{
								strOR = strOR.Replace("  ", " ");
							}
							patent.arrayOtherReferences.Add(strOR.Trim());
							// Adding 4 skips past the "<br>" itself.
							strOtherReferences = strOtherReferences.Substring(strOtherReferences.IndexOf("<br>") + 4);
						}
						else
						{
							string strOR = strOtherReferences;
							while (strOR.IndexOf("  ") != -1)
							{
								strOR = strOR.Replace("  ", " ");
							}
							patent.arrayOtherReferences.Add(strOR.Trim());
							strOtherReferences = "";
						}
					}

					// Get Abstract
					patent.strAbstract = new Regex(@"Abstract.*?<P>(.*?)</P>", RegexOptions.IgnoreCase|RegexOptions.Singleline).Match(strResponse).Groups[1].Value;
					while (patent.strAbstract.IndexOf("  ") != -1)
					{
						patent.strAbstract = patent.strAbstract.Replace("  ", " ");
					}
					patent.strAbstract = patent.strAbstract.Replace("<BR>", "\r\n").Trim();

					// Get Description
					patent.strDescription = new Regex(@"<CENTER><B><I> Description.*?<HR>(.*?)<HR>", RegexOptions.IgnoreCase|RegexOptions.Singleline).Match(strResponse).Groups[1].Value;
					while (patent.strDescription.IndexOf("  ") != -1)
					{
						patent.strDescription = patent.strDescription.Replace("  ", " ");
					}
					// The star separator is removed after spaces are collapsed, because the
					// literal it looks for has single spaces.
					patent.strDescription = patent.strDescription.Replace("<CENTER><B>* * * * *</B></CENTER>", "");
					patent.strDescription = patent.strDescription.Replace("<BR>", "\r\n").Trim();

					// Get Claims
					patent.strClaims = new Regex(@"<CENTER><B><I>Claims.*?<HR>(.*?)<HR>", RegexOptions.IgnoreCase|RegexOptions.Singleline).Match(strResponse).Groups[1].Value;
					if (patent.strClaims.Length > 0)
					{
						// Claims are counted on the raw HTML, before <BR> is replaced further
						// down; each "<BR><BR>" followed by digits and a period counts once, so
						// "<BR><BR>1. ... <BR><BR>2. ..." gives 2.
						patent.iNumberOfClaims = new Regex(@"<BR><BR>(\d)*?\.", RegexOptions.IgnoreCase|RegexOptions.Singleline).Matches(patent.strClaims).Count;
					}
					else
					{
						patent.iNumberOfClaims = 0;
					}
					while (patent.strClaims.IndexOf("  ") != -1)
					{
						patent.strClaims = patent.strClaims.Replace("  ", " ");
					}
					patent.strClaims = patent.strClaims.Replace("<BR>", "\r\n").Trim();

					// Get figures
					Regex rexFigs = new Regex(@"FIGS?\. (\d*)[\w]*? ", RegexOptions.IgnoreCase|RegexOptions.Singleline);
					if (rexFigs.IsMatch(strResponse))
					{
						MatchCollection mColl = rexFigs.Matches(strResponse);
						// Keys are the captured digit strings, so "FIG. 1 ", "FIG. 2A " and "FIG.
						// 2B " give keys "1" and "2" and a count of 2.
						Hashtable hashFigs = new Hashtable();
						foreach (Match mFig in mColl)
						{
							if (!hashFigs.ContainsKey(mFig.Groups[1].Value))
							{
								hashFigs.Add(mFig.Groups[1].Value, "");
							}
						}
						patent.iNumberOfFigures = hashFigs.Keys.Count;
					}
					else
					{
						patent.iNumberOfFigures = 0;
					}

					strSearchURL = "";
				}
				catch (Exception e1)
				{
					// Nothing waits between tries, so ten failures can follow each other as fast
					// as requests fail or time out. When GetPatentAsync.Abort aborts this thread,
					// the ThreadAbortException also lands here, but the runtime rethrows it at the
					// end of the catch block, so the loop does not carry on.
					System.Diagnostics.Debug.WriteLine(e1.Message);
					if (++iRetries >= 10)
					{
						patent = null;
						break;
					}
				}
			}

			// This is null only if the page could not be read and parsed in 10 tries.
			return patent;
		}

		/// <summary>
		/// Retrieve object containing information about a patent application
		/// </summary>
		/// <param name="strSerial">The patent application serial number</param>
		/// <returns>Returns a PatentApplication object</returns>
		public static PatentApplication GetPatentApplication(string strSerial)
		{
			// The application search uses the same retry rule as GetPatent: the loop ends after a
			// full parse, or after 10 failed tries in a row with null.
			string strSearchURL = "http://appft1.uspto.gov/netacgi/nph-Parser?Sect1=PTO2&Sect2=HITOFF&p=1&u=%2Fnetahtml%2FPTO%2Fsearch-bool.html&r=1&f=G&l=50&co1=AND&d=PG01&s1=" + strSerial + "&OS=" + strSerial + "&RS=" + strSerial;

			PatentApplication patentApplication = null;

			int iRetries = 0;
			while (strSearchURL.Length > 0)
			{
				// As in GetPatent, Create is outside the try, so a URI it rejects escapes the
				// method without a retry.
				WebRequest wrSearch = WebRequest.Create(strSearchURL);
				wrSearch.Timeout = 60000;
				try
				{
					WebResponse wrespSearch = wrSearch.GetResponse();

					Stream stream = wrespSearch.GetResponseStream();
					StreamReader reader = new StreamReader(stream, System.Text.Encoding.ASCII);
					string strResponse = reader.ReadToEnd().Replace("\r", "").Replace("\n", "");
					wrespSearch.Close();

					patentApplication = new PatentApplication();

					// Get basic information
					patentApplication.strPatentApplicationNumber = new Regex(@"Serial No.*?<B> (.*?)</B>", RegexOptions.IgnoreCase|RegexOptions.Singleline).Match(strResponse).Groups[1].Value.Trim();
					patentApplication.strTitle = new Regex("<font size=\"\\+1\"> (.*?)</font>", RegexOptions.IgnoreCase|RegexOptions.Singleline).Match(strResponse).Groups[1].Value.Trim();
					while (patentApplication.strTitle.IndexOf("  ") != -1)
					{
						patentApplication.strTitle = patentApplication.strTitle.Replace("  ", " ");
					}

					// Get Abstract
					patentApplication.strAbstract = new Regex(@"Abstract.*?<P>(.*?)</P>", RegexOptions.IgnoreCase|RegexOptions.Singleline).Match(strResponse).Groups[1].Value;
					while (patentApplication.strAbstract.IndexOf("  ") != -1)
					{
						patentApplication.strAbstract = patentApplication.strAbstract.Replace("  ", " ");
					}
					patentApplication.strAbstract = patentApplication.strAbstract.Replace("<BR>", "\r\n").Trim();

					// Get inventors
					string strInventors = new Regex(@"Inventors:.*?<TD.*?>(.*?)</TD>", RegexOptions.IgnoreCase|RegexOptions.Singleline).Match(strResponse).Groups[1].Value.Trim();
					if (strInventors.Length > 0)
					{
						// Inventors on this page read "<B>name</B>; <I>(location)</I>", and "; "
						// inside the name is deleted rather than turned into a comma.
						MatchCollection mColl = new Regex(@"<B>(.*?)</B>; <I>\((.*?)\)</I>", RegexOptions.IgnoreCase|RegexOptions.Singleline).Matches(strInventors);
						foreach (Match match in mColl)
						{
							patentApplication.Inventors.Add(new Inventor(match.Groups[1].Value.Replace("; ", "").Trim(), match.Groups[2].Value.Trim()));
						}
					}

					// Get file date
					patentApplication.strFileDate = new Regex(@"Filed:[\s\S]*?<B>(.*?)</B>", RegexOptions.IgnoreCase|RegexOptions.Singleline).Match(strResponse).Groups[1].Value.Trim();

					// Get US Classification
					string strUSClasses = new Regex(@"U.S. Current Class[\s\S]*?<B>(.*?)</B>", RegexOptions.IgnoreCase|RegexOptions.Singleline).Match(strResponse).Groups[1].Value.Trim();
					if (strUSClasses.Length > 0)
					{
						patentApplication.arrayUSClasses.Add(strUSClasses);
					}

					// Get International Classification
					string strIntClasses = new Regex(@"Intern.l Class[\s\S]*?<TD[\s\S]*?>(.*?)</TD>", RegexOptions.IgnoreCase|RegexOptions.Singleline).Match(strResponse).Groups[1].Value.Trim();
					if (strIntClasses.Length > 0)
					{
						patentApplication.arrayInternationalClasses.Add(strIntClasses);
					}

					// Get law firm
					patentApplication.strLawFirm = new Regex(@"Correspondence Name and Address[\s\S]*?<PRE>([\s\S]*?)</PRE>", RegexOptions.IgnoreCase|RegexOptions.Singleline).Match(strResponse).Groups[1].Value.Trim();
					while (patentApplication.strLawFirm.IndexOf("  ") != -1)
					{
						patentApplication.strLawFirm = patentApplication.strLawFirm.Replace("  ", " ");
					}

					// Get Claims
					patentApplication.strClaims = new Regex(@"<CENTER><B><I>Claims[\s\S]*?<HR>([\s\S]*?)<HR>", RegexOptions.IgnoreCase|RegexOptions.Singleline).Match(strResponse).Groups[1].Value.Trim();
					if (patentApplication.strClaims.Length > 0)
					{
						patentApplication.iNumberOfClaims = new Regex(@"<BR><BR>(\d)*?\.", RegexOptions.IgnoreCase|RegexOptions.Singleline).Matches(patentApplication.strClaims).Count;
					}
					else
					{
						patentApplication.iNumberOfClaims = 0;
					}

					// Get description
					patentApplication.strDescription = new Regex(@"<CENTER><B><I>Description[\s\S]*?<HR>([\s\S]*?)<HR>", RegexOptions.IgnoreCase|RegexOptions.Singleline).Match(strResponse).Groups[1].Value;
					while (patentApplication.strDescription.IndexOf("  ") != -1)
					{
						patentApplication.strDescription = patentApplication.strDescription.Replace("  ", " ");
					}
					patentApplication.strDescription = patentApplication.strDescription.Replace("<CENTER><B>* * * * *</B></CENTER>", "");
					patentApplication.strDescription = patentApplication.strDescription.Replace("<BR>", "\r\n").Trim();

					// Publication number
					patentApplication.strPublicationNumber = new Regex(@"<B><B><I>(\d*?)</I></B>", RegexOptions.IgnoreCase|RegexOptions.Singleline).Match(strResponse).Groups[1].Value.Trim();

					while (patentApplication.strClaims.IndexOf("  ") != -1)
					{
						patentApplication.strClaims = patentApplication.strClaims.Replace("  ", " ");
					}
					patentApplication.strClaims = patentApplication.strClaims.Replace("<BR>", "\r\n").Trim();

					// Get figures
					Regex rexFigs = new Regex(@"FIGS?\. (\d*)[\w]*? ", RegexOptions.IgnoreCase|RegexOptions.Singleline);
					if (rexFigs.IsMatch(strResponse))
					{
						MatchCollection mColl = rexFigs.Matches(strResponse);
						Hashtable hashFigs = new Hashtable();
						foreach (Match mFig in mColl)
						{
							if (!hashFigs.ContainsKey(mFig.Groups[1].Value))
							{
								hashFigs.Add(mFig.Groups[1].Value, "");
							}
						}
						patentApplication.iNumberOfFigures = hashFigs.Keys.Count;
					}
					else
					{
						patentApplication.iNumberOfFigures = 0;
					}

					// See if the application has been issued as a patent
					if (patentApplication.Inventors.Count > 0)
					{
						if (patentApplication.strPatentApplicationNumber.Length > 0)
						{
							string strFirstInventorName = ((Inventor)(patentApplication.Inventors[0])).strName;
							int iComma = strFirstInventorName.IndexOf(",");
							// The surname is the first inventor's name up to its first comma, or
							// the whole name when it has none.
							string strLastName = (iComma >= 0) ? strFirstInventorName.Substring(0, iComma) : strFirstInventorName;
							string strPatentURL = "http://patft.uspto.gov/netacgi/nph-Parser?Sect1=PTO2&Sect2=HITOFF&u=/netahtml/search-adv.htm&r=1&f=G&l=50&d=PTXT&p=1&p=1&S1=(" + patentApplication.strPatentApplicationNumber + ".APN.+AND+" + strLastName + ".INZZ.)&OS=apn/" + patentApplication.strPatentApplicationNumber + "+and+in/" + strLastName + "&RS=(APN/" + patentApplication.strPatentApplicationNumber + "+AND+IN/" + strLastName + ")";

							WebRequest wrPatent = WebRequest.Create(strPatentURL);
							// 600000 ms gives this single follow-up request up to ten minutes, ten
							// times the limit of the main request.
							wrPatent.Timeout = 600000;
							try
							{
								WebResponse wrespPatent = wrPatent.GetResponse();

								Stream streamPatent = wrespPatent.GetResponseStream();
								StreamReader readerPatent = new StreamReader(streamPatent, System.Text.Encoding.ASCII);
								string strPatentResponse = readerPatent.ReadToEnd();
								wrespPatent.Close();
								strPatentResponse = strPatentResponse.Replace("\n", "\r\n");

								// Any response containing "United States Patent: " counts as
								// issued; the CRLF rewrite just above does not change this test.
								if(strPatentResponse.IndexOf("United States Patent: ") > -1)
									patentApplication.bIssued = true;
								else
									patentApplication.bIssued = false;
							}
							catch (Exception e1)
							{
								// A failed follow-up is only logged: it neither retries nor fails
								// the application, and bIssued stays false.
								System.Diagnostics.Debug.WriteLine(e1.Message);
							}
						}
					}

					strSearchURL = "";
				}
				catch (Exception e1)
				{
					System.Diagnostics.Debug.WriteLine(e1.Message);
					if (++iRetries >= 10)
					{
						patentApplication = null;
						break;
					}
				}
			}

			return patentApplication;
		}

        /// <summary>
        /// The GetPatentAsync constructor starts the worker thread, so the fetch is already under
        /// way when this returns and completeDelegate may run on that thread before the caller has
        /// stored the returned object.
        /// </summary>
        public static GetPatentAsync GetPatent_Start(string strSerial, GetPatentCompleteDelegate completeDelegate)
        {
			return new GetPatentAsync(strSerial, completeDelegate);
		}

        public static GetPatentApplicationAsync GetPatentApplication_Start(string strSerial, GetPatentApplicationCompleteDelegate completeDelegate)
        {
            return new GetPatentApplicationAsync(strSerial, completeDelegate);
        }

        public static QueryPatentsAsync QueryPatents_Start(string strQuery, QueryResultsFormatEnum enumResultsFormat, QueryPatentsCompleteDelegate completeDelegate)
        {
            return new QueryPatentsAsync(strQuery, enumResultsFormat, completeDelegate);
        }

        public static QueryPatentApplicationsAsync QueryPatentApplications_Start(string strQuery, QueryResultsFormatEnum enumResultsFormat, QueryPatentApplicationsCompleteDelegate completeDelegate)
        {
            return new QueryPatentApplicationsAsync(strQuery, enumResultsFormat, completeDelegate);
        }

		/// <summary>
		/// One try and no retry: any failure is logged and the empty string is returned.
		/// </summary>
		public static string GetPatentDatabaseFreshness()
		{
			string strDataThroughDate = "";
			WebRequest wrSearch = WebRequest.Create("http://patft.uspto.gov/netahtml/search-adv.htm");
			wrSearch.Timeout = 60000;
			try
			{
				WebResponse wrespSearch = wrSearch.GetResponse();

				Stream stream = wrespSearch.GetResponseStream();
				StreamReader reader = new StreamReader(stream, System.Text.Encoding.ASCII);
				string strResponse = reader.ReadToEnd().Replace("\r", "").Replace("\n", "");
				wrespSearch.Close();
				
				// Captures only up to the next space, so "Data current through X Y" gives "X"; the
				// text is returned as captured, with no date parsing.
				strDataThroughDate = new Regex(@"Data current through (.*?) ", RegexOptions.IgnoreCase|RegexOptions.Singleline).Match(strResponse).Groups[1].Value;
			}
			catch (Exception e1)
			{
				System.Diagnostics.Debug.WriteLine(e1.Message);
			}

			return strDataThroughDate;
		}

		public static string GetPatentApplicationDatabaseFreshness()
		{
			string strDataThroughDate = "";
			WebRequest wrSearch = WebRequest.Create("http://appft1.uspto.gov/netahtml/PTO/search-adv.html");
			wrSearch.Timeout = 60000;
			try
			{
				WebResponse wrespSearch = wrSearch.GetResponse();

				Stream stream = wrespSearch.GetResponseStream();
				StreamReader reader = new StreamReader(stream, System.Text.Encoding.ASCII);
				string strResponse = reader.ReadToEnd().Replace("\r", "").Replace("\n", "");
				wrespSearch.Close();

				// The value runs from <Status_Date> to the first period after it.
				strDataThroughDate = new Regex(@"Data current through <Status_Date>(.*?)\.", RegexOptions.IgnoreCase|RegexOptions.Singleline).Match(strResponse).Groups[1].Value;
				if (strDataThroughDate.Length > 0)
				{
					try
					{
						// Rewritten in the current culture's short date format when DateTime.Parse
						// accepts it; otherwise the empty catch keeps the captured text.
						strDataThroughDate = DateTime.Parse(strDataThroughDate).ToShortDateString();
					}
					catch (Exception) {}
				}
			}
			catch (Exception e1)
			{
				System.Diagnostics.Debug.WriteLine(e1.Message);
			}

			return strDataThroughDate;
		}
	}

	/// <summary>
	/// The class that handles retrieving a patent from the USPTO web site on a separate thread
	/// </summary>
	public class GetPatentAsync
	{
		private string strSerial;

		private System.Threading.Thread searchThread;

        /// <summary>
        /// Raised once by Go on the worker thread with the serial and the result, which is null
        /// when all tries failed.
        /// </summary>
        public event GetPatentCompleteDelegate GetPatentCompleteEvent;

		/// <summary>
		/// Set by Go on the worker thread and cleared by Abort; searchStatus tells whether it holds
		/// a final result.
		/// </summary>
		public Patent patent = null;
		/// <summary>
		/// Moves from Created to Running in the constructor, then to Complete or Failed in Go, or
		/// to Aborted in Abort; Go and Abort change it under lock (this).
		/// </summary>
		public SearchStatusEnum searchStatus = SearchStatusEnum.Created;

        internal GetPatentAsync(string strSerial, GetPatentCompleteDelegate completeDelegate)
        {
			this.strSerial = strSerial;
			
			searchThread = new System.Threading.Thread(new System.Threading.ThreadStart(Go));
			
			// A null delegate is allowed; the caller then reads searchStatus and patent instead of
			// waiting for the event.
			if (completeDelegate != null)
			{
				this.GetPatentCompleteEvent += completeDelegate;
			}
			
			// A background thread does not keep the process alive, so a fetch still running at
			// exit is cut off.
			searchThread.IsBackground = true;
			// Running is set before the thread starts, so that an Abort straight after the start
			// is not ignored.
			searchStatus = SearchStatusEnum.Running;
			searchThread.Start();
		}

		internal void Go()
		{
			patent = USPTOProxy.GetPatent(this.strSerial);
			// GetPatent returns null after 10 failed tries, which sets Failed. The lock keeps Abort
			// from aborting a fetch whose result is already set.
			lock (this)
			{
				searchStatus = (patent == null) ? SearchStatusEnum.Failed : SearchStatusEnum.Complete;
			}
			
			// Abort acts only while the status is Running, so once the lock above has set Complete
			// or Failed, Abort cannot cut off this handler.
			if (this.GetPatentCompleteEvent != null)
			{
				this.GetPatentCompleteEvent(this.strSerial, this.patent); 
			}
		}

		/// <summary>
		/// Abort acts only while Running; in Created, Complete or Failed it does nothing. It sets Aborted
		/// and clears the result.
		/// </summary>
		public void Abort()
		{
			lock (this)
			{
				if (searchThread != null)
				{
					if (searchStatus == SearchStatusEnum.Running) 
					{
						searchThread.Abort();
						searchStatus = SearchStatusEnum.Aborted;
						patent = null;
					}
				}
			}
		}
	}

	/// <summary>
	/// The class that handles retrieving a patent application from the USPTO web site on a separate thread
	/// </summary>
	public class GetPatentApplicationAsync
	{
		private string strSerial;

		private System.Threading.Thread searchThread;

        public event GetPatentApplicationCompleteDelegate GetPatentApplicationCompleteEvent;
		
		/// <summary>
		/// Written by Go on the worker thread and cleared to null by Abort, following the same
		/// status rules as GetPatentAsync.
		/// </summary>
		public PatentApplication patentApplication = null;
		public SearchStatusEnum searchStatus = SearchStatusEnum.Created;

        internal GetPatentApplicationAsync(string strSerial, GetPatentApplicationCompleteDelegate completeDelegate)
        {
			this.strSerial = strSerial;
			
			searchThread = new System.Threading.Thread(new System.Threading.ThreadStart(Go));
			
			if (completeDelegate != null)
			{
				this.GetPatentApplicationCompleteEvent += completeDelegate;
			}
			
			searchThread.IsBackground = true;
			// Running is set before the thread starts, so that an Abort straight after the start
			// is not ignored.
			searchStatus = SearchStatusEnum.Running;
			searchThread.Start();
		}

		internal void Go()
		{
			// Null here means every try failed, which gives Failed below.
			patentApplication = USPTOProxy.GetPatentApplication(this.strSerial);
			lock (this)
			{
				searchStatus = (patentApplication == null) ? SearchStatusEnum.Failed : SearchStatusEnum.Complete;
			}
			
			// The handler runs on the worker thread, not on the thread that called
			// GetPatentApplication_Start.
			if (this.GetPatentApplicationCompleteEvent != null)
			{
				this.GetPatentApplicationCompleteEvent(this.strSerial, this.patentApplication); 
			}
		}

		/// <summary>
		/// Only a Running fetch is aborted; it then reads Aborted with a null patentApplication,
		/// while a finished one keeps its status and result.
		/// </summary>
		public void Abort()
		{
			lock (this)
			{
				if (searchThread != null)
				{
					if (searchStatus == SearchStatusEnum.Running) 
					{
						searchThread.Abort();
						searchStatus = SearchStatusEnum.Aborted;
						patentApplication = null;
					}
				}
			}
		}
	}
}
