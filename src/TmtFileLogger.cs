/*
 * Holds the enums that map API codes to names, and a small file logger. Each Log method appends
 * one fixed-format block, headed by the current short date and ended by a dashed separator and a
 * blank line. The block goes to the file joined from the constructor's directory and file name. A
 * Log method returns true on success and wraps any I/O failure in UncaughtException.
 * SerializeObject renders an object as XML text.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Brameno.MelbeBex.TMTPaymentApiClient.Exceptions;

namespace Brameno.MelbeBex.TMTPaymentApiClient
{
    /// <summary>
    /// Values are sent as numbers in the fine lookup, e.g. IDNumber as attribute=2, so changing
    /// them changes the requests.
    /// </summary>
    public enum NoticeEnquiryActions
    {
        NoticeNumber = 0,
        VehicleRegistrationNumber = 1,
        IDNumber = 2,
    }
    /// <summary>
    /// Values mirror the API's ResultCode numbers. RegisterPayment maps any code not listed here to
    /// UnknownCodeResponse (101), and a reply code of 101 maps there as well.
    /// </summary>
    public enum PaymentResult
    {
        PaymentProcessedSuccessfully = 6,

        DuplicatePayment = 7,

        UnderPayment = 8,

        OverPayment = 9,

        NoticeNumberDoesNotExist = 2,

        UnauthorizedPayment = 10,

        DuplicateFreshFine = 18,

        DuplicateUnderPayment = 21,

        DuplicateOverPayment = 22,

        PaymentNotAllowed = 23,

        ValidationFailure = 99,

        UnknownCodeResponse = 101
    }

    public interface ITmtFileLogger
    {
        bool LogDebug(string message, int lineNumber);
        bool LogInformation(string message);
        bool LogError(string message, Exception ex);
    }
    public class TmtFileLogger : ITmtFileLogger
    {
        private string PATH { get; set; }
        /// <summary>
        /// Leaves PATH null, so every Log call then fails with UncaughtException.
        /// </summary>
        public TmtFileLogger()
        {
        }

        public TmtFileLogger(string path, string fileName)
        {
            // Joined with a backslash, so directory C:\logs and file tmt.log give C:\logs\tmt.log.
            PATH = path + "\\" + fileName;

            //log file directory
            if (!Directory.Exists(PATH))
                Directory.CreateDirectory(path);

        }

        public bool LogDebug(string message, int lineNumber)
        {
            try
            {
                // The stamp is the short date only, so all entries from one day carry the same
                // stamp; lineNumber is written as given.
                File.AppendAllText(PATH, string.Format(
                    @"Date Created: {0}" + Environment.NewLine +
                    @"Line Number: {1}" + Environment.NewLine +
                    @"Message: {2}" + Environment.NewLine +
                    @"--------------------------------------------------------------------------" + Environment.NewLine + Environment.NewLine,
                    DateTime.Now.ToShortDateString(), lineNumber, message));
            }
            catch (TmtFileLoggerException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // AppendAllText creates the file if it is absent; failures such as a missing
                // directory or denied access come out as UncaughtException naming this method.
                throw new UncaughtException("LogDebug", ex);
            }
            return true;
        }

        public bool LogError(string message, Exception ex)
        {
            try
            {
                // Only the first level of InnerException is written, and deeper causes are
                // dropped. A null ex throws inside the try and is wrapped like an I/O failure.
                File.AppendAllText(PATH, string.Format(
                    @"Date Created: {0}" + Environment.NewLine +
                    @"Message: {1}" + Environment.NewLine +
                    @"Exception Details: {2}" + Environment.NewLine +
                    @"Inner Exception Details: {3}" + Environment.NewLine +
                    @"--------------------------------------------------------------------------" + Environment.NewLine + Environment.NewLine,
                    DateTime.Now.ToShortDateString(), message, ex.Message, ex.InnerException != null ? ex.InnerException.Message : string.Empty));
            }
            catch (TmtFileLoggerException)
            {
                throw;
            }
            catch (Exception ex2)
            {
                throw new UncaughtException("LogError", ex2);
            }
            return true;
        }

        public bool LogInformation(string message)
        {
            try
            {
                File.AppendAllText(PATH, string.Format(
                    @"Date Created: {0}" + Environment.NewLine +
                    @"Information: {1}" + Environment.NewLine +
                    @"--------------------------------------------------------------------------" + Environment.NewLine + Environment.NewLine,
                    DateTime.Now.ToShortDateString(), message));
            }
            catch (TmtFileLoggerException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new UncaughtException("LogInformation", ex);
            }
            return true;
        }

        public string SerializeObject<T>(T toSerialize)
        {
            // Uses the runtime type, so a derived object is serialized with its own properties. A
            // null argument throws before serialization, and the type needs the public
            // parameterless constructor that XmlSerializer requires.
            XmlSerializer xmlSerializer = new XmlSerializer(toSerialize.GetType());

            using (StringWriter textWriter = new StringWriter())
            {
                xmlSerializer.Serialize(textWriter, toSerialize);
                return textWriter.ToString();
            }
        }

    }
}
