/*
 * Contract for fine lookups, evidence retrieval, and payment registration and cancellation against
 * the remote payments API. The implementing class also exposes a public per-notice charge lookup.
 */
using Newtonsoft.Json;

namespace Brameno.MelbeBex.TMTPaymentApiClient
{
    public interface ITmtApiPaymentsClientService
    {
        FineEnquiryResponse FineEnquiry(NoticeEnquiryActions attribute, string value);

        EvidenceResponse Evidence(string evidenceToken, bool includeImage);

        RegisterPaymentResponse RegisterPayment(RegisterPaymentRequest request);

        CancelPaymentResponse CancelPayment(CancelPaymentRequest request);

        FineEnquiryResponse FineEnquiryWithCharges(NoticeEnquiryActions attribute, string value);

    }
}
