using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Brameno.MelbeBex.TMTPaymentApiClient;
using Brameno.MelbeBex.TMTPaymentApiClient.Exceptions;
using TmtPaymentsApi;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the stand-in for the payments API server on a free loopback port.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        /// <summary>
        /// The path goes four directories up from the test output folder to the repository root, so
        /// it depends on how deep the build output is, for example
        /// tests/bin/Debug/&lt;framework&gt;.
        /// </summary>
        public static readonly string DataFile = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/TmtPaymentsApi/data.json"));
        public readonly string Url;
        private readonly PaymentsApiServer server;

        public StandIn() : this(null) { }

        internal StandIn(int? sessionSeconds)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // HttpListener prefixes must end in a slash. The client gets Url without one, matching
            // the form the example expects for the API URL.
            server = new PaymentsApiServer(Url + "/", DataFile);
            // Null keeps the session length from the data file. SessionIsRenewedAfterItExpires
            // passes 2 seconds.
            server.Data.SessionSeconds = sessionSeconds ?? server.Data.SessionSeconds;
            server.Start();
        }

        public void Dispose()
        {
            // Closing the listener makes the blocked GetContext call throw, and that ends the
            // background serving loop.
            server.Stop();
        }
    }

    // The service keeps credentials and key in static storage, so these tests run one at a time
    // in this class.
    public class ServiceTests : IClassFixture<StandIn>
    {
        private readonly StandIn standIn;

        public ServiceTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        private static TmtApiPaymentsClientService Service(string url, string username = "partner")
        {
            // Every client sends the same encrypted password and key. The username is the only
            // thing that changes, and that is how partner2 gets refused.
            return new TmtApiPaymentsClientService(new SessionDetailsRequest { Username = username, Password = LibraryTests.CipherText }, url, LibraryTests.Key);
        }

        [Fact]
        public void FineEnquiryFindsFinesByEachAttribute()
        {
            var service = Service(standIn.Url);
            Assert.Equal(new[] { "000100012345" }, service.FineEnquiry(NoticeEnquiryActions.NoticeNumber, "000100012345").Fines.ConvertAll(f => f.NoticeNumber));
            Assert.Equal(new[] { "000100012345", "000100012346" }, service.FineEnquiry(NoticeEnquiryActions.VehicleRegistrationNumber, "CA123456").Fines.ConvertAll(f => f.NoticeNumber));
            Assert.Equal(new[] { "000200054321" }, service.FineEnquiry(NoticeEnquiryActions.IDNumber, "7505055009081").Fines.ConvertAll(f => f.NoticeNumber));
        }

        [Fact]
        public void FineEnquiryWithChargesFillsEachFinesCharges()
        {
            var fines = Service(standIn.Url).FineEnquiryWithCharges(NoticeEnquiryActions.VehicleRegistrationNumber, "CA123456").Fines;
            Assert.Equal(new[] { 1301 }, fines[0].Charges.ConvertAll(c => c.Code));
            // Each fine's charges are filled from that fine's own notice number, so the first fine
            // gets one code and the second gets two.
            Assert.Equal(new[] { 2110, 3050 }, fines[1].Charges.ConvertAll(c => c.Code));
        }

        [Fact]
        public void RequestChargeGivesTheNoticesCharges()
        {
            var charge = Assert.Single(Service(standIn.Url).RequestCharge("000200054321").Charges);
            Assert.Equal(1305, charge.Code);
            Assert.Equal("100", charge.Zone);
        }

        [Fact]
        public void EvidenceHasFileContentsOnlyWhenAsked()
        {
            var service = Service(standIn.Url);
            var withImage = service.Evidence("EV-1001", true);
            Assert.Equal("image/png", withImage.MimeType);
            // The file contents arrive as Base64 text, so they are decoded and compared byte for
            // byte with blank.png next to data.json.
            Assert.Equal(File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(StandIn.DataFile), "blank.png")), Convert.FromBase64String((string)withImage.FileContents));
            Assert.Null(service.Evidence("EV-1001", false).FileContents);
        }

        [Fact]
        public void RegisterPaymentThenCancelIt()
        {
            var service = Service(standIn.Url);
            // 750.5 must equal the total due for this notice in data.json. A smaller or larger
            // amount would give UnderPayment or OverPayment instead.
            var payment = service.RegisterPayment(new RegisterPaymentRequest { noticeNumber = "000100012346", paymentAmount = 750.5f, receiptNumber = "R-1" });
            Assert.Equal(PaymentResult.PaymentProcessedSuccessfully, payment.PaymentResult);
            Assert.False(string.IsNullOrEmpty(payment.TransactionId));

            var cancel = service.CancelPayment(new CancelPaymentRequest { TransactionId = payment.TransactionId, NoticeNumber = "000100012346", ReceiptNumber = "R-1", Amount = 750.5f, CancelReason = "test" });
            // The cancelled amount is the amount recorded when the payment was registered.
            Assert.Equal(750.5f, cancel.TotalAmountCancelled);
        }

        [Fact]
        public void NothingFoundGivesEmptyLists()
        {
            var service = Service(standIn.Url);
            Assert.Empty(service.FineEnquiry(NoticeEnquiryActions.VehicleRegistrationNumber, "XX000").Fines);
            Assert.Empty(service.RequestCharge("999999999999").Charges);
        }

        [Fact]
        public void WrongPasswordMakesFineEnquiryThrow()
        {
            // partner2 has another password, and no cached token.
            var ex = Assert.Throws<UncaughtException>(() => Service(standIn.Url, "partner2").FineEnquiry(NoticeEnquiryActions.NoticeNumber, "000100012345"));
            // The failure comes out as an UncaughtException whose message starts with the name of
            // the client method.
            Assert.StartsWith("FineEnquiry - ", ex.Message);
        }

        [Fact]
        public void UnknownEvidenceTokenThrows()
        {
            var ex = Assert.Throws<UncaughtException>(() => Service(standIn.Url).Evidence("EV-0000", false));
            Assert.StartsWith("Evidence - ", ex.Message);
        }

        [Fact]
        public void TokenIsReusedWhileItsExpiryIsFar()
        {
            var service = Service(standIn.Url);
            // While the token's expiry is still far off, both calls must return the same cached
            // token rather than opening a new session.
            Assert.Equal(service.GetPartnerTokenFromCache("partner", standIn.Url), service.GetPartnerTokenFromCache("partner", standIn.Url));
        }

        [Fact]
        public void SessionIsRenewedAfterItExpires()
        {
            using (var shortSessions = new StandIn(2))
            {
                var service = Service(shortSessions.Url);
                Assert.Equal(2, service.FineEnquiry(NoticeEnquiryActions.VehicleRegistrationNumber, "CA123456").Fines.Count);
                System.Threading.Thread.Sleep(2500);
                Assert.Equal(2, service.FineEnquiry(NoticeEnquiryActions.VehicleRegistrationNumber, "CA123456").Fines.Count);
            }
        }
    }
}
