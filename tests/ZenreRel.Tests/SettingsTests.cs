using System;
using Xunit;
using ZenreRel.Business.Helpers;

namespace ZenreRel.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// One key for every test, since only round trips are checked and no fixed ciphertext is
        /// expected.
        /// </summary>
        private static readonly byte[] PlaceholderKey = new byte[32];

        [Fact]
        public void ShippedSettingsDecryptAsGetSettingsDoes()
        {
            var settings = TestSettings.Load();

            Assert.NotEmpty(settings.MqttSettings.MqttUser);
            Assert.NotEmpty(settings.MqttSettings.MqttPassword);
            Assert.NotEmpty(settings.VconSettings.VconToken);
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

            // Non-ASCII text checks that the string encoding survives the round trip.
            var encrypted = aesHelper.EncryptToString("mqtt-pässword", randomIv);

            Assert.NotEqual("mqtt-pässword", encrypted);
            Assert.Equal("mqtt-pässword", aesHelper.DecryptToString(encrypted));
            // With a random IV two encryptions of the same text differ; without one they are
            // identical.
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
