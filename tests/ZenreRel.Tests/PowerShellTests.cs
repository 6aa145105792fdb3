using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using ZenreRel.Business;
using ZenreRel.Business.Helpers;
using ZenreRel.Types;

namespace ZenreRel.Tests
{
    /// <summary>
    /// Runs FlashBoard through the real PowerShell ("powershell" on the PATH) in a cli folder that
    /// holds the flashing tool's stand-in from stubs/.
    /// </summary>
    public class PowerShellTests : IDisposable
    {
        /// <summary>
        /// Captured before the constructor changes the directory so that Dispose can put it back;
        /// the current directory is process-wide.
        /// </summary>
        private readonly string _previousDirectory = Directory.GetCurrentDirectory();
        private readonly string _rootFolder = Directory.CreateTempSubdirectory("zenrerel-").FullName;
        private readonly PowerShellManager _manager = new PowerShellManager();
        private readonly List<string> _messages = new List<string>();

        public PowerShellTests()
        {
            Directory.SetCurrentDirectory(_rootFolder);
            var mos = Path.Combine(UtilityHelper.CLIFolder, "mos");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "mos"), mos);
            // Gives the owner execute rights on the copied tool so it can be started outside
            // Windows.
            if (!OperatingSystem.IsWindows())
                File.SetUnixFileMode(mos, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            // Every status message is recorded so the test can check that the updates match
            // StandardOutput line for line.
            _manager.PowerShellStatusUpdate += (source, args) => { lock (_messages) _messages.Add(args.Message); };
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(_previousDirectory);
            // The recursive delete removes the copied tool, config.json and any board.json the
            // tool wrote.
            Directory.Delete(_rootFolder, true);
        }

        private string WriteConfig()
        {
            var configuration = new BoardConfiguration
            {
                WifiSsid = "PlantNet",
                WifiPassword = "wifi-secret",
                MdashToken = "0123456789abcdef",
                DeviceName = "AABBCC-7",
                MqttTopic = "sites/north/receivers",
                Settings = TestSettings.Load()
            };
            // Writes the same WiFi JSON the application produces and returns it, so the test can
            // compare it with what the tool stored in board.json.
            var configJson = new BoardConfigurationManager().GetWiFiConfigAsJson(configuration);
            File.WriteAllText(Path.Combine(UtilityHelper.CLIFolder, "config.json"), configJson);
            return configJson;
        }

        [Fact]
        public void FlashBoardWritesFirmwareAndConfigToTheBoard()
        {
            File.Copy(Path.Combine(AppContext.BaseDirectory, "4m.full.hex"), Path.Combine(UtilityHelper.CLIFolder, "4m.full.hex"));
            var configJson = WriteConfig();

            var result = _manager.FlashBoard("COM7");

            Assert.False(result.IsException, result.ExceptionMessage);
            Assert.Empty(result.StandardError);
            Assert.Contains(result.StandardOutput, line => line.Contains("COM7"));
            // Each stdout line is raised as a status update, in the same order, with nothing
            // extra.
            Assert.Equal(result.StandardOutput, _messages);
            var board = JObject.Parse(File.ReadAllText(Path.Combine(UtilityHelper.CLIFolder, "board.json")));
            Assert.Equal("COM7", (string)board["port"]);
            Assert.True((int)board["firmwareSize"] > 0);
            Assert.True(JToken.DeepEquals(JObject.Parse(configJson), board["config"]));
        }

        [Fact]
        public void MissingFirmwareIsReportedAndNoConfigIsWritten()
        {
            // No firmware file is copied: the failure has to show up in StandardError rather than
            // as IsException, and no config may reach the board.
            WriteConfig();

            var result = _manager.FlashBoard("COM7");

            Assert.False(result.IsException);
            Assert.Contains(result.StandardError, line => line.Contains("4m.full.hex") && line.Contains("not found"));
            Assert.False(File.Exists(Path.Combine(UtilityHelper.CLIFolder, "board.json")));
        }

        [Fact]
        public void PowerShellThatCannotStartSetsIsException()
        {
            var path = Environment.GetEnvironmentVariable("PATH");
            // PATH holds only the temp folder, so PowerShell cannot start, and FlashBoard must
            // report this through IsException instead of throwing. PATH is process-wide, so it is
            // restored in finally.
            Environment.SetEnvironmentVariable("PATH", _rootFolder);
            try
            {
                var result = _manager.FlashBoard("COM7");

                Assert.True(result.IsException);
                Assert.False(string.IsNullOrEmpty(result.ExceptionMessage));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }
    }
}
