#!/usr/bin/env python3
"""Stand-in for the farm console web API (the server that commands mining rigs), used so that
sellavio's Client (Home/Login3, Home/GetUser, CtrlApi/...) and DisklessClient (api/login,
api/minersos) have something to talk to on this machine.

Usage: python3 server.py PORT [SEED.json]   (listens on 127.0.0.1:PORT; seed defaults to farm.json
next to this file). State lives in memory only; every change shows in the next query.
Routes are matched on the tail of the path, so any prefix works: point config.ini
[system] api at http://127.0.0.1:PORT/rigs/ and a diskless server IP at 127.0.0.1:PORT.
"""
import json, math, os, secrets, sys, threading, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

LOCK = threading.Lock()
SESSIONS = {}        # console cookie "session" -> username
TOKENS = {}          # diskless cookie "token" -> username
STATE = {}


def reply(code=0, msg="ok", data=None, **extra):
    """A reply with no data leaves the field out, as Client checks it for null."""
    out = dict(code=code, msg=msg, **extra)
    if data is not None:
        out["data"] = data
    return out


NOT_LOGGED_IN = reply(401, "未登录")


def ids_of(p, key):
    """Ids sent as repeated fields (cball=3&cball=7) or joined with commas ("3,7,")."""
    out = []
    for v in p.get(key.lower(), []):
        for part in str(v).split(","):
            if part.strip().lstrip("-").isdigit():
                out.append(int(part))
    return out


def one(p, key, default=""):
    v = p.get(key.lower())
    return v[0] if v else default


def to_int(s, default=0):
    try:
        return int(str(s).strip())
    except ValueError:
        return default


def find(items, key, value):
    return next((x for x in items if x[key] == value), None)


def rig_by_id(mid, with_bin=False):
    r = find(STATE["rigs"], "MinersID", mid)
    return r if r or not with_bin else find(STATE["bin"], "MinersID", mid)


def rig_hash(r):
    return sum(m[0] for m in r["mons"]) if r["online"] else 0.0


def rig_state(r):
    """normal / offline / hot / normalHus, the values of the MillState filter."""
    if not r["online"]:
        return "offline"
    if rig_hash(r) == 0:
        return "normalHus"
    return "hot" if any(m[1] >= hot_limit(r) for m in r["mons"]) else "normal"


def hot_limit(r):
    g = find(STATE["groups"], "GroupID", r["GroupID"])
    return g["MonitorTemperature"] if g and g["MonitorTemperature"] > 0 else 80


def fmt_time(t):
    return time.strftime("%Y-%m-%d %H:%M:%S", time.localtime(t)) if t else ""


def miner_row(r):
    """One record of GetMinerPage2's redisData, in MinerInfo's member names."""
    g = find(STATE["groups"], "GroupID", r["GroupID"])
    w = find(STATE["wallets"], "WalletsID", r["WalletsID"])
    oc = find(STATE["ocs"], "UserOCsID", g["OCs"]) if g else None
    gpus = [x for x in r["gpus"] if x["brand"] != "cpu"]
    limit = hot_limit(r)
    mons = [dict(id=i, monstr="%.2fMH/s" % h, tempstr=str(t), fanstr=str(f), hightemp=t >= limit,
                 healthyState="normal" if h > 0 else "abnormal", frequency="")
            for i, (h, t, f) in enumerate(r["mons"])] if r["online"] else None
    return dict(
        minersID=str(r["MinersID"]), hashrate="%.2fMH/s" % rig_hash(r),
        time=int(time.time()) if r["online"] else r["lastSeen"], millLabel=r["millLabel"],
        Name=r["Name"], NewIP=r["NewIP"], MacAddress=r["MacAddress"], PassWord=r["PassWord"],
        Miner="online" if r["online"] else "offline", MinerStat=rig_state(r),
        GroupID=str(r["GroupID"]), GroupName=g["GroupName"] if g else "未分组",
        Wallet=w["Name"] if w else "", coin=r["coin"], OsVersion=r["OsVersion"],
        GpuCount=len(gpus), mons=mons,
        maxTemp=str(max((m[1] for m in r["mons"]), default=0)) if r["online"] else "",
        maxFan=str(max((m[2] for m in r["mons"]), default=0)) if r["online"] else "",
        startTime=fmt_time(r["boot"]) if r["online"] else "",
        AcceptNum=r["AcceptNum"], RejectionNum=r["RejectionNum"],
        UserOCsId=str(oc["UserOCsID"]) if oc else "", UserOCsName=oc["Name"] if oc else "",
        commands=[c["command"] for c in r["commands"]])


