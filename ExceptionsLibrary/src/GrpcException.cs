/*
 * A gRPC-side failure that carries only a message; it is not an RpcException subtype.
 */
using System;

namespace ExceptionsLibrary
{
    public class GrpcException : Exception
    {
        public GrpcException(string message)
            : base(message)
        {
        }
    }
}
