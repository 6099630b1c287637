/*
 * Exception with a fixed message saying that writing to the log file failed.
 */
using System;

namespace Brameno.MelbeBex.TMTPaymentApiClient.Exceptions
{
    public class TmtFileLoggerException : Exception
    {
        public TmtFileLoggerException() : base("Unable to log information to log file.") { }
    }
}
