/*
 * An exception that carries only a message, with no inner exception.
 */
using System;

namespace VallaLio.Seed.ExceptionHandling
{
    public class AppException : Exception
    {
        public AppException(string message)
            : base(message)
        {
        }
    }
}
