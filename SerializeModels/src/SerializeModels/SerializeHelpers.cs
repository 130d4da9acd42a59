/*
 * Wraps protobuf-net reads and writes on a NetworkStream in two matched pairs. Messages are framed
 * with a Base128 length prefix or sent unframed, and each writer must be paired with the reader of
 * the same style.
 */
using ProtoBuf;
using System.Net.Sockets;

namespace SerializeModels
{
    public static class SerializeHelpers
    {
        public static void SerializeAndSend<T>(NetworkStream stream, T entity) where T : class
        {
            // The varint length written before the message lets DeserializeFromStream stop at its
            // end, so several messages can share one connection.
            Serializer.SerializeWithLengthPrefix(stream, entity, PrefixStyle.Base128);
        }

        public static void SerializeArrayAndSend<T>(NetworkStream stream, T entity) where T : class
        {
            // With no prefix, the reader has no boundary and consumes input until the stream ends.
            Serializer.Serialize(stream, entity);
        }

        public static T DeserializeFromStream<T>(NetworkStream stream) where T : class
        {
            return Serializer.DeserializeWithLengthPrefix<T>(stream, PrefixStyle.Base128);
        }

        public static T DeserializeArrayFromStream<T>(NetworkStream stream) where T : class
        {
            return Serializer.Deserialize<T>(stream);
        }

    }
}
