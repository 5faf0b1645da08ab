/*
 * Plain properties named after the "name", "phone", "id" and "simplicate_url" keys that the
 * phone-record reader reads from organization tokens.
 */
namespace BravaLor.Datasources.Simplicate.API
{
    public class Organization
    {
        public string name { get; set; }
        public string phone { get; set; }

        #region Metadata
        public string id { get; set; }
        public string simplicate_url { get; set; }
        #endregion
    }
}
