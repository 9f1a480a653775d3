/*
 * Plain data types for wallets and their settings. GetWallets is a result message that carries an
 * array of WalletInfo. Each WalletInfo holds one wallet's fields and an optional WalletsConfig.
 * Its constructor turns a few negative or zero ids into fixed menu entries rather than real
 * wallets. WalletsConfig holds no logic and is a flat bag of settings fields.
 */
namespace sellavio {
/// <summary>
/// Its data array is not created by the constructor, so it stays null until something assigns it.
/// </summary>
public class GetWallets : ResultMsg {
public WalletInfo[] data;
public GetWallets() {
}
}
/// <summary>
/// Name comes from the NameBase base class. The constructor sets it only for the sentinel ids.
/// </summary>
public class WalletInfo : Bribevan.NameBase {
/// <summary>
/// The constructor never fills this, so it is null until assigned.
/// </summary>
public WalletsConfig WalletConfig;
// 钱包序号
public int WalletsID;
// 操作者ID
public int UserID;
// 用户邮箱
public string EMail;
// 以太坊的钱包地址
public string EWal;
// 挖矿程序
public string Miner;
// 以太坊挖矿矿池模板
public string Ewtpl;
// 矿池地址
public string PoolAddr;
// 矿池端口
public int PoolPort;
// 矿池密码
public string PoolPass;
//币种
public string COIN;
//初始化
public int Initial;
//rig前綴
public string RigPrefix;
/// <summary>
/// Escapes the pool line for use in an encoded string, leaving the %EWAL% placeholder in escaped
/// form. The '%' replacement must run first, or the %20, %2C and %3A added later would be escaped
/// again into %2520 and so on. For example, pool "a:1" gives
/// "POOL%3A%20a%3A1%2C%20WALLET%3A%20%25EWAL%25%2C%20PSW%3A%20x". A null pool concatenates as empty
/// text. Characters other than these four pass through unchanged.
/// </summary>
public static string PoolStrEncode(string pool) {
return
("POOL: " + pool + ", WALLET: %EWAL%, PSW: x")
.Replace("%", "%25")
.Replace(" ", "%20")
.Replace(",", "%2C")
.Replace(":", "%3A");
}
/// <summary>
/// Ids 0, -1 and -2 become list entries named "all wallets", "add wallet" and "refresh wallet
/// list". Any other id stores only WalletsID and leaves Name and the other fields at their
/// defaults.
/// </summary>
public WalletInfo(int id) {
WalletsID = id;
if (id == 0) {
Name = "全部钱包";
return;
}
else if (id == -1) {
Name = "新增钱包";
return;
}
else if (id == -2) {
Name = "刷新钱包列表";
return;
}
}
}
/// <summary>
/// Has no constructor or methods. Each field keeps its default until assigned: null for the strings
/// and 0 for the one int. Many fields come in per-name groups with _ver, _USER_CONFIG, _eSparePool
/// and _dSparePool suffixes.
/// </summary>
public class WalletsConfig {
public int WalletConfigID;
public string NAME;
public string EMAIL;
public string EWAL;
public string ZWAL;
public string DWAL;
public string serominer_ver;
public string SEROMINER_USER_CONFIG;
public string serominer_eSparePool;
public string serominer_dSparePool;
public string SYSPASSWORD;
public string IPCONFIG;
public string SSHPORT;
public string koel_cuckoo_ver;
public string koel_cuckoo_USER_CONFIG;
public string koel_cuckoo_eSparePool;
public string koel_cuckoo_dSparePool;
public string PHOENIXMINER_EPOOLS_TPL;
public string PHOENIXMINER_VER;
public string phoenixminer_eSparePool;
public string PHOENIX_USER_CONFIG;
public string EPOOLS_TPL;
public string DCOIN;
public string DPOOLS_TPL;
public string DCRI;
public string CLAYMORE_USER_CONFIG;
public string CLAYMORE_VER;
public string ZPOOLS_TPL;
public string CLAYMORE_Z_USER_CONFIG;
public string XPOOLS_TPL;
public string CLAYMORE_X_USER_CONFIG;
public string ZSERVER;
public string ZTEMPLATE;
public string ZPORT;
public string ZPASS;
public string EWBF_USER_CONFIG;
public string CCMINER_FORK;
public string CCMINERCONF;
public string ETHMINER_OPENCL;
public string ETHMINER_CUDA;
public string ETHMINER_SERVER;
public string ETHMINER_PORT;
public string ETHMINER_TEMPLATE;
public string ETHMINER_PASS;
public string ETHMINER_USER_CONFIG;
public string SGMINER_GM_FORK;
public string SGMINER_GM_ALGO;
public string SGMINER_GM_TEMPLATE;
public string SGMINER_GM_URL;
public string SGMINER_GM_PASS;
public string SGMINER_GM_USER_CONFIG;
public string DSTM_TEMPLATE;
public string DSTM_SERVER;
public string DSTM_PORT;
public string DSTM_PASS;
public string DSTM_USER_CONFIG;
public string BMINER_TEMPLATE;
public string BMINER_URL;
public string BMINER_PASS;
public string BMINER_USER_CONFIG;
public string XMR_STAK_TEMPLATE;
public string XMR_STAK_URL;
public string XMR_STAK_PASS;
public string XMR_STAK_USER_CONFIG;
public string XMR_STAK_AMD;
public string XMR_STAK_NVIDIA;
public string XMR_STAK_CPU;
public string XMR_STAK_CPU_TEMPLATE;
public string XMR_STAK_CPU_URL;
public string XMR_STAK_CPU_PASS;
public string XMR_STAK_CPU_USER_CONFIG;
public string XMRIG_TEMPLATE;
public string XMRIG_URL;
public string XMRIG_PASS;
public string XMRIG_USER_CONFIG;
public string AION_POOLS_TPL;
public string BTM_POOLS_TPL;
public string META;
public string CUSTOM_URL;
public string CUSTOM_TEMPLATE;
public string CUSTOM_USER_CONFIG;
public string CUSTOM_PASS;
public string CGMINER_CONFIG;
public string BEAM_POOL;
public string AE_URL;
public string claymore_eSparePool;
public string claymore_dSparePool;
public string nbminer_ver;
public string nbminer_USER_CONFIG;
public string nbminer_eSparePool;
public string nbminer_dSparePool;
public string bminer_ver;
public string bminer_eSparePool;
public string bminer_dSparePool;
public string btm_ver;
public string btm_USER_CONFIG;
public string btm_eSparePool;
public string btm_dSparePool;
public string beamMiner_ver;
public string beamMiner_USER_CONFIG;
public string beamMiner_eSparePool;
public string beamMiner_dSparePool;
public string lolMiner_ver;
public string lolMiner_USER_CONFIG;
public string lolMiner_eSparePool;
public string lolMiner_dSparePool;
public string lolMiner_Epoolstpl;
public string aion_ver;
public string aion_USER_CONFIG;
public string aion_eSparePool;
public string aion_dSparePool;
public string grin29_miner_ver;
public string grin29_miner_USER_CONFIG;
public string grin29_miner_eSparePool;
public string grin29_miner_dSparePool;
public string grin31_miner_ver;
public string grin31_miner_USER_CONFIG;
public string grin31_miner_eSparePool;
public string grin31_miner_dSparePool;
public string xmrig_ver;
public string xmrig_eSparePool;
public string xmrig_dSparePool;
public string koelminer_ver;
public string koelminer_USER_CONFIG;
public string koelminer_eSparePool;
public string koelminer_dSparePool;
public string grin_bminer_ver;
public string grin_bminer_USER_CONFIG;
public string grin_bminer_eSparePool;
public string grin_bminer_dSparePool;
public string t_rex_ver;
public string t_rex_USER_CONFIG;
public string t_rex_eSparePool;
public string t_rex_dSparePool;
public string wildrig_multi_ver;
public string wildrig_multi_eSparePool;
public string gminer_ver;
public string gminer_USER_CONFIG;
public string gminer_eSparePool;
public string gminer_dSparePool;
public string ccminer_eSparePool;
/// <summary>
/// This is the only non-string field in the class, so an unset value reads as 0 rather than null.
/// </summary>
public int amdmemtweak;
}
}
