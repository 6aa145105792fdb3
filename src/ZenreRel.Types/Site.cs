/*
 * Declares a site record with camel-case property names, and ValidationResult, which adds a flag
 * and a message to every BoardConfiguration member.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ZenreRel.Types
{
    public class Site
    {
        public int siteID { get; set; }
        public Guid siteCK { get; set; }
        public string siteName { get; set; }
        public string hostName { get; set; }
        public string macPrefix { get; set; }
        public int numberOfLocations { get; set; }
        public string siteURL { get; set; }
        public string adminSiteUrl { get; set; }
        public int schedulingID { get; set; }
        public bool isActive { get; set; }
        public string mqttTopic { get; set; }
    }

    /// <summary>
    /// Inside ZenreRel.Types this name hides the DataAnnotations ValidationResult imported above.
    /// </summary>
    public class ValidationResult : BoardConfiguration
    {
        public bool IsValid { get; set; }
        public string ValidationMessage { get; set; }
    }
}
