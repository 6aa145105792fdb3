using System;
using System.IO;
using Xunit;
using ZenreRel.Business.Helpers;
using ZenreRel.Types;

namespace ZenreRel.Tests
{
    public class SettingsTests
    {
        private static readonly byte[] PlaceholderKey = new byte[32];

        [Fact]
        public void ShippedSettingsDecryptAsGetSettingsDoes()
        {
            var json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "settings.json"));
            var settings = UtilityHelper.DeserializeJson<AppSettings>(json);
            var aesHelper = new AesHelper(PlaceholderKey);

            Assert.NotEmpty(aesHelper.DecryptToString(settings.MqttSettings.MqttUser));
            Assert.NotEmpty(aesHelper.DecryptToString(settings.MqttSettings.MqttPassword));
            Assert.NotEmpty(aesHelper.DecryptToString(settings.VconSettings.VconToken));
            Assert.False(string.IsNullOrEmpty(settings.AdminApiUrl));
            Assert.False(string.IsNullOrEmpty(settings.FirmwareUrl));
            Assert.False(string.IsNullOrEmpty(settings.VconSettings.VconUrl));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void EncryptedTextDecryptsForBothIvModes(bool randomIv)
        {
            var aesHelper = new AesHelper(PlaceholderKey);

            var encrypted = aesHelper.EncryptToString("mqtt-pässword", randomIv);

            Assert.NotEqual("mqtt-pässword", encrypted);
            Assert.Equal("mqtt-pässword", aesHelper.DecryptToString(encrypted));
            Assert.Equal(!randomIv, encrypted == aesHelper.EncryptToString("mqtt-pässword", randomIv));
        }

        [Theory]
        [InlineData("receiver")]
        [InlineData("c2hvcnQ=")]
        [InlineData("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=")]
        public void TextThatWasNotEncryptedThrows(string plainText)
        {
            var aesHelper = new AesHelper(PlaceholderKey);

            Assert.ThrowsAny<Exception>(() => aesHelper.DecryptToString(plainText));
        }
    }
}
