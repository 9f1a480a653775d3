/*
 * Wraps a JSON web API for managing mining rigs inside a progress form. It logs in, loads groups,
 * wallets, overclock presets and pages of rigs, and posts edits, commands and deletions for lists
 * of rig ids. One shared JsonWebClient carries the requests, and a few methods clone it to send
 * JSON bodies or read raw strings. Login has to succeed first, and IsLogin stays set until
 * SetUserPass receives different credentials. Most reads set a label, await the request, then
 * check IsCanceled, a null result, the data payload and the code before filling Groups, Wallets,
 * OverClocks or the caller's Query. Failures come back as message strings, and most successful
 * reads return null.
 */
using Bribevan;
using Bribevan.Dialog;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace sellavio {
    /// <summary>
    /// 客户端集合类
    /// </summary>
    public class Client : ProgressForm {
        /// <summary>
        /// Credentials sent as UserName and PassWord by Login. They are null after the
        /// parameterless constructor or Logout, so SetUserPass has to run before Login in that
        /// case.
        /// </summary>
        private string user;
        private string pass;
        /// <summary>
        /// Shared client for most requests; OnUserCancel cancels it and Dispose disposes it.
        /// Relative endpoint names used below are passed as they are, so they rely on the
        /// BaseAddress set in the constructor.
        /// </summary>
        private readonly JsonWebClient web;
        /// <summary>
        /// Root address read from config.ini. Login and GetUserTaskAsync prepend it with Home/ to
        /// reach endpoints outside the CtrlApi/ base.
        /// </summary>
        private readonly string api;

        /// <summary>
        /// 构造函数
        /// </summary>
        public Client() {
            // The api value has to be read before web is created, because the client's BaseAddress
            // is derived from it. When the ini key is absent, the built-in default is used.
            using (var ini = new IniFile("config.ini"))
                api = ini.Read("system", "api", "https://console.example/rigs/");
            web = new JsonWebClient() { BaseAddress = api + "CtrlApi/" };
            Groups = new List<NameId>();
            Wallets = new List<WalletInfo>();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="user">帐户名</param>
        /// <param name="pass">密码</param>
        public Client(string user, string pass)
            : this() {
            // Credentials are stored directly without touching IsLogin, which is still false after
            // the chained constructor.
            this.user = user;
            this.pass = pass;
        }

        /// <summary>
        /// 分组清单
        /// </summary>
        public List<NameId> Groups { get; }

        /// <summary>
        /// 钱包清单
        /// </summary>
        public List<WalletInfo> Wallets { get; }

        /// <summary>
        /// 超频设置清单
        /// </summary>
        public OverClock[] OverClocks { get; private set; }

        /// <summary>
        /// 登陆状态
        /// </summary>
        public bool IsLogin { get; private set; }

        /// <summary>
        /// 取消客户端操作
        /// </summary>
        /// <param name="e">事件参数</param>
        protected override void OnUserCancel(EventArgs e) {
            // Cancelling the shared client stops its pending request. The async methods check
            // IsCanceled after each await and return the cancel message instead of using the
            // result.
            web.CancelAsync();
            base.OnUserCancel(e);
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        /// <param name="disposing">释放状态</param>
        protected override void Dispose(bool disposing) {
            // web is disposed before the base form, whatever the disposing flag is.
            web.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// 修改端登陆遗产密码
        /// </summary>
        /// <param name="user">帐户名</param>
        /// <param name="pass">登陆密码</param>
        public void SetUserPass(string user, string pass) {
            // Only a real change of account or password drops the login flag. Re-applying the same
            // credentials keeps the session, so the next Login returns at once without a request.
            if( this.user != user || this.pass != pass ) {
                IsLogin = false;
                this.user = user;
                this.pass = pass;
            }
        }

        /// <summary>
        /// 登陆服务器
        /// </summary>
        /// <returns>错误信息</returns>
        public string Login() {
            // When already logged in, no request is sent and null signals success.
            if( IsLogin ) {
                return null;
            }
            SetLabel("正在登陆中...");
            // Synchronous post of the credentials as form fields to the absolute Home/Login3
            // address, deserialized into Login3.
            var data = web.UploadJson<Login3>(api + "Home/Login3",
                new NameValueCollection {
                    { "UserName", user },
                    { "PassWord", pass }
                });
            // Cancellation is checked before the result is inspected, so a cancelled call reports
            // cancellation even if data arrived.
            if( IsCanceled ) {
                return "已取消！";
            }
            if( data is null || data.data is null ) {
                return "获取数据出错！";
            }
            // A positive code is an error, and the whole response object is formatted into the
            // message through its ToString.
            if( data.code > 0 ) {
                return string.Format("错误: {0}！", data);
            }
            // Success requires this exact message text. Any other message with a non-positive code
            // falls through to the unknown-error return and clears IsLogin.
            if( data.msg == "登录成功" ) {
                IsLogin = true;
                IncProgress("登陆成功。");
                return null;
            }
            IsLogin = false;
            return "未知错误！";
        }

        /// <summary>
        /// 退出登陆
        /// </summary>
        public void Logout() {
            // Clearing both credentials resets IsLogin through SetUserPass. If they are already
            // null, nothing changes, including the flag.
            SetUserPass(null, null);
        }

        /// <summary>
        /// 获取当前用户的主键
        /// </summary>
        public string GetUserKey() {
            // Synchronous post to the relative GetUser endpoint. It returns the opkey field of
            // data, or null when no response object came back.
            var data = web.UploadJson("GetUser", "");
            return data != null ? (string)data.data.opkey : null;
        }

        /// <summary>
        /// 获取当前登陆用户
        /// </summary>
        public async Task<string> GetUserTaskAsync() {
            SetLabel("正在获取用户信息...");
            // Uses the absolute Home/GetUser address, unlike GetUserKey, which posts to the
            // relative GetUser.
            var data = await web.UploadJsonTaskAsync(api + "Home/GetUser", "");
            if( IsCanceled ) {
                return "已取消！";
            }
            if( data is null ) {
                return web.LastErrorString;
            }
            if( data.data is null ) {
                return "获取数据出错！";
            }
            IncProgress("获取用户信息完成。");
            // Unlike the other loaders, success returns the user name rather than null, while
            // errors also come back as message strings.
            return data.data.username;
        }

        /// <summary>
        /// 获取所有矿机分组
        /// </summary>
        public async Task<string> GetGroupsTaskAsync() {
            // Groups is emptied before the request, so any failure leaves it empty. A cancel
            // inside the loop leaves only the groups added so far.
            Groups.Clear();
            SetLabel("正在获取分组数据...");
            var data = await web.UploadJsonTaskAsync("GetMinerGroups", "");
            if( IsCanceled ) {
                return "已取消！";
            }
            if( data is null ) {
                return web.LastErrorString;
            }
            // The data check comes before the code check here, so an error response without data
            // yields the generic data error rather than its code and message.
            if( data.data is null ) {
                return "获取数据出错！";
            }
            if( data.code > 0 ) {
                return string.Format("错误: {0}, {1}!", data.code, data.msg);
            }
            foreach( var group in data.data ) {
                if( IsCanceled ) {
                    return "已取消！";
                }
                // GroupName and GroupID are cast from the dynamic payload, so an entry lacking
                // them or with a non-numeric id throws out of the task.
                Groups.Add(new NameId((string)group.GroupName, (int)group.GroupID));
            }
            // Sorting uses string.CompareTo, which is culture-sensitive; for example, groups B and
            // A end up in the order A, B.
            Groups.Sort((x, y) => x.Name.CompareTo(y.Name));
            IncProgress("获取分组数据完成。");
            return null;
        }

        /// <summary>
        /// 获取所有钱包
        /// </summary>
        public async Task<string> GetWalletsTaskAsync() {
            // Cleared first like Groups, so a failed call leaves Wallets empty.
            Wallets.Clear();
            SetLabel("正在获取钱包数据...");
            // The typed overload deserializes into GetWallets, whose data items are added to
            // Wallets directly.
            var data = await web.UploadJsonTaskAsync<GetWallets>("GetWallets", "");
            if( IsCanceled ) {
                return "已取消！";
            }
            if( data is null ) {
                return web.LastErrorString;
            }
            // Here the code is checked before data, so a server error is reported with its code
            // and msg even when data is missing.
            if( data.code > 0 ) {
                return string.Format("错误: {0}, {1}!", data.code, data.msg);
            }
            if( data.data is null ) {
                return "获取数据出错！";
            }
            Wallets.AddRange(data.data);
            Wallets.Sort((x, y) => x.Name.CompareTo(y.Name));
            IncProgress("获取钱包数据完成。");
            return null;
        }

        /// <summary>
        /// 超频清单
        /// </summary>
        public async Task<string> GetOCsTaskAsync() {
            SetLabel("正在获取钱包数据...");
            var data = await web.UploadJsonTaskAsync("GetOCs", "");
            if( IsCanceled ) {
                return "已取消！";
            }
            if( data is null ) {
                return web.LastErrorString;
            }
            if( data.data is null ) {
                return "获取数据出错！";
            }
            // OverClocks is replaced only when data is present, so a failed or cancelled call
            // keeps the previous array. data must be a JSON array, or the cast throws.
            OverClocks = ((JArray)data.data).ToObject<OverClock[]>();
            return null;
        }

        /// <summary>
        /// 获取矿机超级查找
        /// </summary>
        /// <param name="query">查询参数</param>
        public async Task<string> GetMinerPage2TaskAsync(Query query) {
            SetLabel("正在获取矿机数据...");
            // The Query object itself is posted as the request body.
            var data = await web.UploadJsonTaskAsync<MinerPage2>("GetMinerPage2", query);
            if( IsCanceled ) {
                return "已取消！";
            }
            if( data is null ) {
                return web.LastErrorString;
            }
            // Missing rig data or a positive code both give an error built from the response's
            // ToString.
            if( data.redisData is null || data.code > 0 ) {
                return string.Format("错误: {0}!", data);
            }
            // Paging totals are written back into the caller's query, where they are available for
            // moving to further pages.
            query.PageCount = data.pageCount;
            query.TotalCount = data.totalcount;
            SetLabel("正在分析矿机数据...");
            // Each rig entry is handed to query.InvokeEveryMiner. A cancel mid-loop returns after
            // the entries already handed over.
            foreach( var o in data.redisData ) {
                if( IsCanceled ) {
                    return "已取消！";
                }
                query.InvokeEveryMiner(o);
            }
            // A set Miner means a single-rig lookup and is reported by rig; otherwise the page
            // number is reported.
            if( query.Miner != null ) {
                IncProgress(string.Format("获取{0}的新矿机数据成功。", query.Miner));
            } else {
                IncProgress(string.Format("获取第{0}页矿机数据成功。", query.Page));
            }
            return null;
        }

        /// <summary>
        /// 保存JSON
        /// </summary>
        public static void WriteJson(string file, string result) {
            // The path is relative to the working directory and grouped by the current day; for
            // example, file groups goes to log\<yyyyMMdd>\groups.json via Log.ReWrite.
            Log.ReWrite(string.Format("log\\{0:yyyyMMdd}\\{1}.json", DateTime.Now, file), result.ToString());
        }

        /// <summary>
        /// 获取矿机硬件数据
        /// </summary>
        private async Task<JObject> GetRigInfoTaskAsync(MinerInfo miner) {
            // GET request with the rig id in the query string.
            var data = await web.DownloadJsonTaskAsync(string.Format("GetRigInfo?MinerID={0}", miner.MinersID));
            // Cancellation, no response and a positive code all map to null, which callers treat
            // as no data.
            if( IsCanceled || data is null || data.code > 0 ) {
                return null;
            }
            return (JObject)data.data;
        }

        /// <summary>
        /// 获取矿机超频
        /// </summary>
        /// <param name="miner">矿机对象</param>
        /// <param name="isIncProgress">是否增加进度</param>
        /// <returns>是否有超频数据</returns>
        public async Task<bool> GetOverClockTaskAsync(MinerInfo miner, bool isIncProgress) {
            // Both settings are cleared first, so a failed lookup leaves no stale values on the
            // rig.
            miner.Amd_OC = null;
            miner.Nvidia_OC = null;
            SetLabel(string.Format("正在从服务器获取{0}的超频信息...", miner));
            var data = await GetRigInfoTaskAsync(miner);
            if( data is null ) {
                return false;
            }
            // Each vendor is parsed in its own try, so a malformed Amd_OC does not stop Nvidia_OC
            // from being read. A missing key makes the indexer return null, and calling ToObject
            // on it throws, which is swallowed.
            try {
                miner.Amd_OC = data["Amd_OC"].ToObject<AmdOverClock>();
            } catch {
            }
            try {
                miner.Nvidia_OC = data["Nvidia_OC"].ToObject<NvidiaOverClock>();
            } catch {
            }
            // When isIncProgress is false, the label is still set but progress is not advanced.
            if( isIncProgress ) {
                IncProgress(string.Format("获取{0}的超频信息完成。", miner));
            }
            // True when either vendor's settings were read; for example, a rig whose Amd_OC fails
            // but whose Nvidia_OC parses still returns true.
            return (miner.Amd_OC != null) || (miner.Nvidia_OC != null);
        }

        /// <summary>
        /// 从服务器检索显卡信息
        /// </summary>
        /// <param name="miner">矿机对象</param>
        private async Task<JObject> GetHelloTaskAsync(MinerInfo miner) {
            var data = await web.DownloadJsonTaskAsync(string.Format("gethello?minerid={0}", miner.MinersID));
            // Same failure mapping as GetRigInfoTaskAsync: cancellation, no response or a positive
            // code give null.
            if( IsCanceled || data is null || data.code > 0 ) {
                return null;
            }
            // The payload's data.json is itself a JSON string. It is parsed again and only its
            // params object is returned, or null when json is null.
            string json = data.data.json;
            return json is null ? null : (JObject)JObject.Parse(json)["params"];
        }

        /// <summary>
        /// 获取矿机显卡信息
        /// </summary>
        /// <param name="miner">矿机对象</param>
        /// <param name="isIncProgress">是否增加进度</param>
        /// <returns>是否有显卡数据</returns>
        public async Task<bool> GetGpusTaskAsync(MinerInfo miner, bool isIncProgress) {
            // Cleared first, so a failed lookup leaves the rig without GPU data.
            miner.Gpus = null;
            SetLabel(string.Format("正在从服务器获取{0}的显卡信息...", miner));
            var data = await GetHelloTaskAsync(miner);
            if( data is null ) {
                return false;
            }
            // The rig reads its GPU list from the gpu token of the params object.
            miner.ReadGpusJson(data["gpu"]);
            if( isIncProgress ) {
                IncProgress(string.Format("获取{0}的显卡信息完成。", miner));
            }
            // Any brand except cpu counts as having GPU data.
            return miner.GpuBrand != GpuBrand.cpu;
        }

        /// <summary>
        /// 将编号集合转换为集合对象
        /// </summary>
        public NameValueCollection IdsToNameValue(params int[] ids) {
            // Each id is added under the same cball key; for example, ids 3 and 7 give one key
            // holding values 3 and 7. No ids gives an empty collection.
            var query = new NameValueCollection();
            foreach( var o in ids ) {
                query.Add("cball", o.ToString());
            }
            return query;
        }

        /// <summary>
        /// 通过通用方法上传结果
        /// </summary>
        /// <param name="address">接口地址</param>
        /// <param name="ids">矿机编号数组</param>
        /// <returns>错误信息</returns>
        private string UploadString(string address, params int[] ids) {
            // Turns the ids into repeated cball form values and posts them through the form
            // overload.
            return UploadString(address, IdsToNameValue(ids));
        }

        /// <summary>
        /// 通过通用方法上传表单结果
        /// </summary>
        /// <param name="address">接口地址</param>
        /// <param name="data">提交的表单</param>
        /// <returns>错误信息</returns>
        public string UploadString(string address, NameValueCollection data) {
            // Synchronous form post through the shared client.
            var result = web.UploadJson(address, data);
            if( IsCanceled || result is null ) {
                return "出错，提交数据失败！";
            }
            // Returns the server message, falling back to data when msg is null, so success also
            // yields text. Only cancellation or no response gives the fixed failure text.
            return result.msg ?? result.data;
        }

        /// <summary>
        /// 通过通用方法上传文本结果
        /// </summary>
        /// <param name="address">接口地址</param>
        /// <param name="data">提交的表单</param>
        /// <returns>错误信息</returns>
        private string UploadString(string address, JObject data) {
            // JSON posts go through a disposable clone carrying a JSON content type, so the header
            // is set on the clone rather than on web.
            using( JsonWebClient newClient = web.Clone() ) {
                newClient.Headers[HttpRequestHeader.ContentType] =
                    "application/json;charset=UTF-8";
                var result = newClient.UploadJson(address, data);
                if( IsCanceled || result is null ) {
                    return "出错，提交数据失败！";
                }
                // Only msg is returned here, without the data fallback of the form overload.
                return result.msg;
            }
        }

        /// <summary>
        /// 矿机转移到指定分组
        /// </summary>
        /// <param name="groupId">分组编号</param>
        /// <param name="ids">矿机编号数组</param>
        public string MoveToGroup(int groupId, params int[] ids) {
            // The group id travels in the query string and the rig ids as repeated cball form
            // values.
            return UploadString("MoveToGroup?GroupID=" + groupId, ids);
        }

        /// <summary>
        /// 批量编辑钱包
        /// </summary>
        /// <param name="wallet">钱包编号</param>
        /// <param name="ids">矿机编号</param>
        public string BatchEditWallet(int wallet, params int[] ids) {
            // Ids are joined with a trailing comma, so 3 and 7 give 3,7, and that is sent as a
            // single cball value together with the wallet number.
            var sb = string.Empty;
            foreach( var i in ids ) {
                sb += i.ToString() + ",";
            }
            var dm = new NameValueCollection { { "cball", sb }, { "wallet", wallet.ToString() } };
            return UploadString("BatchEditWallet", dm);
        }

        /// <summary>
        /// 矿机备注信息设置
        /// </summary>
        public string MillLabelSet(string label, params int[] ids) {
            // Same joining, but the trailing comma is trimmed, so 3 and 7 give 3,7 with no final
            // comma. No ids gives an empty millID.
            var sd = string.Empty;
            foreach( var o in ids ) {
                sd += o.ToString() + ",";
            }
            var dm = new NameValueCollection {
                { "millID", sd.TrimEnd(',') },
                { "labelContent", label },
            };
            return UploadString("MillLabelSet", dm);
        }

        /// <summary>
        /// 编辑矿机资料
        /// </summary>
        /// <param name="miner">矿机对象</param>
        /// <param name="name">矿机名</param>
        /// <param name="group">分组编号</param>
        /// <param name="wallet">账户编号</param>
        /// <param name="pass">密码</param>
        public string EditMiner(MinerInfo miner,string name, int group, int wallet, string pass) {
            SetLabel(string.Format("正在向服务器提交{0}的新矿机信息", miner), false);
            // The WD_ fields are always sent empty or zero. Group keeps the rig's current GroupID
            // when group is 0 or negative; for example, group 0 sends miner.GroupID and group 5
            // sends 5.
            var dm = new NameValueCollection {
                { "WD_ENABLED", "" },
                { "WD_MINHASHES", "0" },
                { "WD_MINER", "" },
                { "WD_REBOOT", "" },
                { "MinerID", miner.MinersID.ToString() },
                { "Name", name },
                { "Group", group>0?group.ToString():miner.GroupID },
                { "Wallet", wallet.ToString() },
                { "PassWord", pass },
            };
            // The server's reply text is shown against the rig in progress and returned unchanged.
            var msg = UploadString("EditMiner", dm);
            IncProgress(string.Format("{0} => {1}", miner, msg));
            return msg;
        }

        /// <summary>
        /// 编辑分组
        /// </summary>
        /// <param name="group">分组</param>
        /// <returns></returns>
        public string EditMinerGroup(dynamic group) {
            // group is dynamic, so its members are resolved at run time and a missing member
            // throws. A null Wallet sends -1 and a null OC sends 0; otherwise their WalletsID and
            // ocid are sent.
            var dm = new NameValueCollection {
                { "Name", group.Name },
                { "Wallet", group.Wallet==null?"-1":group.Wallet.WalletsID.ToString() },
                { "OCs", group.OC==null?"0":group.OC.ocid.ToString() },
                { "MonitorHashRate", group.MonitorHashRate.ToString() },
                { "MonitorGpuCount", group.MonitorGpuCount.ToString() },
                { "MonitorTemperature", group.MonitorTemperature.ToString() },
                { "mineId", group.MiningUser.ToString() },
                { "ID", group.Id.ToString() },
                { "Passwd", group.MiningPass},
            };
            return UploadString("EditMinerGroup", dm);
        }

        /// <summary>
        /// 编辑钱包矿池
        /// </summary>
        /// <param name="wallet">钱包</param>
        /// <param name="EPOOLS_TPL">主池</param>
        /// <param name="eSparePool">备池</param>
        /// <returns></returns>
        public string EditWalletPool(WalletInfo wallet,string EPOOLS_TPL, string eSparePool) {
            SetLabel("提交新的钱包数据。");
            // Pool field names are built from wallet.Miner: the primary key uses the upper-cased
            // name and the spare key uses it as it is, so Miner abc gives ABC_EPOOLS_TPL and
            // abc_eSparePool. A null Miner throws here, before the switch.
            var dm = new NameValueCollection {
                { "Name", wallet.Name },
                { "EWal", wallet.EWal },
                { "Miner", wallet.Miner },
                { "Initial", wallet.Initial.ToString() },
                { "amdmemtweak", wallet.WalletConfig.amdmemtweak.ToString() },
                { wallet.Miner.ToUpper()+"_EPOOLS_TPL", EPOOLS_TPL },
                { "COIN", wallet.COIN },
                { wallet.Miner+"_eSparePool", eSparePool },
                { "RigPrefix", wallet.RigPrefix },
                { "ID", wallet.WalletsID.ToString() },
            };
            // Only two miner values add their extra fields and post. Any other value shows a
            // message box and returns the same text without sending anything.
            switch( wallet.Miner ) {
            case "phoenixminer":
                // This branch sends a fixed pool, encoded by WalletInfo.PoolStrEncode, as
                // Epoolstpl instead of the EPOOLS_TPL argument.
                dm.Add("Epoolstpl", WalletInfo.PoolStrEncode("eth1.xnpool.cn:8008"));
                dm.Add("phoenixminer_ver", wallet.WalletConfig.PHOENIXMINER_VER);
                dm.Add("PHOENIX_USER_CONFIG", wallet.WalletConfig.PHOENIX_USER_CONFIG);
                break;
            case "nbminer":
                dm.Add("Epoolstpl", EPOOLS_TPL);
                dm.Add("nbminer_ver", wallet.WalletConfig.nbminer_ver);
                dm.Add("MinerUserConfig", wallet.WalletConfig.nbminer_USER_CONFIG);
                dm.Add("BMINER_URL", "tensority://" + EPOOLS_TPL);
                break;
            default:
                var t = wallet.Miner + "还不支持。";
                MessageBox.Show(this, t);
                return t;
            }
            return UploadString("EditWallet", dm);
        }

        /// <summary>
        /// 设置显卡超频
        /// </summary>
        /// <param name="id">矿机编号</param>
        /// <param name="Amd_Single_OC">Amd超频集合</param>
        /// <returns>错误信息</returns>
        public string SetAmdOverClock(int id, string Amd_Single_OC) {
            // ohgod false and Use_Group_OC 0 are sent with every call, and this endpoint takes the
            // rig id as MinerID.
            var dm = new NameValueCollection {
                { "MinerID",   id.ToString() },
                { "Amd_Single_OC", Amd_Single_OC },
                { "ohgod", "false" },
                { "Use_Group_OC", "0" },
            };
            return UploadString("SetAmdSingleOC", dm);
        }

        /// <summary>
        /// 设置显卡超频
        /// </summary>
        /// <param name="id">矿机编号</param>
        /// <param name="Nvidia_Single_OC">Nvidia超频集合</param>
        /// <returns>错误信息</returns>
        public string SetNvidiaOverClock(int id, string Nvidia_Single_OC) {
            // Same fixed flags as the AMD call, but this endpoint takes the rig id as NvMinerID.
            var dm = new NameValueCollection {
                { "NvMinerID", id.ToString() },
                { "Nvidia_Single_OC", Nvidia_Single_OC },
                { "ohgod", "false" },
                { "Use_Group_OC", "0" },
            };
            return UploadString("SetNvOC", dm);
        }

        /// <summary>
        /// 矿机超频设置
        /// </summary>
        /// <param name="ids">矿机编号</param>
        public string UpdateConfig(int[] ids) {
            // Ids are joined with a trailing comma into one cball value, as in BatchEditWallet;
            // ids is a plain array here, not params.
            var sb = string.Empty;
            foreach( var i in ids ) {
                sb += i.ToString() + ",";
            }
            var dm = new NameValueCollection { { "cball", sb } };
            return UploadString("BatchUpdateConfig", dm);
        }

        /// <summary>
        /// 获取指定切换点矿池链接
        /// </summary>
        /// <param name="ids">矿机编号</param>
        public async Task<JObject> GetSwitchRigsListTaskAsync(params int[] ids) {
            // The joined list, trailing comma included, is sent as rigsId.
            var sb = string.Empty;
            foreach( var i in ids ) {
                sb += i.ToString() + ",";
            }
            var dm = new NameValueCollection { { "rigsId", sb } };
            var data = await web.UploadJsonTaskAsync("GetSwitchRigsList", dm);
            // Only cancellation or a missing response gives null. The code is not checked, and
            // data is returned as a JObject.
            if( IsCanceled || data is null ) {
                return null;
            }
            return data.data;
        }

        /// <summary>
        /// 改名
        /// </summary>
        /// <param name="key">key</param>
        /// <param name="id">矿机编号</param>
        /// <param name="newName">新名字</param>
        public async Task<string> ChangeName(string key, int id, string newName) {
            // The key and id are placed into the query string as given; the new name is escaped.
            const string address = "UpdateMillMane?key={0}&name={1}&millId={2}";
            // Any exception, including a failed request, gives null; otherwise the raw response
            // text is returned unparsed.
            try {
                using( JsonWebClient newClient = web.Clone() ) {
                    return await newClient.DownloadStringTaskAsync(
                        string.Format(address, key, Uri.EscapeDataString(newName), id));
                }
            } catch {
                return null;
            }
        }

        /// <summary>
        /// 重启矿工
        /// </summary>
        /// <param name="ids">矿机编号数组</param>
        public string RestartMiner(params int[] ids) {
            // The command is already URL-encoded in the address, with %20 for the space, and the
            // ids go as repeated cball values.
            return UploadString("AddShellBatch?Command=miner%20restart", ids);
        }

        /// <summary>
        /// 重启机器
        /// </summary>
        /// <param name="ids">矿机编号数组</param>
        /// <returns></returns>
        public string RebootMiner(params int[] ids) {
            // Same shape as RestartMiner with a different command in the query string.
            return UploadString("AddShellBatch?Command=reboot", ids);
        }

        /// <summary>
        /// 删除矿机
        /// </summary>
        /// <param name="ids">矿机编号</param>
        public string DeleteMiner(params int[] ids) {
            // Besides the repeated cball ids, the literal pairs MinerID=cball and Command=MinerID
            // are added to the same form.
            var data = IdsToNameValue(ids);
            data.Add("MinerID", "cball");
            data.Add("Command", "MinerID");
            return UploadString("DelMinersBatch", data);
        }

        /// <summary>
        /// 清理矿机
        /// </summary>
        /// <param name="ids">矿机编号</param>
        public async Task<string> CleanRigs(params int[] ids) {
            // Any exception gives null; otherwise the raw response text is returned.
            try {
                using( JsonWebClient newClient = web.Clone() ) {
                    newClient.Headers[HttpRequestHeader.ContentType] =
                        "application/json;charset=UTF-8";
                    // The body is compact JSON; for example, ids 4 and 9 give {"rigIdList":[4,9]},
                    // sent with the JSON content type set on the clone.
                    return await newClient.UploadStringTaskAsync("CleanRigs",
                        JsonConvert.SerializeObject(new JObject
                        {
                            { "rigIdList", new JArray(ids) }
                        }));
                }
            } catch {
                return null;
            }
        }

        /// <summary>
        /// 离线矿机列表恢复
        /// </summary>
        /// <param name="miners">矿机编号</param>
        public string RecoverRigs(params MinerInfo[] miners) {
            // Same rigIdList body as CleanRigs, but built from each rig's MinersID and sent
            // through the JObject overload, which returns only msg.
            var data = new JObject { { "rigIdList", new JArray(Array.ConvertAll(miners, m => m.MinersID)) } };
            return UploadString("RecoverRigs", data);
        }

    }
}
