// Stand-in for the payments API server, which can't be had here: a small working replacement on
// HttpListener that serves the partner accounts, fines, charges and evidence of a data file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Brameno.MelbeBex.TMTPaymentApiClient;
using Newtonsoft.Json;

namespace TmtPaymentsApi
{
    public class StubData
    {
        public int SessionSeconds { get; set; }
        public List<SessionDetailsRequest> Accounts { get; set; }
        public List<FineDetail> Fines { get; set; }
        public Dictionary<string, List<ChargeDetail>> Charges { get; set; }
        public List<EvidenceResponse> Evidence { get; set; }
    }

    public class PaymentsApiServer
    {
        public StubData Data { get; }
        private readonly string folder;
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, DateTime> sessions = new Dictionary<string, DateTime>();
        private readonly Dictionary<string, RegisterPaymentRequest> payments = new Dictionary<string, RegisterPaymentRequest>();

        // Indexed by the integer of NoticeEnquiryActions.
        private static readonly Func<FineDetail, string>[] enquiryFields = { f => f.NoticeNumber, f => f.VehicleRegistrationNumber, f => f.IdNumber };

        public PaymentsApiServer(string prefix, string dataFile)
        {
            Data = JsonConvert.DeserializeObject<StubData>(File.ReadAllText(dataFile));
            folder = Path.GetDirectoryName(Path.GetFullPath(dataFile));
            listener.Prefixes.Add(prefix);
        }

        public static void Main(string[] args)
        {
            PaymentsApiServer server = new PaymentsApiServer(args[0], args[1]);
            server.listener.Start();
            Console.WriteLine("Payments API stand-in listening on " + args[0]);
            server.Serve();
        }

        public void Start()
        {
            listener.Start();
            new System.Threading.Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                int status = 500;
                object body = null;
                try
                {
                    status = Handle(context.Request, out body);
                }
                catch (Exception ex)
                {
                    body = ex.Message;
                }
                context.Response.StatusCode = status;
                if (body != null)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                context.Response.Close();
            }
        }

        private int Handle(HttpListenerRequest request, out object body)
        {
            body = null;
            string route = request.HttpMethod + " " + request.Url.AbsolutePath;
            var query = request.QueryString;
            var form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());

            if (route == "POST /session")
            {
                if (!Data.Accounts.Any(a => a.Username == form["Username"] && a.Password == form["Password"]))
                    return 401;
                string token = Guid.NewGuid().ToString("N");
                sessions[token] = DateTime.Now.AddSeconds(Data.SessionSeconds);
                body = new SessionResponse { UserName = form["Username"], SessionToken = token, CreatedDate = DateTime.Now, ExpiryDate = sessions[token] };
                return 200;
            }

            string header = request.Headers["Authorization"] ?? "";
            DateTime expiry;
            if (!header.StartsWith("SessionToken ") || !sessions.TryGetValue(header.Substring(13), out expiry) || DateTime.Now >= expiry)
                return 401;

            switch (route)
            {
                case "GET /fine":
                    var field = enquiryFields[int.Parse(query["attribute"])];
                    var fines = Data.Fines.Where(f => field(f) == query["value"]).ToList();
                    body = new FineEnquiryResponse { Fines = fines };
                    return fines.Count == 0 ? 400 : 200;

                case "GET /charge":
                    List<ChargeDetail> charges;
                    if (!Data.Charges.TryGetValue(query["noticenumber"], out charges))
                        return 400;
                    body = charges;
                    return 200;

                case "GET /evidence":
                    EvidenceResponse evidence = Data.Evidence.FirstOrDefault(e => e.EvidenceToken == query["evidenceToken"]);
                    if (evidence == null)
                        return 404;
                    body = new EvidenceResponse
                    {
                        EvidenceToken = evidence.EvidenceToken,
                        FileName = evidence.FileName,
                        MimeType = evidence.MimeType,
                        Status = evidence.Status,
                        FileContents = query["includeImage"] == "True" ? Convert.ToBase64String(File.ReadAllBytes(Path.Combine(folder, evidence.FileName))) : null
                    };
                    return 200;

                case "POST /payment":
                    body = RegisterPayment(form);
                    return 200;

                case "DELETE /payment":
                    RegisterPaymentRequest payment;
                    if (!payments.TryGetValue(form["TransactionId"] ?? "", out payment) || payment.noticeNumber != form["NoticeNumber"])
                        return 400;
                    payments.Remove(form["TransactionId"]);
                    body = new CancelPaymentResponse { TransactionId = form["TransactionId"], ResultCode = (int)PaymentResult.PaymentProcessedSuccessfully, TotalAmountCancelled = payment.paymentAmount };
                    return 200;
            }
            return 404;
        }

        private RegisterPaymentResponse RegisterPayment(System.Collections.Specialized.NameValueCollection form)
        {
            FineDetail fine = Data.Fines.FirstOrDefault(f => f.NoticeNumber == form["noticeNumber"]);
            PaymentResult result;
            if (fine == null)
                result = PaymentResult.NoticeNumberDoesNotExist;
            else if (!fine.PaymentAllowed)
                result = PaymentResult.PaymentNotAllowed;
            else if (payments.Values.Any(p => p.noticeNumber == fine.NoticeNumber && p.receiptNumber == form["receiptNumber"]))
                result = PaymentResult.DuplicatePayment;
            else
            {
                // The client formats the amount with the invariant culture.
                float amount = float.Parse(form["paymentAmount"], CultureInfo.InvariantCulture);
                string transactionId = Guid.NewGuid().ToString("N");
                payments[transactionId] = new RegisterPaymentRequest { noticeNumber = fine.NoticeNumber, receiptNumber = form["receiptNumber"], paymentAmount = amount };
                result = amount < fine.TotalAmountDue ? PaymentResult.UnderPayment : amount > fine.TotalAmountDue ? PaymentResult.OverPayment : PaymentResult.PaymentProcessedSuccessfully;
                return new RegisterPaymentResponse { ResultCode = (int)result, ResultDescription = result.ToString(), TransactionId = transactionId, AmountPaid = amount };
            }
            return new RegisterPaymentResponse { ResultCode = (int)result, ResultDescription = result.ToString() };
        }
    }
}
