// Stand-in for the compliance REST service that ComplianceMonitor (001, through 002's RestComplianceMonitorCommunicator)
// reports to. It listens on 127.0.0.1 at the given port and
//  - checks every request's X-CMo-Timestamp/X-CMo-Hmac signature with the shared key (given encrypted, as the client keeps it),
//  - POST api/Authentication: issues a bearer token to a known appliance id, 401 otherwise,
//  - GET api/CISBenchmark/[{id}/]{type}: the benchmark of that type from the JSON file it was started with
//    (re-read on each request), 304 when {id} is its current id, 204 for an unknown type,
//  - POST api/ComplianceMonitor/ScanResult: appends the received JSON as one line to the results file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using Utility;

namespace ComplianceBackend
{
	public class Backend
	{
		private readonly HttpListener listener = new HttpListener();
		private readonly byte[] key;
		private readonly string benchmarksFile;
		private readonly string resultsFile;
		private readonly HashSet<string> appliances;
		private readonly Dictionary<string, string> tokens = new Dictionary<string, string>();

		public Backend(int port, string benchmarksFile, string encryptedSharedKey, string appliances, string resultsFile)
		{
			key = Encoding.UTF8.GetBytes(EncryptionUtil.Decrypt(encryptedSharedKey));
			this.benchmarksFile = benchmarksFile;
			this.resultsFile = resultsFile;
			this.appliances = new HashSet<string>(appliances.Split(','));
			listener.Prefixes.Add($"http://127.0.0.1:{port}/");
		}

		public void Start()
		{
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			listener.Close();
		}

		private void Serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try { context = listener.GetContext(); }
				catch (Exception) { return; }
				try { Handle(context); }
				catch (Exception ex) { Console.Error.WriteLine(ex); Reply(context, 500, null); }
				Console.WriteLine($"{context.Request.HttpMethod} {context.Request.RawUrl} -> {context.Response.StatusCode}");
				context.Response.Close();
			}
		}

		private void Handle(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			string body;
			using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
				body = reader.ReadToEnd();
			string[] path = request.RawUrl.Split('?')[0].Trim('/').Split('/').Select(WebUtility.UrlDecode).ToArray();
			string route = request.HttpMethod + " " + string.Join("/", path.Take(2));

			if (!SignatureValid(request, body))
			{
				Reply(context, 401, "{\"error\":\"invalid signature\"}");
				return;
			}
			if (route == "POST api/Authentication")
			{
				string applianceId = JsonDocument.Parse(body).RootElement.GetProperty("ApplianceId").GetString();
				if (!appliances.Contains(applianceId))
				{
					Reply(context, 401, "{\"error\":\"unknown appliance\"}");
					return;
				}
				string token = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
				tokens[token] = applianceId;
				Reply(context, 200, JsonSerializer.Serialize(new Dictionary<string, string> { { "token", token } }));
				return;
			}

			string authorization = request.Headers["Authorization"] ?? string.Empty;
			if (!authorization.StartsWith("Bearer ") || !tokens.ContainsKey(authorization.Substring(7)))
				Reply(context, 401, "{\"error\":\"invalid token\"}");
			else if (route == "GET api/CISBenchmark" && (path.Length == 3 || path.Length == 4))
			{
				string type = path[path.Length - 1];
				foreach (JsonElement benchmark in JsonDocument.Parse(File.ReadAllText(benchmarksFile)).RootElement.EnumerateArray())
				{
					if (benchmark.GetProperty("type").GetString() != type)
						continue;
					if (path.Length == 4 && path[2] == benchmark.GetProperty("id").GetString())
						Reply(context, 304, null);
					else
						Reply(context, 200, benchmark.GetRawText());
					return;
				}
				Reply(context, 204, null);
			}
			else if (route == "POST api/ComplianceMonitor" && path.Length == 3 && path[2] == "ScanResult")
			{
				JsonDocument.Parse(body);
				File.AppendAllText(resultsFile, body.Replace("\n", "") + "\n");
				Reply(context, 200, null);
			}
			else
				Reply(context, 404, null);
		}

		/// <summary>
		/// The client signs timestamp + method + its decoded URL with https + body; the same is rebuilt here.
		/// </summary>
		private bool SignatureValid(HttpListenerRequest request, string body)
		{
			string timestamp = request.Headers["X-CMo-Timestamp"];
			if (!long.TryParse(timestamp, out long seconds) || Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - seconds) > 300)
				return false;
			string message = timestamp + request.HttpMethod + WebUtility.UrlDecode("https://" + request.Headers["Host"] + request.RawUrl) + body;
			using (HMACSHA256 hmac = new HMACSHA256(key))
				return request.Headers["X-CMo-Hmac"] == Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(message)));
		}

		private static void Reply(HttpListenerContext context, int status, string json)
		{
			context.Response.StatusCode = status;
			if (json == null)
				return;
			byte[] data = Encoding.UTF8.GetBytes(json);
			context.Response.ContentType = "application/json";
			context.Response.ContentLength64 = data.Length;
			context.Response.OutputStream.Write(data, 0, data.Length);
		}
	}
}