def miner_page(p):
    rigs = sorted(STATE["rigs"], key=lambda r: r["MinersID"])
    state = one(p, "MillState", None)
    if state == "normal":
        rigs = [r for r in rigs if r["online"]]
    elif state == "offline":
        rigs = [r for r in rigs if not r["online"]]
    elif state == "hot":
        rigs = [r for r in rigs if r["online"] and any(m[1] >= hot_limit(r) for m in r["mons"])]
    elif state == "normalHus":
        rigs = [r for r in rigs if r["online"] and rig_hash(r) == 0]
    group = to_int(one(p, "Group", "0"))
    if group == -2:
        rigs = [r for r in rigs if not find(STATE["groups"], "GroupID", r["GroupID"])]
    elif group != 0:
        rigs = [r for r in rigs if r["GroupID"] == group]
    if "wallet" in p:
        w = find(STATE["wallets"], "Name", one(p, "Wallet"))
        rigs = [r for r in rigs if w and r["WalletsID"] == w["WalletsID"]]
    if one(p, "Id"):
        rigs = [r for r in rigs if r["MinersID"] == to_int(one(p, "Id"), -1)]
    if one(p, "Ip"):
        rigs = [r for r in rigs if one(p, "Ip") in r["NewIP"]]
    if one(p, "MillName"):
        rigs = [r for r in rigs if one(p, "MillName").lower() in r["Name"].lower()]
    size = max(to_int(one(p, "PageSize", "50")), 1)
    page = max(to_int(one(p, "Page", "1")), 1)
    rows = [miner_row(r) for r in rigs[(page - 1) * size:page * size]]
    return reply(pageCount=math.ceil(len(rigs) / size), totalcount=len(rigs), redisData=rows)


def groups_reply():
    out = []
    for g in STATE["groups"]:
        rigs = [r for r in STATE["rigs"] if r["GroupID"] == g["GroupID"]]
        on = [r for r in rigs if r["online"]]
        off = [r for r in rigs if not r["online"]]
        gpus = lambda rs: sum(len([x for x in r["gpus"] if x["brand"] != "cpu"]) for r in rs)
        out.append(dict(g, onlineNum=len(on), offLineNum=len(off), GpuOnlineNum=gpus(on), GpuOffLineNum=gpus(off),
                        onLineIp=[r["NewIP"] for r in on], offLineIp=[r["NewIP"] for r in off],
                        offLineRigId=",".join(str(r["MinersID"]) for r in off)))
    return reply(data=out)


def rig_info(r):
    """GetRigInfo data: the saved overclock, with the per-card lists as JSON text as the C# reads them.
    A brand whose settings the seed gives as null is sent as null."""
    out = dict(MinersID=r["MinersID"], Name=r["Name"], NewIP=r["NewIP"])
    for key, cards in (("Amd_OC", "Amd_Single_OC"), ("Nvidia_OC", "Nvidia_Single_OC")):
        out[key] = r[key] and dict(r[key], **{cards: json.dumps(r[key][cards]) if r[key][cards] else ""})
    return out


def hello(r):
    params = dict(gpu=r["gpus"], ip=r["NewIP"], net_interfaces=[dict(iface="eth0", mac=r["MacAddress"])],
                  gpu_count_amd=sum(x["brand"] == "amd" for x in r["gpus"]),
                  gpu_count_nvidia=sum(x["brand"] == "nvidia" for x in r["gpus"]), version=r["OsVersion"])
    return reply(data=dict(json=json.dumps(dict(method="hello", params=params), ensure_ascii=False)))


def set_oc(p, id_key, field, brand):
    r = rig_by_id(to_int(one(p, id_key), -1))
    if not r:
        return reply(1, "矿机不存在")
    try:
        cards = json.loads(one(p, field) or "[]")
        assert isinstance(cards, list)
    except (ValueError, AssertionError):
        return reply(1, "超频参数格式错误")
    oc = r["Amd_OC" if brand == "amd" else "Nvidia_OC"]
    oc[field] = [{k: v for k, v in c.items() if k != field} for c in cards]
    r["Use_Group_OC"] = one(p, "Use_Group_OC")
    return reply(msg="%s超频设置成功，共%d张卡" % (r["Name"], len(cards)))


