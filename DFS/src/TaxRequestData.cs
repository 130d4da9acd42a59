/*
 * Describes one request for SendAnyRequestAsync, deriving the document type and the default local
 * number from the packet format; the chained constructors add the signature, date, offline id and
 * check details in turn.
 */
namespace DFS
{
    public class TaxRequestData : SendDataBase
    {
        public PacketFormat format;
        public string c_date;
        public string id_offline;
        public Check.Types.Type dfsDocType;
        public string id_cancel = "";
        public string xml = null;
        public bool isOffline = false;
        public int localNumber;
        public string idToDelete;
        public string MAC;

        public TaxRequestData(string fiscalNum, PacketFormat type) : base(fiscalNum)
        {
            format = type;
            // Ping gets int.MaxValue and OpenShift gets 0; every other format starts at the field
            // default of 0 until the longest constructor sets a value.
            if (format == PacketFormat.Ping)
                localNumber = int.MaxValue;
            else if (format == PacketFormat.OpenShift)
                localNumber = 0;
            
            // The five service formats map to Servicechk and Zreport maps to Zreport; all others,
            // including RROInfo and LastChk, fall to Chk, which only the sendChkV2 path reads.
            if (format == PacketFormat.OpenShift || format == PacketFormat.Ping || format == PacketFormat.ToOnline ||
                      format == PacketFormat.OfflineIds || 
                      format == PacketFormat.ToOffline)
            {
                dfsDocType = Check.Types.Type.Servicechk;
            }
            
            else if (type == PacketFormat.Zreport)
                dfsDocType = Check.Types.Type.Zreport;
            else dfsDocType = Check.Types.Type.Chk;
        }

        public TaxRequestData(string fiscalNum, PacketFormat type, byte[] signedData) : this(fiscalNum, type)
        {
            signData = signedData;
        }
        public TaxRequestData(string fiscalNum, PacketFormat type, byte[] signedData, string docDate) : this(fiscalNum, type, signedData)
        {
            c_date = docDate;
        }
        public TaxRequestData(string fiscalNum, PacketFormat type, byte[] signedData, string docDate, string offlineId) : this(fiscalNum, type, signedData, docDate)
        {
            id_offline = offlineId;
        }
        /// <summary>
        /// Runs after the shorter constructors, so an explicit localNumber replaces the format
        /// default: an OpenShift request built here with 7 sends 7, not 0.
        /// </summary>
        public TaxRequestData(string fiscalNum, PacketFormat type, byte[] signedData, string docDate, string offlineId, string xml, int localNumber, string cancelId = "") : this(fiscalNum, type, signedData, docDate, offlineId)
        {
            id_cancel = cancelId;
            this.xml = xml;
            this.localNumber = localNumber;
        }
    }
}
