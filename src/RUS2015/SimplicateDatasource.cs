/*
 * Reads records from one configured Simplicate endpoint and fits them into the host's datasource
 * lifecycle. DatasourceInitialize parses and checks the JSON settings and tests the connection.
 * DatasourcePrepareForRead then points the base reader at the chosen endpoint, and
 * DatasourceReadNextData pulls portions until the base reports that endpoint drained. Field
 * creation samples up to 1000 records and types each property of the first record as text or phone
 * number. The settings stored by DatasourceInitialize are needed by every later call, so it has to
 * run first.
 */
using BravaLor.Datasources.RUS2015;
using BravaLor.Datasources.RUS2015.Interface;
using BravaLor.Datasources.RUS2015.Support;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BravaLor.Datasources.Simplicate.RUS2015
{
    public class SimplicateDatasource : SimplicateDatasourceBase, IDatasource
    {
        /// <summary>
        /// Set only in DatasourceInitialize and null before that, so the read and field methods
        /// depend on that call order.
        /// </summary>
        private SimplicateSettings _settings;

        protected override object DatasourceGetInfo(string JsonDatasourceGetInfoRequest)
        {
            // These names, for example "Organization" and "Person", are the values accepted for
            // the Endpoint setting.
            return this.Endpoints.Select(e => e.Name).ToArray();
        }

        protected override string DatasourceInitialize(string JsonDatasourceSettings, bool FullImport)
        {
            _settings = Newtonsoft.Json.JsonConvert.DeserializeObject<SimplicateSettings>(JsonDatasourceSettings);

            // A JSON null deserializes to null, which is rejected here before any property is
            // touched.
            if (_settings == null) { throw new ArgumentException("Invalid Simplicate settings."); }
            if (_settings.Url == null) { throw new ArgumentNullException("Url"); }
            // Url is checked only for null, while Endpoint, ApiKey and ApiSecret must also be
            // non-empty.
            if (String.IsNullOrEmpty(_settings.Endpoint)) { throw new ArgumentNullException("Endpoint"); }
            if (String.IsNullOrEmpty(_settings.ApiKey)) { throw new ArgumentNullException("ApiKey"); }
            if (String.IsNullOrEmpty(_settings.ApiSecret)) { throw new ArgumentNullException("ApiSecret"); }

            // An HTTP error or unparsable response throws here, so initialization fails before the
            // settings are returned.
            TestConnection(_settings.Url, _settings.ApiKey, _settings.ApiSecret);

            return Newtonsoft.Json.JsonConvert.SerializeObject(_settings);
        }

        protected override IEnumerable<DatasourceField> DatasourceAutoCreateFields()
        {
            return createDatasourceFields();
        }

        protected override void DatasourcePrepareForRead()
        {
            // GetApiRequest throws if the Endpoint name matches no known endpoint; the reset
            // offset and buffer make each read start from the first page.
            this.InitializeSimplicate(_settings, GetApiRequest(_settings.Endpoint));

        }

        protected override int DatasourceGetTotalRecords()
        {
            return -1;
        }

        protected override IEnumerable<Object> DatasourceReadNextData(int Portion)
        {

            IEnumerable<JToken> data = this.ReadNextDataFromSimplicate(Portion);
            // Mirrors the base flag, which turns true only after the last page is downloaded and
            // the buffer is emptied.
            this.FinishedReading = this.FinishedReadingEndpoint;

            return data;
        }

        private IEnumerable<DatasourceField> createDatasourceFields()
        {
            // Resets the shared reader state to sample the endpoint; DatasourcePrepareForRead
            // resets it again, so a later read still starts from the first record.
            this.InitializeSimplicate(_settings, GetApiRequest(_settings.Endpoint));
            IEnumerable<JToken> data = this.ReadNextDataFromSimplicate(1000);
            return createDatasourceFieldsforData(data);
        }

        private IEnumerable<DatasourceField> createDatasourceFieldsforData(IEnumerable<Object> Data)
        {
            if (Data == null) { throw new ArgumentNullException("Data"); }

            List<DatasourceField> fields = new List<DatasourceField>();
            // An endpoint with no records makes First throw, and only this first row decides which
            // fields exist.
            Object dataRow = Data.First();

            if (dataRow != null)
            {
                JObject jObject = JObject.FromObject(dataRow);

                foreach (JProperty prop in jObject.Properties())
                {
                    DatasourceField newField = new DatasourceField
                    {
                        Identifier = prop.Name,
                        FieldLabel = prop.Name,
                        FieldType = DatasourceFieldType.Text,
                    };

                    // The whole sample is passed so the content check can look beyond the first
                    // row.
                    if (propertyIsPhoneNumber(prop.Name, Data))
                    {
                        newField.FieldType = DatasourceFieldType.PhoneNumber;
                    }

                    fields.Add(newField);
                }
            }

            return fields;
        }

        private bool propertyIsPhoneNumber(string Property, IEnumerable<Object> TestData)
        {
            try
            {
                if (TestData == null) { return false; }

                // Matching is case-sensitive substring search, and these names win over phone
                // names: "phone_id" contains "id" and is typed Text.
                if (Property.Contains("id") || Property.Contains("code") || Property.Contains("date") || Property.Contains("datum")) { this.fireLog(DatasourceLogLevel.Debug, "Asumed property contains an id or code."); return false; }

                if (Property.Contains("phone") || Property.Contains("fax") || Property.Contains("mobile") || Property.Contains("telefoon")) { this.fireLog(DatasourceLogLevel.Debug, "Asumed property contains a phonenumber."); return true; }

                this.fireLog(DatasourceLogLevel.Debug, "Check if property contains a phonenumber.");

                // Names matching neither list are decided by PropertyContainsPhoneNumbers over the
                // sample rows.
                return this.PropertyContainsPhoneNumbers(Property, TestData);
            }
            catch (Exception e)
            {
                // Any exception is only logged at Debug level and the field falls back to Text, so
                // field creation carries on.
                this.fireLog(DatasourceLogLevel.Debug, String.Format("Exception while checking if property contains a phonenumber. message={0}", e.Message));
            }
            return false;
        }

        private string GetApiRequest(string EndpointName)
        {
            // Exact, case-sensitive match on Name; First throws if nothing matches.
            return this.Endpoints.First(ep => ep.Name.Equals(EndpointName)).ApiRequest;
        }

    }
}