def edit_wallet(p):
    wid = to_int(one(p, "ID"), 0)
    w = find(STATE["wallets"], "WalletsID", wid)
    if not one(p, "Name"):
        return reply(1, "钱包名不能为空")
    added = w is None
    if added:
        wid = max([x["WalletsID"] for x in STATE["wallets"]] + [0]) + 1
        w = dict(WalletsID=wid, UserID=1, EMail="", Ewtpl="", PoolAddr="", PoolPort=0, PoolPass="x",
                 WalletConfig=dict(WalletConfigID=100 + wid))
        STATE["wallets"].append(w)
    miner = one(p, "Miner")
    w.update(Name=one(p, "Name"), EWal=one(p, "EWal"), Miner=miner, COIN=one(p, "COIN"),
             Initial=to_int(one(p, "Initial")), RigPrefix=one(p, "RigPrefix"))
    c = w["WalletConfig"]
    c.update(NAME=w["Name"], EWAL=w["EWal"], amdmemtweak=to_int(one(p, "amdmemtweak")),
             EPOOLS_TPL=one(p, miner + "_EPOOLS_TPL"))
    names = {"phoenixminer": ["PHOENIXMINER_EPOOLS_TPL", "PHOENIXMINER_VER", "phoenixminer_eSparePool", "PHOENIX_USER_CONFIG"],
             "nbminer": ["nbminer_ver", "nbminer_eSparePool", "BMINER_URL"]}.get(miner, [])
    for k in names:
        c[k] = one(p, k)
    if miner == "nbminer":
        c["nbminer_USER_CONFIG"] = one(p, "MinerUserConfig")
    w["Ewtpl"] = one(p, "Epoolstpl")
    return reply(msg=("新增钱包成功" if added else "修改钱包成功") + ": " + w["Name"])


def edit_group(p):
    gid = to_int(one(p, "ID"), 0)
    g = find(STATE["groups"], "GroupID", gid)
    if not one(p, "Name"):
        return reply(1, "分组名不能为空")
    added = g is None
    if added:
        g = dict(GroupID=max([x["GroupID"] for x in STATE["groups"]] + [0]) + 1)
        STATE["groups"].append(g)
    g.update(GroupName=one(p, "Name"), Wallet=to_int(one(p, "Wallet"), -1), OCs=to_int(one(p, "OCs")),
             MonitorHashRate=to_int(one(p, "MonitorHashRate")), MonitorGpuCount=to_int(one(p, "MonitorGpuCount")),
             MonitorTemperature=to_int(one(p, "MonitorTemperature")), mineId=to_int(one(p, "mineId")),
             Passwd=one(p, "Passwd"))
    return reply(msg=("新增分组成功" if added else "修改分组成功") + ": " + g["GroupName"])


def edit_miner(p):
    r = rig_by_id(to_int(one(p, "MinerID"), -1))
    if not r:
        return reply(1, "矿机不存在")
    group, wallet = to_int(one(p, "Group"), r["GroupID"]), to_int(one(p, "Wallet"), -1)
    if group > 0 and not find(STATE["groups"], "GroupID", group):
        return reply(1, "分组不存在")
    if wallet > 0 and not find(STATE["wallets"], "WalletsID", wallet):
        return reply(1, "钱包不存在")
    if one(p, "Name"):
        r["Name"] = one(p, "Name")
    r["GroupID"] = group if group > 0 else r["GroupID"]
    r["WalletsID"] = wallet if wallet > 0 else r["WalletsID"]
    r["PassWord"] = one(p, "PassWord")
    r["watchdog"] = {k: one(p, k) for k in ("WD_ENABLED", "WD_MINHASHES", "WD_MINER", "WD_REBOOT")}
    return reply(msg="修改成功")


def for_rigs(ids, action):
    """Applies action to each listed rig; returns how many there were."""
    rigs = [r for r in (rig_by_id(i) for i in ids) if r]
    for r in rigs:
        action(r)
    return len(rigs)


def to_bin(r):
    STATE["rigs"].remove(r)
    STATE["bin"].append(r)


def record(command):
    def run(r):
        r["commands"].append(dict(command=command, time=int(time.time())))
        if command == "reboot":          # the rig comes back as it was, with a new start time
            r["boot"] = int(time.time())
    return run


