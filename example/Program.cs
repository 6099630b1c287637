/*
 * Runs one pass through the payments client from the command line. It sets up log4net console
 * logging and builds a service from the arguments. It looks up fines with their charges and prints
 * them, then reads the details of the first evidence item it finds. Finally it registers a payment
 * for the first fine that allows one and cancels that payment at once. The cancel step needs
 * values from the payment step: the transaction id, the receipt number and the amount paid.
 */
using System;
using System.Linq;
using Brameno.MelbeBex.TMTPaymentApiClient;
using log4net.Config;

namespace Example
{
    /// <summary>
    /// Arguments: API URL without a trailing slash, partner username, encrypted password,
    /// symmetric key, a NoticeEnquiryActions name and the value to look up.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            BasicConfigurator.Configure();
            // The constructor takes the session request first, then the URL, then the key, so
            // args[3] goes last even though it comes before the lookup arguments on the command
            // line.
            var service = new TmtApiPaymentsClientService(new SessionDetailsRequest { Username = args[1], Password = args[2] }, args[0], args[3]);

            // Enum.Parse matches the member name exactly, for example "VehicleRegistrationNumber",
            // and throws ArgumentException for any other text.
            var enquiry = service.FineEnquiryWithCharges((NoticeEnquiryActions)Enum.Parse(typeof(NoticeEnquiryActions), args[4]), args[5]);
            if (enquiry.Fines.Count == 0)
            {
                Console.WriteLine("No fines found");
                return;
            }
            foreach (FineDetail fine in enquiry.Fines)
            {
                Console.WriteLine("Fine {0} at {1}: {2} due, payment allowed {3}", fine.NoticeNumber, fine.Location, fine.TotalAmountDue, fine.PaymentAllowed);
                foreach (ChargeDetail charge in fine.Charges)
                    Console.WriteLine("  Charge {0}: {1}", charge.Code, charge.Description);
            }

            // SelectMany joins the evidence of every fine into one sequence, so item is null only
            // when no fine has any evidence.
            EvidenceDetail item = enquiry.Fines.SelectMany(f => f.Evidence).FirstOrDefault();
            if (item != null)
            {
                // Passing false asks for no file contents, which is enough here because only the
                // name and MIME type are printed.
                EvidenceResponse evidence = service.Evidence(item.EvidenceToken, false);
                Console.WriteLine("Evidence {0}: {1} ({2})", item.EvidenceToken, evidence.FileName, evidence.MimeType);
            }

            FineDetail payable = enquiry.Fines.FirstOrDefault(f => f.PaymentAllowed);
            if (payable == null)
                return;
            // The receipt number is kept in a variable so the cancel request below can send the
            // same value that the payment used.
            string receiptNumber = "R" + DateTime.Now.Ticks;
            RegisterPaymentResponse payment = service.RegisterPayment(new RegisterPaymentRequest { noticeNumber = payable.NoticeNumber, paymentAmount = payable.TotalAmountDue, paymentDate = DateTime.Now, receiptNumber = receiptNumber });
            Console.WriteLine("Payment of {0}: {1}, transaction {2}", payable.NoticeNumber, payment.PaymentResult, payment.TransactionId);

            // The transaction id and the amount come from the payment response, so the cancel
            // request matches what was actually recorded.
            CancelPaymentResponse cancel = service.CancelPayment(new CancelPaymentRequest { TransactionId = payment.TransactionId, NoticeNumber = payable.NoticeNumber, ReceiptNumber = receiptNumber, Amount = payment.AmountPaid, CancelDate = DateTime.Now, CancelReason = "Example" });
            Console.WriteLine("Cancelled: result {0}, amount {1}", cancel.ResultCode, cancel.TotalAmountCancelled);
        }
    }
}
