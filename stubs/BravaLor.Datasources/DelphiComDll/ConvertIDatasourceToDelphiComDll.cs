// Stand-in for the maker's datasource SDK (BravaLor.Datasources), written from its callers.
using BravaLor.Datasources.DelphiComDll.Interface;
using BravaLor.Datasources.RUS2015.Interface;
using Newtonsoft.Json;

namespace BravaLor.Datasources.DelphiComDll
{
    public delegate void DatasourceDelphiComDllLogHandler(int Level, string Message);
    public delegate void DatasourceDelphiComDllProgressInfoHandler(string Info, int Progress, int TotalRecords);

    /// <summary>
    /// Hands an IDatasource to a Delphi host: each call handed on, objects as JSON, events as IDatasourceDelphiComDllEvents
    /// </summary>
    public class ConvertIDatasourceToDelphiComDll : IDatasourceDelphiComDll
    {
        private readonly IDatasource _datasource;

        public event DatasourceDelphiComDllLogHandler OnLog;
        public event DatasourceDelphiComDllProgressInfoHandler OnProgressInfo;

        public ConvertIDatasourceToDelphiComDll(IDatasource Datasource)
        {
            _datasource = Datasource;
            _datasource.OnLog += (sender, e) => this.OnLog?.Invoke((int)e.Level, e.Message);
            _datasource.OnProgressInfo += (sender, e) => this.OnProgressInfo?.Invoke(e.Info, e.Progress, e.TotalRecords ?? -1);
        }

        #region IDatasourceDelphiComDll

        public string GetInfo(string JsonDatasourceGetInfoRequest)
        {
            return JsonConvert.SerializeObject(_datasource.GetInfo(JsonDatasourceGetInfoRequest));
        }

        public string Initialize(string JsonDatasourceSettings, bool FullImport)
        {
            return _datasource.Initialize(JsonDatasourceSettings, FullImport);
        }

        public string AutoCreateFields()
        {
            return JsonConvert.SerializeObject(_datasource.AutoCreateFields());
        }

        public void PrepareForRead()
        {
            _datasource.PrepareForRead();
        }

        public int GetTotalRecords()
        {
            return _datasource.GetTotalRecords();
        }

        public string ReadNextData(int Portion)
        {
            return JsonConvert.SerializeObject(_datasource.ReadNextData(Portion));
        }

        public bool FinishedReading { get { return _datasource.FinishedReading; } }

        public void Close()
        {
            _datasource.Close();
        }

        #endregion IDatasourceDelphiComDll
    }
}
