/*
 * Connection settings shared by both datasources: base URL, API key and API secret.
 */
namespace BravaLor.Datasources.Simplicate.RUS2015
{
    public class SimplicateSettingsBase
    {
        public string Url { get; set; }
        public string ApiKey { get; set; }
        public string ApiSecret { get; set; }
    }
}