def ctrl(action, p, user):
    """The CtrlApi actions; action is lower-case."""
    if action == "getuser":
        return reply(data=dict(username=user["username"], UserID=user["UserID"], opkey=user["opkey"]))
    if action == "getminergroups":
        return groups_reply()
    if action == "getwallets":
        return reply(data=STATE["wallets"])
    if action == "getocs":
        return reply(data=STATE["ocs"])
    if action == "getminerpage2":
        return miner_page(p)
    if action in ("getriginfo", "gethello"):
        r = rig_by_id(to_int(one(p, "MinerID"), -1))
        if not r:
            return reply(1, "矿机不存在")
        return reply(data=rig_info(r)) if action == "getriginfo" else hello(r)
    if action == "movetogroup":
        gid = to_int(one(p, "GroupID"), 0)
        if gid != 0 and not find(STATE["groups"], "GroupID", gid):
            return reply(1, "分组不存在")
        n = for_rigs(ids_of(p, "cball"), lambda r: r.update(GroupID=max(gid, 0)))
        return reply(msg="成功移动%d台矿机" % n)
    if action == "batcheditwallet":
        w = find(STATE["wallets"], "WalletsID", to_int(one(p, "wallet"), -1))
        if not w:
            return reply(1, "钱包不存在")
        n = for_rigs(ids_of(p, "cball"), lambda r: r.update(WalletsID=w["WalletsID"]))
        return reply(msg="成功修改%d台矿机的钱包为%s" % (n, w["Name"]))
    if action == "milllabelset":
        n = for_rigs(ids_of(p, "millID"), lambda r: r.update(millLabel=one(p, "labelContent")))
        return reply(msg="成功设置%d台矿机的备注" % n)
    if action == "editminer":
        return edit_miner(p)
    if action == "editminergroup":
        return edit_group(p)
    if action == "editwallet":
        return edit_wallet(p)
    if action == "setamdsingleoc":
        return set_oc(p, "MinerID", "Amd_Single_OC", "amd")
    if action == "setnvoc":
        return set_oc(p, "NvMinerID", "Nvidia_Single_OC", "nvidia")
    if action == "batchupdateconfig":
        n = for_rigs(ids_of(p, "cball"), record("update-config"))
        return reply(msg="已向%d台矿机下发配置" % n)
    if action == "getswitchrigslist":
        data = {}
        for r in (rig_by_id(i) for i in ids_of(p, "rigsId")):
            w = r and find(STATE["wallets"], "WalletsID", r["WalletsID"])
            if w:
                c = w["WalletConfig"]
                data[str(r["MinersID"])] = dict(Name=r["Name"], NewIP=r["NewIP"], Wallet=w["Name"], EPOOLS_TPL=c.get("EPOOLS_TPL", ""),
                                                eSparePool=c.get(w["Miner"] + "_eSparePool", ""))
        return reply(data=data)
    if action == "updatemillmane":
        if one(p, "key") != user["opkey"]:
            return reply(1, "key错误")
        r, name = rig_by_id(to_int(one(p, "millId"), -1)), one(p, "name").strip()
        if not r or not name:
            return reply(1, "矿机不存在" if not r else "名称不能为空")
        old, r["Name"] = r["Name"], name
        return reply(msg="%s => %s 修改成功" % (old, name))
    if action == "addshellbatch":
        cmd = one(p, "Command")
        if not cmd:
            return reply(1, "命令不能为空")
        n = for_rigs(ids_of(p, "cball"), record(cmd))
        return reply(msg="已向%d台矿机发送命令: %s" % (n, cmd))
    if action == "delminersbatch":        # to the recycle bin; RecoverRigs brings them back
        n = for_rigs(ids_of(p, "cball"), to_bin)
        return reply(msg="已将%d台矿机移到回收站" % n)
    if action == "cleanrigs":             # permanent
        ids = set(ids_of(p, "rigIdList"))
        before = len(STATE["rigs"]) + len(STATE["bin"])
        STATE["rigs"][:] = [r for r in STATE["rigs"] if r["MinersID"] not in ids]
        STATE["bin"][:] = [r for r in STATE["bin"] if r["MinersID"] not in ids]
        return reply(msg="已永久删除%d台矿机" % (before - len(STATE["rigs"]) - len(STATE["bin"])))
    if action == "recoverrigs":
        back = [r for r in STATE["bin"] if r["MinersID"] in set(ids_of(p, "rigIdList"))]
        for r in back:
            STATE["bin"].remove(r)
            STATE["rigs"].append(r)
        return reply(msg="已恢复%d台矿机" % len(back))
    return None


