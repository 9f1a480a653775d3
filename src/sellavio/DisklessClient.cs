/*
 * Talks to one HTTP JSON API at a given IP. Login posts the user name and password to "login" and
 * stores the returned token as a "token" cookie for the API base address. GetMinerSosTaskAsync
 * then posts to "minersos" and raises EveryMiner once per returned record, after tagging each
 * record with this client. SetIp clears the login flag whenever the address or credentials change,
 * so the next request logs in again, and it keeps the list view group's name and header in step.
 */
using Bribevan;
using Newtonsoft.Json;
using System;
using System.Collections.Specialized;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace sellavio
{
    public class ApiDisklessBase
    {
        public string dateTime;

        public int error;

        public string errorMessage;

        public bool succeeded;
    }

    public class StringResult : ApiDisklessBase
    {
        public string result;
        public StringResult(string errorMessage)
        {
            this.errorMessage = errorMessage;
        }
    }
    public class MinerSosResult : ApiDisklessBase
    {
        public MinerSos[] result;
    }

    public class DisklessClient : JsonWebClient
    {
        public ListViewGroup Group;

        public DisklessClient(string ip, string user, string pass)
        {
            // The group's Name holds the current IP, and SetIp compares against it to detect a
            // change of address.
            Group = new ListViewGroup(ip, "服务器IP:" + ip);
            SetIp(ip, user, pass);
        }

        bool isLogin;
        string user, pass;
        public void SetIp(string ip, string user, string pass)
        {
            // If the IP, user and password are all unchanged, nothing is touched, including
            // BaseAddress.
            if (Group.Name != ip || this.user != user || this.pass != pass)
            {
                isLogin = false;
                ControlHelper.SafeInvoke(Group.ListView, () => Group.Name = ip);
                ControlHelper.SafeInvoke(Group.ListView, () => Group.Header = "服务器IP:" + ip);
                this.user = user;
                this.pass = pass;
                BaseAddress = "http://" + Group.Name + "/api/";
            }
        }

        public event EventHandler<MinerSos> EveryMiner;

        protected virtual void OnEveryMiner(MinerSos e)
        {
            EveryMiner?.Invoke(this, e);
        }
        /// <summary>
        /// Returns null on success or when already logged in. Otherwise it returns the error:
        /// either the server reply with a nonzero error, or a new result wrapping LastErrorString
        /// when no reply came back.
        /// </summary>
        StringResult Login()
        {
            if (isLogin) return null;
            var nv = new NameValueCollection {
                { "user", user },
                { "pwd", pass }
            };
            var r = UploadJson<StringResult>("login", nv);
            if (r == null) return new StringResult(LastErrorString);
            if (r.error != 0) return r;
            // The token travels as a cookie, so every later request to this base URI carries it.
            CookieContainer.SetCookies(new Uri(BaseAddress), "token=" + r.result);
            return null;
        }
        /// <summary>
        /// Returns null on success, otherwise an error message from the login step or from the
        /// server.
        /// </summary>
        public async Task<string> GetMinerSosTaskAsync()
        {
            var login = Login();
            if (login != null) return login.errorMessage;
            // The request body is empty; only the route matters.
            var reply = await UploadJsonTaskAsync<MinerSosResult>("minersos", "");
            if (reply.result != null)
            {
                foreach (var v in reply.result)
                {
                    // The back-reference lets EveryMiner handlers tell which server a record came
                    // from.
                    v.client = this;
                    OnEveryMiner(v);
                }
                return null;
            }
            return reply.errorMessage;
        }


    }

}
