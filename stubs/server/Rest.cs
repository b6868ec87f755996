// REST paths of the backend stand-in: the ones the client's RestAPI calls, plus the /stub/ paths
// tests use (create an account, read back received requests and sent codes, set the clock offset).
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

public static class Rest
{
    const string P = "/api/rest/v3/en/";
    static readonly string[] NetTests = { "signal", "media" };
    static readonly Regex PhoneRx = new(@"^\+?\d{6,15}$"), MailRx = new(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

    static readonly JsonSerializerOptions Relaxed = new() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static IResult J(JsonNode? n, int status = 200) =>
        Results.Text(n?.ToJsonString(Relaxed) ?? "null", "application/json", Encoding.UTF8, status);

    public static IResult E(int status, int code, string msg) =>
        J(new JsonObject { ["errorCode"] = code, ["userMessage"] = msg, ["developerMessage"] = msg }, status);

    public static readonly IResult BadKey = E(403, 4003, "invalid security key");

    static readonly IResult Ok = Results.Text("", "application/json", Encoding.UTF8, 200);

    static string Q(HttpContext c, string k) => c.Request.Query[k].ToString();

    static JsonNode? B(HttpContext c)
    {
        try
        {
            return JsonNode.Parse(Encoding.UTF8.GetString((byte[])c.Items["raw"]!).TrimStart('\uFEFF'));
        }
        catch (Exception)
        {
            return null;
        }
    }

    static string S(JsonNode? n, string k)
    {
        var v = (n as JsonObject)?[k];
        return v == null ? "" : v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : v.ToJsonString();
    }

    static JsonArray Arr(IEnumerable<JsonNode?> items) => new(items.ToArray());

    static string Expect(string test) => test + " reachable";

    public static void Map(WebApplication app, Store s)
    {
        IResult L(Func<IResult> f)
        {
            lock (s.Lock)
            {
                return f();
            }
        }
        IResult K(HttpContext c, Func<Session, IResult> f) => L(() => s.SessionOf(Q(c, "securityKey")) is { } ses ? f(ses) : BadKey);

        // Sign in and out. The soft-endpoint licence activation and the touch login that depends
        // on it are always refused: the licence check stays in force.
        IResult Licence(HttpContext c) => E(400, 700001, "soft endpoint licence invalid");
        app.MapPost("/api/rest/v3/bruce/soft/activation", Licence);
        app.MapPut("/api/rest/v3/bruce/soft/login", Licence);

        IResult Login(HttpContext c) => L(() =>
        {
            if (B(c) is not JsonObject b)
            {
                return E(400, 0, "body is not a JSON object");
            }
            if (b.ContainsKey("sn"))
            {
                var sn = S(b, "sn");
                if (sn == "")
                {
                    return E(400, 0, "sn missing");
                }
                var d = s.Devices.FirstOrDefault(x => x.Sn == sn && x.Number != "");
                if (d == null)
                {
                    d = new Device { Id = s.NextId(), Sn = sn, Type = 7, Name = S(b, "model"), Number = s.NextId().ToString() };
                    s.Devices.Add(d);
                    s.ContactsVersion++;
                }
                // A stand-in grants no service period: it ends the day of the first sign-in.
                return J(new JsonObject
                {
                    ["securityKey"] = s.NewSession(long.Parse(d.Number), d.Id), ["sn"] = sn, ["number"] = d.Number, ["id"] = d.Id,
                    ["name"] = d.Name, ["expTime"] = d.Since.ToString("yyyy-MM-dd"), ["effectiveDays"] = 0, ["probation"] = false,
                });
            }
            var a = s.FindAccount(S(b, "account"));
            if (a == null)
            {
                return E(403, 2001, "invalid account or password");
            }
            if (a.Password != S(b, "password"))
            {
                return E(400, 3080, "invalid password");
            }
            var name = S(b, "deviceDisplayName");
            var dev = s.DeviceFor(a.Id, S(b, "deviceSn"), (int?)b["deviceType"] ?? 5, name != "" ? name : a.Name);
            return J(s.LoginReply(a, dev, s.NewSession(a.Id, dev.Id)));
        });
        app.MapPut(P + "login", Login);
        app.MapPut("/api/rest/v3/bruce/loginv2", Login);
        app.MapPut(P + "anonymous/login", (HttpContext c) => L(() =>
        {
            var b = B(c);
            var a = s.NewAccount("", "", S(b, "deviceDisplayName"), "", "", true);
            var d = s.DeviceFor(a.Id, S(b, "deviceSn"), (int?)(b as JsonObject)?["deviceType"] ?? 5, a.Name);
            return J(s.LoginReply(a, d, s.NewSession(a.Id, d.Id)));
        }));
        IResult Logout(HttpContext c, long uid) => K(c, ses =>
        {
            if (ses.UserId != uid)
            {
                return BadKey;
            }
            s.Sessions.Remove(ses.Key);
            return Ok;
        });
        app.MapPut(P + "{uid:long}/logout", Logout);
        app.MapPut(P + "sdk/{uid:long}/logout", Logout);

        // SDK users and conferences, keyed by the integrator's extId.
        app.MapGet(P + "sdk/user", (HttpContext c) => L(() =>
        {
            var ext = Q(c, "extId");
            var who = Q(c, "externalUserId") is { Length: > 0 } x ? x : Q(c, "displayName");
            if (ext == "" || who == "")
            {
                return E(400, 0, "extId and displayName or externalUserId required");
            }
            var login = ext + "_" + who;
            var a = s.FindAccount(login) ?? s.NewAccount(login, Store.Token(6), Q(c, "displayName"), "", "");
            if (a.Ident == 0)
            {
                a.Ident = s.NextId();
            }
            return J(new JsonObject { ["userIdentifierId"] = a.Ident, ["userProfileId"] = a.Id, ["userName"] = a.Login, ["password"] = a.Password });
        }));
        app.MapPost(P + "sdk/conference", (HttpContext c) => L(() =>
        {
            var b = B(c);
            if (Q(c, "extId") == "" || b is not JsonObject)
            {
                return E(400, 0, "extId and a conference request required");
            }
            var r = s.NewRoom(0, S(b, "meetingName"), S(b, "requirePassword") == "true" ? Store.Digits(6) : "");
            r.J["expireTime"] = (int)(((long?)b["startTime"] ?? 0) / 1000 + ((long?)b["duration"] ?? 0) / 1000);
            return J(new JsonObject { ["meetingNumber"] = r.Number, ["password"] = r.J["password"]!.DeepClone(), ["shareUrl"] = "http://" + c.Request.Host + "/share/" + r.Share });
        }));

        // Fetches queued after a login.
        app.MapGet(P + "getServerConfig", (HttpContext c) => K(c, ses =>
        {
            var h = c.Request.Host.Value;
            return J(new JsonObject
            {
                ["accessServer"] = "ws://" + h, ["logServer"] = "http://" + h, ["stunserver"] = "",
                ["connectionTest"] = Arr(NetTests.Select(t => (JsonNode)new JsonObject
                {
                    ["addr"] = "http://" + h + "/nettest/" + t, ["timeout"] = 5, ["test"] = new JsonObject { ["result"] = Expect(t) },
                })),
            });
        }));
        app.MapGet("/nettest/{name}", (string name) => NetTests.Contains(name) ? Results.Text(Expect(name)) : Results.NotFound());
        app.MapPut(P + "networktopology", (HttpContext c) => K(c, ses => B(c)?["test"] is JsonArray ? Ok : E(400, 0, "no test results")));
        Device? OwnDevice(Session ses, long id) => s.Devices.FirstOrDefault(d => d.Id == id && (d.Id == ses.DeviceId || (d.Owner != 0 && d.Owner == ses.UserId)));
        app.MapGet(P + "device/{id:long}/configs", (HttpContext c, long id) => K(c, ses => OwnDevice(ses, id) is { } d ? J(d.Config.DeepClone()) : BadKey));
        app.MapPut(P + "device/{id:long}/configs", (HttpContext c, long id) => K(c, ses =>
        {
            if (OwnDevice(ses, id) is not { } d)
            {
                return BadKey;
            }
            if (B(c) is not JsonObject b)
            {
                return E(400, 0, "config is not a JSON object");
            }
            foreach (var kv in b)
            {
                d.Config[kv.Key] = kv.Value?.DeepClone();
            }
            return J(d.Config.DeepClone());
        }));
        app.MapGet(P + "device/{id:long}/galvelio_number", (HttpContext c, long id) => K(c, ses =>
            s.Devices.FirstOrDefault(d => d.Id == id && d.Number != "") is { } d ? Results.Text(d.Number) : E(404, 0, "no such room device")));
        app.MapGet(P + "user/{uid:long}/nemos", (HttpContext c, long uid) => K(c, ses =>
            ses.UserId != uid ? BadKey : J(Arr(s.Devices.Where(d => d.Owner == uid).Select(s.DeviceJson)))));
        app.MapGet(P + "user/{uid:long}/cloudMeetingRooms", (HttpContext c, long uid) => K(c, ses =>
            ses.UserId != uid ? BadKey : J(Arr(s.Rooms.Where(r => r.Owner == uid).Select(r => r.J.DeepClone())))));
        app.MapPut(P + "userDevice", (HttpContext c) => K(c, ses =>
        {
            var d = s.Devices.FirstOrDefault(x => x.Id == ses.DeviceId);
            if (d == null)
            {
                return E(404, 0, "no device for this session");
            }
            d.Name = S(B(c), "displayName");
            return J(s.DeviceJson(d));
        }));
        app.MapGet(P + "circleofnemo/{id:long}", (HttpContext c, long id) => K(c, ses =>
            s.Devices.FirstOrDefault(d => d.Id == id) is { } d
                ? J(new JsonObject { ["nemo"] = s.DeviceJson(d), ["users"] = Arr(s.Accounts.Where(a => a.Id == d.Owner).Select(s.Profile)) })
                : E(404, 0, "no such device")));
        app.MapGet(P + "device/screensaver", (HttpContext c) => L(() =>
            s.Devices.Any(d => d.Sn == Q(c, "sn")) ? J(new JsonObject { ["images"] = new JsonArray() }) : E(404, 0, "unknown device")));

        // Whom to call.
        IResult Info(HttpContext c, string number) => K(c, ses => s.CallInfo(number) is { } i ? J(i) : E(404, 0, "unknown number"));
        app.MapGet(P + "callUrlInfoV2", (HttpContext c) => Info(c, Q(c, "number")));
        app.MapGet(P + "sdk/callUrlInfo", (HttpContext c) => Info(c, Q(c, "number")));
        app.MapGet(P + "incomingcallUrlInfo", (HttpContext c) => Info(c, Q(c, "callUrl")));
        app.MapGet(P + "meetingrooms/{share}/callUrlInfo", (HttpContext c, string share) =>
            Info(c, s.Rooms.FirstOrDefault(r => r.Share == share)?.Number ?? share));
        app.MapGet(P + "user/{uid}/meetingroom/callurl", (HttpContext c, string uid) =>
            Info(c, s.Rooms.FirstOrDefault(r => r.Owner.ToString() == uid)?.Number ?? "-"));
        app.MapPut(P + "cloudmeeting/validation", (HttpContext c) => K(c, ses =>
        {
            var b = B(c);
            var r = s.Rooms.FirstOrDefault(x => x.Number == S(b, "number"));
            if (r == null)
            {
                return E(404, 0, "unknown meeting");
            }
            var pwd = (string?)r.J["password"] ?? "";
            return pwd == "" || pwd == S(b, "passwd") ? Ok : E(401, 0, "wrong meeting password");
        }));

        // Meeting control.
        app.MapPut("/api/rest/v3/en/cloudMeetingRooms/{id}", (HttpContext c, string id) => K(c, ses =>
        {
            var r = s.Rooms.FirstOrDefault(x => x.Id == id);
            if (r == null || r.Owner != ses.UserId)
            {
                return r == null ? E(404, 0, "unknown meeting room") : BadKey;
            }
            if (B(c) is not JsonObject b)
            {
                return E(400, 0, "room is not a JSON object");
            }
            foreach (var kv in b.Where(kv => kv.Key != "id" && kv.Key != "meetingNumber"))
            {
                r.J[kv.Key] = kv.Value?.DeepClone();
            }
            return J(r.J.DeepClone());
        }));
        IResult Hand(HttpContext c, bool up, bool mute) => K(c, ses =>
        {
            var m = Q(c, "meetingId");
            var di = Q(c, "di");
            if (!s.Rooms.Any(r => r.Number == m))
            {
                return E(404, 0, "unknown meeting");
            }
            if (!di.StartsWith(ses.UserId + "@"))
            {
                return BadKey;
            }
            var hands = s.Hands.TryGetValue(m, out var h) ? h : s.Hands[m] = new();
            var muted = s.Muted.TryGetValue(m, out var u) ? u : s.Muted[m] = new();
            if (up)
            {
                hands.Add(di);
            }
            else
            {
                hands.Remove(di);
            }
            if (mute)
            {
                muted.Add(di);
            }
            return J(new JsonObject { ["meetingId"] = m, ["handsUp"] = Arr(hands.Select(x => (JsonNode)x)), ["muted"] = Arr(muted.Select(x => (JsonNode)x)) });
        });
        app.MapPost("/api/rest/v2/page/handup", (HttpContext c) => Hand(c, true, false));
        app.MapPost("/api/rest/v2/page/handdown", (HttpContext c) => Hand(c, false, false));
        app.MapPost("/api/rest/v2/page/mute", (HttpContext c) => Hand(c, false, true));
        app.MapGet(P + "recording/authorization", (HttpContext c) => K(c, ses =>
        {
            var r = s.Rooms.FirstOrDefault(x => x.Number == Q(c, "confNumber"));
            if (r == null)
            {
                return E(400, 3903, "not an enterprise meeting");
            }
            if (r.Owner != ses.UserId)
            {
                return J(new JsonObject { ["authorize"] = false, ["recordingUrl"] = null });
            }
            var url = "http://" + c.Request.Host + "/recordings/" + r.Number + "/" + s.NextId();
            s.Recordings[url] = ses.UserId;
            return J(new JsonObject { ["authorize"] = true, ["recordingUrl"] = url });
        }));
        app.MapGet(P + "charge/storage", (HttpContext c) => K(c, ses =>
        {
            if (!s.Recordings.TryGetValue(Q(c, "recordingUrl"), out var owner) || owner != ses.UserId)
            {
                return E(404, 0, "unknown recording");
            }
            const long total = 1L << 30;
            long used = s.Uploads.Where(u => s.SessionOf(u.Key)?.UserId == owner).Sum(u => (long)u.Data.Length);
            return J(new JsonObject { ["available"] = used < total, ["total"] = total, ["used"] = used });
        }));

        // Accounts. Verification codes are "sent" by recording them (GET /stub/sms).
        app.MapPost(P + "verificationCode", (HttpContext c) => L(() =>
        {
            var phone = S(B(c), "phone");
            var action = Q(c, "action");
            var known = s.FindAccount(phone) != null;
            if (phone == "")
            {
                return E(403, 2033, "phone number missing");
            }
            if (!PhoneRx.IsMatch(phone))
            {
                return E(403, 2030, "invalid phone number");
            }
            if (action == "register" && known)
            {
                return E(403, 2032, "already registered");
            }
            if (action == "resetpwd" && !known)
            {
                return E(403, 2036, "not registered");
            }
            if (action != "register" && action != "resetpwd")
            {
                return E(400, 0, "unknown action");
            }
            var code = s.Codes[action + ":" + phone] = Store.Digits(6);
            s.Sms.Add(new JsonObject { ["phone"] = phone, ["action"] = action, ["code"] = code });
            return J(new JsonObject { ["phone"] = phone, ["action"] = action });
        }));
        bool CodeOk(string action, string phone, string code) => code != "" && s.Codes.GetValueOrDefault(action + ":" + phone) == code;
        app.MapGet(P + "verificationCode", (HttpContext c) => L(() =>
            CodeOk(Q(c, "action"), Q(c, "phone"), Q(c, "verificationCode")) ? J(new JsonObject { ["phone"] = Q(c, "phone"), ["valid"] = true }) : E(403, 2034, "wrong verification code")));
        app.MapPost(P + "register", (HttpContext c) => L(() =>
        {
            var b = B(c);
            var phone = S(b?["user"], "cellPhone");
            var mail = S(b, "email");
            if (!CodeOk("register", phone, S(b, "verificationCode")))
            {
                return E(403, 2034, "wrong verification code");
            }
            if (s.FindAccount(phone) != null)
            {
                return E(403, 2032, "already registered");
            }
            if (mail != "" && s.FindAccount(mail) != null)
            {
                return E(400, 600001, "email already bound");
            }
            if (S(b, "password") == "")
            {
                return E(400, 0, "password missing");
            }
            s.Codes.Remove("register:" + phone);
            var login = S(b, "loginIdentifier");
            return J(s.Profile(s.NewAccount(login != "" ? login : phone, S(b, "password"), S(b?["user"], "displayName"), phone, mail)));
        }));
        app.MapGet(P + "account/info/validate", (HttpContext c) => L(() =>
        {
            var v = Q(c, "validate");
            var ok = (v.Contains('@') ? MailRx.IsMatch(v) : PhoneRx.IsMatch(v)) && s.FindAccount(v) == null;
            return Results.Text(ok ? "true" : "false");
        }));
        app.MapPut(P + "password", (HttpContext c) => L(() =>
        {
            var b = B(c);
            var a = s.FindAccount(S(b, "account"));
            var code = S(b, "verificationCode");
            if (a == null)
            {
                return E(403, 2036, "not registered");
            }
            if (code != "" ? !CodeOk("resetpwd", a.Phone, code) : a.Password != S(b, "password"))
            {
                return code != "" ? E(403, 2034, "wrong verification code") : E(403, 4104, "wrong password");
            }
            if (S(b, "newPassword") == "")
            {
                return E(400, 0, "new password missing");
            }
            s.Codes.Remove("resetpwd:" + a.Phone);
            a.Password = S(b, "newPassword");
            return Ok;
        }));
        Account? Me(Session ses) => s.Accounts.FirstOrDefault(a => a.Id == ses.UserId);
        app.MapPut(P + "email/bind", (HttpContext c) => K(c, ses =>
        {
            var mail = S(B(c), "mail");
            if (Me(ses) is not { } a)
            {
                return BadKey;
            }
            if (!MailRx.IsMatch(mail))
            {
                return E(400, 0, "invalid mail address");
            }
            if (s.Accounts.Any(x => x != a && x.Email == mail))
            {
                return E(400, 600001, "email already bound");
            }
            a.Email = mail;
            return J(s.Profile(a));
        }));
        app.MapPut(P + "user/{uid:long}/callhistory", (HttpContext c, long uid) => K(c, ses =>
        {
            if (ses.UserId != uid || Me(ses) is not { } a || B(c) is not JsonObject b)
            {
                return ses.UserId != uid || Me(ses) == null ? BadKey : E(400, 0, "call history is not a JSON object");
            }
            b["time"] = s.Now();
            a.History.Add(b);
            return J(a.History.DeepClone());
        }));

        // Directory, versions and settings.
        app.MapPost(P + "buffet/contacts3", (HttpContext c) => K(c, ses =>
        {
            var held = (B(c) as JsonArray)?.FirstOrDefault() as JsonObject;
            var full = (int?)held?["vs"] != s.ContactsVersion;
            var members = s.Accounts.Where(a => !a.Anonymous && a.Ident == 0).ToList();
            var rooms = s.Devices.Where(d => d.Number != "");
            var add = new JsonObject { ["users"] = new JsonArray(), ["nemos"] = new JsonArray(), ["groups"] = new JsonArray(), ["h323s"] = new JsonArray() };
            if (full)
            {
                add["users"] = Arr(members.Select(a => (JsonNode)new JsonObject
                {
                    ["id"] = a.Id.ToString(), ["systemId"] = a.Id.ToString(), ["phone"] = a.Phone, ["name"] = a.Name, ["nameCode"] = a.Name.ToLowerInvariant(),
                }));
                add["nemos"] = Arr(rooms.Select(d => (JsonNode)new JsonObject
                {
                    ["id"] = d.Id.ToString(), ["systemId"] = d.Id.ToString(), ["number"] = d.Number, ["name"] = d.Name, ["type"] = d.Type, ["callUri"] = d.Number + "@BRUCE",
                }));
            }
            var admin = members.FirstOrDefault();
            return J(new JsonObject
            {
                ["enterprises"] = new JsonArray(new JsonObject
                {
                    ["id"] = "1", ["vs"] = s.ContactsVersion, ["syncType"] = full ? 5 : 4,
                    ["admin"] = admin == null ? null : new JsonObject { ["phone"] = admin.Phone, ["name"] = admin.Name },
                    ["add"] = add, ["remove"] = new JsonObject { ["nemos"] = new JsonArray(), ["users"] = new JsonArray(), ["groups"] = new JsonArray() },
                }),
            });
        }));
        app.MapGet(P + "clientcustomization", (HttpContext c) =>
        {
            var key = Q(c, "customizedkey");
            return J(new JsonObject
            {
                ["officialSite"] = "http://" + c.Request.Host + "/" + key, ["enableShareCenter"] = true, ["enableLive"] = key != "",
                ["customerServiceGalvelio"] = "", ["customerServicePhone"] = "",
            });
        });
        app.MapGet("/api/rest/version", (HttpContext c) =>
        {
            var platform = Q(c, "platform");
            var type = Q(c, "type");
            if (platform == "" || (type != "release" && type != "adhoc"))
            {
                return E(400, 0, "platform and type (release or adhoc) required");
            }
            var v = typeof(Store).Assembly.GetName().Version!;
            return J(new JsonObject
            {
                ["platform"] = platform, ["appUrl"] = "http://" + c.Request.Host + "/download/" + platform + "/" + type,
                ["latestVersion"] = v.Major, ["versionName"] = v.ToString(3), ["versionCode"] = v.Major * 10000 + v.Minor * 100 + v.Build,
                ["minSupportVersion"] = 0, ["releaseNote"] = type + " build for " + platform, ["releaseTime"] = s.Now(),
            });
        });
        app.MapGet("/api/rest/crtt2", () => J(new JsonObject { ["time"] = s.Now() }));

        // Reports: event reports and CDRs are kept in the received list.
        app.MapPost(P + "eventReport", (HttpContext c) => L(() =>
            J(new JsonObject { ["received"] = s.Received.Count(r => (string?)r!["path"] == c.Request.Path.Value) + 1 })));

        // Stand-in-only paths for tests.
        app.MapPost("/stub/accounts", (HttpContext c) => L(() =>
        {
            var b = B(c);
            var login = S(b, "account");
            if (login == "" || S(b, "password") == "")
            {
                return E(400, 0, "account and password required");
            }
            if (s.FindAccount(login) != null)
            {
                return E(409, 0, "account exists");
            }
            var name = S(b, "displayName");
            return J(s.Profile(s.NewAccount(login, S(b, "password"), name != "" ? name : login, S(b, "cellPhone"), S(b, "email"))));
        }));
        app.MapGet("/stub/received", (HttpContext c) => L(() =>
            J(Arr(s.Received.Where(r => ((string)r!["path"]!).StartsWith(Q(c, "path"), StringComparison.Ordinal)).Select(r => r!.DeepClone())))));
        app.MapGet("/stub/sms", () => L(() => J(s.Sms.DeepClone())));
        app.MapPost("/stub/clock", (HttpContext c) => L(() =>
        {
            s.ClockOffsetMs = long.TryParse(Q(c, "offsetMs"), out var off) ? off : 0;
            return J(new JsonObject { ["time"] = s.Now(), ["offsetMs"] = s.ClockOffsetMs });
        }));
    }
}
