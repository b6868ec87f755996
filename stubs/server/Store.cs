// In-memory state of the backend stand-in. Every handler works under Lock.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

public class Account
{
    public long Id, Ident;
    public string Login = "", Password = "", Name = "", Phone = "", Email = "";
    public bool Anonymous;
    public JsonArray History = new();
}

public class Device
{
    public long Id, Owner;
    public int Type;
    public string Sn = "", Name = "", Number = "";
    public DateTime Since = DateTime.UtcNow;
    public JsonObject Config = new();
}

public class Room
{
    public long Owner;
    public string Share = "";
    public JsonObject Data = new();
    public string Id => (string)Data["id"]!;
    public string Number => (string)Data["meetingNumber"]!;
}

public class Session
{
    public string Key = "";
    public long UserId, DeviceId;
}

public class UploadItem
{
    public string Key = "", Comments = "";
    public byte[] Data = [];
}

public class Store
{
    public readonly object Lock = new();
    public readonly List<Account> Accounts = new();
    public readonly List<Device> Devices = new();
    public readonly List<Room> Rooms = new();
    public readonly Dictionary<string, Session> Sessions = new();
    public readonly Dictionary<string, string> Codes = new();
    public readonly JsonArray Sms = new();
    public readonly JsonArray Received = new();
    public readonly Dictionary<string, long> Recordings = new();
    public readonly Dictionary<string, SortedSet<string>> Hands = new(), Muted = new();
    public readonly List<UploadItem> Uploads = new();
    public long ClockOffsetMs;
    public int ContactsVersion = 1;
    private long mNextId = 10000;

    public long NextId() => ++mNextId;

    public static string Token(int bytes) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();

    /// <summary>Runs one send on a WebSocket at a time: the gate is that socket's own.</summary>
    public static async Task Gated(SemaphoreSlim gate, Func<Task> send)
    {
        await gate.WaitAsync();
        try
        {
            await send();
        }
        finally
        {
            gate.Release();
        }
    }

    public static string Digits(int n) => string.Concat(Enumerable.Range(0, n).Select(_ => RandomNumberGenerator.GetInt32(10)));

    public long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + ClockOffsetMs;

    public bool IsKnownKey(string securityKey)
    {
        lock (Lock)
        {
            return securityKey != null && Sessions.ContainsKey(securityKey);
        }
    }

    public Session? SessionOf(string key) => Sessions.GetValueOrDefault(key);

    public string NewSession(long userId, long deviceId)
    {
        var s = new Session { Key = Token(16), UserId = userId, DeviceId = deviceId };
        Sessions[s.Key] = s;
        return s.Key;
    }

    public Account NewAccount(string login, string password, string name, string phone, string email, bool anonymous = false)
    {
        var a = new Account { Id = NextId(), Login = login, Password = password, Name = name, Phone = phone, Email = email, Anonymous = anonymous };
        Accounts.Add(a);
        if (!anonymous)
        {
            NewRoom(a.Id, name + "'s meeting room", "");
            ContactsVersion++;
        }
        return a;
    }

    public Room NewRoom(long owner, string name, string password)
    {
        var id = NextId();
        var r = new Room { Owner = owner, Share = Token(6) };
        r.Data = new JsonObject
        {
            ["id"] = id.ToString(), ["meetingNumber"] = NextId().ToString(), ["displayName"] = name,
            ["password"] = password, ["meetingControlPassword"] = "", ["adminDisplayName"] = Accounts.FirstOrDefault(a => a.Id == owner)?.Name,
            ["autoMute"] = 0, ["smartMutePerson"] = 0, ["expireTime"] = 0, ["chiefModel"] = false,
            ["configs"] = new JsonObject { ["supportHold"] = 0, ["smartMutePerson"] = null },
        };
        Rooms.Add(r);
        return r;
    }

    public Account? FindAccount(string who) =>
        who == "" ? null : Accounts.FirstOrDefault(a => !a.Anonymous && (a.Login == who || a.Phone == who || a.Email == who));

    public Device DeviceFor(long owner, string sn, int type, string name)
    {
        var d = Devices.FirstOrDefault(x => x.Owner == owner && x.Sn == sn && x.Number == "");
        if (d == null)
        {
            d = new Device { Id = NextId(), Owner = owner, Sn = sn, Type = type, Name = name };
            Devices.Add(d);
        }
        return d;
    }

    public JsonObject Profile(Account a) => new()
    {
        ["id"] = a.Id, ["displayName"] = a.Name, ["cellPhone"] = a.Phone, ["email"] = a.Email,
        ["validate"] = false, ["debug"] = false, ["privacy"] = false,
    };

    public JsonObject DeviceJson(Device d) => new()
    {
        ["id"] = d.Id, ["type"] = d.Type, ["galvelioNumber"] = d.Number, ["userProfileID"] = d.Owner,
        ["displayName"] = d.Name, ["deviceSN"] = d.Sn,
        ["presence"] = Sessions.Values.Any(s => s.DeviceId == d.Id) ? "online" : "offline",
    };

    public JsonObject LoginReply(Account a, Device d, string key) => new()
    {
        ["id"] = a.Id, ["securityKey"] = key, ["userProfile"] = Profile(a), ["userDevice"] = DeviceJson(d), ["userInEnterprise"] = false,
    };

    /// <summary>What a number or call URL ("N@TYPE") reaches: a meeting room, a room device or a user.</summary>
    public JsonObject? CallInfo(string number)
    {
        var n = number.Split('@')[0];
        var r = Rooms.FirstOrDefault(x => x.Number == n);
        if (r != null)
        {
            return Info(n + "@CONFNO", (string?)r.Data["displayName"], "CONFERENCE", n, 0, !string.IsNullOrEmpty((string?)r.Data["password"]));
        }
        var d = Devices.FirstOrDefault(x => x.Number != "" && x.Number == n);
        if (d != null)
        {
            return Info(n + "@BRUCE", d.Name, "BRUCE", n, d.Id, false);
        }
        var a = Accounts.FirstOrDefault(x => x.Id.ToString() == n || (x.Phone != "" && x.Phone == n));
        if (a != null)
        {
            return Info(a.Id + "@DESK", a.Name, "APP", a.Id.ToString(), Devices.FirstOrDefault(x => x.Owner == a.Id)?.Id ?? 0, false);
        }
        return null;
    }

    private static JsonObject Info(string callUrl, string? name, string type, string number, long deviceId, bool pwd) => new()
    {
        ["callUrl"] = callUrl, ["displayName"] = name, ["numberType"] = type, ["enablePwd"] = pwd,
        ["deviceId"] = deviceId, ["dialNumber"] = number, ["callNumber"] = number, ["number"] = number,
    };

    public void Record(HttpContext c)
    {
        var raw = (byte[])c.Items["raw"]!;
        var q = new JsonObject();
        foreach (var kv in c.Request.Query)
        {
            q[kv.Key] = kv.Value.ToString();
        }
        var upload = c.Request.Path.Value!.EndsWith("debugLogUpload");
        lock (Lock)
        {
            Received.Add(new JsonObject
            {
                ["method"] = c.Request.Method, ["path"] = c.Request.Path.Value, ["query"] = q,
                ["body"] = upload ? "(" + raw.Length + " bytes)" : Encoding.UTF8.GetString(raw),
            });
        }
    }
}
