/*
 * Exception with a fixed message saying that client credentials could not be authorized.
 */
using System;

namespace Brameno.MelbeBex.TMTPaymentApiClient.Exceptions
{
    public class AuthorizeException : Exception
    {
        public AuthorizeException()
            : base("Unable to authorize client credentials.")
        {
        }
    }
}
