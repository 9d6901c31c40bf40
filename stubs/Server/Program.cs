// Stand-in for the inspection server (service_app.php/AppInno/...). It serves what a data file
// holds (users, projects with their responsibles, locations with floors and maps, barcodes,
// logbooks, control points and their photos), checks the name and password at login, wants the
// token it handed out on every other call, and keeps what the app posts.
// Usage: Server PORT [DATA.json]   (listens on 127.0.0.1:PORT)
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

var port = args.Length > 0 ? args[0] : "5080";
var dataFile = args.Length > 1 ? Path.GetFullPath(args[1]) : Path.Combine(AppContext.BaseDirectory, "data", "data.json");
var dataFolder = Path.GetDirectoryName(dataFile);
var data = JsonNode.Parse(File.ReadAllText(dataFile)).AsObject();
// Tokens outlive a restart of the server on the same port, as a real server's sessions do.
var state = Path.Combine(Path.GetTempPath(), "jalmerio-server-" + port);
var tokenFile = Path.Combine(state, "tokens.json");
var tokens = File.Exists(tokenFile)
    ? new ConcurrentDictionary<string, string>(JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(tokenFile)))
    : new ConcurrentDictionary<string, string>();
var gate = new object();

JsonObject Obj(string name) => data[name] as JsonObject ?? (JsonObject)(data[name] = new JsonObject());
JsonArray Arr(string name) => data[name] as JsonArray ?? (JsonArray)(data[name] = new JsonArray());
// A dictionary answer keyed by id; an empty one is [] as the app expects.
IResult Dict(JsonObject items) => items.Count == 0 ? Results.Text("[]", "application/json") : Results.Text(items.ToJsonString(), "application/json");
int Int(string text) => int.TryParse(text, out var value) ? value : 0;

var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = null);
builder.WebHost.UseUrls("http://127.0.0.1:" + port);
var app = builder.Build();

// Every call but the reachability check and the login needs a token from the login.
app.Use(async (context, next) =>
{
    var path = context.Request.Path.Value ?? "";
    if (path == "/" || path.EndsWith("/login") || tokens.ContainsKey(context.Request.Headers["token"].ToString()))
        await next();
    else
        context.Response.StatusCode = 401;
});

app.MapGet("/", () => "ok");

var api = app.MapGroup("/service_app.php/AppInno");

api.MapPost("/login", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    var user = Arr("users").FirstOrDefault(u => (string)u["username"] == form["username"] && (string)u["password"] == form["password"]);
    if (user == null) return Results.Unauthorized();
    var token = Guid.NewGuid().ToString("N");
    tokens[token] = (string)user["username"];
    Directory.CreateDirectory(state);
    lock (gate) File.WriteAllText(tokenFile, JsonSerializer.Serialize(tokens));
    return Results.Json(new { AuthenticationToken = token, Expires = DateTime.Now.AddMonths(1).ToString("yyyy-MM-dd HH:mm:ss"), Restriction = (bool?)user["restriction"] ?? false });
});

api.MapGet("/projecten", () => Results.Text(Arr("projects").ToJsonString(), "application/json"));

api.MapGet("/projecten/{id:int}", (int id) =>
    Results.Text(new JsonArray(Arr("projects").Where(p => (int)p["Id"] == id).Select(p => p.DeepClone()).ToArray()).ToJsonString(), "application/json"));

api.MapGet("/locaties", () =>
{
    var locations = (JsonArray)Arr("locations").DeepClone();
    foreach (var image in locations.SelectMany(l => l["Verdiepingen"].AsArray()).SelectMany(f => f["Images"].AsArray()))
        image.AsObject().Remove("File");
    return Results.Text(locations.ToJsonString(), "application/json");
});

JsonNode MapImage(int id) => Arr("locations").SelectMany(l => l["Verdiepingen"].AsArray()).SelectMany(f => f["Images"].AsArray()).FirstOrDefault(i => (int)i["Id"] == id);

api.MapGet("/image/{id:int}", (int id) =>
{
    var image = MapImage(id);
    return image == null ? Results.NotFound() : Results.File(File.ReadAllBytes(Path.Combine(dataFolder, (string)image["File"])), "image/jpeg");
});

api.MapGet("/controles", () => { lock (gate) return Dict(Obj("controls")); });

api.MapGet("/controles/{id:int}", (int id) =>
{
    lock (gate)
    {
        var control = Obj("controls")[id.ToString()];
        return Dict(control == null ? new JsonObject() : new JsonObject { [id.ToString()] = control.DeepClone() });
    }
});

api.MapGet("/controlenew", (int tekid) =>
{
    lock (gate)
        return Dict(new JsonObject(Obj("controls").Where(c => (int)c.Value["tekid"] == tekid).Select(c => KeyValuePair.Create(c.Key, c.Value.DeepClone()))));
});

api.MapGet("/controlenewimage/{id:int}", (int id) =>
{
    var file = (string)Obj("images")[id.ToString()];
    return file == null ? Results.NotFound() : Results.File(File.ReadAllBytes(Path.IsPathRooted(file) ? file : Path.Combine(dataFolder, file)), "image/jpeg");
});

api.MapGet("/barcode", () => { lock (gate) return Dict(Obj("barcodes")); });

api.MapPost("/barcode", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    lock (gate)
    {
        var barcode = Obj("barcodes")[form["Code"].ToString()];
        return barcode == null ? Results.NotFound() : Results.Text(barcode.ToJsonString(), "application/json");
    }
});

