/*
 * Request and response shapes exchanged with the payments API. Newtonsoft.Json fills them from
 * replies, or their fields are read one by one into form posts. Globals holds process-wide
 * settings. List properties start as empty lists, so a reply that omits them deserializes to an
 * empty list, while a reply that sends an explicit null still yields null.
 */
using System;
using System.Collections.Generic;

namespace Brameno.MelbeBex.TMTPaymentApiClient
{
    /// <summary>
    /// Shared result fields; RegisterPayment turns ResultCode into
    /// RegisterPaymentResponse.PaymentResult.
    /// </summary>
    public class BaseResponse
    {
        public string TransactionId { get; set; }

        public int ResultCode { get; set; }

        public string ResultDescription { get; set; }
    }
    /// <summary>
    /// CancelPayment sends every property as a form field of the same name.
    /// </summary>
    public class CancelPaymentRequest
    {
        public string TransactionId { get; set; }

        public string NoticeNumber { get; set; }

        public string ReceiptNumber { get; set; }

        public float Amount { get; set; }

        public DateTime CancelDate { get; set; }

        public string CancelReason { get; set; }

        public int PaymentProvider { get; set; }

        public int TerminalId { get; set; }
    }

    public class CancelPaymentResponse : BaseResponse
    {
        public float TotalAmountCancelled { get; set; }

        public float ContemptAmountCancelled { get; set; }
    }

    public class EvidenceResponse
    {

        public string EvidenceToken { get; set; }

        /// <summary>
        /// Typed as object, so the JSON value is kept in whatever form the deserializer produces
        /// for it.
        /// </summary>
        public object FileContents { get; set; }

        public string FileName { get; set; }

        public string MimeType { get; set; }

        public int Status { get; set; }

    }

    public class FineEnquiryResponse : BaseResponse
    {
        public List<FineDetail> Fines { get; set; } = new List<FineDetail>();
    }

    public class FineDetail
    {
        public string IssuingAuthorityCode { get; set; }

        public string NoticeNumber { get; set; }

        public DateTime? OffenceDate { get; set; }

        public string Location { get; set; }

        public string IdNumber { get; set; }

        public string VehicleRegistrationNumber { get; set; }

        public int Phase { get; set; }

        public bool PaymentAllowed { get; set; }

        public int PaymentNotAllowedCode { get; set; }

        public DateTime? DueDate { get; set; }

        public float TotalAmountDue { get; set; }

        public float ContemptOfCourtAmount { get; set; }

        public string SummonsNumber { get; set; }

        public string CaseNumber { get; set; }

        public int CourtCode { get; set; }

        public string CourtName { get; set; }

        public DateTime? CourtDate { get; set; }

        public string WarrantOfArrestNumber { get; set; }

        public bool WarrantOfArrestPending { get; set; }

        public List<EvidenceDetail> Evidence { get; set; } = new List<EvidenceDetail>();

        /// <summary>
        /// FineEnquiryWithCharges overwrites this from a separate charge request; FineEnquiry
        /// leaves whatever the fine reply held.
        /// </summary>
        public List<ChargeDetail> Charges { get; set; } = new List<ChargeDetail>();
    }
    public class EvidenceDetail
    {
        public string EvidenceToken { get; set; }

        public int EvidenceTypeCode { get; set; }
    }
    /// <summary>
    /// Static, so every service instance reads the same settings, and each service constructor
    /// overwrites the credentials.
    /// </summary>
    public static class Globals
    {
        public static TmtFileLogger tmtFileLogger { get; set; }
        /// <summary>
        /// Password holds the encrypted form, which is decrypted only when a session is requested.
        /// </summary>
        public static SessionDetailsRequest partnerCredentials { get; set; } = new SessionDetailsRequest();
    }
    public class RegisterPaymentRequest
    {
        public bool freshFine { get; set; }
        public string noticeNumber { get; set; }
        public float paymentAmount { get; set; }
        public DateTime paymentDate { get; set; }
        public int paymentMethod { get; set; }

        
        public int terminalId { get; set; }


        public string receiptNumber { get; set; }
        
        public int PaymentProvider { get; set; }


    }

    public class RegisterPaymentResponse : BaseResponse
    {
        public float AmountPaid { get; set; }

        public float ContemptAmountPaid { get; set; }

        /// <summary>
        /// Not read from the reply's own code field; RegisterPayment sets it from ResultCode, using
        /// UnknownCodeResponse for codes the enum lacks.
        /// </summary>
        public PaymentResult PaymentResult { get; set; }
    }

    public class RequestChargeResponse
    {
        public List<ChargeDetail> Charges { get; set; } = new List<ChargeDetail>();
    }

    public class ChargeDetail
    {

        public int Code { get; set; }

        public string Description { get; set; }

        public int Speed { get; set; }

        public string Zone { get; set; }
    }

    public class SessionDetailsRequest
    {
        public string Username { get; set; }

        public string Password { get; set; }
    }

    /// <summary>
    /// ExpiryDate drives renewal: the cached token is replaced once the local clock passes
    /// ExpiryDate minus 30 minutes.
    /// </summary>
    public class SessionResponse
    {

        public string UserName { get; set; }

        public string SessionToken { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime ExpiryDate { get; set; }

        public DateTime PasswordExpiryDate { get; set; }
    }
}
