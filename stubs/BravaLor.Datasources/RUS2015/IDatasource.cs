// Stand-in for the maker's datasource SDK (BravaLor.Datasources), written from its callers.
using BravaLor.Datasources.RUS2015.Events;
using BravaLor.Datasources.RUS2015.Support;
using System;
using System.Collections.Generic;

namespace BravaLor.Datasources.RUS2015.Interface
{
    /// <summary>
    /// What the import host (RUS2015) calls on a datasource
    /// </summary>
    public interface IDatasource
    {
        event EventHandler<DatasourceLogEventArgs> OnLog;
        event EventHandler<DatasourceProgressInfoEventArgs> OnProgressInfo;

        bool FinishedReading { get; }

        object GetInfo(string JsonDatasourceGetInfoRequest);
        string Initialize(string JsonDatasourceSettings, bool FullImport);
        IEnumerable<DatasourceField> AutoCreateFields();
        void PrepareForRead();
        int GetTotalRecords();
        IEnumerable<object> ReadNextData(int Portion);
        void Close();
    }
}
