/*
 * Exception whose message names the search value a fine lookup failed for.
 */
using System;

namespace Brameno.MelbeBex.TMTPaymentApiClient.Exceptions
{
    public class FineEnquiryException : Exception
    {
        public FineEnquiryException(string searchValue) : base("Unable to perform fine enquiry request " + searchValue) { }
    }
}
