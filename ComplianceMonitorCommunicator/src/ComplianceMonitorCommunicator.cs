/*
 * Talks to a compliance monitor REST service through RestSharp: it authorizes an appliance to get
 * a JWT, downloads benchmark data, and posts scan results. Each public call builds a RestRequest,
 * signs it with AddHmac, gets a fresh client from the injected factory, and runs the request
 * synchronously. The token from Authorize is kept in the authenticator field, and every client
 * that BuildClient creates later attaches it, so Authorize has to run before the other calls if
 * they need the JWT.
 */
using ComplianceMonitorCommunicator.DTOs;
using RestSharp;
using RestSharp.Authenticators;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Security.Cryptography;

namespace ComplianceMonitorCommunicator
{
    public interface IComplianceMonitorCommunicator
    {
        CISBenchmarkDataCollectionDto GetBenchmark(string benchmarkType, string currentBenchmarkId);
        bool SendConfigurationData(CMScanResultDto configurationData);
        bool Authorize(string applianceId);
    }
    public class RestComplianceMonitorCommunicator : IComplianceMonitorCommunicator
    {
        private readonly string baseUrl;
        /// <summary>
        /// Null until Authorize stores a token. BuildClient reads it each time, so a new token
        /// affects only clients built afterwards.
        /// </summary>
        private JwtAuthenticator authenticator;
        /// <summary>
        /// Never used directly as a key: AddHmac passes it through Utility.EncryptionUtil.Decrypt
        /// every time it signs.
        /// </summary>
        private readonly string sharedKey;
        private readonly IFactoryForIRestClient RestClientFactory;

        public RestComplianceMonitorCommunicator(string baseUrl, string sharedKey, IFactoryForIRestClient factory)
        {
            this.baseUrl = baseUrl;
            this.sharedKey = sharedKey;
            RestClientFactory = factory;
        }

        /// <summary>
        /// Posts the appliance id and keeps the returned token as the JWT. A body without a "token"
        /// key throws before the status is checked, so false is returned only for a non-OK response
        /// that still carried a token.
        /// </summary>
        public bool Authorize(string applianceId)
        {
            var jsonOptions = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            };

            var request = new RestRequest("api/Authentication", Method.Post);
            var dto = new AuthDto
            {
                ApplianceId = applianceId
            };

            // The body is serialized once, and the same string is both sent and hashed, so the
            // signature covers exactly the bytes sent.
            string body = JsonSerializer.Serialize(dto, jsonOptions);
            request.AddBody(body, ContentType.Json);
            AddHmac(request, "POST", body);
            using IRestClient client = BuildClient();
            var response = client.ExecuteAsync(request).GetAwaiter().GetResult();

            // Expects a flat JSON object. Any non-string value, such as a number, makes this
            // deserialization throw.
            var deserializedContent = JsonSerializer.Deserialize<Dictionary<string, string>>(response.Content!, jsonOptions);

            // The key match is case-sensitive, because PropertyNameCaseInsensitive does not apply
            // to dictionary keys.
            if (deserializedContent.ContainsKey("token"))
            {
                authenticator = new JwtAuthenticator(deserializedContent["token"]);
            }
            else
            {
                throw new Exception("Response didn't contain the token");
            }
            
            return response.StatusCode == HttpStatusCode.OK;
        }

