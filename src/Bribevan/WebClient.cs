using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Bribevan {
    /// <summary>
    /// 提供带cookie的 WebClient。
    /// </summary>
    public class CookieWebClient
        : WebClient {
        /// <summary>
        /// Set only on clones, so a disposed clone can remove itself from its parent's list.
        /// </summary>
        protected CookieWebClient Owner;

        /// <summary>
        /// 获取Cookie容器。
        /// </summary>
        public CookieContainer CookieContainer { get; protected set; }

        /// <summary>
        /// 获取最后一次操作的返回值。
        /// </summary>
        public string LastString { get; protected set; }

        /// <summary>
        /// 获取最后一次操作的异常信息。
        /// </summary>
        public Exception LastError { get; protected set; }

        /// <summary>
        /// 获取最后一次操作的异常信息字符串表达。
        /// </summary>
        public string LastErrorString => GetErrorString();

        /// <summary>
        /// 获取或设置请求超时时间(以毫秒为单位)。
        /// </summary>
        [DefaultValue(30000)] public int Timeout { get; set; }

        /// <summary>
        /// 已启动的克隆列表。
        /// </summary>
        private List<CookieWebClient> CloneList { get; } = new List<CookieWebClient>();

        /// <summary>
        /// 指示是否已被取消。
        /// </summary>
        public bool IsCancel { get; protected set; }

        /// <summary>
        /// 初始化 <see cref="CookieWebClient"/> 的新实例。
        /// </summary>
        public CookieWebClient()
            : this(new CookieContainer()) { }

        /// <summary>
        /// 使用指定的 Cookie 容器 初始化 <see cref="CookieWebClient"/> 的新实例。
        /// </summary>
        /// <param name="cookieContainer">要使用的 Cookie 容器。</param>
        public CookieWebClient(CookieContainer cookieContainer) {
            // Proxy is set to null so requests skip proxy detection.
            Proxy = null;
            Timeout = 30000;
            Encoding = Encoding.UTF8;
            CookieContainer = cookieContainer;
        }

        /// <summary>
        /// 克隆一个相同配置的示例。
        /// </summary>
        protected CookieWebClient(CookieWebClient other) {
            // Clones share the cookie container, so cookies set by async calls reach the parent; the
            // headers are copied, so a clone's own headers stay its own.
            this.Owner = other;
            this.Proxy = other.Proxy;
            this.Timeout = other.Timeout;
            this.Encoding = other.Encoding;
            this.BaseAddress = other.BaseAddress;
            this.CookieContainer = other.CookieContainer;
            this.Credentials = other.Credentials;
            this.Headers.Add(other.Headers);
            // Clones are made and disposed on several threads at once, so the list is locked.
            lock(other.CloneList)
                other.CloneList.Add(this);
        }
        protected override WebRequest GetWebRequest(Uri address) {
            var request = base.GetWebRequest(address);
            if(request is HttpWebRequest webRequest) {
                webRequest.Timeout = Timeout;
                // The read/write timeout is one second longer than the request timeout, e.g. 31000
                // ms for the default 30000.
                webRequest.ReadWriteTimeout = Timeout + 1000;
                webRequest.CookieContainer = CookieContainer;
            }

            return request;
        }

        protected override void Dispose(bool disposing) {
            // Cancelling first also disposes every clone still in use.
            CancelAsync();
            if(Owner != null)
                lock(Owner.CloneList)
                    Owner.CloneList.Remove(this);
            base.Dispose(disposing);
        }

        /// <summary>
        /// 取消带有指定状态的挂起异步请求。
        /// </summary>
        public new void CancelAsync() {
            this.IsCancel = true;
            base.CancelAsync();
            // Iterates backwards because each Dispose removes itself from this list.
            lock(CloneList)
                for(var i = CloneList.Count - 1; i >= 0; i--)
                    CloneList[i].Dispose();
        }

        /// <summary>
        /// 获取错误信息。
        /// </summary>
        /// <returns>服务器返回的错误内容或异常信息。</returns>
        protected virtual string GetErrorString() {
            // For an HTTP error the server's response body is preferred over the exception text.
            var webex = LastError as WebException;
            if(webex != null) {
                var response = webex.Response as HttpWebResponse;
                if(response != null) {
                    // The body can be read only once, so the first read keeps it on the exception.
                    if(!webex.Data.Contains("ErrorString"))
                        using(var sr = new StreamReader(response.GetResponseStream(), this.Encoding))
                            webex.Data["ErrorString"] = sr.ReadToEnd();
                    return (string)webex.Data["ErrorString"];
                }
            }

            return LastError?.Message;
        }

        /// <summary>
        /// 下载一个 <see cref="String" /> 并返回。
        /// </summary>
        /// <param name="address">发送请求时使用的 URI，以 <see cref="String" /> 形式提供。</param>
        /// <returns>返回字符串信息。注：返回值将被记录到 <see cref="LastString"/> 中。</returns>
        public new string DownloadString(string address) {
            try {
                // Errors are stored in LastError and null is returned instead of throwing;
                // LastString keeps its previous value on failure. LastError is cleared first, so
                // it holds this call's error only.
                LastError = null;
                return LastString = base.DownloadString(address);
            }
            catch(Exception ex) {
                LastError = ex;
                return null;
            }
        }

        /// <summary>
        /// 将指定的 <see cref="string" /> 上传到指定地址。
        /// </summary>
        /// <param name="address">接收资源的 URI。</param>
        /// <param name="data">要上传的 <see cref="string" />。</param>
        /// <returns>服务器的响应数据.注：返回值将被记录到 <see cref="LastString"/> 中。</returns>
        public new string UploadString(string address, string data) {
            try {
                LastError = null;
                return LastString = base.UploadString(address, data);
            }
            catch(Exception ex) {
                LastError = ex;
                return null;
            }
        }

        /// <summary>
        /// 将指定的名称/值集合上传到指定地址。
        /// </summary>
        /// <param name="address">接收数据的 URI。</param>
        /// <param name="data">包含要上传的数据的 <see cref="NameValueCollection" />。</param>
        /// <returns>服务器的响应数据.注：返回值将被记录到 <see cref="LastString"/> 中。</returns>
        public string UploadString(string address, NameValueCollection data) {
            try {
                LastError = null;
                var result = this.UploadValues(address, data);
                return LastString = this.Encoding.GetString(result);
            }
            catch(Exception ex) {
                LastError = ex;
                return null;
            }
        }
    }

    /// <summary>
    /// 提供带cookie的 JSON 上传或下载功能。
    /// 引用：Newtonsoft.Json.dll，封装了 <see cref="JsonConvert"/>，并提供 Http 请求。
    /// </summary>
    public class JsonWebClient
        : CookieWebClient {
        public JsonWebClient() { }

        private JsonWebClient(JsonWebClient other)
            : base(other) { }

        /// <summary>
        /// 获取序列化或反序列化过程时发生的错误。
        /// </summary>
        public Exception LastConvertError { get; protected set; }

        /// <summary>
        /// 下载 JSON 字符串并实例化一个 <see cref="JObject"/>。
        /// </summary>
        /// <param name="address">推荐值：203.0.113.1:8080/api/getJson</param>
        public JObject DownloadJson(string address) {
            try {
                // A failed download makes this null, and parsing null throws, so the failure shows
                // up in LastConvertError while LastError holds the network cause.
                return JObject.Parse(DownloadString(address));
            }
            catch(Exception ex) {
                LastConvertError = ex;
                return null;
            }
        }

        /// <summary>
        /// 异步下载 JSON 字符串并反序列化为 <typeparamref name="T"/>。
        /// </summary>
        /// <param name="address">推荐值：203.0.113.1:8080/api/Json</param>
        public async Task<T> DownloadJsonTaskAsync<T>(string address) {
            try {
                // A disposable clone is used because one WebClient cannot run several async
                // operations at once.
                using(JsonWebClient newClient = this.Clone()) {
                    // Errors in the clone are stored on the clone, which is then discarded; only
                    // LastConvertError is set here.
                    return JsonConvert.DeserializeObject<T>(await newClient.DownloadStringTaskAsync(address));
                }
            }
            catch(Exception ex) {
                LastConvertError = ex;
                return default;
            }
        }

        /// <summary>
        /// 异步下载 JSON 字符串并实例化一个 <see cref="JObject"/>。
        /// </summary>
        /// <param name="address">推荐值：203.0.113.1:8080/api/Json</param>
        public async Task<dynamic> DownloadJsonTaskAsync(string address) {
            try {
                using(JsonWebClient newClient = this.Clone()) {
                    return JObject.Parse(await newClient.DownloadStringTaskAsync(address));
                }
            }
            catch(Exception ex) {
                LastConvertError = ex;
                return null;
            }
        }

        /// <summary>
        /// 上传 JSON 字符串
        /// </summary>
        /// <param name="address">推荐值：127.0.0.1/Json。</param>
        /// <param name="data">JSON字符串。</param>
        public T UploadJson<T>(string address, string data) {
            try {
                return JsonConvert.DeserializeObject<T>(this.UploadString(address, data));
            }
            catch(Exception ex) {
                LastConvertError = ex;
                return default;
            }
        }

        /// <summary>
        /// 上传 <see cref="NameValueCollection"/>。
        /// </summary>
        /// <param name="address">推荐值：127.0.0.1/Json。</param>
        /// <param name="data">要上传的名称/值集合。</param>
        public T UploadJson<T>(string address, NameValueCollection data) {
            try {
                return JsonConvert.DeserializeObject<T>(this.UploadString(address, data));
            }
            catch(Exception ex) {
                LastConvertError = ex;
                return default;
            }
        }

        /// <summary>
        /// 上传 JSON 字符串
        /// </summary>
        /// <param name="address">推荐值：127.0.0.1/Json。</param>
        /// <param name="data">JSON对象。</param>
        public T UploadJson<T>(string address, JObject data) => UploadJson<T>(address, JsonConvert.SerializeObject(data));

        /// <summary>
        /// 上传 JSON 字符串。
        /// </summary>
        /// <param name="address">127.0.0.1/Json。</param>
        /// <param name="data">JSON字符串。</param>
        public dynamic UploadJson(string address, string data) {
            try {
                return JObject.Parse(this.UploadString(address, data));
            }
            catch(Exception ex) {
                LastConvertError = ex;
                return null;
            }
        }

        /// <summary>
        /// 上传 <see cref="NameValueCollection"/>。
        /// </summary>
        /// <param name="address">127.0.0.1/Json。</param>
        /// <param name="data">要上传的名称/值集合。</param>
        public dynamic UploadJson(string address, NameValueCollection data) {
            try {
                return JObject.Parse(this.UploadString(address, data));
            }
            catch(Exception ex) {
                LastConvertError = ex;
                return null;
            }
        }

        /// <summary>
        /// 上传 JSON 字符串。
        /// </summary>
        /// <param name="address">127.0.0.1/Json。</param>
        /// <param name="data">JSON对象。</param>
        public dynamic UploadJson(string address, JObject data) => UploadJson(address, JsonConvert.SerializeObject(data));

        /// <summary>
        /// 异步上传 JSON 字符串。
        /// </summary>
        /// <param name="address">推荐值：127.0.0.1/Json。</param>
        /// <param name="data">JSON字符串。</param>
        public async Task<T> UploadJsonTaskAsync<T>(string address, string data) {
            try {
                using(JsonWebClient newClient = this.Clone()) {
                    return JsonConvert.DeserializeObject<T>(await newClient.UploadStringTaskAsync(address, data));
                }
            }
            catch(Exception ex) {
                LastConvertError = ex;
                return default;
            }
        }

        /// <summary>
        /// 异步上传 <see cref="NameValueCollection"/>。
        /// </summary>
        /// <param name="address">推荐值：127.0.0.1/Json。</param>
        /// <param name="data">要上传的名称/值集合。</param>
        public async Task<T> UploadJsonTaskAsync<T>(string address, NameValueCollection data) {
            try {
                using(JsonWebClient newClient = this.Clone()) {
                    byte[] result = await newClient.UploadValuesTaskAsync(address, data);
                    // Decoded with this instance's Encoding, which the clone copied.
                    return JsonConvert.DeserializeObject<T>(this.Encoding.GetString(result));
                }
            }
            catch(Exception ex) {
                LastConvertError = ex;
                return default;
            }
        }

        /// <summary>
        /// 异步上传 JSON 字符串。
        /// </summary>
        /// <param name="address">127.0.0.1/Json。</param>
        /// <param name="data">JSON字符串。</param>
        public async Task<dynamic> UploadJsonTaskAsync(string address, string data) {
            try {
                using(JsonWebClient newClient = this.Clone()) {
                    return JObject.Parse(await newClient.UploadStringTaskAsync(address, data));
                }
            }
            catch(Exception ex) {
                LastConvertError = ex;
                return null;
            }
        }

        /// <summary>
        /// 异步上传 <see cref="NameValueCollection"/>。
        /// </summary>
        /// <param name="address">127.0.0.1/Json。</param>
        /// <param name="data">要上传的名称/值集合。</param>
        public async Task<dynamic> UploadJsonTaskAsync(string address, NameValueCollection data) {
            try {
                using(JsonWebClient newClient = this.Clone()) {
                    byte[] result = await newClient.UploadValuesTaskAsync(address, data);
                    return JObject.Parse(this.Encoding.GetString(result));
                }
            }
            catch(Exception ex) {
                LastConvertError = ex;
                return null;
            }
        }

        protected override string GetErrorString() {
            return base.GetErrorString();
        }

        /// <summary>
        /// Each clone registers itself with this instance, so cancelling this instance also cancels
        /// the clones.
        /// </summary>
        public JsonWebClient Clone() => new JsonWebClient(this);
    }

}