api.MapGet("/barcodelocaties/{locationId:int}", (int locationId) =>
{
    var location = Arr("locations").FirstOrDefault(l => (int)l["Id"] == locationId);
    var maps = location == null ? new HashSet<int>() : location["Verdiepingen"].AsArray().SelectMany(f => f["Images"].AsArray()).Select(i => (int)i["Id"]).ToHashSet();
    lock (gate)
        return Dict(new JsonObject(Obj("barcodes").Where(b => b.Value["Tekeningen"].AsArray().Any(t => t["Id"] != null && maps.Contains((int)t["Id"])))
            .Select(b => KeyValuePair.Create(b.Key, b.Value.DeepClone()))));
});

api.MapGet("/logboeken", () => Arr("logbooks").Count == 0 ? Results.Text("[]", "application/json") : Results.Text(Arr("logbooks").ToJsonString(), "application/json"));

// A photo posted with a report is kept under a new image id; without one the id it names stays.
int KeepPhoto(IFormCollection form, string part, string idField)
{
    var file = form.Files.GetFile(part);
    if (file == null || file.Length == 0) return Int(form[idField]);
    var images = Obj("images");
    var id = images.Select(i => Int(i.Key)).DefaultIfEmpty(9000).Max() + 1;
    var path = Path.Combine(state, id + ".jpg");
    Directory.CreateDirectory(Path.GetDirectoryName(path));
    using (var target = File.Create(path)) file.CopyTo(target);
    images[id.ToString()] = path;
    return id;
}

// A new or updated control point from a posted report, answered as {id: control}.
IResult SaveControl(IFormCollection form, string user, int? existingId)
{
    lock (gate)
    {
        var controls = Obj("controls");
        var tekid = Int(form["tekid"]);
        var project = Arr("projects").FirstOrDefault(p => (int)p["Id"] == Int(form["projid"]));
        var responsible = project?["Verantw"].AsArray().FirstOrDefault(r => (int)r["Id"] == Int(form["verantwid"]));
        var id = existingId ?? controls.Select(c => Int(c.Key)).DefaultIfEmpty(5000).Max() + 1;
        var old = existingId.HasValue ? controls[id.ToString()] : null;
        if (existingId.HasValue && old == null) return Results.NotFound();
        var nr = old != null ? (int)old["nr"] : controls.Where(c => (int)c.Value["tekid"] == tekid).Select(c => (int)c.Value["nr"]).DefaultIfEmpty(0).Max() + 1;
        var now = DateTime.Now;
        var control = new JsonObject
        {
            ["project"] = (string)project?["Naam"] ?? (string)old?["project"] ?? "",
            ["verantw"] = (string)responsible?["Naam"] ?? (string)old?["verantw"] ?? "",
            ["code"] = form["code"].ToString(),
            ["tekid"] = tekid,
            ["tekx"] = Int(form["tekx"]),
            ["teky"] = Int(form["teky"]),
            ["datum"] = now.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
            ["tijd"] = now.ToString("HH:mm", CultureInfo.InvariantCulture),
            ["afw"] = Int(form["afw"]),
            ["maat"] = Int(form["maat"]),
            ["voorid"] = KeepPhoto(form, "voor", "VoorId"),
            ["naid"] = KeepPhoto(form, "na", "AfterId"),
            ["etekid"] = KeepPhoto(form, "etek", "EditedTekeningId"),
            ["onderdeel"] = form["onderdeel"].ToString(),
            ["opmerking"] = form["opm"].ToString(),
            ["afgemeld"] = Int(form["maat"]) == 1 ? 1 : 0,
            ["invoerdoor"] = user,
            ["nr"] = nr,
            ["type"] = form["type"].ToString(),
            ["ticket"] = form["ticket"].ToString()
        };
        controls[id.ToString()] = control;

        // The barcode now lies where this report placed it.
        var barcode = Obj("barcodes")[control["code"].ToString()];
        var place = barcode?["Tekeningen"].AsArray().FirstOrDefault(t => t["Id"] != null && (int)t["Id"] == tekid);
        if (place != null && (int)control["tekx"] > 0 && (int)control["teky"] > 0)
        {
            place["X"] = (int)control["tekx"];
            place["Y"] = (int)control["teky"];
        }
        return Dict(new JsonObject { [id.ToString()] = control.DeepClone() });
    }
}

string UserOf(HttpRequest request) => tokens[request.Headers["token"].ToString()];

api.MapPost("/controles", async (HttpRequest request) => SaveControl(await request.ReadFormAsync(), UserOf(request), null));
api.MapPost("/controles/{id:int}", async (HttpRequest request, int id) => SaveControl(await request.ReadFormAsync(), UserOf(request), id));
api.MapPost("/controlenew", async (HttpRequest request) => SaveControl(await request.ReadFormAsync(), UserOf(request), null));

// A barcode report without a map, kept as it was posted.
api.MapPost("/add", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    lock (gate)
    {
        var report = new JsonObject(form.Keys.Select(k => KeyValuePair.Create(k, (JsonNode)JsonValue.Create(form[k].ToString()))));
        report["voorid"] = KeepPhoto(form, "voor", "");
        report["naid"] = KeepPhoto(form, "na", "");
        Arr("reports").Add(report);
        return Results.Text(report.ToJsonString(), "application/json");
    }
});

// A file the app uploads, kept by its folder and id.
app.MapPost("/api/file", async (HttpRequest request, string id, string folder, string folderid) =>
{
    var path = Path.Combine(state, "files", folder ?? "", folderid ?? "", Path.GetFileName(id ?? "file"));
    Directory.CreateDirectory(Path.GetDirectoryName(path));
    using (var target = File.Create(path)) await request.Body.CopyToAsync(target);
    return Results.Ok();
});

Console.WriteLine("Inspection server stand-in on http://127.0.0.1:" + port + " serving " + dataFile);
app.Run();
