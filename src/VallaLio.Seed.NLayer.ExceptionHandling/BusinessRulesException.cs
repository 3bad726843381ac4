using System;

namespace VallaLio.Seed.NLayer.ExceptionHandling
{
    /// <summary>
    /// A failed save, holding the exception it wraps as its inner exception.
    /// </summary>
    public class BusinessRulesException : Exception
    {
        public BusinessRulesException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }
    }
}
