/*
 * Exception whose message names the notice number a charge lookup failed for.
 */
using System;

namespace Brameno.MelbeBex.TMTPaymentApiClient.Exceptions
{
    public class RequestChargeException : Exception
    {
        public RequestChargeException(string noticenumber) : base("Unable to perform charge request " + noticenumber) { }
    }
}
