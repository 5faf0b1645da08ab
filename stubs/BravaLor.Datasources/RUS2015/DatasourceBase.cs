// Stand-in for the maker's datasource SDK (BravaLor.Datasources), written from its callers.
using BravaLor.Datasources.RUS2015.Events;
using BravaLor.Datasources.RUS2015.Support;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace BravaLor.Datasources.RUS2015
{
    /// <summary>
    /// Base of a datasource: the host's calls hand on to the Datasource* methods
    /// </summary>
    public abstract class DatasourceBase
    {
        #region Events

        public event EventHandler<DatasourceLogEventArgs> OnLog;
        public event EventHandler<DatasourceProgressInfoEventArgs> OnProgressInfo;
        public event EventHandler<DatasourceEndpointProgressInfoEventArgs> OnEndpointProgressInfo;

        protected void fireLog(DatasourceLogLevel Level, string Message)
        {
            this.OnLog?.Invoke(this, new DatasourceLogEventArgs { Level = Level, Message = Message });
        }

        protected void fireProgressInfo(string Info, int Progress = 0, int? TotalRecords = null)
        {
            this.OnProgressInfo?.Invoke(this, new DatasourceProgressInfoEventArgs { Info = Info, Progress = Progress, TotalRecords = TotalRecords });
        }

        protected void fireDatasourceEndpointProgressInfo(int Progress, int? TotalRecords = null)
        {
            this.OnEndpointProgressInfo?.Invoke(this, new DatasourceEndpointProgressInfoEventArgs { Progress = Progress, TotalRecords = TotalRecords });
        }

        #endregion Events

        #region Host calls

        public bool FinishedReading { get; protected set; }

        public object GetInfo(string JsonDatasourceGetInfoRequest)
        {
            return this.DatasourceGetInfo(JsonDatasourceGetInfoRequest);
        }

        public string Initialize(string JsonDatasourceSettings, bool FullImport)
        {
            return this.DatasourceInitialize(JsonDatasourceSettings, FullImport);
        }

        public IEnumerable<DatasourceField> AutoCreateFields()
        {
            return this.DatasourceAutoCreateFields();
        }

        public void PrepareForRead()
        {
            this.FinishedReading = false;
            this.DatasourcePrepareForRead();
        }

        public int GetTotalRecords()
        {
            return this.DatasourceGetTotalRecords();
        }

        public IEnumerable<object> ReadNextData(int Portion)
        {
            return this.DatasourceReadNextData(Portion);
        }

        public void Close()
        {
            this.DatasourceFinalize();
        }

        #endregion Host calls

        #region Datasource

        protected abstract object DatasourceGetInfo(string JsonDatasourceGetInfoRequest);
        protected abstract string DatasourceInitialize(string JsonDatasourceSettings, bool FullImport);
        protected abstract IEnumerable<DatasourceField> DatasourceAutoCreateFields();
        protected abstract void DatasourcePrepareForRead();
        protected abstract int DatasourceGetTotalRecords();
        protected abstract IEnumerable<object> DatasourceReadNextData(int Portion);
        protected virtual void DatasourceFinalize() { }

        #endregion Datasource

        private static readonly Regex phoneNumberPattern = new Regex(@"^\+?[0-9 \-./()]+$");

        /// <summary>
        /// True when the rows hold a value of the property and every value looks like a phone number
        /// </summary>
        protected bool PropertyContainsPhoneNumbers(string Property, IEnumerable<object> TestData)
        {
            List<string> values = TestData
                .Select(row => JObject.FromObject(row)[Property])
                .Where(value => value != null && !String.IsNullOrWhiteSpace(value.ToString()))
                .Select(value => value.ToString().Trim())
                .ToList();

            return values.Any() && values.All(value => phoneNumberPattern.IsMatch(value) && value.Count(Char.IsDigit) >= 6);
        }
    }
}
