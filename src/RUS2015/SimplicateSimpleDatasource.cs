/*
 * Reads both Simplicate endpoints in turn and flattens them into one stream of phone records, each
 * with an identifier, display name, number, label, type and popup link, under a fixed field list.
 * DatasourcePrepareForRead starts an enumerator over the endpoints and initializes the base reader
 * for the first one. DatasourceReadNextData keeps reading base portions, turning each organization
 * into one record and each person into one plus two per linked organization, and moves to the next
 * endpoint when the base reports the current one drained. Records without a phone number are
 * dropped, and results are buffered so each call returns at most Portion records. Progress across
 * endpoints is summed by a handler registered in DatasourceInitialize.
 */
using BravaLor.Datasources.RUS2015.Events;
using BravaLor.Datasources.RUS2015.Interface;
using BravaLor.Datasources.RUS2015.Support;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BravaLor.Datasources.Simplicate.RUS2015
{
    public class SimplicateSimpleDatasource : SimplicateDatasourceBase, IDatasource
    {
        #region Constants

        /// <summary>
        /// These field identifiers equal the property names of the record class below.
        /// </summary>
        private const string constIdentifier = "Identifier";
        private const string constDisplayName = "DisplayName";
        private const string constPhoneNumber = "PhoneNumber";
        private const string constPhoneLabel = "PhoneLabel";
        private const string constType = "Type";
        private const string constPopUpUri = "PopUpUri";

        #endregion Constants

        #region Types

        #region Record
        /// <summary>
        /// Identifier and PopUpUri come from the "id" and "simplicate_url" keys; missing keys leave
        /// them null.
        /// </summary>
        private class SimplicateSimplePhoneRecord
        {
            public SimplicateSimplePhoneRecord(JToken Entity)
            {
                var id = Entity["id"];
                var uri = Entity["simplicate_url"];

                if (id != null) { this.identifier = id.ToString(); }
                if (uri != null) { this.popupUri = uri.ToString(); }
            }

            private readonly string identifier;
            public string Identifier { get { return identifier; } }

            private readonly string popupUri;
            public string PopUpUri { get { return popupUri; } }

            public string PhoneLabel { get; set; }
            public string PhoneNumber { get; set; }
            public string DisplayName { get; set; }
            public string Type { get; set; }
        }

        private class SimplicateOrganizationSimplePhoneRecord : SimplicateSimplePhoneRecord
        {
            public SimplicateOrganizationSimplePhoneRecord(JToken Entity, string PhoneKey)
                : base(Entity)
            {
                // PhoneLabel holds the key name itself, for example "phone".
                var phone = Entity[PhoneKey];
                if (phone != null)
                {
                    this.PhoneLabel = PhoneKey;
                    this.PhoneNumber = phone.ToString();
                }

                var displayName = Entity["name"];
                if (displayName != null)
                {
                    this.DisplayName = displayName.ToString();
                }
                this.Type = "Organization";
            }
        }

        private class SimplicatePersonSimplePhoneRecord : SimplicateSimplePhoneRecord
        {
            public SimplicatePersonSimplePhoneRecord(JToken Entity, string PhoneKey)
                : base(Entity)
            {
                var phone = Entity[PhoneKey];
                if (phone != null)
                {
                    this.PhoneLabel = PhoneKey;
                    this.PhoneNumber = phone.ToString();
                }

                var displayName = Entity["full_name"];
                if (displayName != null)
                {
                    // DisplayName starts null here, so this sets it to the full name.
                    this.DisplayName += displayName;
                }
                this.Type = "Person";
            }
        }

        /// <summary>
        /// The base constructor first reads PhoneKey from the person itself; a value in the link
        /// entry then replaces it, while name and type "Person" are kept.
        /// </summary>
        private class SimplicateContactLinkedToOrganizationSimplePhoneRecord : SimplicatePersonSimplePhoneRecord
        {
            public SimplicateContactLinkedToOrganizationSimplePhoneRecord(JToken Person, JToken Link, string PhoneKey)
                : base(Person, PhoneKey)
            {

                var phone = Link[PhoneKey];
                if (phone != null)
                {
                    this.PhoneLabel = PhoneKey;
                    this.PhoneNumber = phone.ToString();
                }

            }
        }
        #endregion Record

        #endregion Types

        private SimplicateSimpleSettings _settings;

        /// <summary>
        /// Current names the endpoint being read; advanced only in DatasourceReadNextData.
        /// </summary>
        private IEnumerator<SimplicateEndpoint> _endpointEnumerator;
        /// <summary>
        /// Records built but not yet returned; one source record can yield several.
        /// </summary>
        private List<SimplicateSimplePhoneRecord> _data;
        private bool _endpointsDone;
        /// <summary>
        /// Progress reported for the current endpoint by the base event.
        /// </summary>
        private int _endpointProgress = 0;
        private int? _endpointTotalRecords = 0;
        /// <summary>
        /// Sums carried over from endpoints already finished.
        /// </summary>
        private int _progress = 0;
        private int? _totalRecords = 0;

        protected override object DatasourceGetInfo(string JsonDatasourceGetInfoRequest)
        {
            return this.Endpoints.Select(e => e.Name).ToArray();
        }

        protected override string DatasourceInitialize(string JsonDatasourceSettings, bool FullImport)
        {
            _settings = Newtonsoft.Json.JsonConvert.DeserializeObject<SimplicateSimpleSettings>(JsonDatasourceSettings);

            if (_settings == null) { throw new ArgumentException("Invalid Simplicate settings."); }
            if (_settings.Url == null) { throw new ArgumentNullException("Url"); }
            // Only null is rejected here, so empty strings pass until the connection test.
            if (_settings.ApiKey == null) { throw new ArgumentNullException("ApiKey"); }
            if (_settings.ApiSecret == null) { throw new ArgumentNullException("ApiSecret"); }

            TestConnection(_settings.Url, _settings.ApiKey, _settings.ApiSecret);

            // This handler turns per-endpoint progress into combined progress.
            OnEndpointProgressInfo += new EventHandler<DatasourceEndpointProgressInfoEventArgs>(SimplicateSimpleDatasource_OnEndpointProgressInfo);

            // configure DatasourceReadNextData to read multiple endpoints with their api request in seperate ReadNextDataFromSimplicate
            // move to the next when all data and return all portions as a single set (instead of one list for each Endpoint/ApiRequest)

            return Newtonsoft.Json.JsonConvert.SerializeObject(_settings);
        }

        protected override IEnumerable<DatasourceField> DatasourceAutoCreateFields()
        {
            return createDatasourceFields();
        }

        protected override void DatasourcePrepareForRead()
        {
            _data = new List<SimplicateSimplePhoneRecord>();

            _endpointProgress = 0;
            _endpointTotalRecords = 0;
            _progress = 0;
            _totalRecords = 0;
            _endpointsDone = false;

            _endpointEnumerator = this.Endpoints.GetEnumerator();
            // With the two endpoints added in the base constructor, this positions on
            // "Organization".
            _endpointEnumerator.MoveNext();
            initializeEndpoint(_endpointEnumerator.Current);
        }

        protected override int DatasourceGetTotalRecords()
        {
            return -1;
        }

        protected override IEnumerable<object> DatasourceReadNextData(int Portion)
        {
            // Example: with Portion 100, reading continues across the endpoint switch until 100
            // records are collected or every endpoint is done.
            while (_data.Count < Portion & !_endpointsDone)
            {
                string endpointName = _endpointEnumerator.Current.Name;

                // The same Portion is requested from the base; persons can yield several records
                // each, so _data may exceed Portion and the surplus waits for the next call.
                IEnumerable<JToken> data = ReadNextDataFromSimplicate(Portion);

                if (data != null)
                {
                    switch (endpointName)
                    {
                        case "Organization":
                            //all organizations have one phonenumber
                            foreach (JToken org in data)
                            {
                                addIfValidRecord(new SimplicateOrganizationSimplePhoneRecord(org, "phone"));
                            }
                            break;

                        case "Person":
                            foreach (JToken con in data)
                            {
                                addIfValidRecord(new SimplicatePersonSimplePhoneRecord(con, "phone"));

                                var links = con["linked_as_contact_to_organization"];
                                // Only a non-empty array of links yields extra records.
                                if (links != null && links.Type == JTokenType.Array && links.Count() > 0)
                                {
                                    foreach (var link in links)
                                    {
                                        // Each link gives up to two records, so a person with two
                                        // links can yield up to five records.
                                        addIfValidRecord(new SimplicateContactLinkedToOrganizationSimplePhoneRecord(con, link, "work_phone"));
                                        addIfValidRecord(new SimplicateContactLinkedToOrganizationSimplePhoneRecord(con, link, "work_mobile"));
                                    }
                                }

                            }
                            break;
                        default:
                            break;
                    }
                }

                // The base reports this once the last page is downloaded and its buffer drained;
                // the next endpoint then starts from offset 0.
                if (FinishedReadingEndpoint)
                {
                    if (_endpointEnumerator.MoveNext())
                    {
                        initializeEndpoint(_endpointEnumerator.Current);
                    }
                    else
                    {
                        _endpointsDone = true;
                    }
                }
            }

            int availableInPortion = _data.Count;
            int takenFromPortion = Portion;

            // Same slicing as the base reader; FinishedReading is set only when every endpoint is
            // done and the buffer fits in this portion.
            if (availableInPortion <= Portion)
            {
                takenFromPortion = availableInPortion;

                if (_endpointsDone)
                {
                    this.FinishedReading = true;
                }
            }

            List<SimplicateSimplePhoneRecord> portionData = _data.GetRange(0, takenFromPortion);

            _data.RemoveRange(0, takenFromPortion);
            return portionData;

        }

        protected override void DatasourceFinalize()
        {
            // Releases the buffer; reading again needs DatasourcePrepareForRead.
            _data = null;
        }

        private void addIfValidRecord(SimplicateSimplePhoneRecord record)
        {
            // Records with a null or empty number are dropped, such as an organization without
            // "phone".
            if (!String.IsNullOrEmpty(record.PhoneNumber)) { _data.Add(record); }
        }

        private void SimplicateSimpleDatasource_OnEndpointProgressInfo(object sender, DatasourceEndpointProgressInfoEventArgs e)
        {
            // Example: organizations finished at 250 and persons at 100 report 350; a null total
            // on either side makes the combined total null.
            _endpointProgress = e.Progress;
            _endpointTotalRecords = e.TotalRecords;

            this.fireProgressInfo("Reading Data from " + _endpointEnumerator.Current.Name
                               , _progress + _endpointProgress
                               , _totalRecords + _endpointTotalRecords);
        }

        private IEnumerable<DatasourceField> createDatasourceFields()
        {

            List<DatasourceField> fields = new List<DatasourceField>();

            // The field list is fixed and needs no API call.
            fields.Add(new DatasourceField { Identifier = constIdentifier, FieldLabel = constIdentifier, FieldType = DatasourceFieldType.Text });
            fields.Add(new DatasourceField { Identifier = constDisplayName, FieldLabel = constDisplayName, FieldType = DatasourceFieldType.Line });
            fields.Add(new DatasourceField { Identifier = constPhoneNumber, FieldLabel = constPhoneNumber, FieldType = DatasourceFieldType.PhoneNumber });
            fields.Add(new DatasourceField { Identifier = constPhoneLabel, FieldLabel = constPhoneLabel, FieldType = DatasourceFieldType.Text });
            fields.Add(new DatasourceField { Identifier = constType, FieldLabel = constType, FieldType = DatasourceFieldType.Text });
            fields.Add(new DatasourceField { Identifier = constPopUpUri, FieldLabel = constPopUpUri, FieldType = DatasourceFieldType.Image });

            return fields;
        }

        private void initializeEndpoint(SimplicateEndpoint SimplicateEndpoint)
        {
            this.fireLog(DatasourceLogLevel.Information, String.Format("Read data from Endpoint \"{0}\"", SimplicateEndpoint.Name));

            this.InitializeSimplicate(this._settings, SimplicateEndpoint.ApiRequest);

            // Adds the previous endpoint's last reported progress to the running sums; for the
            // first endpoint both are still 0 after DatasourcePrepareForRead.
            _progress += _endpointProgress;
            _totalRecords += _endpointTotalRecords;
        }
    }
}
