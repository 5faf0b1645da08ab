// Stand-in for the maker's datasource SDK (BravaLor.Datasources), written from its callers.
namespace BravaLor.Datasources.RUS2015.Support
{
    public class DatasourceField
    {
        public string Identifier { get; set; }
        public string FieldLabel { get; set; }
        public DatasourceFieldType FieldType { get; set; }
    }

    public enum DatasourceFieldType
    {
        Text,
        Line,
        PhoneNumber,
        Image
    }

    public enum DatasourceLogLevel
    {
        Debug,
        Information
    }
}