        /// <summary>
        /// With type "Linux" and no id, this requests api/CISBenchmark/Linux; with id "abc" it
        /// requests api/CISBenchmark/abc/Linux. It returns null on 304 Not Modified.
        /// </summary>
        public CISBenchmarkDataCollectionDto? GetBenchmark(string benchmarkType, string? currentBenchmarkId)
        {
            string url;
            RestRequest request;

            if (string.IsNullOrEmpty(currentBenchmarkId))
            {
                url = "api/CISBenchmark/{benchmarkType}";
                // The true argument URL-encodes the segment value. AddHmac decodes it again before
                // hashing.
                request = new RestRequest(url, Method.Get)
                    .AddUrlSegment("benchmarkType", benchmarkType, true);
            }
            else 
            {
                url = "api/CISBenchmark/{benchmarkId}/{benchmarkType}";
                request = new RestRequest(url, Method.Get)
                    .AddUrlSegment("benchmarkId", currentBenchmarkId, true)
                    .AddUrlSegment("benchmarkType", benchmarkType, true);
            }

            // A GET has no body, so the signature covers only the timestamp, the method and the
            // URI.
            AddHmac(request, "GET");
            using IRestClient client = BuildClient();
            var response = client.ExecuteAsync(request).GetAwaiter().GetResult();
            // The order matters: 304 and 204 are handled before transport errors, and any other
            // status that is not 200 throws afterwards.
            if (response.StatusCode == HttpStatusCode.NotModified)
                return null;
            else if (response.StatusCode == HttpStatusCode.NoContent)
                throw new KeyNotFoundException($"No benchmark found for benchmarkType='{benchmarkType}' and currentBenchmarkId='{currentBenchmarkId}'");
            else if (response.ErrorException != null)
                throw new Exception($"Got an exception on getting benchmark for benchmarkType='{benchmarkType}' and currentBenchmarkId='{currentBenchmarkId}'", response.ErrorException);
            else if (!(response.StatusCode == HttpStatusCode.OK))
                throw new Exception($"Response code is not 'OK' but '{response.StatusCode}' for benchmarkType='{benchmarkType}' and currentBenchmarkId='{currentBenchmarkId}'");

            var jsonOptions = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            };

            // Case-insensitive matching lets camelCase JSON such as "cisBenchmarkRules" fill the
            // PascalCase properties.
            return JsonSerializer.Deserialize<CISBenchmarkDataCollectionDto>(response.Content!, jsonOptions)!;
        }

        /// <summary>
        /// Returns true only for 200. Any other status, including 201 or 204, gives false without
        /// throwing, since ErrorException is not inspected.
        /// </summary>
        public bool SendConfigurationData(CMScanResultDto configurationData)
        {
            var jsonOptions = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            };

            var request = new RestRequest("api/ComplianceMonitor/ScanResult", Method.Post);
            var body = JsonSerializer.Serialize(configurationData, jsonOptions);
            request.AddBody(body, ContentType.Json);
            AddHmac(request, "POST", body);
            using IRestClient client = BuildClient();
            var response = client.ExecuteAsync(request).GetAwaiter().GetResult();

            return response.StatusCode == HttpStatusCode.OK;
        }

        private void AddHmac(RestRequest request, string methodName, string body = "")
        {
            var timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            using IRestClient client = BuildClient();
            // Built with the same options that will send the request, so the base URL and the
            // filled segments match the real target.
            string uriStr = client.BuildUri(request).AbsoluteUri;
            // An http base URL is signed as https, and the URL is decoded so that %20 is hashed as
            // a space.
            uriStr = uriStr.Replace("http://", "https://");
            uriStr = WebUtility.UrlDecode(uriStr);

            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(Utility.EncryptionUtil.Decrypt(sharedKey))))
            {
                var message = $"{timestamp}{request.Method.ToString().ToUpper()}{uriStr}{body}";
                var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(message));

                // The hash is sent as Base64 and the timestamp as Unix seconds. These are the two
                // values the receiver needs to recompute it.
                request.AddHeader("X-CMo-Hmac", Convert.ToBase64String(hash));
                request.AddHeader("X-CMo-Timestamp", timestamp);
            }
        }

        /// <summary>
        /// Returns a new client on every call. Callers dispose it with using, and each operation
        /// builds two clients: one for signing and one for sending.
        /// </summary>
        private IRestClient BuildClient()
        {
            var options = new RestClientOptions(baseUrl)
            {
                Authenticator = authenticator
            };

            return RestClientFactory.GetRestClient(options);
        }
    }

    /// <summary>
    /// Lets a caller supply any IRestClient. BuildClient goes through it for every client.
    /// </summary>
    public interface IFactoryForIRestClient
    {
        IRestClient GetRestClient(RestClientOptions options);
    }

    public class RestSharpFactoryForIRestClient : IFactoryForIRestClient
    {
        public IRestClient GetRestClient(RestClientOptions options)
        {
            return new RestClient(options);
        }
    }
}
