/*
 * Wraps another exception. Method "Evidence" with inner message "X" gives the message "Evidence -
 * X", and the inner exception is kept.
 */
using System;

namespace Brameno.MelbeBex.TMTPaymentApiClient.Exceptions
{
    public class UncaughtException : Exception
    {
        public UncaughtException() : base("Exception occurred") { }
        public UncaughtException(string method, Exception innerException) : base(method + " - " + innerException.Message, innerException) { }
    }
}
