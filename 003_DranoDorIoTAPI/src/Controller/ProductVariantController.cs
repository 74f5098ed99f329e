/*
 * Wraps the product-variant REST endpoints of a backend whose base URL, bearer tokens and proxy
 * settings come from a shared BaseController, plus a helper that uploads a stream to blob storage.
 * Each request method builds a URL from getUrl() and its arguments, fetches a token with
 * getTokenAsync, puts a new HttpClient with a Bearer header into the client field, sends the
 * request, reads the body as a string and hands the HttpResponseMessage back unchanged. The
 * filtered overview, the paged overview, get-by-id and delete catch exceptions and return null;
 * the other methods let exceptions reach the caller. DelegatingHandlerImpl can assign a proxy to
 * its inner HttpClientHandler on the first request it sends.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Newtonsoft.Json;
using DranoDor.IoT.API.ResponseMessages;

namespace DranoDor.IoT.API.Controller
{
	/// <summary>
	/// Stateless apart from the client field and the static storage account, so one instance can
	/// serve many calls as long as they are not concurrent on the same instance.
	/// </summary>
	public class ProductVariantController
	{
		/// <summary>
		/// Container name used by every upload; being static, it is the same for all instances.
		/// </summary>
		private static string _storageName = "organizationstorage";
		/// <summary>
		/// Static and overwritten by each uploadToBlobAsync call through TryParse, so all instances
		/// share the most recently parsed account.
		/// </summary>
		private static CloudStorageAccount csa;

		private BaseController _baseController;

		/// <summary>
		/// Replaced by a new HttpClient at the start of each request method, so this initial
		/// instance is never used for a request.
		/// </summary>
		private HttpClient client = new HttpClient();

		/// <summary>
		/// Parsed by uploadToBlobAsync on each call; assigning StorageConnectionString before the
		/// call changes which account is written to.
		/// </summary>
		private string storageConnectionString = "DefaultEndpointsProtocol=https;" +
			"AccountName=<storage-account-name>;" +
			"AccountKey=<storage-account-key>;" +
			"EndpointSuffix=core.windows.net";

		/// <summary>
		/// The storage account that uploadToBlobAsync writes to.
		/// </summary>
		public string StorageConnectionString { get => storageConnectionString; set => storageConnectionString = value; }

		/// <summary>
		/// The BaseController is stored without a null check, so a null argument only surfaces as a
		/// NullReferenceException on the first request.
		/// </summary>
		public ProductVariantController(BaseController baseController)
		{
			_baseController = baseController;
		}

		/// <summary>
		/// Uploads content as a block blob named name into the fixed container. If the connection
		/// string does not parse, the method returns without uploading and without reporting an
		/// error.
		/// </summary>
		public async Task uploadToBlobAsync(Stream content, string name, string contentType)
		{
			if (CloudStorageAccount.TryParse(storageConnectionString, out csa))
			{
				CloudBlobClient bc;

				// Without the proxy flag the client comes from the account; with it, the client is
				// built from the account's blob endpoint and credentials.
				if (!_baseController.UseProxy)
				{
					bc = csa.CreateCloudBlobClient();
				}
				else
				{
					var delegatingHandler = new DelegatingHandlerImpl(_baseController.GetWebProxy());
					bc = new CloudBlobClient(csa.BlobEndpoint, csa.Credentials);
				}

				// Getting container and blob references makes no network call; only
				// UploadFromStreamAsync contacts storage, reading content from its current
				// position.
				var blockBlob = bc.GetContainerReference(_storageName).GetBlockBlobReference(name);
				// Set before the upload so the content type is stored with the blob in the same
				// request.
				blockBlob.Properties.ContentType = contentType;
				await blockBlob.UploadFromStreamAsync(content);
			}
		}

		/// <summary>
		/// Builds the overview query from the filters, e.g. active=true, name="", partNumber="A1",
		/// productId=7, isCommunicationEndpoint=true gives
		/// "…/products/variants/overview?isActive=true&amp;partNumber=A1&amp;productId=7&amp;isCommunicationEndpoint=true",
		/// parameters in the order they were added.
		/// </summary>
		public async Task<HttpResponseMessage> getProductVariantOverviewAsync(bool isCommunicationEndpoint, bool active, string name, string partNumber, int? productId = null)
		{
			UriBuilder urlBuilder = new UriBuilder(_baseController.getUrl() + "/products/variants/overview");
			// ParseQueryString returns a collection whose ToString produces a URL-encoded query,
			// which is why filter values are not escaped by hand here.
			NameValueCollection param = HttpUtility.ParseQueryString(urlBuilder.Query);
			// isActive is sent on every call, so this overload cannot ask for active and inactive
			// variants together.
			param["isActive"] = active ? "true" : "false";
			// Only the empty string omits the filter; any other value, including null, goes
			// through the indexer.
			if (partNumber != "")
			{
				param["partNumber"] = partNumber;
			}

			if (name != "")
			{
				param["name"] = name;
			}

			// productId 0 is still sent; only a missing value leaves the filter out.
			if (productId != null)
			{
				param["productId"] = productId.ToString();
			}

			// false leaves the parameter out rather than sending "false", so the server applies
			// its own default.
			if (isCommunicationEndpoint != false)
			{
				param.Add("isCommunicationEndpoint", "true");
			}

			urlBuilder.Query = param.ToString();
			var url = urlBuilder.ToString();

			try
			{
				// A token is requested on every call; any failure there is caught below and turned
				// into a null result.
				var resp = await _baseController.getTokenAsync();

				client = new HttpClient();

				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", resp.access_token);

				HttpResponseMessage response = await client.GetAsync(url);
				// GetAsync has already buffered the body, so the caller can still read the
				// returned response's content after this read.
				var content = await response.Content.ReadAsStringAsync();
				// Non-success status codes do not throw; the caller has to inspect StatusCode or
				// IsSuccessStatusCode.
				return response;
			}
			catch (Exception e)
			{
				// The inner exception is only assigned to a local, so the caller receives null
				// with no error details.
				if (e.InnerException != null)
				{
					var error = e.InnerException;
				}

				return null;
			}
		}

		/// <summary>
		/// Active variants, filtered by the communication-endpoint flag only.
		/// </summary>
		public Task<HttpResponseMessage> getProductVariantOverviewAsync(bool isCommunicationEndpoint)
		{
			// Shortcut for active variants with empty name and part number and no product id, so
			// only isActive and optionally isCommunicationEndpoint reach the query.
			return getProductVariantOverviewAsync(isCommunicationEndpoint, true, "", "");
		}

		/// <summary>
		/// Unfiltered overview; note that it has no isActive parameter at all, unlike the filtered
		/// overloads.
		/// </summary>
		public async Task<HttpResponseMessage> getProductVariantOverviewAsync()
		{
			// Asks for a page of 50 entries; no page index is sent, so only what the server
			// returns for that page comes back.
			string url = _baseController.getUrl() + "/products/variants/overview?size=50";

			try
			{
				var resp = await _baseController.getTokenAsync();

				client = new HttpClient();

				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", resp.access_token);

				HttpResponseMessage response = await client.GetAsync(url);
				var content = await response.Content.ReadAsStringAsync();
				return response;
			}
			catch (Exception e)
			{
				if (e.InnerException != null)
				{
					var error = e.InnerException;
				}

				return null;
			}
		}

		/// <summary>
		/// The id is appended to the path as given, so an empty id requests the collection path
		/// "/products/variants/".
		/// </summary>
		public async Task<HttpResponseMessage> getProductVariantAsync(string id)
		{
			string url = _baseController.getUrl() + "/products/variants/" + id;

			try
			{
				var resp = await _baseController.getTokenAsync();

				client = new HttpClient();

				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", resp.access_token);

				HttpResponseMessage response = await client.GetAsync(url);
				var content = await response.Content.ReadAsStringAsync();
				return response;
			}
			catch (Exception e)
			{
				if (e.InnerException != null)
				{
					var error = e.InnerException;
				}

				return null;
			}
		}

		/// <summary>
		/// Returns null on any exception, including token failures, and otherwise the DELETE
		/// response regardless of status code.
		/// </summary>
		public async Task<HttpResponseMessage> deleteProductVariantAsync(string id)
		{
			string url = _baseController.getUrl() + "/products/variants/" + id;

			try
			{
				var resp = await _baseController.getTokenAsync();

				client = new HttpClient();

				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", resp.access_token);

				HttpResponseMessage response = await client.DeleteAsync(url);
				var content = await response.Content.ReadAsStringAsync();
				return response;
			}
			catch (Exception e)
			{
				if (e.InnerException != null)
				{
					var error = e.InnerException;
				}

				return null;
			}
		}

		/// <summary>
		/// Posts the blob name as a UTF-8 text/plain body, not the JSON definition itself. Unlike
		/// the overview methods, exceptions are not caught here.
		/// </summary>
		public async Task<HttpResponseMessage> createProductVariantByJsonDefAsync(string blobname)
		{
			string url = _baseController.getUrl() + "/products/variants/jsondef";

			var resp = await _baseController.getTokenAsync();

			// The only request method that honours UseProxy for its HttpClient; passing true hands
			// ownership of the handler to the client, which disposes it with itself.
			if (_baseController.UseProxy)
			{
				client = new HttpClient(_baseController.GetHttpClientHandler(), true);
			}
			else
			{
				client = new HttpClient();
			}

			client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", resp.access_token);

			var httpContent = new ByteArrayContent(Encoding.UTF8.GetBytes(blobname));
			httpContent.Headers.ContentType = new MediaTypeHeaderValue("text/plain");

			HttpResponseMessage response = await client.PostAsync(url, httpContent);
			var content = await response.Content.ReadAsStringAsync();
			return response;
		}

		public async Task<HttpResponseMessage> activateAsync(bool active, string id)
		{
			// bool.ToString yields "True" or "False", so ToLower makes the query read
			// "active=true" or "active=false".
			string url = _baseController.getUrl() + "/products/variants/" + id + "/activate?active=" + active.ToString().ToLower();

			var resp = await _baseController.getTokenAsync();

			client = new HttpClient();

			client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", resp.access_token);

			// A null content argument sends a POST with no body; all state change is carried in
			// the query string.
			HttpResponseMessage response = await client.PostAsync(url, null);

			var content = await response.Content.ReadAsStringAsync();
			return response;
		}

		public async Task<HttpResponseMessage> changeIconUrlAsync(string id, string iconUrl)
		{
			// iconUrl is concatenated as given, so escaping of characters such as &, ? or # in it
			// has to be done by the caller.
			string url = _baseController.getUrl() + "/products/variants/" + id + "/changeIconUrl?iconUrl=" + iconUrl;

			var resp = await _baseController.getTokenAsync();

			client = new HttpClient();

			client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", resp.access_token);

			HttpResponseMessage response = await client.PostAsync(url, null);

			var content = await response.Content.ReadAsStringAsync();
			return response;
		}

		public async Task<HttpResponseMessage> changePartNumberAsync(string id, string partNumber)
		{
			string url = _baseController.getUrl() + "/products/variants/" + id + "/changePartNumber?partNumber=" + partNumber;

			var resp = await _baseController.getTokenAsync();

			client = new HttpClient();

			client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", resp.access_token);

			HttpResponseMessage response = await client.PostAsync(url, null);

			var content = await response.Content.ReadAsStringAsync();
			return response;
		}

		/// <summary>
		/// Body-less POST; the response content comes back to the caller for whatever the server
		/// returns about the copy.
		/// </summary>
		public async Task<HttpResponseMessage> copyProductVariantAsync(string id)
		{
			string url = _baseController.getUrl() + "/products/variants/" + id + "/copy";

			var resp = await _baseController.getTokenAsync();

			client = new HttpClient();

			client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", resp.access_token);

			HttpResponseMessage response = await client.PostAsync(url, null);

			var content = await response.Content.ReadAsStringAsync();
			return response;
		}

		public async Task<HttpResponseMessage> markAsCeAsync(string id, bool isCommunicationEndpoint)
		{
			// Same lower-casing as activateAsync, giving "isCommunicationEndpoint=true" or
			// "=false".
			string url = _baseController.getUrl() + "/products/variants/" + id + "/markAsCe?isCommunicationEndpoint=" + isCommunicationEndpoint.ToString().ToLower();

			var resp = await _baseController.getTokenAsync();

			client = new HttpClient();

			client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", resp.access_token);

			HttpResponseMessage response = await client.PostAsync(url, null);

			var content = await response.Content.ReadAsStringAsync();
			return response;
		}

		public async Task<HttpResponseMessage> renameAsync(string id, string name)
		{
			// The new name is concatenated as given, so spaces and reserved characters have to be
			// escaped by the caller.
			string url = _baseController.getUrl() + "/products/variants/" + id + "/rename?name=" + name;

			var resp = await _baseController.getTokenAsync();

			client = new HttpClient();

			client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", resp.access_token);

			HttpResponseMessage response = await client.PostAsync(url, null);

			var content = await response.Content.ReadAsStringAsync();
			return response;
		}

		/// <summary>
		/// Posts the stream from its current position as an application/json body; the JSON is not
		/// parsed or checked here.
		/// </summary>
		public async Task<HttpResponseMessage> createSensorAsync(string id, Stream sensor)
		{
			string url = _baseController.getUrl() + "/products/variants/" + id + "/sensor";

			var resp = await _baseController.getTokenAsync();

			client = new HttpClient();

			client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", resp.access_token);

			// StreamContent reads the caller's stream during the send, so the stream must stay
			// open until PostAsync completes.
			HttpContent content = new StreamContent(sensor);
			content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

			HttpResponseMessage response = await client.PostAsync(url, content);

			var c = await response.Content.ReadAsStringAsync();
			return response;
		}

		/// <summary>
		/// Same pattern as createSensorAsync, but targets the "sensorgroup" endpoint.
		/// </summary>
		public async Task<HttpResponseMessage> createSensorGroupAsync(string id, Stream sensorGroup)
		{
			string url = _baseController.getUrl() + "/products/variants/" + id + "/sensorgroup";

			var resp = await _baseController.getTokenAsync();

			client = new HttpClient();

			client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", resp.access_token);

			HttpContent content = new StreamContent(sensorGroup);
			content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

			HttpResponseMessage response = await client.PostAsync(url, content);

			var c = await response.Content.ReadAsStringAsync();
			return response;
		}

		/// <summary>
		/// Updates an existing group with a POST to its item path; only the HTTP method separates
		/// this from deleteSensorGroupAsync's URL.
		/// </summary>
		public async Task<HttpResponseMessage> changeSensorGroupAsync(string id, string groupId, Stream sensorGroup)
		{
			string url = _baseController.getUrl() + "/products/variants/" + id + "/sensorgroups/" + groupId;

			var resp = await _baseController.getTokenAsync();

			client = new HttpClient();

			client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", resp.access_token);

			HttpContent content = new StreamContent(sensorGroup);
			content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

			HttpResponseMessage response = await client.PostAsync(url, content);

			var c = await response.Content.ReadAsStringAsync();
			return response;
		}

		/// <summary>
		/// Same URL as changeSensorGroupAsync; the DELETE verb selects removal.
		/// </summary>
		public async Task<HttpResponseMessage> deleteSensorGroupAsync(string id, string groupId)
		{
			string url = _baseController.getUrl() + "/products/variants/" + id + "/sensorgroups/" + groupId;

			var resp = await _baseController.getTokenAsync();

			client = new HttpClient();

			client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", resp.access_token);

			HttpResponseMessage response = await client.DeleteAsync(url);

			var c = await response.Content.ReadAsStringAsync();
			return response;
		}

		/// <summary>
		/// property becomes the last path segment, so it selects which translated field of the
		/// group is read.
		/// </summary>
		public async Task<HttpResponseMessage> getSensorGroupTranslationAsync(string id, string groupId, string property)
		{
			string url = _baseController.getUrl() + "/products/variants/" + id + "/sensorgroups/" + groupId + "/translations/" + property;

			var resp = await _baseController.getTokenAsync();

			client = new HttpClient();

			client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", resp.access_token);

			HttpResponseMessage response = await client.GetAsync(url);

			var c = await response.Content.ReadAsStringAsync();
			return response;
		}

		/// <summary>
		/// Shares the URL of getSensorGroupTranslationAsync; POST with a JSON body replaces what
		/// GET returns.
		/// </summary>
		public async Task<HttpResponseMessage> changeSensorGroupTranslationAsync(string id, string groupId, string property, Stream translation)
		{
			string url = _baseController.getUrl() + "/products/variants/" + id + "/sensorgroups/" + groupId + "/translations/" + property;

			var resp = await _baseController.getTokenAsync();

			client = new HttpClient();

			client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", resp.access_token);

			HttpContent content = new StreamContent(translation);
			content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

			HttpResponseMessage response = await client.PostAsync(url, content);

			var c = await response.Content.ReadAsStringAsync();
			return response;
		}

		/// <summary>
		/// "changeViewOrder" sits in the same position as a group id, so the server has to tell
		/// this path apart from a group called that.
		/// </summary>
		public async Task<HttpResponseMessage> changeSensorGroupViewOrderAsync(string id, Stream viewOrder)
		{
			string url = _baseController.getUrl() + "/products/variants/" + id + "/sensorgroups/changeViewOrder";

			var resp = await _baseController.getTokenAsync();

			client = new HttpClient();

			client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", resp.access_token);

			HttpContent content = new StreamContent(viewOrder);
			content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

			HttpResponseMessage response = await client.PostAsync(url, content);

			var c = await response.Content.ReadAsStringAsync();
			return response;
		}

		/// <summary>
		/// Per-sensor counterpart of changeSensorGroupAsync, using the "sensors" path segment.
		/// </summary>
		public async Task<HttpResponseMessage> changeSensorAsync(string id, string sensorId, Stream sensor)
		{
			string url = _baseController.getUrl() + "/products/variants/" + id + "/sensors/" + sensorId;

			var resp = await _baseController.getTokenAsync();

			client = new HttpClient();

			client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", resp.access_token);

			HttpContent content = new StreamContent(sensor);
			content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

			HttpResponseMessage response = await client.PostAsync(url, content);

			var c = await response.Content.ReadAsStringAsync();
			return response;
		}

		/// <summary>
		/// DELETE on the same URL that changeSensorAsync posts to.
		/// </summary>
		public async Task<HttpResponseMessage> deleteSensorAsync(string id, string sensorId)
		{
			string url = _baseController.getUrl() + "/products/variants/" + id + "/sensors/" + sensorId;

			var resp = await _baseController.getTokenAsync();

			client = new HttpClient();

			client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", resp.access_token);

			HttpResponseMessage response = await client.DeleteAsync(url);

			var c = await response.Content.ReadAsStringAsync();
			return response;
		}

		/// <summary>
		/// Reads one translated property of a sensor; the body is returned to the caller unparsed.
		/// </summary>
		public async Task<HttpResponseMessage> getSensorTranslationAsync(string id, string sensorId, string property)
		{
			string url = _baseController.getUrl() + "/products/variants/" + id + "/sensors/" + sensorId + "/translations/" + property;

			var resp = await _baseController.getTokenAsync();

			client = new HttpClient();

			client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", resp.access_token);

			HttpResponseMessage response = await client.GetAsync(url);

			var c = await response.Content.ReadAsStringAsync();
			return response;
		}

		/// <summary>
		/// POSTs the JSON body to the same URL getSensorTranslationAsync reads from.
		/// </summary>
		public async Task<HttpResponseMessage> changeSensorTranslationAsync(string id, string sensorId, string property, Stream translation)
		{
			string url = _baseController.getUrl() + "/products/variants/" + id + "/sensors/" + sensorId + "/translations/" + property;

			var resp = await _baseController.getTokenAsync();

			client = new HttpClient();

			client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", resp.access_token);

			HttpContent content = new StreamContent(translation);
			content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

			HttpResponseMessage response = await client.PostAsync(url, content);

			var c = await response.Content.ReadAsStringAsync();
			return response;
		}

		/// <summary>
		/// Sensor counterpart of changeSensorGroupViewOrderAsync, with the same path-segment
		/// overlap against a sensor id.
		/// </summary>
		public async Task<HttpResponseMessage> changeSensorViewOrderAsync(string id, Stream viewOrder)
		{
			string url = _baseController.getUrl() + "/products/variants/" + id + "/sensors/changeViewOrder";

			var resp = await _baseController.getTokenAsync();

			client = new HttpClient();

			client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", resp.access_token);

			HttpContent content = new StreamContent(viewOrder);
			content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

			HttpResponseMessage response = await client.PostAsync(url, content);

			var c = await response.Content.ReadAsStringAsync();
			return response;
		}

		/// <summary>
		/// Variant-level translation read, one level above the sensor and group translation paths.
		/// </summary>
		public async Task<HttpResponseMessage> getTranslationAsync(string id, string property)
		{
			string url = _baseController.getUrl() + "/products/variants/" + id + "/translations/" + property;

			var resp = await _baseController.getTokenAsync();

			client = new HttpClient();

			client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", resp.access_token);

			HttpResponseMessage response = await client.GetAsync(url);

			var c = await response.Content.ReadAsStringAsync();
			return response;
		}

		/// <summary>
		/// Posts the translation stream for one property of the variant itself.
		/// </summary>
		public async Task<HttpResponseMessage> changeTranslationAsync(string id, string property, Stream translation)
		{
			string url = _baseController.getUrl() + "/products/variants/" + id + "/translations/" + property;

			var resp = await _baseController.getTokenAsync();

			client = new HttpClient();

			client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", resp.access_token);

			HttpContent content = new StreamContent(translation);
			content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

			HttpResponseMessage response = await client.PostAsync(url, content);

			var c = await response.Content.ReadAsStringAsync();
			return response;
		}
	}

	/// <summary>
	/// Message handler that counts the requests passing through it and can put a proxy on its inner
	/// HttpClientHandler before the first one.
	/// </summary>
	public class DelegatingHandlerImpl : DelegatingHandler
	{
		/// <summary>
		/// Only the IWebProxy constructor sets this; the other two leave it null, so no proxy is
		/// ever applied by them.
		/// </summary>
		private readonly IWebProxy Proxy;

		/// <summary>
		/// Incremented on every SendAsync, including calls where no proxy is set.
		/// </summary>
		public int CallCount { get; private set; } = 0;
		bool FirstCall = true;

		public DelegatingHandlerImpl() : base()
		{
		}

		public DelegatingHandlerImpl(HttpMessageHandler httpMessageHandler) : base(httpMessageHandler)
		{
		}

		/// <summary>
		/// Leaves InnerHandler unset; it has to be assigned an HttpClientHandler before the first
		/// send, because SendAsync casts it to that type.
		/// </summary>
		public DelegatingHandlerImpl(IWebProxy proxy)
		{
			this.Proxy = proxy;
		}

		protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			CallCount++;

			// Applied only before the first request, because HttpClientHandler rejects property
			// changes once it has started sending.
			if (FirstCall && Proxy != null)
			{
				((HttpClientHandler)InnerHandler).Proxy = Proxy;
			}

			// Cleared after the first call whether or not a proxy was set, so the cast and
			// assignment run at most once.
			FirstCall = false;

			return base.SendAsync(request, cancellationToken);
		}
	}
}