def diskless(action, p, cookies):
    base = dict(dateTime=time.strftime("%Y-%m-%dT%H:%M:%S"), error=0, errorMessage=None, succeeded=True, result=None)
    if action == "login":
        u = find(STATE["users"], "username", one(p, "user"))
        if not u or u["password"] != one(p, "pwd"):
            return dict(base, error=1, errorMessage="用户名或密码错误", succeeded=False)
        token = secrets.token_hex(16)
        TOKENS[token] = u["username"]
        return dict(base, result=token)
    if cookies.get("token") not in TOKENS:
        return dict(base, error=401, errorMessage="未登录", succeeded=False)
    now = int(time.time())
    rows = []
    for d in STATE["diskless"]:
        up = max(now - d["boot"], 0)
        rows.append(dict({k: v for k, v in d.items() if k != "boot"}, current_time=fmt_time(now),
                         uptime="%d天 %02d:%02d" % (up // 86400, up % 86400 // 3600, up % 3600 // 60)))
    return dict(base, result=rows)


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"    # answers "Expect: 100-continue", which .NET's WebClient sends on POST

    def do_GET(self):
        self.handle_any()

    def do_POST(self):
        self.handle_any()

    def handle_any(self):
        url = urlsplit(self.path)
        p = {}
        for k, v in parse_qs(url.query, keep_blank_values=True).items():
            p.setdefault(k.lower(), []).extend(v)
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode("utf-8")
        if body.lstrip().startswith("{"):
            try:
                for k, v in json.loads(body).items():
                    p.setdefault(k.lower(), []).extend(
                        (x.get("MinersID", x) if isinstance(x, dict) else x) for x in (v if isinstance(v, list) else [v]))
            except ValueError:
                pass
        else:
            for k, v in parse_qs(body, keep_blank_values=True).items():
                p.setdefault(k.lower(), []).extend(v)
        cookies = dict(c.strip().split("=", 1) for c in (self.headers.get("Cookie") or "").split(";") if "=" in c)
        parts = [s.lower() for s in url.path.split("/") if s]
        tail2, action = "/".join(parts[-2:]), parts[-1] if parts else ""
        set_cookie = None
        with LOCK:
            if tail2 == "home/login3":
                user, pwd = one(p, "UserName"), one(p, "PassWord")
                u = find(STATE["users"], "username", user)
                if not user or not pwd:
                    out = reply(2, "用户名和密码不能为空", "")
                elif not u or u["password"] != pwd:
                    out = reply(1, "用户名或密码错误", "")
                else:
                    token = secrets.token_hex(16)
                    SESSIONS[token] = user
                    set_cookie = "session=%s; Path=/; HttpOnly" % token
                    out = reply(0, "登录成功", user, IsFirst=False)
            elif tail2 in ("api/login", "api/minersos"):
                out = diskless(action, p, cookies)
            elif tail2 == "home/getuser" or (len(parts) >= 2 and parts[-2] == "ctrlapi"):
                user = find(STATE["users"], "username", SESSIONS.get(cookies.get("session")))
                out = NOT_LOGGED_IN if not user else ctrl("getuser" if tail2 == "home/getuser" else action, p, user)
            else:
                out = None
            text = json.dumps(out, ensure_ascii=False).encode("utf-8")
        self.send_response(200 if out is not None else 404)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(text)))
        if set_cookie:
            self.send_header("Set-Cookie", set_cookie)
        self.end_headers()
        self.wfile.write(text)


def main():
    port = int(sys.argv[1])
    seed = sys.argv[2] if len(sys.argv) > 2 else os.path.join(os.path.dirname(os.path.abspath(__file__)), "farm.json")
    with open(seed, encoding="utf-8") as f:
        STATE.update(json.load(f))
    STATE.setdefault("bin", [])
    for r in STATE["rigs"]:
        r.setdefault("commands", [])
    print("console stand-in on http://127.0.0.1:%d/ (seed %s)" % (port, seed), flush=True)
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()


if __name__ == "__main__":
    main()
