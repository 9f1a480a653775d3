/*
 * Defines the records a miner-management web API returns, together with the client-side models
 * built from them: miner details, GPUs, monitor readings, groups, page queries and overclock
 * settings. Several Json.NET constructors take raw strings and convert them: hashrate text through
 * MinerInfo.MHStrToDouble, temperature and fan text stripped of their units, and memory sizes
 * normalised to the largest sensible unit. Query turns itself into a NameValueCollection of form
 * fields for paged requests. MinerInfo mirrors its name and OS version into a bound ListViewItem
 * and holds a single SshInfo session at a time. OverClock converts implicitly into the AMD or
 * Nvidia settings type.
 */
using ExcelDataReader;
using Bribevan;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Windows.Forms;

namespace sellavio
{
    #region *** 网络通讯数据定义 ***
    public class MinerInformation : ResultCode
    {
        public MinerInformationData data;
    }
    public class MinerInformationData
    {
        /// <summary>
        /// 矿机的IP
        /// </summary>
        public string ip;
        /// <summary>
        /// 矿机的名称
        /// </summary>
        public string minerName;
        /// <summary>
        /// 矿工总算力
        /// </summary>
        public double zHashrate;
        /// <summary>
        /// 矿机显卡信息列表
        /// </summary>
        public MinerInformationInfor[] minerInfor;
        /// <summary>
        /// 矿场ID
        /// </summary>
        public string millId;
        /// <summary>
        /// 矿工的备注
        /// </summary>
        public string uContent;
        /// <summary>
        /// 矿场名称
        /// </summary>
        public string millKey;
        /// <summary>
        /// 矿工的网络状态
        /// </summary>
        public string networkStatus;

        /// <summary>
        /// Json.NET passes only the raw zHashrate string here and fills the remaining members by
        /// name afterwards.
        /// </summary>
        [JsonConstructor]
        public MinerInformationData(string zHashrate)
        {
            // Text that MHStrToDouble cannot parse becomes 0.
            this.zHashrate = MinerInfo.MHStrToDouble(zHashrate);
        }
    }
    public class MinerInformationInfor
    {
        /// <summary>
        /// 显卡算力
        /// </summary>
        public double gpuHash;
        /// <summary>
        /// 显卡温度
        /// </summary>
        public int temp;
        /// <summary>
        /// 显卡风扇
        /// </summary>
        public int fan;
        [JsonConstructor]
        public MinerInformationInfor(string gpuHash, string temp, string fan)
        {
            this.gpuHash = MinerInfo.MHStrToDouble(gpuHash);
            // Trim strips spaces and degree signs from both ends, so " 65°" becomes "65" before
            // conversion; the fan value likewise loses its '%'.
            this.temp = StringHelper.ToInt32(temp.Trim(' ', '°'), 0);
            this.fan = StringHelper.ToInt32(fan.Trim(' ', '%'), 0);
        }

    }

    public class Gpu
    {
        public string busid;

        public string name;

        public GpuBrand brand;

        public string subvendor;

        public string vbios;

        public string mem_type;

        public string ddr_type;

        public string asic_type;

        public string mem;

        public string mem_id; //Hynix

        /// <summary>
        /// Only mem goes through the constructor; name, brand and the other fields are set by
        /// Json.NET afterwards.
        /// </summary>
        [JsonConstructor]
        public Gpu(string mem)
        {
            if (mem != null)
            {
                // Starts at index 1, so the text is searched for 'G', then 'M', then 'K'; 'T' is
                // only reached by the scaling below. Without any of these letters, this.mem stays
                // null.
                for (int i = 1; i < "TGMK".Length; i++)
                {
                    var k = mem.IndexOf("TGMK"[i]);
                    if (k >= 0)
                    {
                        // Takes the text before the unit letter; a non-numeric prefix makes
                        // double.Parse throw.
                        var m = double.Parse(mem.Remove(k));
                        // Scales up while the value exceeds 1024: "8192M" gives 8192, then 8 with
                        // the unit moved to 'G', and prints "8G". The f0 format rounds any
                        // fraction to a whole number.
                        for (; i > 0 && m > 1024; m /= 1024, i--)
                        { }
                        this.mem = string.Format("{0:f0}{1}", m, "TGMK"[i]);
                        break;
                    }
                }
            }
        }
        public override string ToString()
        {
            // Null parts concatenate as empty strings, leaving only the separating spaces.
            return name + " " + mem_type + " " + mem;
        }
    }

