/*
 * Pages through a Simplicate REST endpoint and hands records out in caller-sized portions.
 * InitializeSimplicate resets the buffer, offset and flags and must run before
 * ReadNextDataFromSimplicate. That method fetches pages of 100 from the response's "data" array
 * until it holds enough records or a short page marks the end, then slices the buffer. Requests go
 * through apiRequest, which sets the path, offset and limit query and the authentication headers,
 * and through ApiGetRequest, which parses the response body as JSON.
 */
using BravaLor.Datasources.RUS2015;
using BravaLor.Datasources.RUS2015.Support;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;

namespace BravaLor.Datasources.Simplicate.RUS2015
{
    /// <summary>
    /// Simplicate Database as Datasource
    /// </summary>
    public abstract class SimplicateDatasourceBase : DatasourceBase
    {
        /// <summary>
        /// Only Url, ApiKey and ApiSecret are used from these settings.
        /// </summary>
        private SimplicateSettingsBase _settings;
        private string _endpointApiRequest;

        #region Endpoints and ApiRequests in Simplicate

        /// <summary>
        /// Fixed to two entries in the constructor; their Name values are what settings and
        /// subclasses match on.
        /// </summary>
        private List<SimplicateEndpoint> _endpoints;
        public IEnumerable<SimplicateEndpoint> Endpoints { get { return _endpoints; } }

        #endregion Endpoint and ApiRequests in Simplicate

        /// <summary>
        /// Downloaded records not yet handed out, because whole pages can overshoot the requested
        /// portion.
        /// </summary>
        private List<JToken> _unprocessedData;
        /// <summary>
        /// Number of records downloaded so far, used as the start of the next page.
        /// </summary>
        private int _offset;

        private bool _finishedDownloading;
        /// <summary>
        /// True only once downloading has finished and the buffer has been emptied.
        /// </summary>
        private bool _finishedReadingEndpoint;

        protected bool FinishedReadingEndpoint { get { return _finishedReadingEndpoint; } }

        private const int constApiLimit = 100;

        public SimplicateDatasourceBase()
            : base()
        {
            _endpoints = new List<SimplicateEndpoint>();
            _endpoints.Add(new SimplicateEndpoint { Name = "Organization", ApiRequest = "/api/v2/crm/organization.json" });
            _endpoints.Add(new SimplicateEndpoint { Name = "Person", ApiRequest = "/api/v2/crm/person.json" });
        }

        protected void InitializeSimplicate(SimplicateSettingsBase Settings, string EndpointApiRequest)
        {
            _unprocessedData = new List<JToken>();
            _finishedReadingEndpoint = false;
            _finishedDownloading = false;
            _settings = Settings;
            _endpointApiRequest = EndpointApiRequest;
            _offset = 0;
        }

        protected IEnumerable<JToken> ReadNextDataFromSimplicate(int Portion)
        {
            // Example: Portion 250 fetches pages of 100, 100 and 100, returns 250 and keeps 50. A
            // full last page does not end the loop; only a later short or empty page does.
            while (_unprocessedData.Count < Portion && !_finishedDownloading)
            {
                JToken apiResult = this.ApiGetRequest(_settings.Url, _endpointApiRequest, _settings.ApiKey, _settings.ApiSecret, _offset, constApiLimit)["data"];

                if (apiResult != null)
                {
                    if (apiResult.Count() < constApiLimit)
                    {
                        _finishedDownloading = true;
                    }

                    _offset += apiResult.Count();
                    // Reports the running download count for the current endpoint.
                    fireDatasourceEndpointProgressInfo(_offset);
                    _unprocessedData.AddRange(apiResult);
                }
            }
            int availableInPortion = _unprocessedData.Count;
            int takenFromPortion = Portion;

            // Example: 50 buffered with Portion 100 returns all 50, and if downloading is finished
            // the endpoint is marked read.
            if (availableInPortion <= Portion)
            {
                takenFromPortion = availableInPortion;
                if (_finishedDownloading)
                {
                    _finishedReadingEndpoint = true;
                }
            }

            // The portion is copied out and then dropped from the front of the buffer, so order is
            // kept across calls.
            List<JToken> portionData = _unprocessedData.GetRange(0, takenFromPortion);

            _unprocessedData.RemoveRange(0, takenFromPortion);

            return portionData;
        }

        protected void TestConnection(string BaseUrl, string ApiKey, string ApiSecret)
        {
            this.fireProgressInfo("Connect to Simplicate API");

            // The default offset of -1 adds no query parameters; any failure surfaces as an
            // exception.
            ApiGetRequest(BaseUrl, "/api/v2/crm/myorganizationprofile.json", ApiKey, ApiSecret);
        }

        private JObject ApiGetRequest(string BaseUrl, string ApiRequest, string ApiKey, string ApiSecret, int offset = -1, int limit = constApiLimit)
        {
            var request = apiRequest(BaseUrl, ApiRequest, ApiKey, ApiSecret, offset, limit);
            request.Method = "GET";

            // GetResponse throws a WebException for error status codes.
            var response = request.GetResponse();

            using (var streamReader = new System.IO.StreamReader(response.GetResponseStream()))
            {
                var resultString = streamReader.ReadToEnd();

                this.fireLog(DatasourceLogLevel.Debug, String.Format("Response from json API: {0}", resultString));

                // Throws if the body is not a JSON object.
                return JObject.Parse(resultString);
            }
        }

        private HttpWebRequest apiRequest(string BaseUrl, string ApiRequest, string ApiKey, string ApiSecret, int offset = -1, int limit = constApiLimit)
        {
            UriBuilder uribuilder = new UriBuilder(BaseUrl);
            // Replaces any path already in BaseUrl.
            uribuilder.Path = ApiRequest;

            // Offset -1 adds no query, offset 0 adds only limit, and offset 200 gives
            // "offset=200&limit=100".
            if (offset > -1)
            {
                var query = HttpUtility.ParseQueryString(uribuilder.Query);

                if (offset > 0)
                {
                    query["offset"] = offset.ToString();
                }
                query["limit"] = limit.ToString();
                uribuilder.Query = query.ToString();
            }

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uribuilder.Uri);
            // Credentials travel as request headers on every call.
            request.Headers["Authentication-Key"] = ApiKey;
            request.Headers["Authentication-Secret"] = ApiSecret;
            request.ContentType = "application/json ";

            return request;
        }
    }
}
