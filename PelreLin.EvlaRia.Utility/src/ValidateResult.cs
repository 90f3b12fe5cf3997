using System;

namespace PelreLin.EvlaRia.Utility
{
    /// <summary>
    /// Result of a validation; Exception tells why it did not pass and is null when it did.
    /// </summary>
    public class ValidateResult
    {
        public ValidateResult(Exception exception = null)
        {
            Exception = exception;
        }

        public bool Pass => Exception == null;

        public Exception Exception { get; }
    }
}
