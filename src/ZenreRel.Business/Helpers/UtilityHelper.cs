using System.IO;
using Newtonsoft.Json;

namespace ZenreRel.Business.Helpers
{
    /// <summary>
    /// JSON conversion and the folders the application reads and writes. The folders hang off the
    /// current directory, where Utilities.GetSettings reads settings.json.
    /// </summary>
    public static class UtilityHelper
    {
        public static T DeserializeJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static string SerializeJson(object value)
        {
            return JsonConvert.SerializeObject(value, Formatting.Indented);
        }

        public static string RootFolder { get { return Directory.GetCurrentDirectory(); } }

        /// <summary>
        /// Holds the flashing tool, the firmware and config.json. Created on first use, since
        /// callers write into it straight away.
        /// </summary>
        public static string CLIFolder { get { return Directory.CreateDirectory(Path.Combine(RootFolder, "cli")).FullName; } }

        /// <summary>
        /// Keeps a copy of each configuration flashed. Created on first use.
        /// </summary>
        public static string CLIArchiveFolder { get { return Directory.CreateDirectory(Path.Combine(CLIFolder, "Archive")).FullName; } }
    }
}
