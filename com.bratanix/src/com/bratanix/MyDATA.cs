/*
 * Client for a remote document service: it posts XML documents or cancel requests and issues GET
 * queries, and reports each outcome in a Return<T> instead of throwing on network or parse
 * failures. The constructor fixes the base address (a proxy script, a development host or a
 * production host), the authentication headers and the timeout once, and every later call reuses
 * that one HttpClient. SendAsync and ReqAsync each build a URI with PrepareUriBasic plus their own
 * query parameters and send the request. ProcessResponseAsync then reads the body and
 * ProcessResponseCommon deserializes it. ReqParams turns a semicolon-separated string into named
 * query fields for the request methods.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using System.Net;
using System.Net.Http.Headers;

namespace com.bratanix {

	public class MyDATA {
		
		private const string BASEDEVURL = "https://mydataapidev.aade.gr/";
		private const string BASEURL = "https://mydatapi.aade.gr/myDATA/";
		public const string DEF_PROXYBASEURL = "http://localhost:8000/";

		/// <summary>
		/// Fixed in the constructor: the proxy script address in proxy mode, otherwise the
		/// development or production host.
		/// </summary>
		private readonly string BaseURL;
		private readonly bool Dev;
		private readonly bool ByProxy;

		private string UserId { get; }
		private string Subkey { get; }
		private int? TimeoutSec { get; }

		/// <summary>
		/// Shared by all calls, so its default headers and timeout are set only once, in
		/// PrepareClient.
		/// </summary>
		private readonly HttpClient client = new HttpClient();

		private readonly LogInstance Log;
		
		public MyDATA(string UserId, string Subkey, int? timeout = null, bool ByProxy = false, bool Dev = false, string ProxyUrl = DEF_PROXYBASEURL, 
			LogInstance Log = null)
		{
			this.UserId = UserId;
			this.Subkey = Subkey;
			if (timeout != null)
				TimeoutSec = (timeout < 0 ? Timeout.Infinite : (int)timeout);
			this.ByProxy = ByProxy;
			this.Dev = Dev;
			this.Log = Log;
			
			if (ByProxy) {
				BaseURL = ProxyUrl + "myproxy.php";
			} else {
				BaseURL = Dev ? BASEDEVURL : BASEURL;
			}
			
			PrepareClient();
		}

		private void PrepareClient() {
			if (TimeoutSec != null)
				client.Timeout = TimeoutSec >= 0 ? TimeSpan.FromSeconds((int)TimeoutSec) : Timeout.InfiniteTimeSpan;
			// Clearing first means the two credential headers are the only default headers on
			// every request.
			client.DefaultRequestHeaders.Clear();
			client.DefaultRequestHeaders.Add("aade-user-id", UserId);
			client.DefaultRequestHeaders.Add("Ocp-Apim-Subscription-Key", Subkey);
		}

		/// <summary>
		/// Returns the address without a query string. In proxy mode every method goes to the same
		/// script, and the method name and development flag travel in the query instead.
		/// </summary>
		private string PrepareUriBasic(Method m, NameValueCollection queryString) {
			string basicUrl;
			if (ByProxy) {
				basicUrl = BaseURL;
				if (Dev)
					queryString["DEV"] = "1";
				queryString["fx"] = MethodCallName(m) ?? "";
			} else {
				// Only the two provider methods on the development host take the extra
				// "myDATAProvider/" path segment. In production they share the plain method names.
				if (Dev && (m == Method.ProviderRequestTransmittedDocs || m == Method.ProviderSendInvoices)) {
					basicUrl = BaseURL + "myDATAProvider/" + MethodCallName(m);
				} else {
					basicUrl = BaseURL + MethodCallName(m);
				}
			}
			
			return basicUrl;
		}
		
		public async Task<Return<ResponseDoc>> SendAsync<T>(Method m, T doc) {
			// Only these method and document type pairs are accepted. Anything else throws before
			// any request is built. CancelInvoice and CancelDeliveryNote take a string
			// "mark;entityVatNumber;postPerInvoice".
			if (!(((m == Method.SendInvoices || m == Method.ProviderSendInvoices || m == Method.SendUnsignedInvoices) && doc is InvoicesDoc)
				|| (m == Method.SendIncomeClassification && doc is IncomeClassificationsDoc)
				|| (m == Method.SendExpensesClassification && doc is ExpensesClassificationsDoc)
				|| ((m == Method.CancelInvoice || m == Method.CancelDeliveryNote) && doc is string)
				|| (m == Method.SendPaymentsMethod && doc is PaymentMethodsDoc)))
				throw new InvalidOperationException();

			// Starts with Success false and no Doc, which is what the caller gets if URI building
			// fails or an exception is caught.
			Return<ResponseDoc> ret = new();
			string uri = PrepareSendUri(m, doc);
			if (uri != null)
			 {	
				try {
					bool cancel = m == Method.CancelInvoice || m == Method.CancelDeliveryNote;
					// A cancel carries its parameters in the query string, so the body is empty
					// and is sent as text/plain.
					ret.XmlSent = cancel ? string.Empty : Xml.ObjectToXml(doc);
					Log?.WriteEntry($"Final XML constructed. Ready to send");
					
					byte[] bytes = Encoding.UTF8.GetBytes(ret.XmlSent);
					using ByteArrayContent content = new(bytes);
					content.Headers.ContentType = cancel ? TXTMIMETYPE : XMLMIMETYPE;
					using HttpResponseMessage response = await client.PostAsync(uri, content);

					// The XML is passed along so the new Return still reports what was sent.
					ret = await ProcessResponseAsync<ResponseDoc>(response, ret.XmlSent);
				} catch (Exception ex) {
					ret.Message = ex.Message;
					Log?.WriteEntry($"SEND exception: '{ex.Message}'", EventLogEntryType.Error);
				}
			}
			return ret;

		}

		/// <summary>
		/// When T is string, Doc receives the raw XML text instead of a deserialized object.
		/// </summary>
		public async Task<Return<T>> ReqAsync<T>(Method m, ReqParams rp) {
			Return<T> ret = new();
			string uri = PrepareReqUri(m, rp);
			if (uri != null)
			 {	
				try {
					using HttpResponseMessage response = await client.GetAsync(uri);
		
					ret = await ProcessResponseAsync<T>(response);
				} catch (Exception ex) {
					ret.Message = ex.Message;
					Log?.WriteEntry($"REQ exception {ex.Message}", EventLogEntryType.Error);
				}
			}
			return ret;
		}
		
		/// <summary>
		/// Returns null on any error, which makes SendAsync skip the request.
		/// </summary>
		private string PrepareSendUri<T>(Method m, T doc) {
			string uri = null;
			try {
				NameValueCollection queryString = HttpUtility.ParseQueryString(string.Empty);
				uri = PrepareUriBasic(m, queryString);
				if (m == Method.CancelInvoice || m == Method.CancelDeliveryNote) {
					string[] labels = new string[] { "mark", "entityVatNumber", "postPerInvoice" };
					// For example "123;;true" gives mark=123 and postPerInvoice=true. The empty
					// middle part is dropped by AddNameValue.
					string[] parts = ((doc as string)??string.Empty).Split(';');
					for (int i = 0; i < labels.Length; i++)
						if (parts.Length > i)
							AddNameValue(queryString, labels[i], parts[i]);
				}
				// HttpUtility's collection formats itself as an encoded "name=value&…" string.
				// With no parameters the URI ends in a bare "?".
				uri = $"{uri}?{queryString}";

				Log?.WriteEntry("URI: " + uri);
			} catch (Exception ex) {
				uri = null;
				Log?.WriteEntry("Error in URI preparation: '" + ex.Message + "'");
			}
			
			return uri;
		}

		private string PrepareReqUri(Method m, ReqParams rp) {
			string uri = null;
			try {
				NameValueCollection queryString = HttpUtility.ParseQueryString(string.Empty);
				uri = PrepareUriBasic(m, queryString);
				AddRequestParameters(queryString, rp);
				
				uri = $"{uri}?{queryString}";

				Log?.WriteEntry("URI: " + uri);
			} catch (Exception ex) {
				uri = null;
				Log?.WriteEntry("Error in URI preparation: '" + ex.Message + "'");
			}
				
			return uri;
		}

		/// <summary>
		/// Trims the value and adds nothing when it is null, empty or whitespace, so blank fields
		/// never reach the query.
		/// </summary>
		private static void AddNameValue(NameValueCollection query, string label, string value) {
			string v = value?.Trim();
			if (!String.IsNullOrWhiteSpace(v)) {
				query[label] = v;
			}
		}

		public enum Method
		{
			Null, 
			SendInvoices, 
			SendIncomeClassification, 
			SendExpensesClassification, 
			RequestDocs, 
			RequestTransmittedDocs, 
			CancelInvoice,
			ProviderSendInvoices, 
			ProviderRequestTransmittedDocs, 
			RequestReceiverInfo, 
			RequestMyIncome, 
			RequestMyExpenses, 
			RequestVatInfo,
			SendUnsignedInvoices,
			SendPaymentsMethod,
			RequestE3Info,
			CancelDeliveryNote
		};
		/// <summary>
		/// Equals the number of CancelDeliveryNote, the last Method member.
		/// </summary>
		public const int MAX_METHOD = 16;

		public record ReqParams {
			private readonly int? rtype;
			private readonly string input;
			public string Mark { get; init; }
			public string VatNumber { get; init; }
			public string IssuerVat { get; init; }
			public string DateFrom { get; init; }
			public string DateTo { get; init; }
			public string EntityVatNumber { get; init; }
			public string GroupedPerDay { get; init; }
			public string ReceiverVatNumber { get; init; }
			public string CounterVatNumber { get; init; }
			public string InvType { get; init; }
			public string MaxMark { get; init; }
			public string NextPartitionKey { get; init; }
			public string NextRowKey { get; init; }

			public ReqParams() { }
			
			/*
			 * ";" separated parameters depending on request type. The result sets
			 * are constructed as below:
			 * RequestDocs/RequestTransmittedDocs
			 * 	0: mark, 1: entityVatNumber, 2: dateFrom, 3: dateTo, 4: receiverVatNumber, 5: invType, 6: maxMark, 7: nextPartitionKey, 8: nextRowKey
			 * ProviderRequestTransmittedDocs
			 * 	0: issuerVat, 1: mark, 2: nextPartitionKey, 3: nextRowKey
			 * RequestReceiverInfo
			 * 	0: vatNumber, 1: nextPartitionKey, 2: nextRowKey
			 * RequestMyIncome/RequestMyExpenses
			 * 	0: dateFrom, 1: dateTo, 2: counterVatNumber, 3: entityVatNumber, 4: invType, 5: nextPartitionKey, 6: nextRowKey
			 * RequestVatInfo/RequestE3Info
			 * 	0: dateFrom, 1: dateTo, 2: entityVatNumber, 3: groupedPerDay, 4: nextPartitionKey, 5: nextRowKey 
			 */
			public ReqParams(int rtype, string input) : this() {
				// The rtype values are the numbers of the Method members.
				if (!rtype.In((int)Method.RequestDocs, (int)Method.RequestTransmittedDocs, (int)Method.ProviderRequestTransmittedDocs,
						(int)Method.RequestReceiverInfo, (int)Method.RequestMyIncome, (int)Method.RequestMyExpenses,
						(int)Method.RequestVatInfo, (int)Method.RequestE3Info))
					throw new ArgumentException("Unsupported rtype");
			
				this.rtype = rtype;
				this.input = input;
				// Missing trailing parts stay null. Empty parts become empty strings, and
				// AddRequestParameters later drops them.
				string[] p = input.Split(';');
				int i = 0;
				switch (rtype) {
					case (int)Method.RequestDocs:
					case (int)Method.RequestTransmittedDocs:
						Mark = p.Length > 0 ? p[0] : null;
						EntityVatNumber = p.Length > 1 ? p[1] : null;
						DateFrom = p.Length > 2 ? p[2] : null;
						DateTo = p.Length > 3 ? p[3] : null;
						ReceiverVatNumber = p.Length > 4 ? p[4] : null;
						InvType = p.Length > 5 ? p[5] : null;
						MaxMark = p.Length > 6 ? p[6] : null;
						// i marks where the two paging keys start for this request type, right
						// after its own fields.
						i = 7;
						break;
					case (int)Method.ProviderRequestTransmittedDocs:
						IssuerVat = p.Length > 0 ? p[0] : null;
						Mark = p.Length > 1 ? p[1] : null;
						i = 2;
						break;
					case (int)Method.RequestReceiverInfo:
						VatNumber = p.Length > 0 ? p[0] : null;
						i = 1;
						break;
					case (int)Method.RequestMyIncome:
					case (int)Method.RequestMyExpenses:
						DateFrom = p.Length > 0 ? p[0] : null;
						DateTo = p.Length > 1 ? p[1] : null;
						CounterVatNumber = p.Length > 2 ? p[2] : null;
						EntityVatNumber = p.Length > 3 ? p[3] : null;
						InvType = p.Length > 4 ? p[4] : null;
						i = 5;
						break;
					case (int)Method.RequestVatInfo:
					case (int)Method.RequestE3Info:
						DateFrom = p.Length > 0 ? p[0] : null;
						DateTo = p.Length > 1 ? p[1] : null;
						EntityVatNumber = p.Length > 2 ? p[2] : null;
						GroupedPerDay = p.Length > 3 ? p[3] : null;
						i = 4;
						break;
				}

				// For RequestReceiverInfo with "X;P;R", i is 1, so NextPartitionKey is P and
				// NextRowKey is R.
				NextPartitionKey = p.Length > i ? p[i++] : null;
				NextRowKey = p.Length > i ? p[i] : null;
			}
		}
			
	
		/// <summary>
		/// Maps each ReqParams field to its query name. Fields left unset by the parsing
		/// constructor are skipped.
		/// </summary>
		private static void AddRequestParameters(NameValueCollection queryString, ReqParams rp) {
			Dictionary<string, string> parameters = new() {
				{ "mark", rp.Mark },
				{ "vatNumber", rp.VatNumber },
				{ "issuervat", rp.IssuerVat },
				{ "dateFrom", rp.DateFrom },
				{ "dateTo", rp.DateTo },
				{ "entityVatNumber", rp.EntityVatNumber },
				{ "GroupedPerDay", rp.GroupedPerDay },
				{ "receiverVatNumber", rp.ReceiverVatNumber },
				{ "counterVatNumber", rp.CounterVatNumber },
				{ "invType", rp.InvType },
				{ "maxMark", rp.MaxMark },
				{ "nextPartitionKey", rp.NextPartitionKey },
				{ "nextRowKey", rp.NextRowKey },
			};
			foreach (var pair in parameters)
				if (pair.Value != null)
					AddNameValue(queryString, pair.Key, pair.Value);
		}

		private static readonly MediaTypeHeaderValue XMLMIMETYPE = new("application/xml");
		private static readonly MediaTypeHeaderValue TXTMIMETYPE = new("text/plain");

		/// <summary>
		/// The provider variants share their base call names. Every other member is sent under its
		/// own enum name.
		/// </summary>
		private static string MethodCallName(Method m) {
			return m switch {
				Method.SendInvoices or Method.ProviderSendInvoices => "SendInvoices",
				Method.RequestTransmittedDocs or Method.ProviderRequestTransmittedDocs => "RequestTransmittedDocs",
				_ => m.ToString(),
			};
		}
		
		/// <summary>
		/// Success is false unless a success status came back with a usable body. Message holds the
		/// body text or an error description.
		/// </summary>
		public struct Return<T> {
			public T Doc;
			public string XmlSent;
			public bool Success;
			public string Message;
			public HttpResponseMessage Response;
		}
		
		private async Task<Return<T>> ProcessResponseAsync<T>(HttpResponseMessage response, string xml = null) {
			bool successCode = response.IsSuccessStatusCode;
			
			string ss = null;
			try {
				ss = await response.Content.ReadAsStringAsync();
				LogResponse(ss, response.StatusCode);
			} catch (Exception ex) {
				// Rethrown with context. The SendAsync and ReqAsync catch blocks turn it into
				// Message.
				throw new Exception($"Exception when reading HTTP response: '{ex.Message}'");
			}

			return ProcessResponseCommon<T>(response, ss, successCode, xml);
		}

		/// <summary>
		/// Checks only that the first non-blank character is '&lt;'. It does not check that the XML
		/// is well formed.
		/// </summary>
		private static bool IsXml(string s) => (!string.IsNullOrWhiteSpace(s) && s.Trim().StartsWith("<"));

		private Return<T> ProcessResponseCommon<T>(HttpResponseMessage response, string ss, bool successCode, string xml = null) {
			T t = default;
			try {
				// On a non-success status nothing is deserialized: Doc stays default and Message
				// keeps the response body.
				if (successCode) {
					if (IsXml(ss)) {
						if (typeof(T) == typeof(string))
							t = (T)(object)ss;
						else
							t = Xml.XmlToObject<T>(ss);
					} else 
						throw new Exception("Response is not in XML format");
				}
			} catch (Exception ex) {
				successCode = false;
				// A success response that is not XML or fails to deserialize is reported as a
				// failure, with the body embedded in Message.
				ss = $"Response '{ss}' caused exception '{ex.Message}'";
				Log?.WriteEntry($"Could not convert XML response: '{ex.Message}'");
			}
			if (ss.Length <= 0)
				ss = $"Empty response with status {(int)response.StatusCode} {response.StatusCode}";
			
			return new Return<T>() { Doc = t, XmlSent = xml, Success = successCode, Message = ss, Response = response };
		}
	
		private void LogResponse(string response, HttpStatusCode status = 0) {
			string rs = response?.Trim() ?? string.Empty;

			string s;
			int l = rs.Length;
			if (l == 0)
				s = "Empty response";
			else {
				// Only the first 20 characters are logged, followed by "..." when the body is
				// longer.
				string t = (l <= 20 ? rs : rs.Substring(0, 20) + "...");
				s = $"Got response of length {l}: '{t}'";
			}
			// The default status of 0 leaves the status out of the log line.
			if ((int)status > 0)
				s = $"{s} with status {(int)status} {status}";
			
			Log?.WriteEntry(s);
		}
	}
}
