/*
 * Pairs an endpoint name used in settings with its API request path.
 */
namespace BravaLor.Datasources.Simplicate.RUS2015
{
    public class SimplicateEndpoint
    {
        public string Name { get; set; }
        public string ApiRequest { get; set; }
    }
}
