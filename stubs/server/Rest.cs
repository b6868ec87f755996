// REST paths of the backend stand-in: the ones the client's RestAPI calls, plus the /stub/ paths
// tests use (create an account, read back received requests and sent codes, set the clock offset).
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

/// <summary>
/// Maps the REST paths onto the app; most handlers run under the shared Store lock, either through
/// Locked or through WithSession, which first turns the securityKey query into a session and
/// answers 403 with error 4003 when none matches. Bodies come from the raw bytes the middleware
/// stored under Items["raw"], decoded as UTF-8 with a leading BOM trimmed, and a body that fails to
/// parse becomes null. Field gives "" for a missing key or object and JSON text for non-strings, so
/// requirePassword true compares as "true". Replies are JSON written with relaxed escaping.
/// </summary>
public static class Rest
{
    const string Api = "/api/rest/v3/en/";
    static readonly string[] NetTests = { "signal", "media" };
    static readonly Regex PhoneRx = new(@"^\+?\d{6,15}$"), MailRx = new(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

    static readonly JsonSerializerOptions Relaxed = new() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static IResult Json(JsonNode? n, int status = 200) =>
        Results.Text(n?.ToJsonString(Relaxed) ?? "null", "application/json", Encoding.UTF8, status);

    public static IResult Error(int status, int code, string msg) =>
        Json(new JsonObject { ["errorCode"] = code, ["userMessage"] = msg, ["developerMessage"] = msg }, status);

    public static readonly IResult BadKey = Error(403, 4003, "invalid security key");

    static readonly IResult Ok = Results.Text("", "application/json", Encoding.UTF8, 200);

    static string Query(HttpContext c, string k) => c.Request.Query[k].ToString();

    static JsonNode? Body(HttpContext c)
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

    static string Field(JsonNode? n, string k)
    {
        var v = (n as JsonObject)?[k];
        return v == null ? "" : v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : v.ToJsonString();
    }

    static JsonArray Arr(IEnumerable<JsonNode?> items) => new(items.ToArray());

    static string Expect(string test) => test + " reachable";

    public static void Map(WebApplication app, Store s)
    {
        IResult Locked(Func<IResult> f)
        {
            lock (s.Lock)
            {
                return f();
            }
        }
        IResult WithSession(HttpContext c, Func<Session, IResult> f) => Locked(() => s.SessionOf(Query(c, "securityKey")) is { } ses ? f(ses) : BadKey);

        // Sign in and out. The soft-endpoint licence activation and the touch login that depends
        // on it are always refused: the licence check stays in force.
        IResult Licence(HttpContext c) => Error(400, 700001, "soft endpoint licence invalid");
        app.MapPost("/api/rest/v3/bruce/soft/activation", Licence);
        app.MapPut("/api/rest/v3/bruce/soft/login", Licence);

        IResult Login(HttpContext c) => Locked(() =>
        {
            if (Body(c) is not JsonObject b)
            {
                return Error(400, 0, "body is not a JSON object");
            }
            if (b.ContainsKey("sn"))
            {
                var sn = Field(b, "sn");
                if (sn == "")
                {
                    return Error(400, 0, "sn missing");
                }
                var d = s.Devices.FirstOrDefault(x => x.Sn == sn && x.Number != "");
                if (d == null)
                {
                    d = new Device { Id = s.NextId(), Sn = sn, Type = 7, Name = Field(b, "model"), Number = s.NextId().ToString() };
                    s.Devices.Add(d);
                    s.ContactsVersion++;
                }
                // A stand-in grants no service period: it ends the day of the first sign-in.
                return Json(new JsonObject
                {
                    ["securityKey"] = s.NewSession(long.Parse(d.Number), d.Id), ["sn"] = sn, ["number"] = d.Number, ["id"] = d.Id,
                    ["name"] = d.Name, ["expTime"] = d.Since.ToString("yyyy-MM-dd"), ["effectiveDays"] = 0, ["probation"] = false,
                });
            }
            var a = s.FindAccount(Field(b, "account"));
            if (a == null)
            {
                return Error(403, 2001, "invalid account or password");
            }
            if (a.Password != Field(b, "password"))
            {
                return Error(400, 3080, "invalid password");
            }
            var name = Field(b, "deviceDisplayName");
            var dev = s.DeviceFor(a.Id, Field(b, "deviceSn"), (int?)b["deviceType"] ?? 5, name != "" ? name : a.Name);
            return Json(s.LoginReply(a, dev, s.NewSession(a.Id, dev.Id)));
        });
        app.MapPut(Api + "login", Login);
        app.MapPut("/api/rest/v3/bruce/loginv2", Login);
        app.MapPut(Api + "anonymous/login", (HttpContext c) => Locked(() =>
        {
            var b = Body(c);
            var a = s.NewAccount("", "", Field(b, "deviceDisplayName"), "", "", true);
            var d = s.DeviceFor(a.Id, Field(b, "deviceSn"), (int?)(b as JsonObject)?["deviceType"] ?? 5, a.Name);
            return Json(s.LoginReply(a, d, s.NewSession(a.Id, d.Id)));
        }));
        IResult Logout(HttpContext c, long uid) => WithSession(c, ses =>
        {
            if (ses.UserId != uid)
            {
                return BadKey;
            }
            s.Sessions.Remove(ses.Key);
            return Ok;
        });
        app.MapPut(Api + "{uid:long}/logout", Logout);
        app.MapPut(Api + "sdk/{uid:long}/logout", Logout);

        // SDK users and conferences, keyed by the integrator's extId.
        app.MapGet(Api + "sdk/user", (HttpContext c) => Locked(() =>
        {
            var ext = Query(c, "extId");
            var who = Query(c, "externalUserId") is { Length: > 0 } x ? x : Query(c, "displayName");
            if (ext == "" || who == "")
            {
                return Error(400, 0, "extId and displayName or externalUserId required");
            }
            var login = ext + "_" + who;
            var a = s.FindAccount(login) ?? s.NewAccount(login, Store.Token(6), Query(c, "displayName"), "", "");
            if (a.Ident == 0)
            {
                a.Ident = s.NextId();
            }
            return Json(new JsonObject { ["userIdentifierId"] = a.Ident, ["userProfileId"] = a.Id, ["userName"] = a.Login, ["password"] = a.Password });
        }));
        app.MapPost(Api + "sdk/conference", (HttpContext c) => Locked(() =>
        {
            var b = Body(c);
            if (Query(c, "extId") == "" || b is not JsonObject)
            {
                return Error(400, 0, "extId and a conference request required");
            }
            var r = s.NewRoom(0, Field(b, "meetingName"), Field(b, "requirePassword") == "true" ? Store.Digits(6) : "");
            r.Data["expireTime"] = (int)(((long?)b["startTime"] ?? 0) / 1000 + ((long?)b["duration"] ?? 0) / 1000);
            return Json(new JsonObject { ["meetingNumber"] = r.Number, ["password"] = r.Data["password"]!.DeepClone(), ["shareUrl"] = "http://" + c.Request.Host + "/share/" + r.Share });
        }));

        // Fetches queued after a login.
        app.MapGet(Api + "getServerConfig", (HttpContext c) => WithSession(c, ses =>
        {
            var h = c.Request.Host.Value;
            return Json(new JsonObject
            {
                ["accessServer"] = "ws://" + h, ["logServer"] = "http://" + h, ["stunserver"] = "",
                ["connectionTest"] = Arr(NetTests.Select(t => (JsonNode)new JsonObject
                {
                    ["addr"] = "http://" + h + "/nettest/" + t, ["timeout"] = 5, ["test"] = new JsonObject { ["result"] = Expect(t) },
                })),
            });
        }));
        app.MapGet("/nettest/{name}", (string name) => NetTests.Contains(name) ? Results.Text(Expect(name)) : Results.NotFound());
        app.MapPut(Api + "networktopology", (HttpContext c) => WithSession(c, ses => Body(c)?["test"] is JsonArray ? Ok : Error(400, 0, "no test results")));
        Device? OwnDevice(Session ses, long id) => s.Devices.FirstOrDefault(d => d.Id == id && (d.Id == ses.DeviceId || (d.Owner != 0 && d.Owner == ses.UserId)));
        app.MapGet(Api + "device/{id:long}/configs", (HttpContext c, long id) => WithSession(c, ses => OwnDevice(ses, id) is { } d ? Json(d.Config.DeepClone()) : BadKey));
        app.MapPut(Api + "device/{id:long}/configs", (HttpContext c, long id) => WithSession(c, ses =>
        {
            if (OwnDevice(ses, id) is not { } d)
            {
                return BadKey;
            }
            if (Body(c) is not JsonObject b)
            {
                return Error(400, 0, "config is not a JSON object");
            }
            foreach (var kv in b)
            {
                d.Config[kv.Key] = kv.Value?.DeepClone();
            }
            return Json(d.Config.DeepClone());
        }));
        app.MapGet(Api + "device/{id:long}/galvelio_number", (HttpContext c, long id) => WithSession(c, ses =>
            s.Devices.FirstOrDefault(d => d.Id == id && d.Number != "") is { } d ? Results.Text(d.Number) : Error(404, 0, "no such room device")));
        app.MapGet(Api + "user/{uid:long}/nemos", (HttpContext c, long uid) => WithSession(c, ses =>
            ses.UserId != uid ? BadKey : Json(Arr(s.Devices.Where(d => d.Owner == uid).Select(s.DeviceJson)))));
        app.MapGet(Api + "user/{uid:long}/cloudMeetingRooms", (HttpContext c, long uid) => WithSession(c, ses =>
            ses.UserId != uid ? BadKey : Json(Arr(s.Rooms.Where(r => r.Owner == uid).Select(r => r.Data.DeepClone())))));
        app.MapPut(Api + "userDevice", (HttpContext c) => WithSession(c, ses =>
        {
            var d = s.Devices.FirstOrDefault(x => x.Id == ses.DeviceId);
            if (d == null)
            {
                return Error(404, 0, "no device for this session");
            }
            d.Name = Field(Body(c), "displayName");
            return Json(s.DeviceJson(d));
        }));
        app.MapGet(Api + "circleofnemo/{id:long}", (HttpContext c, long id) => WithSession(c, ses =>
            s.Devices.FirstOrDefault(d => d.Id == id) is { } d
                ? Json(new JsonObject { ["nemo"] = s.DeviceJson(d), ["users"] = Arr(s.Accounts.Where(a => a.Id == d.Owner).Select(s.Profile)) })
                : Error(404, 0, "no such device")));
        app.MapGet(Api + "device/screensaver", (HttpContext c) => Locked(() =>
            s.Devices.Any(d => d.Sn == Query(c, "sn")) ? Json(new JsonObject { ["images"] = new JsonArray() }) : Error(404, 0, "unknown device")));

        // Whom to call.
        IResult Info(HttpContext c, string number) => WithSession(c, ses => s.CallInfo(number) is { } i ? Json(i) : Error(404, 0, "unknown number"));
        app.MapGet(Api + "callUrlInfoV2", (HttpContext c) => Info(c, Query(c, "number")));
        app.MapGet(Api + "sdk/callUrlInfo", (HttpContext c) => Info(c, Query(c, "number")));
        app.MapGet(Api + "incomingcallUrlInfo", (HttpContext c) => Info(c, Query(c, "callUrl")));
        app.MapGet(Api + "meetingrooms/{share}/callUrlInfo", (HttpContext c, string share) =>
            Info(c, s.Rooms.FirstOrDefault(r => r.Share == share)?.Number ?? share));
        app.MapGet(Api + "user/{uid}/meetingroom/callurl", (HttpContext c, string uid) =>
            Info(c, s.Rooms.FirstOrDefault(r => r.Owner.ToString() == uid)?.Number ?? "-"));
        app.MapPut(Api + "cloudmeeting/validation", (HttpContext c) => WithSession(c, ses =>
        {
            var b = Body(c);
            var r = s.Rooms.FirstOrDefault(x => x.Number == Field(b, "number"));
            if (r == null)
            {
                return Error(404, 0, "unknown meeting");
            }
            var pwd = (string?)r.Data["password"] ?? "";
            return pwd == "" || pwd == Field(b, "passwd") ? Ok : Error(401, 0, "wrong meeting password");
        }));

        // Meeting control.
        app.MapPut("/api/rest/v3/en/cloudMeetingRooms/{id}", (HttpContext c, string id) => WithSession(c, ses =>
        {
            var r = s.Rooms.FirstOrDefault(x => x.Id == id);
            if (r == null || r.Owner != ses.UserId)
            {
                return r == null ? Error(404, 0, "unknown meeting room") : BadKey;
            }
            if (Body(c) is not JsonObject b)
            {
                return Error(400, 0, "room is not a JSON object");
            }
            foreach (var kv in b.Where(kv => kv.Key != "id" && kv.Key != "meetingNumber"))
            {
                r.Data[kv.Key] = kv.Value?.DeepClone();
            }
            return Json(r.Data.DeepClone());
        }));
        IResult Hand(HttpContext c, bool up, bool mute) => WithSession(c, ses =>
        {
            var m = Query(c, "meetingId");
            var di = Query(c, "di");
            if (!s.Rooms.Any(r => r.Number == m))
            {
                return Error(404, 0, "unknown meeting");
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
            return Json(new JsonObject { ["meetingId"] = m, ["handsUp"] = Arr(hands.Select(x => (JsonNode)x)), ["muted"] = Arr(muted.Select(x => (JsonNode)x)) });
        });
        app.MapPost("/api/rest/v2/page/handup", (HttpContext c) => Hand(c, true, false));
        app.MapPost("/api/rest/v2/page/handdown", (HttpContext c) => Hand(c, false, false));
        app.MapPost("/api/rest/v2/page/mute", (HttpContext c) => Hand(c, false, true));
        app.MapGet(Api + "recording/authorization", (HttpContext c) => WithSession(c, ses =>
        {
            var r = s.Rooms.FirstOrDefault(x => x.Number == Query(c, "confNumber"));
            if (r == null)
            {
                return Error(400, 3903, "not an enterprise meeting");
            }
            if (r.Owner != ses.UserId)
            {
                return Json(new JsonObject { ["authorize"] = false, ["recordingUrl"] = null });
            }
            var url = "http://" + c.Request.Host + "/recordings/" + r.Number + "/" + s.NextId();
            s.Recordings[url] = ses.UserId;
            return Json(new JsonObject { ["authorize"] = true, ["recordingUrl"] = url });
        }));
        app.MapGet(Api + "charge/storage", (HttpContext c) => WithSession(c, ses =>
        {
            if (!s.Recordings.TryGetValue(Query(c, "recordingUrl"), out var owner) || owner != ses.UserId)
            {
                return Error(404, 0, "unknown recording");
            }
            const long total = 1L << 30;
            long used = s.Uploads.Where(u => s.SessionOf(u.Key)?.UserId == owner).Sum(u => (long)u.Data.Length);
            return Json(new JsonObject { ["available"] = used < total, ["total"] = total, ["used"] = used });
        }));

        // Accounts. Verification codes are "sent" by recording them (GET /stub/sms).
        app.MapPost(Api + "verificationCode", (HttpContext c) => Locked(() =>
        {
            var phone = Field(Body(c), "phone");
            var action = Query(c, "action");
            var known = s.FindAccount(phone) != null;
            if (phone == "")
            {
                return Error(403, 2033, "phone number missing");
            }
            if (!PhoneRx.IsMatch(phone))
            {
                return Error(403, 2030, "invalid phone number");
            }
            if (action == "register" && known)
            {
                return Error(403, 2032, "already registered");
            }
            if (action == "resetpwd" && !known)
            {
                return Error(403, 2036, "not registered");
            }
            if (action != "register" && action != "resetpwd")
            {
                return Error(400, 0, "unknown action");
            }
            var code = s.Codes[action + ":" + phone] = Store.Digits(6);
            s.Sms.Add(new JsonObject { ["phone"] = phone, ["action"] = action, ["code"] = code });
            return Json(new JsonObject { ["phone"] = phone, ["action"] = action });
        }));
        bool CodeOk(string action, string phone, string code) => code != "" && s.Codes.GetValueOrDefault(action + ":" + phone) == code;
        app.MapGet(Api + "verificationCode", (HttpContext c) => Locked(() =>
            CodeOk(Query(c, "action"), Query(c, "phone"), Query(c, "verificationCode")) ? Json(new JsonObject { ["phone"] = Query(c, "phone"), ["valid"] = true }) : Error(403, 2034, "wrong verification code")));
        app.MapPost(Api + "register", (HttpContext c) => Locked(() =>
        {
            var b = Body(c);
            var phone = Field(b?["user"], "cellPhone");
            var mail = Field(b, "email");
            if (!CodeOk("register", phone, Field(b, "verificationCode")))
            {
                return Error(403, 2034, "wrong verification code");
            }
            if (s.FindAccount(phone) != null)
            {
                return Error(403, 2032, "already registered");
            }
            if (mail != "" && s.FindAccount(mail) != null)
            {
                return Error(400, 600001, "email already bound");
            }
            if (Field(b, "password") == "")
            {
                return Error(400, 0, "password missing");
            }
            s.Codes.Remove("register:" + phone);
            var login = Field(b, "loginIdentifier");
            return Json(s.Profile(s.NewAccount(login != "" ? login : phone, Field(b, "password"), Field(b?["user"], "displayName"), phone, mail)));
        }));
        app.MapGet(Api + "account/info/validate", (HttpContext c) => Locked(() =>
        {
            var v = Query(c, "validate");
            var ok = (v.Contains('@') ? MailRx.IsMatch(v) : PhoneRx.IsMatch(v)) && s.FindAccount(v) == null;
            return Results.Text(ok ? "true" : "false");
        }));
        app.MapPut(Api + "password", (HttpContext c) => Locked(() =>
        {
            var b = Body(c);
            var a = s.FindAccount(Field(b, "account"));
            var code = Field(b, "verificationCode");
            if (a == null)
            {
                return Error(403, 2036, "not registered");
            }
            if (code != "" ? !CodeOk("resetpwd", a.Phone, code) : a.Password != Field(b, "password"))
            {
                return code != "" ? Error(403, 2034, "wrong verification code") : Error(403, 4104, "wrong password");
            }
            if (Field(b, "newPassword") == "")
            {
                return Error(400, 0, "new password missing");
            }
            s.Codes.Remove("resetpwd:" + a.Phone);
            a.Password = Field(b, "newPassword");
            return Ok;
        }));
        Account? Me(Session ses) => s.Accounts.FirstOrDefault(a => a.Id == ses.UserId);
        app.MapPut(Api + "email/bind", (HttpContext c) => WithSession(c, ses =>
        {
            var mail = Field(Body(c), "mail");
            if (Me(ses) is not { } a)
            {
                return BadKey;
            }
            if (!MailRx.IsMatch(mail))
            {
                return Error(400, 0, "invalid mail address");
            }
            if (s.Accounts.Any(x => x != a && x.Email == mail))
            {
                return Error(400, 600001, "email already bound");
            }
            a.Email = mail;
            return Json(s.Profile(a));
        }));
        app.MapPut(Api + "user/{uid:long}/callhistory", (HttpContext c, long uid) => WithSession(c, ses =>
        {
            if (ses.UserId != uid || Me(ses) is not { } a || Body(c) is not JsonObject b)
            {
                return ses.UserId != uid || Me(ses) == null ? BadKey : Error(400, 0, "call history is not a JSON object");
            }
            b["time"] = s.Now();
            a.History.Add(b);
            return Json(a.History.DeepClone());
        }));

        // Directory, versions and settings.
        app.MapPost(Api + "buffet/contacts3", (HttpContext c) => WithSession(c, ses =>
        {
            var held = (Body(c) as JsonArray)?.FirstOrDefault() as JsonObject;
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
            return Json(new JsonObject
            {
                ["enterprises"] = new JsonArray(new JsonObject
                {
                    ["id"] = "1", ["vs"] = s.ContactsVersion, ["syncType"] = full ? 5 : 4,
                    ["admin"] = admin == null ? null : new JsonObject { ["phone"] = admin.Phone, ["name"] = admin.Name },
                    ["add"] = add, ["remove"] = new JsonObject { ["nemos"] = new JsonArray(), ["users"] = new JsonArray(), ["groups"] = new JsonArray() },
                }),
            });
        }));
        app.MapGet(Api + "clientcustomization", (HttpContext c) =>
        {
            var key = Query(c, "customizedkey");
            return Json(new JsonObject
            {
                ["officialSite"] = "http://" + c.Request.Host + "/" + key, ["enableShareCenter"] = true, ["enableLive"] = key != "",
                ["customerServiceGalvelio"] = "", ["customerServicePhone"] = "",
            });
        });
        app.MapGet("/api/rest/version", (HttpContext c) =>
        {
            var platform = Query(c, "platform");
            var type = Query(c, "type");
            if (platform == "" || (type != "release" && type != "adhoc"))
            {
                return Error(400, 0, "platform and type (release or adhoc) required");
            }
            var v = typeof(Store).Assembly.GetName().Version!;
            return Json(new JsonObject
            {
                ["platform"] = platform, ["appUrl"] = "http://" + c.Request.Host + "/download/" + platform + "/" + type,
                ["latestVersion"] = v.Major, ["versionName"] = v.ToString(3), ["versionCode"] = v.Major * 10000 + v.Minor * 100 + v.Build,
                ["minSupportVersion"] = 0, ["releaseNote"] = type + " build for " + platform, ["releaseTime"] = s.Now(),
            });
        });
        app.MapGet("/api/rest/crtt2", () => Json(new JsonObject { ["time"] = s.Now() }));

        // Reports: event reports and CDRs are kept in the received list.
        app.MapPost(Api + "eventReport", (HttpContext c) => Locked(() =>
            Json(new JsonObject { ["received"] = s.Received.Count(r => (string?)r!["path"] == c.Request.Path.Value) + 1 })));

        // Stand-in-only paths for tests.
        app.MapPost("/stub/accounts", (HttpContext c) => Locked(() =>
        {
            var b = Body(c);
            var login = Field(b, "account");
            if (login == "" || Field(b, "password") == "")
            {
                return Error(400, 0, "account and password required");
            }
            if (s.FindAccount(login) != null)
            {
                return Error(409, 0, "account exists");
            }
            var name = Field(b, "displayName");
            return Json(s.Profile(s.NewAccount(login, Field(b, "password"), name != "" ? name : login, Field(b, "cellPhone"), Field(b, "email"))));
        }));
        app.MapGet("/stub/received", (HttpContext c) => Locked(() =>
            Json(Arr(s.Received.Where(r => ((string)r!["path"]!).StartsWith(Query(c, "path"), StringComparison.Ordinal)).Select(r => r!.DeepClone())))));
        app.MapGet("/stub/sms", () => Locked(() => Json(s.Sms.DeepClone())));
        app.MapPost("/stub/clock", (HttpContext c) => Locked(() =>
        {
            s.ClockOffsetMs = long.TryParse(Query(c, "offsetMs"), out var off) ? off : 0;
            return Json(new JsonObject { ["time"] = s.Now(), ["offsetMs"] = s.ClockOffsetMs });
        }));
    }
}
