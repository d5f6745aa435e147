/*
 * Fills a record window with every field of one published patent application, titled by its
 * publication number; ShowFields turns the label and value pairs into lines of the read-only text
 * box.
 */
using System;
using USPTOProxy_Namespace;

namespace USPTO_Proxy_Demo_Application
{
	/// <summary>
	/// The window that shows every field of one published patent application.
	/// </summary>
	public class ShowPatentApplication : ShowRecord
	{
		public ShowPatentApplication(PatentApplication patentApplication)
		{
			this.Text = "Patent Application " + patentApplication.strPublicationNumber;
			// Labels and values alternate because ShowFields reads them in pairs; the bIssued flag
			// prints as True or False.
			ShowFields("Publication number", patentApplication.strPublicationNumber,
				"Application number", patentApplication.strPatentApplicationNumber,
				"Title", patentApplication.strTitle,
				"Inventors", patentApplication.Inventors,
				"File date", patentApplication.strFileDate,
				"US classes", patentApplication.arrayUSClasses,
				"International classes", patentApplication.arrayInternationalClasses,
				"Law firm", patentApplication.strLawFirm,
				"Issued as a patent", patentApplication.bIssued,
				"Number of claims", patentApplication.iNumberOfClaims,
				"Number of figures", patentApplication.iNumberOfFigures,
				"Abstract", patentApplication.strAbstract,
				"Claims", patentApplication.strClaims,
				"Description", patentApplication.strDescription);
		}
	}
}
