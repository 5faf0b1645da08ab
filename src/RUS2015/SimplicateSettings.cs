/*
 * Adds the name of the single endpoint to read to the connection settings.
 */
namespace BravaLor.Datasources.Simplicate.RUS2015
{
    public class SimplicateSettings : SimplicateSettingsBase
    {
        public string Endpoint { get; set; }
    }
}
