/*
 * Protobuf message of eight public fields, numbered 1 to 8, with no constructor logic; fields
 * missing from the stream keep their defaults: null strings and zero integers.
 */
using ProtoBuf;
using System;

namespace SerializeModels.CommonBackup.Model
{
    [Serializable()]
    [ProtoContract(SkipConstructor = true)]
    public class ExchangeMessage
    {
        [ProtoMember(1)]
        public string FN;
        [ProtoMember(2)]
        public int revision;
        [ProtoMember(3)]
        public string revisionId;
        [ProtoMember(4)]
        public int lastDocumentId;
        [ProtoMember(5)]
        public string lastDocumentHashsum;
        [ProtoMember(6)]
        public string nextMessageType;
        [ProtoMember(7)]
        public string databaseId;
        [ProtoMember(8)]
        public string message;
    }
}
