/*
 * Exception whose message names the evidence token an evidence request failed for.
 */
using System;

namespace Brameno.MelbeBex.TMTPaymentApiClient.Exceptions
{
    public class EvidenceException : Exception
    {
        public EvidenceException(string evidencetoken) : base("Unable to perform evidence request " + evidencetoken) { }
    }
}