    public class Login3 : ResultMsg
    {
        public string data;
        public bool IsFirst;
    }
    public class GroupInfo : NameBase
    {
        public int GroupID;
        public string offLineRigId;
        public int mineId;
        public string mineName;
        public int onlineNum;
        public int offLineNum;
        public int GpuOnlineNum;
        public int GpuOffLineNum;
        public string[] onLineIp;
        public string[] offLineIp;

        public double forceNum; //强制切换

        public double assistAlgoh; //辅助算法

        public GroupInfo()
        {

        }
        public GroupInfo(int groupID, string groupName, string offLineRigId, string mineId, string mineName, int onlineNum, int offLineNum,
            int gpuOnlineNum, int gpuOffLineNum, double forceNum, double assistAlgoh)
        {
            this.Name = groupName;
            this.GroupID = groupID;
            this.offLineRigId = offLineRigId;
            // mineId arrives as a string and is converted with StringHelper.ToInt32, passing -1 as
            // the second argument.
            this.mineId = StringHelper.ToInt32( mineId,-1);
            this.mineName = mineName;
            this.onlineNum = onlineNum;
            this.offLineNum = offLineNum;
            this.GpuOnlineNum = gpuOnlineNum;
            this.GpuOffLineNum = gpuOffLineNum;
            this.forceNum = forceNum;
            this.assistAlgoh = assistAlgoh;

        }
    }

    public class MinerGroups : ResultMsg
    {
        public GroupInfo[] data;
    }

    public class MinerLabel
    {
        public Color Color;
        public string Text;
        public MinerLabel(string text, Color color)
        {
            Color = color;
            Text = text;
        }
        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>
    /// Describes one paged miner-list request. It also carries the handler that is invoked for each
    /// miner the request returns.
    /// </summary>
    public class Query : NameValue
    {
        public MinerInfo Miner;

        public int Page, PageSize, Group;

        public string State, Wallet;

        public event EventHandler<MinerInfo> EveryMiner;

        public int PageCount, TotalCount;

        public Query(int page, int pageSize, int group, string state, string wallet, string name, string value, EventHandler<MinerInfo> handler)
        {
            Page = page;
            PageSize = pageSize;
            Group = group;
            State = state;
            Wallet = wallet;
            Name = name;
            Value = value;
            EveryMiner = handler;
        }

        /// <summary>
        /// Looks up a single miner by its MinersID. Group stays 0 and State and Wallet stay null,
        /// so the conversion below leaves those filters out.
        /// </summary>
        public Query(MinerInfo miner, EventHandler<MinerInfo> handler)
        {
            Miner = miner;
            Name = "Id";
            Page = 1;
            PageSize = 50;
            Value = miner.MinersID.ToString();
            EveryMiner = handler;
        }

        public virtual void InvokeEveryMiner(MinerInfo e)
        {
            EveryMiner?.Invoke(this, e);
        }

        /// <summary>
        /// Copies the filters and the handler with a new page number. Miner, PageCount and
        /// TotalCount are not carried over.
        /// </summary>
        public Query Clone(int page)
        {
            return new Query(page, PageSize, Group, State, Wallet, Name, Value, EveryMiner);
        }

