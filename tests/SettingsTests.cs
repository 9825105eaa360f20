/*
 * Checks the service's RegKey and ClassLibrary's Cryptography against a temp file, without using
 * the install folder.
 */
using System.IO;
using ClassLibrary;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using ServiceSetting;
using Xunit;

namespace Tests
{
    public class SettingsTests
    {
        [Fact]
        public void NewSettingFileReadsBackWithItsEncryptedFieldsDecrypted()
        {
            string path = Path.GetTempFileName();
            RegKey.CreateFile(NullLogger.Instance, path);

            // On disk, BaseUrl is not in plain text; ReadJsonInfo decrypts it on reading.
            var stored = JObject.Parse(File.ReadAllText(path));
            string storedUrl = (string)stored["SettingInfoList"][0]["FormInfo"]["BaseUrl"];
            Assert.NotEqual("https://appmanager.example", storedUrl);

            UserInfoDTO info = RegKey.ReadJsonInfo(NullLogger.Instance, path);
            // A new file holds 12 entries, an empty Salla client_id and a localhost redirect URI.
            Assert.Equal(12, info.SettingInfoList.Count);
            Assert.Equal("https://appmanager.example", info.SettingInfoList[0].FormInfo.BaseUrl);
            Assert.Equal("", info.SallaOAuth2.client_id);
            Assert.Equal("http://localhost:8081/", info.SallaOAuth2.redirectUri);
        }

        [Fact]
        public void EncryptedFieldRoundTripsAndEmptyStaysEmpty()
        {
            string cipher = Cryptography.EncryptPlainTextToCipherText("sa-password");
            Assert.NotEqual("sa-password", cipher);
            Assert.Equal("sa-password", Cryptography.DecryptCipherTextToPlainText(cipher));
            // Encrypting and then decrypting an empty string gives the empty string back.
            Assert.Equal("", Cryptography.DecryptCipherTextToPlainText(Cryptography.EncryptPlainTextToCipherText("")));
        }
    }
}
