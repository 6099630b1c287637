/*
 * Exception whose message names the notice number a payment cancellation failed for.
 */
using System;

namespace Brameno.MelbeBex.TMTPaymentApiClient.Exceptions
{
    public class CancelPaymentException : Exception
    {
        public CancelPaymentException(string noticenumber) : base("Unable to cancel payment for " + noticenumber) { }
    }
}