        /// <summary>
        /// Page, PageSize and lookType are always sent. MillState, Group and Wallet are sent only
        /// when set, and the Name/Value pair only when Value is not blank. For example, Query(2,
        /// 20, 0, null, null, "Id", "15", h) yields Page=2, PageSize=20, lookType=none, Id=15.
        /// </summary>
        public static implicit operator NameValueCollection(Query value)
        {
            var nv = new NameValueCollection {
                { "Page",value.Page.ToString()},
                { "PageSize", value.PageSize.ToString()},
                {"lookType","none" },
            };
            if (value.State != null)
            {
                nv.Add("MillState", value.State);
            }
            if (value.Group != 0)
            {
                nv.Add("Group", value.Group.ToString());
            }
            if (value.Wallet != null)
            {
                nv.Add("Wallet", value.Wallet);

            }
            if (!string.IsNullOrWhiteSpace(value.Value)) nv.Add(value.Name, value.Value);

            return nv;
        }

    }

    public class MonInfo
    {
        public bool hightemp;

        public int id;

        public string tempstr;
        public string fanstr;

        public double mon;
        public string healthyState;
        public string frequency;

        [JsonConstructor]
        public MonInfo(string monstr)
        {
            mon = MinerInfo.MHStrToDouble(monstr);
        }
    }

    public class MinerInfo
    {
        string name, osVersion;

        /// <summary>
        /// 币种
        /// </summary>
        public string coin;

        public string startTime;

        public string maxTemp;
        public string maxFan;

        public int messCount;
        /// <summary>
        /// 矿工唯一性id
        /// </summary>
        public int MinersID;
        /// <summary>
        /// 矿工面板密码
        /// </summary>
        public string PassWord;
        /// <summary>
        /// 钱包
        /// </summary>
        public string Wallet;
        /// <summary>
        /// 矿机在线情况
        /// </summary>
        public string Miner;
        /// <summary>
        /// 矿机的状态
        /// </summary>
        public string MinerStat;
        /// <summary>
        /// 整机算力
        /// </summary>
        public double Hash;

        public string FractionalHashrate;

        /// <summary>
        /// 显卡数量
        /// </summary>
        public int GpuCount;

        public DateTime Time;
        /// <summary>
        /// 矿工列表数量
        /// </summary>
        public int Tasks;
        /// <summary>
        /// 矿场Id
        /// </summary>
        public string GroupID;
        /// <summary>
        /// 矿场名字
        /// </summary>
        public string GroupName;
        /// <summary>
        /// 超频Id
        /// </summary>
        public string UserOCsId;
        /// <summary>
        /// 超频名字
        /// </summary>
        public string UserOCsName;
        /// <summary>
        /// 子账户名
        /// </summary>
        public string ChildAccountName;
        /// <summary>
        /// 算法名
        /// </summary>
        public string AlgorithmName;

        public int AcceptNum;
        public int RejectionNum;
        public string NewIP;
        public string MacAddress;

        public List<MinerLabel> MillLabel;
        public MonInfo[] mons;
        /// <summary>
        /// 显卡禁用
        /// </summary>
        public int Is0;

        public Gpu[] Gpus;

        public GpuBrand GpuBrand;

        public ListViewItem ViewItem;


        public AmdOverClock Amd_OC;

        public NvidiaOverClock Nvidia_OC;

        /// <summary>
        /// For a miner known only by its IP; ToString falls back to this IP while the name is null.
        /// </summary>
        public MinerInfo(string ip)
        {
            this.NewIP = ip;
        }

