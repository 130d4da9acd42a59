/*
 * A signing failure that carries only a message, apart from the Sign* exceptions that carry codes.
 */
using System;

namespace ExceptionsLibrary
{
    public class SignException : Exception
    {
        public SignException(string message)
            : base(message)
        {
        }
    }
}
