/*
 * Database row in the "Documents" table that is also a protobuf contract, so one class serves both
 * storage and transfer. Because SkipConstructor is set, deserialization runs no constructor and
 * every value, including the integer key Id, comes from the stream.
 */
using ProtoBuf;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SerializeModels.CommonBackup.Model
{
    [Serializable()]
    [System.ComponentModel.DataAnnotations.Schema.Table("Documents")]
    [ProtoContract(SkipConstructor = true)]
    public class Document
    {
        /// <summary>
        /// The key is a plain int rather than a generated Guid, so whatever Id arrives over the
        /// wire is the value that gets stored.
        /// </summary>
        [Key]
        [Required]
        [ProtoMember(1)]
        public int Id { get; set; }
        [ProtoMember(2)]
        public string fiscalNumber { get; set; }
        [ProtoMember(3)]
        public int documentNumber { get; set; }
        [ProtoMember(4)]       
        public string documentHashsum { get; set; }
        [ProtoMember(5)]
        public string Xml { get; set; }
        [ProtoMember(6)]
        public DateTime? createdDate { get; set; }
        [ProtoMember(7)]
        public int documentType { get; set; }
    }
}
