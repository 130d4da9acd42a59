/*
 * A general DFS failure that carries only a message and adds no members to Exception.
 */
using System;

namespace ExceptionsLibrary
{
    public class DfsException : Exception
    {
        public DfsException(string message)
            : base(message)
        {
        }
    }
}
