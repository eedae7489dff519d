using System;
using System.IO;
using IXVARO.EdaCommon.Configuration;
using IXVARO.EdaCommon.Encryption;
using IXVARO.EdaCommon.Util;
using Xunit;

namespace IXVARO.EdaCommon.Tests
{
    public class EdaCommonTests
    {
        [Fact]
        public void IncrementKeepsPrefixAndWidthAndCarries()
        {
            // Digits carry leftwards while the width is kept: 0099 becomes 0100. A carry past the
            // first digit widens the number, so 999 becomes 1000.
            Assert.Equal("ABC124", Numbering.Increment("ABC123"));
            Assert.Equal("DOC0100", Numbering.Increment("DOC0099"));
            Assert.Equal("1000", Numbering.Increment("999"));
            // Input that is only whitespace, or that has no trailing digit, gets a 1. The blank is
            // dropped, while "ABC-" keeps its text.
            Assert.Equal("1", Numbering.Increment(" "));
            Assert.Equal("ABC-1", Numbering.Increment("ABC-"));
            // Letters carry as well: z wraps to a and bumps the letter before it.
            Assert.Equal("ba", Numbering.Increment("az"));
            // Attachment 3 of 12 is padded here to two digits inside the brackets.
            Assert.Equal("DOC001[03-12]", Numbering.AddAttachNumbering("DOC001", 3, 12));
        }

        [Fact]
        public void UuidBuildsAStoragePathOfAtMostAThousandItemsPerFolder()
        {
            var uuid = UuidGen.CreateUuid(2, 5, 1234, 3);
            Assert.Equal("2-5-1234.3", uuid);
            // From 2-5-1234.3, the third part modulo 1000 (1234 gives 234) forms a folder level,
            // so no folder holds more than a thousand items. The full number and its suffix name
            // the leaf.
            Assert.Equal("2\\5\\234\\3\\1234.3", UuidGen.StoragePathFromUuid(uuid));
            // Without a dot suffix the leaf gets .0, and 7 modulo 1000 is 7.
            Assert.Equal("2\\5\\7\\0\\7.0", UuidGen.StoragePathFromUuid("2-5-7"));
            Assert.Throws<FormatException>(() => UuidGen.StoragePathFromUuid("2-x-7"));
        }

        [Fact]
        public void SecretsRoundTripAndDecryptPicksTheSchemeByToken()
        {
            var encryptor = new Encryptor();

            var ixvaro = encryptor.Encrypt("s3cret pässword");
            Assert.StartsWith(Encryptor.IxvaroToken, ixvaro);
            Assert.Equal("s3cret pässword", encryptor.Decrypt(ixvaro));

            var eda = encryptor.EncryptUsingEda("s3cret");
            Assert.StartsWith(Encryptor.EdaToken, eda);
            Assert.Equal("s3cret", encryptor.Decrypt(eda));

            // Empty text encrypts to empty, and null decrypts to empty rather than throwing.
            Assert.Equal(string.Empty, encryptor.Encrypt(""));
            Assert.Equal(string.Empty, encryptor.Decrypt(null));
            Assert.Throws<NotImplementedException>(() => encryptor.Decrypt("no token"));
            // The legacy token is recognised by its prefix but cannot be decrypted.
            Assert.Throws<NotImplementedException>(() => encryptor.Decrypt(Encryptor.LegacyIxvaroToken + "x"));
        }

        [Fact]
        public void TamperedIxvaroSecretDecryptsToEmpty()
        {
            var encryptor = new Encryptor();
            var text = encryptor.Encrypt("value").Substring(Encryptor.IxvaroToken.Length);
            var bytes = Convert.FromBase64String(text);
            // Flipping one bit in the last byte must give empty text, not altered text and not an
            // exception.
            bytes[bytes.Length - 1] ^= 1;
            Assert.Equal(string.Empty, encryptor.Decrypt(Encryptor.IxvaroToken + Convert.ToBase64String(bytes)));
        }

        // CommonIni.Create/Save round trip: waits for 022 IniHandler to read/write INI files off Windows
        // (it calls kernel32 GetPrivateProfileString, which Mono does not have).
    }
}
