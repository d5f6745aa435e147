/*
 * Declares the choice of query result format and two callback signatures that take a serial and
 * its record.
 */
namespace USPTOProxy_Namespace
{
 /// <summary>
 /// ReferencesOnly gives number and title pairs; FullResults makes one more blocking fetch per hit.
 /// </summary>
 public enum QueryResultsFormatEnum { ReferencesOnly, FullResults };

 public delegate void GetPatentCompleteDelegate(string strSerial, Patent patent);

 public delegate void GetPatentApplicationCompleteDelegate(string strSerial, PatentApplication patentApplication);
}
