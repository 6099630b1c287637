/*
 * Unit tests for the library parts that work without a server: AES decryption, TmtFileLogger and
 * CacheEngine. Key and CipherText are public because ServiceTests reuses them as the key and
 * encrypted password of every client it builds.
 */
using System;
using System.IO;
using Brameno.MelbeBex.TMTPaymentApiClient;
using Brameno.MelbeBex.TMTPaymentApiClient.Exceptions;
using Brameno.MelbeBex.TMTPaymentApiEncrypterAndDecrypter;
using Xunit;

namespace Tests
{
    public class LibraryTests
    {
        // Made by: printf %s 'Partner#Pass1' | openssl enc -aes-256-cbc -K <hex of Key> -iv 0...0 -base64
        public const string Key = "0123456789abcdef0123456789abcdef";
        public const string CipherText = "epxKAeWP0mJ5oVrIsLxO0Q==";

        [Fact]
        public void DecryptStringReadsOpensslCiphertextAndRefusesAnotherKey()
        {
            Assert.Equal("Partner#Pass1", AesOperation.DecryptString(Key, CipherText));
            // ThrowsAny accepts any exception type. A wrong key of the right length is only
            // detected when the decrypted padding turns out invalid, so the exact exception type
            // is not fixed.
            Assert.ThrowsAny<Exception>(() => AesOperation.DecryptString("fedcba9876543210fedcba9876543210", CipherText));
        }

        [Fact]
        public void FileLoggerAppendsEachEntry()
        {
            // The directory name is a new GUID and does not exist yet, so the test also depends on
            // the logger creating it. Each run starts with an empty log.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var logger = new TmtFileLogger(dir, "tmt.log");

            Assert.True(logger.LogInformation("first entry"));
            Assert.True(logger.LogDebug("second entry", 42));
            Assert.True(logger.LogError("third entry", new Exception("outer failure", new Exception("inner failure"))));

            string text = File.ReadAllText(Path.Combine(dir, "tmt.log"));
            Assert.Contains("Information: first entry", text);
            // This checks the layout of an entry: the line number comes before the message, with
            // Environment.NewLine between them.
            Assert.Contains("Line Number: 42" + Environment.NewLine + "Message: second entry", text);
            // Both the outer and the inner exception messages must appear, in that order.
            Assert.Contains("Message: third entry" + Environment.NewLine + "Exception Details: outer failure" + Environment.NewLine + "Inner Exception Details: inner failure", text);
        }

        [Fact]
        public void FileLoggerWithoutPathThrowsUncaughtException()
        {
            // With no folder or file name, the logging failure comes out as an UncaughtException
            // whose message starts with the method name.
            var ex = Assert.Throws<UncaughtException>(() => new TmtFileLogger().LogInformation("lost"));
            Assert.StartsWith("LogInformation - ", ex.Message);
        }

        [Fact]
        public void SerializeObjectGivesXml()
        {
            string xml = new TmtFileLogger().SerializeObject(new ChargeDetail { Code = 1301, Zone = "60" });
            Assert.Contains("<Code>1301</Code>", xml);
            Assert.Contains("<Zone>60</Zone>", xml);
        }

        [Fact]
        public void CacheEngineAddGetRefreshRemove()
        {
            // CacheEngine is static and shared by all tests, so a GUID key keeps this test apart
            // from any other entries.
            string key = Guid.NewGuid().ToString();
            Assert.Null(CacheEngine.Get<string>(key));

            CacheEngine.Add(key, "first");
            CacheEngine.Add(key, "second");
            // Add leaves an existing entry in place, so the second value is dropped. Refresh is
            // the call that replaces a value.
            Assert.Equal("first", CacheEngine.Get<string>(key));

            CacheEngine.Refresh(key, "third");
            Assert.Equal("third", CacheEngine.Get<string>(key));

            CacheEngine.Remove(key);
            Assert.False(CacheEngine.Has(key));
        }
    }
}