        /// <summary>
        /// Json.NET supplies these four values as raw text or numbers and converts them here; the
        /// timestamp becomes a DateTime through LongHelper.
        /// </summary>
        [JsonConstructor]
        public MinerInfo(string minersID, string hashrate, long time, string millLabel)
        {
            MinersID = StringHelper.ToInt32(minersID, 0);
            Hash = MHStrToDouble(hashrate);
            Time = LongHelper.TimeStampToDateTime(time);

            // millLabel holds ';'-separated entries, each a hex colour and a text joined by ':'.
            // For example, "#FF0000:hot;00FF00:ok" yields a red "hot" label and a green "ok"
            // label. Entries whose text is blank are skipped.
            MillLabel = new List<MinerLabel>();
            if (!string.IsNullOrWhiteSpace(millLabel))
            {
                foreach (var k in millLabel.Split(';'))
                {
                    if (StringHelper.Split(k, ":", out string key, out string val) && !string.IsNullOrWhiteSpace(val))
                    {
                        // A failed hex parse leaves color at 0. FromArgb(255, ...) forces full
                        // opacity, so "FF0000" becomes opaque red and a bad colour becomes opaque
                        // black.
                        int.TryParse(key.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int color);
                        MillLabel.Add(new MinerLabel(val, Color.FromArgb(255, Color.FromArgb(color))));
                    }
                }
            }
        }

        /// <summary>
        /// Holds the name held just before the latest change through the Name setter.
        /// </summary>
        public string OldName { get; private set; }
        public override string ToString()
        {
            return name ?? NewIP;
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                // Acts only on a real change. The list item shows "old=>new", for instance
                // "rig1=>rig2", or just the new name when there was none before.
                if (name != value)
                {
                    OldName = name;
                    name = value;
                    if (ViewItem != null)
                        ControlHelper.SafeInvoke(ViewItem.ListView, () =>
                        {
                            ViewItem.Text = string.IsNullOrWhiteSpace(OldName) ? name : OldName + "=>" + name;
                            ViewItem?.ListView?.Invalidate(true);
                        });
                }
            }
        }
        public string OsVersion
        {
            get
            {
                return osVersion;
            }
            set
            {
                if (osVersion != value)
                {
                    osVersion = value;
                    if (ViewItem != null)
                        ControlHelper.SafeInvoke(ViewItem.ListView, () => ViewItem.SubItems[9].Text = value);
                }
            }
        }
        /// <summary>
        /// Cuts the string at "M" with StringHelper.Left and parses the result; if parsing fails, 0
        /// is returned.
        /// </summary>
        public static double MHStrToDouble(string s)
        {
            if (double.TryParse(StringHelper.Left(s, "M", StringSplitMode.ErrorOutSrc), out double v))
                return v;
            return 0;
        }

        /// <summary>
        /// Resets Gpus to null and GpuBrand to cpu, and returns false for anything but a JSON
        /// array. Entries whose brand is cpu are dropped, and each remaining brand is ORed into
        /// GpuBrand. Returns true only if at least one such GPU remains, in which case Gpus holds
        /// them.
        /// </summary>
        public bool ReadGpusJson(JToken json)
        {
            Gpus = null;
            GpuBrand = GpuBrand.cpu;
            if (json is JArray)
            {
                var gpus = json.ToObject<List<Gpu>>();
                // Walks backwards so that RemoveAt does not shift entries that have not been
                // visited yet.
                for (int i = gpus.Count - 1; i >= 0; i--)
                {
                    if (gpus[i].brand == GpuBrand.cpu)
                    {
                        gpus.RemoveAt(i);
                    }
                    else
                    {
                        GpuBrand |= gpus[i].brand;
                    }
                }
                Gpus = gpus.Count > 0 ? gpus.ToArray() : null;
                return gpus.Count > 0;
            }
            return false;
        }


        public SshInfo Ssh { get; set; }

        /// <summary>
        /// Any earlier session is killed and disposed first, so a rig holds at most one session.
        /// The log goes under log\yyyyMMdd\putty, named by rig and time.
        /// </summary>
        public bool StartPutty(CancellationTokenSource source, bool showMiner)
        {
            Ssh?.Kill();
            Ssh?.Dispose();

            // The path is relative to the working directory, with one folder per day.
            var logDir = string.Format(@"log\{0:yyyyMMdd}\putty", DateTime.Now);
            if (!Directory.Exists(logDir))
            {
                Directory.CreateDirectory(logDir);
            }
            // The file is named from ToString(), the name or else the IP, plus the start time, for
            // example "rig7-142530.log".
            Ssh = new SshInfo(this, source) { PuttyLogPath = string.Format(@"{0}\{1}-{2:HHmmss}.log", logDir, ToString(), DateTime.Now) };
            if (Ssh.StartPutty(showMiner))
            {
                return true;
            }

            // After a failed start, Ssh is left null, so no half-started session stays attached.
            Ssh?.Kill();
            Ssh?.Dispose();
            Ssh = null;
            return false;
        }


