/*
 * Declares the data passed through board configuration. BoardConfigurationView carries form input
 * checked by data annotations, and BoardConfiguration extends ConfigurationOptions with per-board
 * values. ConfigurationResult gathers one MosCommandResult per step. The view keeps receiver
 * counts as strings while ConfigurationOptions holds ints, so code moving between them must parse.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ZenreRel.Types
{
    public class BoardConfigurationView
    {
        [Required]
        [StringLength(100, MinimumLength = 1, ErrorMessage = "Site must be selected.")]
        public string SiteName { get; set; }

        /// <summary>
        /// The 1 to 2 character length allows at most two characters of text, e.g. "99"; the
        /// attribute does not check that the text is numeric.
        /// </summary>
        [Required]
        [StringLength(2, MinimumLength = 1, ErrorMessage = "{0} must be entered. No more than 99 receivers.")]
        public string NumberOfReceivers { get; set; }

        [Required]
        [StringLength(3, MinimumLength = 1, ErrorMessage = "{0} must be entered.")]
        public string StartingReceiverNumber { get; set; }

        [Required]
        [StringLength(100, MinimumLength = 1, ErrorMessage = "{0} must be entered.")]
        public string WifiSsid { get; set; }

        [Required]
        [StringLength(100, MinimumLength = 1, ErrorMessage = "WiFi password must be entered.")]
        public string WifiPassword { get; set;}

        /// <summary>
        /// [Required] on a non-nullable bool never fails, since the property always holds true or
        /// false.
        /// </summary>
        [Required]
        public bool IsPoe { get; set; }

        /// <summary>
        /// Accepts 4 to 6 characters, e.g. "COM3" (4) or "COM12" (5).
        /// </summary>
        [Required]
        [StringLength(6, MinimumLength = 4, ErrorMessage = "COM Port must be entered.")]
        public string ComPort { get; set; }

        [Required]
        public AppSettings Settings { get; set; }

        [Required]
        public Site Site { get; set; }
    }

    public class BoardConfiguration : ConfigurationOptions
    {
        public string WifiPassword { get; set; }
        public string WifiSsid { get; set; }
        public string MqttTopic { get; set; }
        public string MdashToken { get; set; }
        public string ReceiverMac { get; set; }
        public string DeviceName { get; set; }
        public string LocationName { get; set; }
        public bool IsPoe { get; set; }

        public AppSettings Settings { get; set; }

        public Site Site { get; set; }
    }

    public class ConfigurationOptions
    {
        public int NumberOfReceivers { get; set; }
        public int StartingReceiverNumber { get; set; }
        public string MacPrefix { get; set; }
        /// <summary>
        /// Computed on each read by stripping colons, e.g. "AA:BB:CC" gives "AABBCC"; reading it
        /// while MacPrefix is null throws NullReferenceException.
        /// </summary>
        public string NamePrefix { get { return MacPrefix.Replace(":", string.Empty); } }
    }

    public class ConfigurationResult
    {
        public MosCommandResult FlashResult { get; set; }
        public MosCommandResult NetworkResult { get; set; }
        public MosCommandResult MdashResult { get; set; }
        public MosCommandResult BoardResult { get; set; }
        /// <summary>
        /// Unlike the bool IsPoe on the configuration types, this one is a string.
        /// </summary>
        public string IsPoe { get; set; }


    }

    public class MosCommandResult
    {
        public string[] StandardOutput { get; set; }
        public string[] StandardError { get; set; }
        public bool IsException { get; set; }
        public string ExceptionMessage { get; set; } 
    }

    /// <summary>
    /// Same shape as MosCommandResult but an unrelated type, so one cannot be assigned to the
    /// other.
    /// </summary>
    public class PowerShellCommandResult
    {
        public string[] StandardOutput { get; set; }
        public string[] StandardError { get; set; }
        public bool IsException { get; set; }
        public string ExceptionMessage { get; set; }
    }
}
