/*
 * Obtains and caches a session token for the configured partner, and builds a WebClient that sends
 * it. GetAuthorizeWebClient tags each request with a new identifier and then asks
 * GetPartnerTokenFromCache for a token. That method reuses the cached SessionResponse keyed by
 * username plus URL, and calls GetSessionToken only when nothing is cached or the token is within
 * 30 minutes of expiry. Credentials come from the static Globals.partnerCredentials and the static
 * DECRYPTION_KEY, so both must be set before the first call.
 */
using log4net;
using Newtonsoft.Json;
using Brameno.MelbeBex.TMTPaymentApiClient.Exceptions;
using System;
using System.Collections.Specialized;
using System.Net;
using Brameno.MelbeBex.TMTPaymentApiEncrypterAndDecrypter;
using System.Text;

namespace Brameno.MelbeBex.TMTPaymentApiClient
{
    public class AuthorizeClient
    {
        static ILog logger = LogManager.GetLogger("TMTSessionLogging");
        /// <summary>
        /// Set on each call to GetAuthorizeWebClient and used only to tie that call's log lines
        /// together.
        /// </summary>
        private Guid RequestIdentifier { get; set; }

        /// <summary>
        /// Static, so the key given to the most recently constructed service applies to every
        /// instance; it decrypts the stored partner password.
        /// </summary>
        protected static string DECRYPTION_KEY { get; set; }

        private SessionResponse GetSessionToken(string URL)
        {
            WebClient client = new WebClient();
            string method = "POST";

            NameValueCollection formData = new NameValueCollection();

            // The stored password is ciphertext and is decrypted only here, just before the form
            // is built.
            string password = AesOperation.DecryptString(DECRYPTION_KEY, Globals.partnerCredentials.Password);

            formData.Add("Username", Globals.partnerCredentials.Username);
            formData.Add("Password", password);

            
            // Posts the form-encoded credentials to the base URL plus /session; a failed request
            // throws out of this method.
            var response = client.UploadValues(URL + "/session", method, formData);
            

            // convert the response data into a JSON String
            string json = Encoding.UTF8.GetString(response);
            SessionResponse sessionResponse = JsonConvert.DeserializeObject<SessionResponse>(json);

            // The response is returned even when it carries no token; only this log line depends
            // on it. The logged time is the 30-minute early cutoff, not the raw expiry.
            if (!string.IsNullOrEmpty(sessionResponse.SessionToken))
                logger.Debug(string.Format("{0} : New Session Token Generated for {1} expires on {2}", RequestIdentifier, Globals.partnerCredentials.Username, sessionResponse.ExpiryDate.Subtract(new TimeSpan(0, 30, 0))));
         

            return sessionResponse;

        }

        public string GetPartnerTokenFromCache(string partnerUsername, string URL)
        {
            // The key is a plain concatenation, e.g. user p1 with URL U gives p1U.
            string key = partnerUsername + URL;
            var sessionResponse = CacheEngine.Get<SessionResponse>(key);

            // Three cases: nothing cached, a token past its early cutoff, or a usable token. With
            // an ExpiryDate of 12:00, a call at 11:31 fetches a new token and a call at 11:29
            // reuses the cached one.
            if (sessionResponse == null)
            {
                sessionResponse = this.GetSessionToken(URL);
                CacheEngine.Add(key, sessionResponse);
                logger.Info(string.Format("{0} : Token Cached for {1} ", RequestIdentifier, partnerUsername) + string.Format("expires {0}", sessionResponse.ExpiryDate.Subtract(new TimeSpan(0, 30, 0))));
            }

            else if (DateTime.Now > sessionResponse.ExpiryDate.Subtract(new TimeSpan(0, 30, 0)))
            {
                logger.Info(string.Format("{0} : Session Token expired for {1} ", RequestIdentifier, partnerUsername) + string.Format("expired on {0}", sessionResponse.ExpiryDate.Subtract(new TimeSpan(0, 30, 0))));
                // Assigns the new response both to the cache and to the local variable, so the
                // token returned below is the fresh one.
                CacheEngine.Refresh(key, sessionResponse = GetSessionToken(URL));
            }

            else
            {
                logger.Info(string.Format("{0} : Session Token used for {1} ", RequestIdentifier, partnerUsername) + string.Format("expires {0}", sessionResponse.ExpiryDate.Subtract(new TimeSpan(0, 30, 0))));
            }

            return sessionResponse.SessionToken;
        }

        protected WebClient GetAuthorizeWebClient(string URL)
        {
            try
            {
                // Set before the token lookup so the cache and session log lines carry this
                // request's identifier.
                this.RequestIdentifier = Guid.NewGuid();

                logger.Info(string.Format("Authorize web client for request {0}", RequestIdentifier));
                WebClient client = new WebClient();
                // The header value is the word SessionToken, a space, then the token.
                client.Headers.Add("Authorization", "SessionToken " + GetPartnerTokenFromCache(Globals.partnerCredentials.Username, URL));
              
                logger.Info(string.Empty);
              
                return client;
            }
            catch (AuthorizeException ae)
            {
                // Authorization failures keep their type and are rethrown after logging.
                logger.Error(string.Format("Authorize Exception thrown while connecting to {0} for request {1}: ", URL, RequestIdentifier), ae);
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure, including a failed /session request, is logged and wrapped in
                // UncaughtException.
                logger.Error(string.Format("Exception thrown while connecting to {0} for request {1}: ", URL, RequestIdentifier), ex);
                throw new UncaughtException("GetAuthorizeHttpClient", ex);
            }
        }
    }
}
