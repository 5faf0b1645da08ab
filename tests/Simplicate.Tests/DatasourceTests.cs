/*
 * Checks the three Simplicate datasource classes against an in-process replacement API server that
 * serves a JObject of resources on a free loopback port. Each test starts a server with serve,
 * disposes it through a using block, and builds the JSON settings with settings. The datasources
 * are driven in the host's call order: Initialize, then AutoCreateFields or GetInfo where tested,
 * then PrepareForRead, then ReadNextData until FinishedReading. phonebookData is what the server
 * holds, and phonebook is the record list the phonebook readers must return from it.
 */
using BravaLor.Datasources.DelphiComDll.Interface;
using BravaLor.Datasources.RUS2015.Interface;
using BravaLor.Datasources.RUS2015.Support;
using BravaLor.Datasources.Simplicate.DelphiComDll;
using BravaLor.Datasources.Simplicate.RUS2015;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimplicateApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace BravaLor.Datasources.Simplicate.Tests
{
    public class DatasourceTests
    {
        #region Data

        /// <summary>
        /// o2 has an empty phone, p2 has no phone property, and p2's work_mobile is null; phonebook
        /// below has no rows for any of these, so empty, missing and null numbers give no record.
        /// </summary>
        private static readonly JObject phonebookData = JObject.Parse(@"{
            myorganizationprofile: { name: 'Test BV' },
            organization: [
                { id: 'o1', name: 'Bakkerij', phone: '020 1234567', simplicate_url: 'https://s/o1' },
                { id: 'o2', name: 'Zonder', phone: '', simplicate_url: 'https://s/o2' } ],
            person: [
                { id: 'p1', full_name: 'Anna', phone: '06 12345678', simplicate_url: 'https://s/p1',
                  linked_as_contact_to_organization: [ { work_phone: '020 1234568', work_mobile: '06 87654321' } ] },
                { id: 'p2', full_name: 'Bram', simplicate_url: 'https://s/p2',
                  linked_as_contact_to_organization: [ { work_phone: '030 7654321', work_mobile: null } ] } ] }");

        /// <summary>
        /// These are the five expected rows: organizations first, then persons. Each person gives
        /// phone, then work_phone, then work_mobile. PhoneLabel holds the source property name,
        /// Type holds the endpoint, and PopUpUri is copied from simplicate_url.
        /// </summary>
        private static readonly JArray phonebook = JArray.Parse(@"[
            { Identifier: 'o1', DisplayName: 'Bakkerij', PhoneNumber: '020 1234567', PhoneLabel: 'phone', Type: 'Organization', PopUpUri: 'https://s/o1' },
            { Identifier: 'p1', DisplayName: 'Anna', PhoneNumber: '06 12345678', PhoneLabel: 'phone', Type: 'Person', PopUpUri: 'https://s/p1' },
            { Identifier: 'p1', DisplayName: 'Anna', PhoneNumber: '020 1234568', PhoneLabel: 'work_phone', Type: 'Person', PopUpUri: 'https://s/p1' },
            { Identifier: 'p1', DisplayName: 'Anna', PhoneNumber: '06 87654321', PhoneLabel: 'work_mobile', Type: 'Person', PopUpUri: 'https://s/p1' },
            { Identifier: 'p2', DisplayName: 'Bram', PhoneNumber: '030 7654321', PhoneLabel: 'work_phone', Type: 'Person', PopUpUri: 'https://s/p2' } ]");

        /// <summary>
        /// Binding a TcpListener to port 0 makes the system pick a free port. The test reads that
        /// port and stops the listener so the replacement server can listen there. The server is
        /// given "key" and "secret", which match the defaults of settings.
        /// </summary>
        private static SimplicateApiServer serve(JObject Data, out string Url)
        {
            TcpListener freePort = new TcpListener(IPAddress.Loopback, 0);
            freePort.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)freePort.LocalEndpoint).Port;
            freePort.Stop();
            return new SimplicateApiServer(Url, "key", "secret", Data);
        }

        /// <summary>
        /// JsonConvert keeps null properties by default, so Endpoint: null still writes
        /// "Endpoint":null rather than leaving the property out.
        /// </summary>
        private static string settings(string Url, string ApiKey = "key", string ApiSecret = "secret", string Endpoint = "Organization")
        {
            return JsonConvert.SerializeObject(new { Url, ApiKey, ApiSecret, Endpoint });
        }

        #endregion Data

        [Fact]
        public void EndpointDatasourceReadsEveryRecordOfTheEndpointAndCreatesItsFields()
        {
            // There are 150 organizations with ids 1000000 to 1000149. Their phone alternates
            // between "" and "unknown", so no value looks like a number. Their nummer runs from
            // "+31 (20) 555-1000" to "+31 (20) 555-1149".
            JArray organizations = new JArray(Enumerable.Range(0, 150).Select(i => new JObject(
                new JProperty("id", (1000000 + i).ToString()),
                new JProperty("name", "Organization " + i),
                new JProperty("phone", i % 2 == 0 ? "" : "unknown"),
                new JProperty("nummer", "+31 (20) 555-" + (1000 + i)))));

            using (serve(new JObject(new JProperty("myorganizationprofile", new JObject()), new JProperty("organization", organizations)), out string url))
            {
                IDatasource datasource = new SimplicateDatasource();
                datasource.Initialize(settings(url), true);

                // The test expects phone to be typed PhoneNumber even though none of its values is
                // a number. It also expects nummer to be typed PhoneNumber from its values alone.
                Dictionary<string, DatasourceFieldType> fields = datasource.AutoCreateFields().ToDictionary(f => f.Identifier, f => f.FieldType);
                Assert.Equal(DatasourceFieldType.Text, fields["id"]);
                Assert.Equal(DatasourceFieldType.Text, fields["name"]);
                Assert.Equal(DatasourceFieldType.PhoneNumber, fields["phone"]);
                Assert.Equal(DatasourceFieldType.PhoneNumber, fields["nummer"]);

                datasource.PrepareForRead();
                List<string> ids = new List<string>();
                // The replacement server returns at most 100 items per request when no limit is
                // sent, so 150 records span more than one page at that default. Portions of 40
                // give 40, 40, 40 and 30, which is four calls. The bound of 5 ends the loop if
                // FinishedReading never turns true.
                for (int portion = 0; portion < 5 && !datasource.FinishedReading; portion++)
                {
                    ids.AddRange(datasource.ReadNextData(40).Select(r => JObject.FromObject(r)["id"].ToString()));
                }
                Assert.True(datasource.FinishedReading);
                // The ids must match in server order, so records across portions and pages show no
                // gap, duplicate or reordering.
                Assert.Equal(organizations.Select(o => o["id"].ToString()), ids);
            }
        }

        [Fact]
        public void EndpointDatasourceInitializeRefusesMissingSettingsAndAWrongSecret()
        {
            using (serve(phonebookData, out string url))
            {
                IDatasource datasource = new SimplicateDatasource();
                // A null Endpoint and an empty ApiKey both give ArgumentNullException named after
                // the setting, so an empty string counts as missing.
                Assert.Equal("Endpoint", Assert.Throws<ArgumentNullException>(() => datasource.Initialize(settings(url, Endpoint: null), true)).ParamName);
                Assert.Equal("ApiKey", Assert.Throws<ArgumentNullException>(() => datasource.Initialize(settings(url, ApiKey: ""), true)).ParamName);
                // A wrong secret makes the replacement server answer 401. Initialize must
                // therefore contact the server, and the failure must surface as a WebException
                // carrying that status.
                WebException refused = Assert.Throws<WebException>(() => datasource.Initialize(settings(url, ApiSecret: "wrong"), true));
                Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)refused.Response).StatusCode);
            }
        }

        [Fact]
        public void PhonebookDatasourceGivesOneRecordPerPhoneNumberAndReportsProgress()
        {
            using (serve(phonebookData, out string url))
            {
                IDatasource datasource = new SimplicateSimpleDatasource();
                List<string> progress = new List<string>();
                datasource.OnProgressInfo += (sender, e) => progress.Add(e.Info);

                // GetInfo must return a string array of the two endpoint names in this order.
                Assert.Equal(new[] { "Organization", "Person" }, (string[])datasource.GetInfo("{}"));
                datasource.Initialize(settings(url), true);
                datasource.PrepareForRead();
                JArray records = new JArray();
                while (!datasource.FinishedReading)
                {
                    // JArray.Merge appends arrays by default, so portions of 2, 2 and 1 add up in
                    // read order.
                    records.Merge(JArray.FromObject(datasource.ReadNextData(2)));
                }

                // DeepEquals also compares order; the actual records are passed as the failure
                // message.
                Assert.True(JToken.DeepEquals(phonebook, records), records.ToString());
                Assert.Contains("Reading Data from Organization", progress);
                Assert.Contains("Reading Data from Person", progress);
            }
        }

        [Fact]
        public void DelphiComDllGivesThePhonebookAsJsonAndRaisesItsEvents()
        {
            using (serve(phonebookData, out string url))
            {
                SimplicateDatasourceDelphiComDll delphiComDll = new SimplicateDatasourceDelphiComDll();
                List<string> events = new List<string>();
                delphiComDll.OnLog += (Level, Message) => events.Add("log " + Level);
                delphiComDll.OnProgressInfo += (Info, Progress, TotalRecords) => events.Add(Info + " " + TotalRecords);

                IDatasourceDelphiComDll datasource = delphiComDll;
                datasource.Initialize(settings(url), true);
                datasource.PrepareForRead();
                // A single portion of 10 covers all five phonebook records, so FinishedReading
                // must already be true after this one call.
                JArray records = JArray.Parse(datasource.ReadNextData(10));

                Assert.True(datasource.FinishedReading);
                Assert.True(JToken.DeepEquals(phonebook, records), records.ToString());
                // On the COM side the log level arrives as an int, so the expected entry uses the
                // cast value of Information.
                Assert.Contains("log " + (int)DatasourceLogLevel.Information, events);
                // The Person progress event must carry a total of -1.
                Assert.Contains("Reading Data from Person -1", events);
            }
        }
    }
}
