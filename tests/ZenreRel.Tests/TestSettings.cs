using System;
using System.IO;
using ZenreRel.Business.Helpers;
using ZenreRel.Types;

namespace ZenreRel.Tests
{
    /// <summary>
    /// The shipped settings.json, read and decrypted as Utilities.GetSettings does it.
    /// </summary>
    public static class TestSettings
    {
        public static AppSettings Load()
        {
            var settings = UtilityHelper.DeserializeJson<AppSettings>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "settings.json")));
            // Must be the same key GetSettings uses, or the shipped values will not decrypt.
            var aesHelper = new AesHelper(new byte[32]);

            // Only these three values are stored encrypted; the URLs in settings.json are used as
            // they are read.
            settings.MqttSettings.MqttUser = aesHelper.DecryptToString(settings.MqttSettings.MqttUser);
            settings.MqttSettings.MqttPassword = aesHelper.DecryptToString(settings.MqttSettings.MqttPassword);
            settings.VconSettings.VconToken = aesHelper.DecryptToString(settings.VconSettings.VconToken);
            return settings;
        }
    }
}
