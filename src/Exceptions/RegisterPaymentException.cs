/*
 * Exception whose message names the notice number a payment registration failed for.
 */
using System;

namespace Brameno.MelbeBex.TMTPaymentApiClient.Exceptions
{
    public class RegisterPaymentException : Exception
    {
        public RegisterPaymentException(string noticeNumber) : base("Unable to register payment for " + noticeNumber) { }
    }
}
