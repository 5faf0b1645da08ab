// Stand-in for the maker's datasource SDK (BravaLor.Datasources), written from its callers.
using BravaLor.Datasources.RUS2015.Support;
using System;

namespace BravaLor.Datasources.RUS2015.Events
{
    public class DatasourceLogEventArgs : EventArgs
    {
        public DatasourceLogLevel Level { get; set; }
        public string Message { get; set; }
    }

    public class DatasourceProgressInfoEventArgs : EventArgs
    {
        public string Info { get; set; }
        public int Progress { get; set; }
        public int? TotalRecords { get; set; }
    }

    public class DatasourceEndpointProgressInfoEventArgs : EventArgs
    {
        public int Progress { get; set; }
        public int? TotalRecords { get; set; }
    }
}
