/*
 * Wraps a REST service's device endpoints in async methods that each return the raw
 * HttpResponseMessage for the caller to inspect. Every call builds its URL from the base address
 * held by the shared BaseController and asks that controller for a token. The token goes out as a
 * Bearer header, in most methods on a fresh HttpClient stored in the client field. Most request
 * bodies are caller-supplied streams posted as JSON; one method posts a string, and the photo
 * upload sends multipart form data. The three methods wrapped in try blocks return null on any
 * failure instead of throwing.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using DranoDor.IoT.API.ResponseMessages;

namespace DranoDor.IoT.API.Controller
{
    /// <summary>
    /// Carries no state between calls beyond the BaseController and the last HttpClient it created.
    /// Each method builds a new client, so no header or handler from one request reaches the next.
    /// </summary>
    public class DeviceController
    {
        /// <summary>
        /// Set once by the constructor. It supplies the base URL, a token for every request and,
        /// for the two overview methods, the proxy switch and handler.
        /// </summary>
        private BaseController _baseController;
        /// <summary>
        /// Every request method except uploadDevicePhoto overwrites this field before sending, so
        /// the instance created here never sends a request.
        /// </summary>
        HttpClient client = new HttpClient();

        public DeviceController(BaseController baseController)
        {
            _baseController = baseController;
        }

        /// <summary>
        /// POSTs the caller's JSON stream to /devices. The response is returned whatever its status
        /// code, so the caller must check it. There is no try block, so exceptions from
        /// getTokenAsync or the request reach the caller.
        /// </summary>
        public async Task<HttpResponseMessage> createDeviceAsync(Stream device)
        {
            string url = _baseController.getUrl() + "/devices";
            // A new token is fetched for every request; nothing here caches it.
            AuthResponseMessage response = await _baseController.getTokenAsync();
            client = new HttpClient();
            // The header is set on the new client's defaults, so it applies only to requests sent
            // through this instance.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", response.access_token);

            // StreamContent reads the stream while the POST is being sent, starting at its current
            // position. The caller must keep it open and positioned at the start of the JSON until
            // the call completes.
            HttpContent httpContent = new StreamContent(device);
            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpResponseMessage responseMessage = await client.PostAsync(url, httpContent);
            String json = await responseMessage.Content.ReadAsStringAsync();
            return responseMessage;
        }

        /// <summary>
        /// Uses POST, not PUT, on /devices/{id}. The id is concatenated without encoding, so it
        /// must already be a valid path segment.
        /// </summary>
        public async Task<HttpResponseMessage> updateDeviceCoreAsync(String id, Stream deviceCore)
        {
            string url = _baseController.getUrl() + "/devices/" + id;
            AuthResponseMessage response = await _baseController.getTokenAsync();
            client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", response.access_token);

            HttpContent httpContent = new StreamContent(deviceCore);
            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpResponseMessage responseMessage = await client.PostAsync(url, httpContent);
            String json = await responseMessage.Content.ReadAsStringAsync();
            return responseMessage;
        }

        /// <summary>
        /// Same /devices/{id} address as the update and delete methods; only the GET verb tells
        /// them apart.
        /// </summary>
        public async Task<HttpResponseMessage> getDeviceDetailAsync(String id)
        {
            string url = _baseController.getUrl() + "/devices/" + id;
            AuthResponseMessage response = await _baseController.getTokenAsync();
            client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", response.access_token);

            HttpResponseMessage responseMessage = await client.GetAsync(url);
            String json = await responseMessage.Content.ReadAsStringAsync();
            return responseMessage;
        }

        /// <summary>
        /// Empty strings mean "no filter", so with the defaults the URL carries only active=true.
        /// For example, active false and name "pump 1" give ?active=false&amp;deviceName=pump+1.
        /// The name parameter is sent as deviceName.
        /// </summary>
        public async Task<HttpResponseMessage> getDeviceOverviewAsync(bool active = true, string productVariantName = "", string name = "", String deviceId = "")
        {
            var uriBuilder = new UriBuilder(_baseController.getUrl() + "/devices/overview");
            // The bare URL has an empty query, so this starts as an empty collection. Its ToString
            // URL-encodes each value, unlike the plain concatenation used by the other methods.
            var query = HttpUtility.ParseQueryString(uriBuilder.Query);
            query["active"] = active ? "true" : "false";
            // Only the empty string counts as absent here; a null argument passes this check and
            // is assigned.
            if (deviceId != "")
            {
                query["deviceId"] = deviceId;
            }
            if (productVariantName != "")
            {
                query["productVariantName"] = productVariantName;
            }
            if (name != "")
            {
                query["deviceName"] = name;
            }
            // Writing the encoded query back and rendering the builder produces the final absolute
            // URL string.
            uriBuilder.Query = query.ToString();
            string url = uriBuilder.ToString();

            // Token retrieval, client construction and the GET all sit inside the try. Any
            // failure, network-related or not, therefore yields null rather than an exception, so
            // callers must null-check the result.
            try
            {
                AuthResponseMessage response = await _baseController.getTokenAsync();
                // In the shown code only this method and getGatewayDeviceOverviewAsync check
                // UseProxy. The true argument makes the new client own the handler from
                // GetHttpClientHandler and dispose it along with itself.
                if (_baseController.UseProxy)
                {
                    client = new HttpClient(_baseController.GetHttpClientHandler(), true);
                }
                else
                {
                    client = new HttpClient();
                }
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", response.access_token);

                HttpResponseMessage responseMessage = await client.GetAsync(url);
                String json = await responseMessage.Content.ReadAsStringAsync();
                return responseMessage;
            }
            catch (System.Exception e)
            {
                if (e.InnerException != null)
                {
                    String message = e.InnerException.Message;
                }
                // Every caught exception ends in a null result, with or without an inner
                // exception.
                return null;
            }
        }

        /// <summary>
        /// Sends DELETE to /devices/{id}; the id is inserted without encoding.
        /// </summary>
        public async Task<HttpResponseMessage> deleteDeviceAsync(String id)
        {
            string url = _baseController.getUrl() + "/devices/" + id;
            AuthResponseMessage response = await _baseController.getTokenAsync();
            client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", response.access_token);

            HttpResponseMessage responseMessage = await client.DeleteAsync(url);
            String json = await responseMessage.Content.ReadAsStringAsync();
            return responseMessage;
        }

        /// <summary>
        /// Looks a device up by deviceId, passed as a query value on /devices/byDeviceId/ with the
        /// trailing slash kept. An empty deviceId adds no parameter, so the request then goes out
        /// with no query string at all.
        /// </summary>
        public async Task<HttpResponseMessage> getDeviceByDeviceIdAsync(String deviceId)
        {
            string url = _baseController.getUrl() + "/devices/byDeviceId/";
            var uriBuilder = new UriBuilder(url);
            var query = HttpUtility.ParseQueryString(uriBuilder.Query);
            if (deviceId != "")
            {
                query["deviceId"] = deviceId;
            }
            uriBuilder.Query = query.ToString();
            url = uriBuilder.ToString();

            // Same null-on-failure contract as getDeviceOverviewAsync, but this method always uses
            // a plain client and never the proxy handler.
            try
            {
                AuthResponseMessage response = await _baseController.getTokenAsync();
                client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", response.access_token);

                HttpResponseMessage responseMessage = await client.GetAsync(url);
                String json = await responseMessage.Content.ReadAsStringAsync();
                return responseMessage;
            }
            catch (System.Exception e)
            {
                if (e.InnerException != null)
                {
                    String message = e.InnerException.Message;
                }
                return null;
            }
        }

        public async Task<HttpResponseMessage> activateDeviceAsync(String id, bool active)
        {
            // bool.ToString gives True or False; lowering it yields the true or false the query
            // carries, e.g. /devices/42/activate?active=false.
            string url = _baseController.getUrl() + "/devices/" + id + "/activate?active=" + active.ToString().ToLower();
            AuthResponseMessage response = await _baseController.getTokenAsync();
            client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", response.access_token);

            // The null content sends the POST with no body, since the flag travels in the URL.
            HttpResponseMessage responseMessage = await client.PostAsync(url, null);
            String json = await responseMessage.Content.ReadAsStringAsync();
            return responseMessage;
        }

        /// <summary>
        /// Posts the caller's JSON command to /devices/{id}/assignToOrgUnit, with the same stream
        /// requirements as createDeviceAsync.
        /// </summary>
        public async Task<HttpResponseMessage> assignToOrgUnitAsync(String id, Stream command)
        {
            string url = _baseController.getUrl() + "/devices/" + id + "/assignToOrgUnit";
            AuthResponseMessage response = await _baseController.getTokenAsync();
            client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", response.access_token);

            HttpContent httpContent = new StreamContent(command);
            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpResponseMessage responseMessage = await client.PostAsync(url, httpContent);
            String json = await responseMessage.Content.ReadAsStringAsync();
            return responseMessage;
        }

        /// <summary>
        /// GETs /devices/{id}/gateway/configuration and hands back the unparsed response for the
        /// caller to read.
        /// </summary>
        public async Task<HttpResponseMessage> getConfigFileUrlAsync(String id)
        {
            string url = _baseController.getUrl() + "/devices/" + id + "/gateway/configuration";
            AuthResponseMessage response = await _baseController.getTokenAsync();
            client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", response.access_token);

            HttpResponseMessage responseMessage = await client.GetAsync(url);
            String json = await responseMessage.Content.ReadAsStringAsync();
            return responseMessage;
        }

        /// <summary>
        /// Sets the location by POST; removeDeviceLocationAsync deletes it through the same
        /// /devices/{id}/location address.
        /// </summary>
        public async Task<HttpResponseMessage> updateDeviceLocationAsync(String id, Stream command)
        {
            string url = _baseController.getUrl() + "/devices/" + id + "/location";
            AuthResponseMessage response = await _baseController.getTokenAsync();
            client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", response.access_token);

            HttpContent httpContent = new StreamContent(command);
            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpResponseMessage responseMessage = await client.PostAsync(url, httpContent);
            String json = await responseMessage.Content.ReadAsStringAsync();
            return responseMessage;
        }

        /// <summary>
        /// DELETE on the same address that updateDeviceLocationAsync posts to; no body is sent.
        /// </summary>
        public async Task<HttpResponseMessage> removeDeviceLocationAsync(String id)
        {
            string url = _baseController.getUrl() + "/devices/" + id + "/location";
            AuthResponseMessage response = await _baseController.getTokenAsync();
            client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", response.access_token);

            HttpResponseMessage responseMessage = await client.DeleteAsync(url);
            String json = await responseMessage.Content.ReadAsStringAsync();
            return responseMessage;
        }

        /// <summary>
        /// The old id forms the path and the new id the deviceId query value, so swapping the
        /// arguments targets the other device. For example, idNew "B" and idOld "A" give
        /// /devices/A/replace?deviceId=B. Neither value is encoded.
        /// </summary>
        public async Task<HttpResponseMessage> replaceAsync(String idNew, String idOld)
        {
            string url = _baseController.getUrl() + "/devices/" + idOld + "/replace?deviceId=" + idNew;
            AuthResponseMessage response = await _baseController.getTokenAsync();
            client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", response.access_token);

            HttpResponseMessage responseMessage = await client.PostAsync(url, null);
            String json = await responseMessage.Content.ReadAsStringAsync();
            return responseMessage;
        }

        /// <summary>
        /// Posts to /devices/commendpoint, the prefix that getIoTConnectionDataAsync and
        /// getGatewayDeviceOverviewAsync extend with a device id.
        /// </summary>
        public async Task<HttpResponseMessage> createCommEndpointAsync(Stream commendpoint)
        {
            string url = _baseController.getUrl() + "/devices/commendpoint";
            AuthResponseMessage response = await _baseController.getTokenAsync();
            client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", response.access_token);

            HttpContent httpContent = new StreamContent(commendpoint);
            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpResponseMessage responseMessage = await client.PostAsync(url, httpContent);
            String json = await responseMessage.Content.ReadAsStringAsync();
            return responseMessage;
        }

        public async Task<HttpResponseMessage> getIoTConnectionDataAsync(string deviceId, string password)
        {
            string url = _baseController.getUrl() + "/devices/commendpoint/" + deviceId + "/connectiondata";
            AuthResponseMessage response = await _baseController.getTokenAsync();
            client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", response.access_token);

            // The password becomes the body exactly as given, with no JSON quoting added.
            // StringContent starts as UTF-8 text/plain, and the next line replaces that with
            // application/json, which has no charset.
            HttpContent httpContent = new StringContent(password);
            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpResponseMessage responseMessage = await client.PostAsync(url, httpContent);
            String json = await responseMessage.Content.ReadAsStringAsync();
            return responseMessage;
        }

        /// <summary>
        /// Sends the stream as a single multipart part named file to /devices/{id}/photo. Unlike
        /// the other methods, it uses a local HttpClient that is disposed at the end and leaves the
        /// client field untouched. There is no try block, so failures propagate.
        /// </summary>
        public async Task<HttpResponseMessage> uploadDevicePhoto(String id, Stream fileStream)
        {
            using (var client = new HttpClient())
            {
                AuthResponseMessage response = await _baseController.getTokenAsync();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", response.access_token);
                using (var content = new MultipartFormDataContent())
                {
                    // Any stream type other than FileStream makes fs null and is sent under the
                    // name "file". Disposing fs also closes the caller's stream.
                    using (var fs = fileStream as System.IO.FileStream)
                    {
                        var fileName = fs != null ? Path.GetFileName(fs.Name) : "file";
                        // Takes the last three characters as the extension: pump.png gives png,
                        // and the fallback name "file" gives ile. A name shorter than three
                        // characters makes Substring throw ArgumentOutOfRangeException.
                        var extension1 = fileName.Substring(fileName.Length - 3);
                        var mimeType = @"image/" + extension1;

                        var fileContent = new StreamContent(fileStream);
                        fileContent.Headers.Add("Content-Type", "application/octet-stream");
                        fileContent.Headers.Add("Content-Disposition", "form-data; name=\"file\"; filename=\"" + fileName + "\"");
                        content.Add(fileContent, "file", fileName);

                        string url = _baseController.getUrl() + "/devices/" + id + "/photo";
                        // The await sits inside the using blocks, so the stream, multipart content
                        // and client stay open until the upload completes. Returning the task
                        // unawaited would dispose them while the request is still running.
                        return await client.PostAsync(url, content);
                    }
                }
            }
        }

        /// <summary>
        /// Copies everything from the stream's current position to its end into a new array,
        /// reading 16384-byte chunks until Read returns 0. For a 40000-byte stream, the reads
        /// return 16384, 16384, 7232 and then 0. It runs synchronously, uses no controller state
        /// and does not close the input.
        /// </summary>
        public static byte[] ReadFully(Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (var ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    ms.Write(buffer, 0, read);
                return ms.ToArray();
            }
        }

        public async Task<HttpResponseMessage> getGatewayDeviceOverviewAsync(bool active, string name, string deviceId)
        {
            // deviceId appears in the path here. It is also sent as the deviceId filter whenever
            // it is non-empty, as the branches below show.
            var uriBuilder = new UriBuilder(_baseController.getUrl() + "/devices/commendpoint/" + deviceId + "/overview");
            var query = HttpUtility.ParseQueryString(uriBuilder.Query);
            query["active"] = active ? "true" : "false";

            // Exactly one filled field adds only that filter. Both empty or both filled sends
            // deviceName and deviceId together.
            if (name == "" && deviceId != "")
                query["deviceId"] = deviceId;
            else if (deviceId == "" && name != "")
                query["deviceName"] = name;
            else
            {
                // With both values empty and active true, the query becomes
                // active=true&deviceName=&deviceId=, so empty filters are sent rather than left
                // out.
                query["deviceName"] = name;
                query["deviceId"] = deviceId;
            }
            uriBuilder.Query = query.ToString();
            string url = uriBuilder.ToString();

            // Same token, proxy and null-on-failure handling as getDeviceOverviewAsync.
            try
            {
                AuthResponseMessage response = await _baseController.getTokenAsync();
                if (_baseController.UseProxy)
                {
                    client = new HttpClient(_baseController.GetHttpClientHandler(), true);
                }
                else
                {
                    client = new HttpClient();
                }
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", response.access_token);

                HttpResponseMessage responseMessage = await client.GetAsync(url);
                String json = await responseMessage.Content.ReadAsStringAsync();
                return responseMessage;
            }
            catch (System.Exception e)
            {
                if (e.InnerException != null)
                {
                    String message = e.InnerException.Message;
                }
                return null;
            }
        }

        public async Task<HttpResponseMessage> findUnassignedAsync(String deviceId)
        {
            // deviceId is appended to the query without encoding, so an empty value still sends
            // deviceId= with nothing after it.
            string url = _baseController.getUrl() + "/devices/unassigned?deviceId=" + deviceId;
            AuthResponseMessage response = await _baseController.getTokenAsync();
            client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", response.access_token);

            HttpResponseMessage responseMessage = await client.GetAsync(url);
            String json = await responseMessage.Content.ReadAsStringAsync();
            return responseMessage;
        }

        public async Task<HttpResponseMessage> getOrgUnitAncestors(String orgUnitId)
        {
            // Organization lookups sit under /devices/organizations; orgUnitId is inserted without
            // encoding.
            string url = _baseController.getUrl() + "/devices/organizations/orgUnits/" + orgUnitId + "/ancestors";
            AuthResponseMessage response = await _baseController.getTokenAsync();
            client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", response.access_token);

            HttpResponseMessage responseMessage = await client.GetAsync(url);
            String json = await responseMessage.Content.ReadAsStringAsync();
            return responseMessage;
        }

        public async Task<HttpResponseMessage> getOrgUnitNextBranch(String orgUnitId)
        {
            // Asks only for page 0 with size 50 of Subunit children; no further pages are
            // requested here.
            string url = _baseController.getUrl() + "/devices/organizations/orgUnits/" + orgUnitId + "/nextbranch?orgUnitType=Subunit&page=0&size=50";
            AuthResponseMessage response = await _baseController.getTokenAsync();
            client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", response.access_token);

            HttpResponseMessage responseMessage = await client.GetAsync(url);
            String json = await responseMessage.Content.ReadAsStringAsync();
            return responseMessage;
        }

        public async Task<HttpResponseMessage> getOrganizations(String userId)
        {
            var uriBuilder = new UriBuilder(_baseController.getUrl() + "/devices/organizations/overview");
            var query = HttpUtility.ParseQueryString(uriBuilder.Query);
            // UserContext is added only for a non-empty userId. Otherwise the overview is
            // requested with no query string.
            if (userId != "")
            {
                query["UserContext"] = userId;
            }

            uriBuilder.Query = query.ToString();
            string url = uriBuilder.ToString();

            AuthResponseMessage response = await _baseController.getTokenAsync();
            client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", response.access_token);

            HttpResponseMessage responseMessage = await client.GetAsync(url);
            String json = await responseMessage.Content.ReadAsStringAsync();
            return responseMessage;
        }

        public async Task<HttpResponseMessage> getOrganizationUnit(String orgUnitId)
        {
            var uriBuilder = new UriBuilder(_baseController.getUrl() + "/devices/organizations/orgUnits/" + orgUnitId);
            var query = HttpUtility.ParseQueryString(uriBuilder.Query);
            // The round trip through the builder adds no parameters, so the URL is the base path
            // followed by the org unit id.
            uriBuilder.Query = query.ToString();
            string url = uriBuilder.ToString();

            AuthResponseMessage response = await _baseController.getTokenAsync();
            client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", response.access_token);

            HttpResponseMessage responseMessage = await client.GetAsync(url);
            String json = await responseMessage.Content.ReadAsStringAsync();
            return responseMessage;
        }

        public async Task<HttpResponseMessage> getDeviceGroups(String userId, bool modifiable = true)
        {
            var uriBuilder = new UriBuilder(_baseController.getUrl() + "/devices/groups/overview");
            var query = HttpUtility.ParseQueryString(uriBuilder.Query);
            // modifiable is sent lowercased, so the default produces ?modifiable=true.
            query["modifiable"] = modifiable.ToString().ToLower();
            uriBuilder.Query = query.ToString();
            string url = uriBuilder.ToString();

            AuthResponseMessage response = await _baseController.getTokenAsync();
            client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", response.access_token);

            HttpResponseMessage responseMessage = await client.GetAsync(url);
            String json = await responseMessage.Content.ReadAsStringAsync();
            return responseMessage;
        }

        /// <summary>
        /// Posts the caller's JSON stream to /devices/{id}/updateVisibleGroupAssignments, with the
        /// same stream requirements as createDeviceAsync.
        /// </summary>
        public async Task<HttpResponseMessage> updateVisibleGroupAssignments(String id, Stream stream)
        {
            string url = _baseController.getUrl() + "/devices/" + id + "/updateVisibleGroupAssignments";
            AuthResponseMessage response = await _baseController.getTokenAsync();
            client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", response.access_token);

            HttpContent httpContent = new StreamContent(stream);
            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpResponseMessage responseMessage = await client.PostAsync(url, httpContent);
            String json = await responseMessage.Content.ReadAsStringAsync();
            return responseMessage;
        }
    }
}
