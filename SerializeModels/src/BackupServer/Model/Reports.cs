/*
 * Defines a Report entity stored in the "Reports" table and sent with protobuf-net, plus two
 * protobuf messages for the exchange. RequestExchange carries a fiscal number and a DI value,
 * which Fiscal's constructor copies. RequestAnswer reports a Fiscal's last report number and id
 * back under the same fiscal number. Protobuf field numbers, not names, identify members on the
 * wire, so changing them breaks compatibility with existing data.
 */
using ProtoBuf;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BackupServer.Model
{
    [Serializable()]
    [System.ComponentModel.DataAnnotations.Schema.Table("Reports")]
    [ProtoContract(SkipConstructor = true)]
    public class Report
    {

        public Report()
        {
            Id = Guid.NewGuid();
            backupDate = DateTime.Now;
        }

        public Report(string fiscalNumber)
        {
            Id = Guid.NewGuid();
            backupDate = DateTime.Now;
            this.fiscalNumber = fiscalNumber;
        }

        /// <summary>
        /// The fiscalId argument is stored in reportId, and reportNumber stays 0 unless the
        /// five-argument overload is used.
        /// </summary>
        public Report(string fiscalNumber, string xml, DateTime createdDate, string fiscalId)
        {
            Id = Guid.NewGuid();
            backupDate = DateTime.Now;
            this.fiscalNumber = fiscalNumber;
            this.Xml = xml;
            this.createdDate = createdDate;
            this.reportId = fiscalId;
        }

        public Report(string fiscalNumber, string xml, DateTime createdDate, string fiscalId, int reportNumber)
        {
            Id = Guid.NewGuid();
            backupDate = DateTime.Now;
            this.fiscalNumber = fiscalNumber;
            this.Xml = xml;
            this.createdDate = createdDate;
            this.reportId = fiscalId;
            this.reportNumber = reportNumber;
        }

        /// <summary>
        /// Id is both the database key and protobuf field 1, so a deserialized Report keeps the
        /// sender's Guid.
        /// </summary>
        [Key]
        [ProtoMember(1)]
        [Required]
        public Guid Id { get; set; }        
        [ProtoMember(2)]
        public string fiscalNumber { get; set; }
        [ProtoMember(3)]
        public int reportNumber { get; set; }
        [ProtoMember(4)]
        public string reportId { get; set; }
        [ProtoMember(5)]
        public string Xml { get; set; }
        [ProtoMember(6)]
        public DateTime? createdDate { get; set; }
        [ProtoMember(7)]
        public DateTime? backupDate { get; set; }
        /// <summary>
        /// This is not a ProtoMember, so the linked Fiscal is never serialized; only fiscalNumber
        /// ties a sent report to its owner.
        /// </summary>
        public Fiscal fiscal { get; set; }
    }

    [Serializable()]
    [ProtoContract(SkipConstructor = true)]
    public class RequestExchange
    {
        [ProtoMember(1)]
        public string FN;
        [ProtoMember(2)]
        public int currentDI;
    }

    [Serializable()]
    [ProtoContract(SkipConstructor = true)]
    public class RequestAnswer
    {

        public RequestAnswer(string fn, int lastNumber, string lastId)
        {
            FN = fn;
            lastReportNumber = lastNumber;
            lastReportId = lastId;
        }

        /// <summary>
        /// Copies the three answer fields straight from the entity; a null fiskalInfo throws
        /// NullReferenceException.
        /// </summary>
        public RequestAnswer(Fiscal fiskalInfo)
        {
            FN = fiskalInfo.fiscalNumber;
            lastReportNumber = fiskalInfo.lastReportNumber;
            lastReportId = fiskalInfo.lastReportId;
        }

        [ProtoMember(1)]
        public string FN;
        [ProtoMember(2)]
        public int lastReportNumber;
        [ProtoMember(3)]
        public string lastReportId;
    }
}
