/*
 * Fills a record window with every field of one patent: the title bar names the patent number, and
 * ShowFields turns the label and value pairs into the text box's lines, with one line per item for
 * list fields such as inventors and references.
 */
using System;
using USPTOProxy_Namespace;

namespace USPTO_Proxy_Demo_Application
{
	/// <summary>
	/// The window that shows every field of one patent.
	/// </summary>
	public class ShowPatent : ShowRecord
	{
		public ShowPatent(Patent patent)
		{
			this.Text = "Patent " + patent.strPatentNumber;
			// ShowFields reads its arguments two at a time, so each label must be followed by
			// exactly one value.
			ShowFields("Patent number", patent.strPatentNumber,
				"Issue date", patent.strIssueDate,
				"Title", patent.strTitle,
				"Inventors", patent.arrayInventors,
				"Assignees", patent.arrayAssignees,
				"Application number", patent.strApplicationNumber,
				"File date", patent.strFileDate,
				"US classes", patent.arrayUSClasses,
				"International classes", patent.arrayInternationalClasses,
				"Field of search", patent.strSearchField,
				"Primary examiner", patent.strPrimaryExaminer,
				"Law firm", patent.strLawFirm,
				"US patent references", patent.arrayUSPatentReferences,
				"Foreign patent references", patent.arrayForeignPatentReferences,
				"Other references", patent.arrayOtherReferences,
				"Number of claims", patent.iNumberOfClaims,
				"Number of figures", patent.iNumberOfFigures,
				"Abstract", patent.strAbstract,
				"Claims", patent.strClaims,
				"Description", patent.strDescription);
		}
	}
}