        /// <summary>
        /// Replaces the single Ssh slot; the previous session is disposed but, unlike in
        /// StartPutty, not killed. On failure Ssh ends up null.
        /// </summary>
        public bool StartSshClient(CancellationTokenSource source)
        {
            Ssh?.Dispose();

            Ssh = new SshInfo(this, source);
            if (Ssh.StartSshClient()) return true;
            Ssh.Dispose();
            Ssh = null;
            return false;
        }

        /// <summary>
        /// Shares the same Ssh slot as the SSH client and PuTTY, so starting any one of them
        /// replaces the others.
        /// </summary>
        public bool StartSftpClient(CancellationTokenSource source)
        {
            Ssh?.Dispose();
            Ssh = new SshInfo(this, source);
            if (Ssh.StartSftpClient()) return true;
            Ssh?.Dispose();
            Ssh = null;
            return false;
        }
    }

    public class MinerPage2 : ResultMsg
    {
        public int pageCount;
        public int totalcount;
        public MinerInfo[] redisData;
    }

    /// <summary>
    /// Combines the Nvidia settings (the Nv_ fields) and the AMD settings in one record; the
    /// implicit operators pick out one side.
    /// </summary>
    public class OverClock : NameBase
    {
        public int UserOCsID, UserID;
        //关于显卡超频以及风扇转速

        /// <summary>
        /// Nvidia核心频率
        /// </summary>
        public string Nv_CLOCK;
        public string Nv_MEM, Nv_FAN, Nv_PLIMIT;
        public string Nv_LOGO_BRIGHTNESS;
        /// <summary>
        /// OC组名
        /// </summary>
        public string Nv_Name;

        //关于AMD的超频

        public string CORE_CLOCK;
        public string CORE_STATE;

        //应用于所有卡
        public string CORE_VDDC;
        public string MEM_VDDC;

        public string MEM_CLOCK;
        public string MEM_STATE;
        public string FAN;
        public string DOWN_URL;
        /// <summary>
        /// A卡的名称
        /// </summary>
        public string Amd_Name;


        //关于mmi的监测
        public string AutoFan;

        public bool ENABLED;
        public int TARGET_TEMP;
        public int MIN_FAN;
        public int MAX_FAN;
        public int CRITICAL_TEMP;
        public string CRITICAL_TEMP_ACTION;

        public string NO_AMD;
        public string REBOOT_ON_ERROR;

        public OverClock()
        {
        }

        public OverClock(string name, int id)
        {
            this.Name = name;
            this.UserOCsID = id;
        }

        public static implicit operator AmdOverClock(OverClock value)
        {
            // Uses the ID and the AMD core and memory clocks, voltages and states plus FAN, with
            // an empty string as the last argument. The Nvidia fields are ignored.
            return new AmdOverClock(value.UserOCsID, value.CORE_CLOCK, value.CORE_VDDC, value.CORE_STATE,
                value.MEM_CLOCK, value.MEM_VDDC, value.MEM_STATE, value.FAN, string.Empty);
        }

        public static implicit operator NvidiaOverClock(OverClock value)
        {
            // Uses the ID and the Nvidia clock, memory, fan and power limit. Logo brightness,
            // Nv_Name and the AMD fields are not carried over.
            return new NvidiaOverClock(value.UserOCsID, value.Nv_CLOCK, value.Nv_MEM, value.Nv_FAN, value.Nv_PLIMIT, string.Empty);
        }
    }
    #endregion
}
