// Stand-in for the product's web server: update info and installer download, online log, logon, register report, licence check.
// Run: dotnet StubServer.dll PREFIX DATA_DIR  (or env STUB_SERVER_PREFIX, STUB_SERVER_DATA); PREFIX is a loopback URL ending in "/",
// e.g. http://127.0.0.1:5080/. The client puts AppSettings.ServerUrl = PREFIX and appends the paths below.
// DATA_DIR holds installer.exe (the served bytes, generated if missing), update.json {"version","changeLog","forced"}
// (written with 9.9.9 / "Stand-in release." / false if missing) and the records log.txt, logon.txt, register.txt (one a line).
// Parameters come from the query string and/or the body (form-urlencoded or a JSON object), any method.
// Answers are JSON objects; dates are UTC strings "yyyy-MM-dd HH:mm:ss".
//   update                    -> {"version":"9.9.9","changeLog":"...","url":"PREFIX" + "download","md5":"32 lower-case hex of the served bytes","forced":false}
//   download                  -> the bytes of installer.exe (application/octet-stream)
//   log       any fields      -> appends {"time":..., fields...} to log.txt (DebugHelper sends mac, logType, msg, token); {"result":"ok"}
//   logon     mac             -> {"mac":"...","first":"...","last":"..."}: first = first call of that MAC, last = latest call before
//                                this one; a MAC not seen before is recorded now, so first == last == now (never "no record")
//   register  user, code      -> appends {"time","user","code"} to register.txt; {"result":"ok"}
//   license   anything        -> always {"result":"refused","message":"Invalid licence code."}
//   other paths               -> 404 {"result":"error","message":"not found"}
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Web;

var prefix = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("STUB_SERVER_PREFIX");
var data = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("STUB_SERVER_DATA");
if (prefix == null || data == null || !new Uri(prefix).IsLoopback)
{
    Console.Error.WriteLine("usage: StubServer http://127.0.0.1:PORT/ DATA_DIR (loopback only)");
    return 1;
}
Directory.CreateDirectory(data);
var installer = Path.Combine(data, "installer.exe");
var updateInfo = Path.Combine(data, "update.json");
if (!File.Exists(updateInfo))
    File.WriteAllText(updateInfo, JsonSerializer.Serialize(new { version = "9.9.9", changeLog = "Stand-in release.", forced = false }));
if (!File.Exists(installer))
    File.WriteAllBytes(installer, Enumerable.Range(0, 65536).Select(i => (byte)(i * 31 + i / 256)).ToArray());

var listener = new HttpListener();
listener.Prefixes.Add(prefix);
listener.Start();
Console.WriteLine("listening on " + prefix);
while (true)
{
    var ctx = listener.GetContext();
    try
    {
        Handle(ctx);
        ctx.Response.Close();
    }
    catch (Exception e)
    {
        Console.Error.WriteLine(e);
        ctx.Response.Abort();
    }
}

void Handle(HttpListenerContext ctx)
{
    var path = ctx.Request.Url.AbsolutePath.Substring(new Uri(prefix).AbsolutePath.Length).Trim('/');
    var fields = ReadFields(ctx.Request);
    var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
    switch (path)
    {
        case "update":
            var info = JsonDocument.Parse(File.ReadAllText(updateInfo)).RootElement;
            Answer(ctx, new
            {
                version = info.GetProperty("version").GetString(),
                changeLog = info.GetProperty("changeLog").GetString(),
                url = prefix + "download",
                md5 = Convert.ToHexStringLower(MD5.HashData(File.ReadAllBytes(installer))),
                forced = info.GetProperty("forced").GetBoolean(),
            });
            break;
        case "download":
            var bytes = File.ReadAllBytes(installer);
            ctx.Response.ContentType = "application/octet-stream";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes);
            break;
        case "log":
            var record = new Dictionary<string, string> { ["time"] = now };
            foreach (var f in fields)
                record[f.Key] = f.Value;
            File.AppendAllText(Path.Combine(data, "log.txt"), JsonSerializer.Serialize(record) + "\n");
            Answer(ctx, new { result = "ok" });
            break;
        case "logon":
            var mac = fields.GetValueOrDefault("mac", "");
            var logons = Path.Combine(data, "logon.txt");
            var seen = File.Exists(logons)
                ? File.ReadAllLines(logons).Select(l => l.Split('\t')).Where(p => p[0] == mac).Select(p => p[1]).ToList()
                : new List<string>();
            File.AppendAllText(logons, mac + "\t" + now + "\n");
            Answer(ctx, new { mac, first = seen.Count > 0 ? seen[0] : now, last = seen.Count > 0 ? seen[^1] : now });
            break;
        case "register":
            File.AppendAllText(Path.Combine(data, "register.txt"), JsonSerializer.Serialize(new
            {
                time = now,
                user = fields.GetValueOrDefault("user", ""),
                code = fields.GetValueOrDefault("code", ""),
            }) + "\n");
            Answer(ctx, new { result = "ok" });
            break;
        case "license":
            Answer(ctx, new { result = "refused", message = "Invalid licence code." });
            break;
        default:
            ctx.Response.StatusCode = 404;
            Answer(ctx, new { result = "error", message = "not found" });
            break;
    }
}

// Query string fields, then body fields (a JSON object or form-urlencoded), as strings.
static Dictionary<string, string> ReadFields(HttpListenerRequest req)
{
    var fields = new Dictionary<string, string>();
    foreach (var key in req.QueryString.AllKeys.Where(k => k != null))
        fields[key] = req.QueryString[key];
    var body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
    if (body.TrimStart().StartsWith("{"))
    {
        foreach (var p in JsonDocument.Parse(body).RootElement.EnumerateObject())
            fields[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText();
    }
    else
    {
        var form = HttpUtility.ParseQueryString(body);
        foreach (var key in form.AllKeys.Where(k => k != null))
            fields[key] = form[key];
    }
    return fields;
}

static void Answer(HttpListenerContext ctx, object answer)
{
    var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(answer));
    ctx.Response.ContentType = "application/json; charset=utf-8";
    ctx.Response.ContentLength64 = bytes.Length;
    ctx.Response.OutputStream.Write(bytes);
}
