/*
 * Calls the remote payments API for fine lookups, per-notice charges, evidence, and payment
 * registration and cancellation. Each method first gets an authorized WebClient from the base
 * class, which may fetch a session token. It then sends a GET, or a form-encoded POST or DELETE,
 * to a path under URL and deserializes the UTF-8 JSON reply. The fine and charge lookups turn an
 * HTTP 400 into an empty result and other HTTP errors into their own exception. Failures before
 * the request, including token errors, and any deserialization error come out as
 * UncaughtException.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace Brameno.MelbeBex.TMTPaymentApiClient
{
    public class TmtApiPaymentsClientService : AuthorizeClient, ITmtApiPaymentsClientService

    {
        public TmtFileLogger tmtFileLogger { get; set; }
        /// <summary>
        /// Leaves URL and the decryption key unset, so they must be provided before any request
        /// method is called.
        /// </summary>
        public TmtApiPaymentsClientService()
        {
        }

        public string URL { get; set; }
        /// <summary>
        /// Writes the credentials and key into static state shared by every instance, so
        /// constructing a second service with other credentials changes the first one's too.
        /// tmtFileLogger is kept only when given.
        /// </summary>
        public TmtApiPaymentsClientService(SessionDetailsRequest partnerCredentials, string TmtApiClientUrl, string SymmetricKey, TmtFileLogger tmtFileLogger = null)
        {
            Globals.partnerCredentials = partnerCredentials;
            URL = TmtApiClientUrl;
            DECRYPTION_KEY = SymmetricKey;
            if (tmtFileLogger != null)
                this.tmtFileLogger = tmtFileLogger;
        }

        public FineEnquiryResponse FineEnquiry(NoticeEnquiryActions attribute, string value)
        {
            try
            {
                var httpClient = GetAuthorizeWebClient(URL);

                // attribute is sent as the enum's number, e.g. VehicleRegistrationNumber becomes
                // attribute=1; value is escaped so that spaces or & in a registration survive.
                var response = httpClient.DownloadData(string.Format("{0}/fine?attribute={1}&value={2}", URL, (int)attribute, Uri.EscapeDataString(value)));
                //convert the response data into a string format
                string json = Encoding.UTF8.GetString(response);
                return JsonConvert.DeserializeObject<FineEnquiryResponse>(json);
            }
            catch (WebException WebEx)
            {
                // Only a protocol error with a response carries a status code. HTTP 400 is read as
                // no matching fines and gives an empty list; any other HTTP status or a network
                // failure becomes FineEnquiryException.
                if (WebEx.Status == WebExceptionStatus.ProtocolError && WebEx.Response != null)
                {
                    HttpWebResponse resp = (HttpWebResponse)WebEx.Response;
                    if (resp.StatusCode == HttpStatusCode.BadRequest)
                    {
                        return new FineEnquiryResponse { Fines = new System.Collections.Generic.List<FineDetail>() };
                    }
                }
                throw new Exceptions.FineEnquiryException(value);
            }
            catch (Exceptions.FineEnquiryException)
            {
                throw new Exceptions.FineEnquiryException(value);
            }
            catch (Exception ex)
            {
                throw new Exceptions.UncaughtException("FineEnquiry", ex);
            }
        }

        /// <summary>
        /// Performs the same lookup as FineEnquiry, then one charge request per returned fine, so n
        /// fines cost n+1 API calls plus any token renewals.
        /// </summary>
        public FineEnquiryResponse FineEnquiryWithCharges(NoticeEnquiryActions attribute, string value)
        {
            try
            {
                var httpClient = GetAuthorizeWebClient(URL);

                var response = httpClient.DownloadData(string.Format("{0}/fine?attribute={1}&value={2}", URL, (int)attribute, Uri.EscapeDataString(value)));
                //convert the response data into a string format
                string json = Encoding.UTF8.GetString(response);
                FineEnquiryResponse fineEnquiryResponse = JsonConvert.DeserializeObject<FineEnquiryResponse>(json);
                // If the JSON omits Fines, the initializer leaves an empty list and no charge
                // calls are made. An explicit null Fines throws here and ends as
                // UncaughtException.
                foreach(FineDetail fine in fineEnquiryResponse.Fines)
                {
                    // An HTTP 400 on one charge gives that fine an empty Charges list. Any other
                    // charge failure leaves through the general catch as UncaughtException,
                    // discarding the fines already fetched.
                    RequestChargeResponse requestChargeResponse = RequestCharge(fine.NoticeNumber);
                    fine.Charges = requestChargeResponse.Charges;                    
                }
                return fineEnquiryResponse;
            }
            catch (WebException WebEx)
            {
                if (WebEx.Status == WebExceptionStatus.ProtocolError && WebEx.Response != null)
                {
                    HttpWebResponse resp = (HttpWebResponse)WebEx.Response;
                    if (resp.StatusCode == HttpStatusCode.BadRequest)
                    {
                        return new FineEnquiryResponse { Fines = new System.Collections.Generic.List<FineDetail>() };
                    }
                }
                throw new Exceptions.FineEnquiryException(value);
            }
            catch (Exceptions.FineEnquiryException)
            {
                throw new Exceptions.FineEnquiryException(value);
            }
            catch (Exception ex)
            {
                throw new Exceptions.UncaughtException("FineEnquiryWithCharges", ex);
            }
        }
        

        public RequestChargeResponse RequestCharge(string noticenumber)
        {
            try
            {
                var httpClient = GetAuthorizeWebClient(URL);

                var response = httpClient.DownloadData(URL + "/charge?noticenumber=" + noticenumber);
                //convert the response data into a string format
                string json = Encoding.UTF8.GetString(response);
                // Unlike the fine lookups, this reply is a bare JSON array, so it is wrapped into
                // a RequestChargeResponse here.
                RequestChargeResponse requestChargeResponse = new RequestChargeResponse();
                requestChargeResponse.Charges = JsonConvert.DeserializeObject<System.Collections.Generic.List<ChargeDetail>>(json);

                return requestChargeResponse;
            }
            catch (WebException WebEx)
            {
                if (WebEx.Status == WebExceptionStatus.ProtocolError && WebEx.Response != null)
                {
                    HttpWebResponse resp = (HttpWebResponse)WebEx.Response;
                    if (resp.StatusCode == HttpStatusCode.BadRequest)
                    {
                        // HTTP 400 means no charges; other HTTP or network errors become
                        // RequestChargeException.
                        return new RequestChargeResponse { Charges = new System.Collections.Generic.List<ChargeDetail>() };
                    }
                }
                throw new Exceptions.RequestChargeException(noticenumber);
            }
            catch (Exceptions.RequestChargeException)
            {
                throw new Exceptions.RequestChargeException(noticenumber);
            }
            catch (Exception ex)
            {
                throw new Exceptions.UncaughtException("RequestCharge", ex);
            }
        }

        public EvidenceResponse Evidence(string evidenceToken, bool includeImage)
        {
            // There is no WebException branch, so every unsuccessful HTTP status, including 400,
            // reaches the caller as UncaughtException.
            try
            {
                var httpClient = GetAuthorizeWebClient(URL);

                // includeImage is written by bool.ToString, giving True or False in the query.
                var response = httpClient.DownloadData(string.Format("{0}/evidence?evidenceToken={1}&includeImage={2}", URL, evidenceToken, includeImage));
                //convert the response data into a string format
                string json = Encoding.UTF8.GetString(response);
                return JsonConvert.DeserializeObject<EvidenceResponse>(json);

            }
            catch (Exceptions.EvidenceException)
            {
                throw new Exceptions.EvidenceException(evidenceToken);
            }
            catch (Exception ex)
            {

                throw new Exceptions.UncaughtException("Evidence", ex);
            }

        }

        public RegisterPaymentResponse RegisterPayment(RegisterPaymentRequest request)
        {
            try
            {
                var httpClient = GetAuthorizeWebClient(URL);
                string method = "POST";

                NameValueCollection formData = new NameValueCollection();
                // Every field is sent as a form value; booleans and numbers use ToString, so
                // freshFine true is sent as True.
                formData.Add("freshFine", request.freshFine.ToString());
                formData.Add("noticeNumber", request.noticeNumber);
                // Invariant culture keeps a dot as the decimal separator whatever the local
                // culture, so 12.5 is sent as 12.5 and not as 12,5.
                formData.Add("paymentAmount", request.paymentAmount.ToString(CultureInfo.InvariantCulture));
                // Sent as today's local date in the current culture's short date format.
                formData.Add("paymentDate", DateTime.Now.ToShortDateString());
                formData.Add("paymentMethod", request.paymentMethod.ToString());
                formData.Add("terminalId", request.terminalId.ToString());
                formData.Add("receiptNumber", request.receiptNumber.ToString());
                formData.Add("PaymentProvider", request.PaymentProvider.ToString());

                var response = httpClient.UploadValues(URL + "/payment", method, formData);

                string json = Encoding.UTF8.GetString(response);
                RegisterPaymentResponse registerPaymentResponse = JsonConvert.DeserializeObject<RegisterPaymentResponse>(json);
               
                // ResultCode is mapped onto PaymentResult when it is one of the enum's values. For
                // example, 6 gives PaymentProcessedSuccessfully, while 5, which the enum lacks,
                // gives UnknownCodeResponse.
                if (Enum.IsDefined(typeof(PaymentResult), registerPaymentResponse.ResultCode))
                    registerPaymentResponse.PaymentResult = (PaymentResult)registerPaymentResponse.ResultCode;
                else
                    registerPaymentResponse.PaymentResult = PaymentResult.UnknownCodeResponse;

                return registerPaymentResponse;

            }
            catch (Exceptions.RegisterPaymentException)
            {
                throw new Exceptions.RegisterPaymentException(request.noticeNumber);
            }
            catch (Exception ex)
            {
                throw new Exceptions.UncaughtException("RegisterPayment", ex);
            }


        }

        public CancelPaymentResponse CancelPayment(CancelPaymentRequest request)
        {
            try
            {
                var httpClient = GetAuthorizeWebClient(URL);
                // Cancellation goes to the same /payment path as registration; the DELETE verb
                // tells them apart, and the fields travel as a form body.
                string method = "DELETE";

                NameValueCollection formData = new NameValueCollection();
                formData.Add("TransactionId", request.TransactionId.ToString());
                formData.Add("NoticeNumber", request.NoticeNumber);
                formData.Add("ReceiptNumber", request.ReceiptNumber.ToString());
                // Invariant culture keeps the decimal point fixed, as paymentAmount does in
                // RegisterPayment.
                formData.Add("Amount", request.Amount.ToString(CultureInfo.InvariantCulture));
                // CancelDate uses the current culture's ToString format.
                formData.Add("CancelDate", request.CancelDate.ToString());
                formData.Add("CancelReason", request.CancelReason);
                formData.Add("PaymentProvider", request.PaymentProvider.ToString());
                formData.Add("TerminalId", request.TerminalId.ToString());


                var response = httpClient.UploadValues(URL + "/payment", method, formData);

                string json = Encoding.UTF8.GetString(response);
                // Returned as deserialized, without the result-code mapping that RegisterPayment
                // applies.
                return JsonConvert.DeserializeObject<CancelPaymentResponse>(json);
            }
            catch (Exceptions.CancelPaymentException)
            {
                throw new Exceptions.CancelPaymentException(request.NoticeNumber);
            }
            catch (Exception ex)
            {
                throw new Exceptions.UncaughtException("CancelPayment", ex);
            }


        }

    }
}
