/*
 * Exercises the USPTOProxy library end to end against fixed records: full patent and application
 * fetches are checked field by field, an unknown serial and an unreachable site show how empty and
 * failed fetches come back, and background fetches and queries are awaited through their
 * completion delegates for at most 60 seconds each.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using USPTOProxy_Namespace;
using Xunit;

namespace USPTOProxyTests
{
	/// <summary>
	/// xUnit runs the tests of one collection one at a time, which matters because one test here
	/// swaps the process-wide WebRequest.DefaultWebProxy.
	/// </summary>
	[Collection("UsptoSite")]
	public class LibraryTests
	{
		[Fact]
		public void GetPatentReadsEveryField()
		{
			Patent patent = USPTOProxy.GetPatent("7000001");

			Assert.Equal("7000001", patent.strPatentNumber);
			Assert.Equal("February 21, 2006", patent.strIssueDate);
			Assert.Equal("Mail sorting machine with optical reader", patent.strTitle);
			// The patent page writes any comma in an inventor's name as a semicolon, so getting
			// Smith, John back means the library restores the comma.
			Assert.Equal(new[] { "Smith, John", "Garcia, Maria" }, Array.ConvertAll(patent.arrayInventors.ToArray(), o => ((Inventor)o).strName));
			Assert.Equal("Round Rock, TX", ((Inventor)patent.arrayInventors[1]).strLocation);
			Assert.Equal(new[] { "Parcel Systems Inc.", "Garcia Holdings LLC" }, Array.ConvertAll(patent.arrayAssignees.ToArray(), o => ((Assignee)o).strName));
			Assert.Equal("Dallas, TX", ((Assignee)patent.arrayAssignees[1]).strLocation);
			Assert.Equal("10445566", patent.strApplicationNumber);
			Assert.Equal("May 20, 2003", patent.strFileDate);
			Assert.Equal(new object[] { "209/584; 209/900" }, patent.arrayUSClasses.ToArray());
			Assert.Single(patent.arrayInternationalClasses);
			Assert.Equal("209/584,900 382/101", patent.strSearchField);
			Assert.Equal("Nguyen, Thomas", patent.strPrimaryExaminer);
			Assert.Equal("Baker and Lane LLP", patent.strLawFirm);
			Assert.Equal(new object[] { "5123456", "5234567" }, patent.arrayUSPatentReferences.ToArray());
			Assert.Equal(new object[] { "EP 0 412 345", "JP 2001-123456" }, patent.arrayForeignPatentReferences.ToArray());
			Assert.Equal(new object[] { "Brown, Optical reading of addresses, Postal Review, 1998", "Lee, Sorting at scale, 2001" }, patent.arrayOtherReferences.ToArray());
			Assert.StartsWith("A machine reads the address", patent.strAbstract);
			Assert.StartsWith("FIG. 1 is a side view", patent.strDescription);
			// The page puts two <BR> before each claim number, and these are expected as two
			// CRLFs, so claim 2 starts after a blank line.
			Assert.Contains("\r\n\r\n2. The machine of claim 1", patent.strClaims);
			Assert.Equal(3, patent.iNumberOfClaims);
			Assert.Equal(3, patent.iNumberOfFigures);
		}

		[Fact]
		public void GetPatentOfAnUnknownSerialGivesAnEmptyRecord()
		{
			// No record has this number, so the site answers with its no-documents page; the
			// library still returns a Patent, with empty strings and an empty inventor list rather
			// than null.
			Patent patent = USPTOProxy.GetPatent("6999999");

			Assert.Equal("", patent.strPatentNumber);
			Assert.Equal("", patent.strTitle);
			Assert.Empty(patent.arrayInventors);
		}

		[Fact]
		public void ThreeFetchesInARowReturn()
		{
			// A background thread lets a fetch that never returns fail the Join after 60 seconds
			// instead of hanging the run, and keeps it from holding the process open.
			Thread threadFetches = new Thread(delegate()
			{
				USPTOProxy.GetPatent("7000001");
				USPTOProxy.GetPatentApplication("20040012345");
				USPTOProxy.GetPatent("7000002");
			});
			threadFetches.IsBackground = true;
			threadFetches.Start();

			Assert.True(threadFetches.Join(60000));
		}

		[Fact]
		public void FetchesFailWhenTheSiteCannotBeReached()
		{
			IWebProxy proxySite = WebRequest.DefaultWebProxy;
			// Port 0 makes the system pick a free port; stopping the listener at once leaves
			// nothing listening there, so requests through that proxy are refused.
			TcpListener tcpListener = new TcpListener(IPAddress.Loopback, 0);
			tcpListener.Start();
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)tcpListener.LocalEndpoint).Port);
			tcpListener.Stop();
			try
			{
				ManualResetEvent eventPatent = new ManualResetEvent(false);
				ManualResetEvent eventApplication = new ManualResetEvent(false);
				GetPatentAsync getPatent = USPTOProxy.GetPatent_Start("7000001", delegate(string strSerial, Patent patent) { eventPatent.Set(); });
				GetPatentApplicationAsync getApplication = USPTOProxy.GetPatentApplication_Start("20040012345", delegate(string strSerial, PatentApplication patentApplication) { eventApplication.Set(); });

				Assert.True(eventPatent.WaitOne(60000) && eventApplication.WaitOne(60000));
				// A failed fetch completes with status Failed and a null record, unlike an unknown
				// serial, which completes with an empty record.
				Assert.Equal(SearchStatusEnum.Failed, getPatent.searchStatus);
				Assert.Null(getPatent.patent);
				Assert.Equal(SearchStatusEnum.Failed, getApplication.searchStatus);
				Assert.Null(getApplication.patentApplication);
			}
			finally
			{
				// Restoring the proxy in finally keeps later tests reaching the site even when an
				// assert above fails.
				WebRequest.DefaultWebProxy = proxySite;
			}
		}

		[Fact]
		public void GetPatentApplicationReadsItsFieldsAndFindsItsPatent()
		{
			PatentApplication patentApplication = USPTOProxy.GetPatentApplication("20040012345");

			Assert.Equal("20040012345", patentApplication.strPublicationNumber);
			Assert.Equal("10445566", patentApplication.strPatentApplicationNumber);
			Assert.Equal("Mail sorting machine with optical reader", patentApplication.strTitle);
			Assert.Equal("Smith, John", ((Inventor)patentApplication.Inventors[0]).strName);
			Assert.Equal("Austin, TX", ((Inventor)patentApplication.Inventors[0]).strLocation);
			Assert.Equal("May 20, 2003", patentApplication.strFileDate);
			Assert.Equal(new object[] { "209/584" }, patentApplication.arrayUSClasses.ToArray());
			Assert.Equal(new object[] { "B07C 5/00" }, patentApplication.arrayInternationalClasses.ToArray());
			Assert.Equal("Baker and Lane LLP", patentApplication.strLawFirm);
			Assert.StartsWith("A machine reads the address", patentApplication.strAbstract);
			Assert.StartsWith("FIG. 1 is a side view", patentApplication.strDescription);
			Assert.Equal(2, patentApplication.iNumberOfClaims);
			Assert.Equal(2, patentApplication.iNumberOfFigures);
			// The patent site answers the issued check, an S1 of the form (number.APN. AND
			// name.INZZ.), with a patent whose application number is the first part and one of
			// whose inventors' names starts with the second part and a comma; patent 7000001 above
			// has application number 10445566 and inventor Smith, John.
			Assert.True(patentApplication.bIssued);
		}

		[Fact]
		public void ApplicationWithNoPatentIsNotIssued()
		{
			Assert.False(USPTOProxy.GetPatentApplication("20040023456").bIssued);
		}

		[Fact]
		public void BackgroundFetchesCompleteWithSerialAndRecord()
		{
			ManualResetEvent eventPatent = new ManualResetEvent(false);
			ManualResetEvent eventApplication = new ManualResetEvent(false);
			string strPatentSerial = null;
			PatentApplication applicationFetched = null;

			GetPatentAsync getPatent = USPTOProxy.GetPatent_Start("7000002", delegate(string strSerial, Patent patent) { strPatentSerial = strSerial; eventPatent.Set(); });
			GetPatentApplicationAsync getApplication = USPTOProxy.GetPatentApplication_Start("20050034567", delegate(string strSerial, PatentApplication patentApplication) { applicationFetched = patentApplication; eventApplication.Set(); });

			Assert.True(eventPatent.WaitOne(60000) && eventApplication.WaitOne(60000));
			Assert.Equal("7000002", strPatentSerial);
			Assert.Equal("Letter sorting tray", getPatent.patent.strTitle);
			Assert.Equal(SearchStatusEnum.Complete, getPatent.searchStatus);
			Assert.Same(getApplication.patentApplication, applicationFetched);
			Assert.Equal("Automated sorting of returned parcels", applicationFetched.strTitle);
			Assert.Equal(SearchStatusEnum.Complete, getApplication.searchStatus);
		}

		[Fact]
		public void BlankQueryFailsAtOnceWithAnEmptyList()
		{
			ArrayList arrayResults = null;
			// A blank query completes before QueryPatents_Start returns, so the list is checked
			// without waiting; it arrives empty, not null.
			QueryPatentsAsync queryPatents = USPTOProxy.QueryPatents_Start("  ", QueryResultsFormatEnum.ReferencesOnly, delegate(string strQuery, QueryResultsFormatEnum enumResultsFormat, ArrayList arrayQueryResults) { arrayResults = arrayQueryResults; });

			Assert.NotNull(arrayResults);
			Assert.Empty(arrayResults);
			Assert.Equal(SearchStatusEnum.Failed, queryPatents.searchStatus);
		}

		[Fact]
		public void QueryPatentsFollowsEveryResultPage()
		{
			ManualResetEvent eventComplete = new ManualResetEvent(false);
			// The site ignores case, so SORTING finds the three patents that sorting finds below.
			// With a page size of 2, page 1 lists hits 1 and 2 with a NEXT_LIST link to p=2, and
			// page 2 lists hit 3 and no link.
			QueryPatentsAsync queryPatents = USPTOProxy.QueryPatents_Start("SORTING", QueryResultsFormatEnum.ReferencesOnly, delegate(string strQuery, QueryResultsFormatEnum enumResultsFormat, ArrayList arrayResults) { eventComplete.Set(); });

			Assert.True(eventComplete.WaitOne(60000));
			Assert.Equal(SearchStatusEnum.Complete, queryPatents.searchStatus);
			// The result page writes patent numbers with thousands separators, as 7,000,001, so
			// these plain serials mean the library strips them.
			Assert.Equal(new[] { "7000001", "7000002", "7100003" }, Array.ConvertAll(queryPatents.arrayQueryResults.ToArray(), o => ((QueryReference)o).strSerial));
			Assert.Equal("Parcel sorting conveyor", ((QueryReference)queryPatents.arrayQueryResults[2]).strTitle);
			Assert.Equal(3, queryPatents.iFetchedResults);
			Assert.Equal(3, queryPatents.iTotalResults);
		}

		[Fact]
		public void QueryPatentApplicationsFindsEveryWord()
		{
			ManualResetEvent eventComplete = new ManualResetEvent(false);
			// Every word must appear as a whole word in title or abstract: of the three
			// applications that match sorting below, only one also holds parcels.
			QueryPatentApplicationsAsync queryApplications = USPTOProxy.QueryPatentApplications_Start("sorting parcels", QueryResultsFormatEnum.ReferencesOnly, delegate(string strQuery, QueryResultsFormatEnum enumResultsFormat, ArrayList arrayResults) { eventComplete.Set(); });

			Assert.True(eventComplete.WaitOne(60000));
			Assert.Equal(SearchStatusEnum.Complete, queryApplications.searchStatus);
			QueryReference queryReference = (QueryReference)Assert.Single(queryApplications.arrayQueryResults);
			Assert.Equal("20050034567", queryReference.strSerial);
			Assert.Equal("Automated sorting of returned parcels", queryReference.strTitle);
			Assert.Equal(1, queryApplications.iTotalResults);
		}

		[Fact]
		public void FullResultsGiveOneFullRecordPerHit()
		{
			ManualResetEvent eventPatents = new ManualResetEvent(false);
			ManualResetEvent eventApplications = new ManualResetEvent(false);
			// FullResults makes each hit a full Patent or PatentApplication rather than a
			// QueryReference, which the casts below rely on; the second query starts only after
			// the first completes.
			QueryPatentsAsync queryPatents = USPTOProxy.QueryPatents_Start("sorting", QueryResultsFormatEnum.FullResults, delegate(string strQuery, QueryResultsFormatEnum enumResultsFormat, ArrayList arrayResults) { eventPatents.Set(); });
			Assert.True(eventPatents.WaitOne(60000));
			QueryPatentApplicationsAsync queryApplications = USPTOProxy.QueryPatentApplications_Start("sorting", QueryResultsFormatEnum.FullResults, delegate(string strQuery, QueryResultsFormatEnum enumResultsFormat, ArrayList arrayResults) { eventApplications.Set(); });
			Assert.True(eventApplications.WaitOne(60000));

			Assert.Equal(new[] { "7000001", "7000002", "7100003" }, Array.ConvertAll(queryPatents.arrayQueryResults.ToArray(), o => ((Patent)o).strPatentNumber));
			Assert.Equal(new[] { "20040012345", "20040023456", "20050034567" }, Array.ConvertAll(queryApplications.arrayQueryResults.ToArray(), o => ((PatentApplication)o).strPublicationNumber));
		}

		[Fact]
		public void FreshnessIsTheNewestDateOfEachSite()
		{
			// The patent search page gives its date as MM/dd/yyyy, expected verbatim; the
			// application page spells it out, as March 10, 2005, and the library is expected to
			// return it in the machine's short date format, hence ToShortDateString.
			Assert.Equal("09/12/2006", USPTOProxy.GetPatentDatabaseFreshness());
			Assert.Equal(new DateTime(2005, 3, 10).ToShortDateString(), USPTOProxy.GetPatentApplicationDatabaseFreshness());
		}
	}
}
