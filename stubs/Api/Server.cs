// Stand-in of the app's own server (cannot be had here): the routes under /api/ that the app's helpers call
// (RouteHelper, UserHelper, PluklisteHelper, SMSHelper, DeliveryHelper, DeliveryStatusHelper, PakkeHelper,
// MainPage), each answer computed from State. Output keeps the C# names of the app's models exactly
// (no camelCase): the app reads it with Newtonsoft. Bodies are read loosely (any content type, names in
// any case, numbers also as strings, a JSON document also when sent as a JSON string).
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Api;

public static class Server
{
    static readonly JsonSerializerOptions Out = new()
    {
        PropertyNamingPolicy = null,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Builds the server. Options: --urls URL (ASP.NET's own), --seed FILE (default: seed.json next to the
    /// assembly), --uploads DIR (default: a new folder under the temp folder). Tests: Create(["--urls",
    /// "http://127.0.0.1:0"]), await StartAsync(), then BaseUrl(app) and StateOf(app).
    /// </summary>
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args,
            ApplicationName = typeof(Server).Assembly.GetName().Name,
            ContentRootPath = AppContext.BaseDirectory
        });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var seedPath = builder.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
        var uploads = builder.Configuration["uploads"]
                      ?? Path.Combine(Path.GetTempPath(), "vallebex-api-uploads", Guid.NewGuid().ToString("N"));
        seedPath = Find(seedPath);
        var state = State.Load(seedPath, Path.GetFullPath(uploads));
        builder.Services.AddSingleton(state);

        var app = builder.Build();
        app.Lifetime.ApplicationStarted.Register(() =>
            Console.WriteLine($"Api: listening on {string.Join(", ", app.Urls)} (seed {seedPath}, uploads {state.UploadDir})"));
        app.Use(async (ctx, next) =>
        {
            await next();
            Console.WriteLine($"{ctx.Request.Method} {ctx.Request.Path}{ctx.Request.QueryString} -> {ctx.Response.StatusCode}");
        });
        Map(app, state);
        return app;
    }

    /// <summary>A relative path from the current folder or, as `dotnet run --project` runs in the project's
    /// folder, from the nearest parent folder where it exists.</summary>
    static string Find(string path)
    {
        if (Path.IsPathRooted(path) || File.Exists(path)) return Path.GetFullPath(path);
        for (var dir = new DirectoryInfo(Directory.GetCurrentDirectory()); dir != null; dir = dir.Parent)
            if (File.Exists(Path.Combine(dir.FullName, path))) return Path.Combine(dir.FullName, path);
        throw new FileNotFoundException("seed file not found: " + path);
    }

    /// <summary>The first bound address, e.g. http://127.0.0.1:41234 (after StartAsync); the app's ApiModel.URI is this + "/api/".</summary>
    public static string BaseUrl(WebApplication app) => app.Urls.First().TrimEnd('/');

    public static State StateOf(WebApplication app) => app.Services.GetRequiredService<State>();

    static IResult J(object? o) => Results.Json(o, Out);

    /// <summary>The user of a valid "Authorization: Basic base64(username:password)" (ISO-8859-1, as UserHelper makes it).</summary>
    static UserRec? BasicUser(State s, HttpRequest req)
    {
        var h = req.Headers.Authorization.ToString();
        if (!h.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return null;
        try
        {
            var text = Encoding.Latin1.GetString(Convert.FromBase64String(h[6..].Trim()));
            var i = text.IndexOf(':');
            if (i < 0) return null;
            lock (s.Lock) return s.User(text[..i], text[(i + 1)..]);
        }
        catch (FormatException) { return null; }
    }

    static async Task<JsonObject> Body(HttpRequest req)
    {
        using var reader = new StreamReader(req.Body, Encoding.UTF8);
        var text = await reader.ReadToEndAsync();
        var opts = new JsonNodeOptions { PropertyNameCaseInsensitive = true };
        try
        {
            var node = JsonNode.Parse(text, opts);
            if (node is JsonValue v && v.GetValueKind() == JsonValueKind.String)
                node = JsonNode.Parse(v.GetValue<string>(), opts);
            return node as JsonObject ?? new JsonObject(opts);
        }
        catch (JsonException) { return new JsonObject(opts); }
    }

    static string? Str(JsonObject o, string name) => o[name] switch
    {
        null => null,
        JsonValue v when v.GetValueKind() == JsonValueKind.String => v.GetValue<string>(),
        var n => n.ToJsonString()
    };

    static double? Num(JsonObject o, string name) =>
        double.TryParse(Str(o, name), NumberStyles.Float, Inv, out var d) ? d : null;

    static void Map(WebApplication app, State s)
    {
        var api = app.MapGroup("/api");
        // the calls that the app sends with Settings.BasicAuthHeader refuse a missing or wrong one
        var auth = app.MapGroup("/api").AddEndpointFilter(async (ctx, next) =>
            BasicUser(s, ctx.HttpContext.Request) is null ? Results.Unauthorized() : await next(ctx));

        // ---- users (UserHelper.SignIn / ConfirmWarehouseAdmin)
        api.MapGet("User/SignIn", (string? username, string? password) =>
        {
            lock (s.Lock)
            {
                var u = s.User(username, password);
                return u is null ? Results.Unauthorized() : J(new { u.ID, u.LicenseID, u.Title, u.Name });
            }
        });

        // ---- route stops (MainPage login, RouteHelper.FetchAllUsersRouteStops)
        api.MapGet("Rute/Get", (string? username, string? password) =>
        {
            lock (s.Lock)
            {
                var u = s.User(username, password);
                if (u is null) return Results.Unauthorized();
                var rows = s.Routes.Where(r => r.DriverID == u.ID && r.Date >= DateTime.Today)
                    .OrderBy(r => r.Date).ThenBy(r => r.ActualRouteID)
                    .SelectMany(r => r.Stops.OrderBy(d => d.StopNr))
                    .SelectMany(d => d.Packages.Select(p => RouteStopRow(s, u, p)))
                    .ToList();
                return J(rows);
            }
        });

        // ---- messages (RouteHelper.GetComments / WriteComment)
        api.MapGet("Rute/GetComments", (string? username, string? password, string? deliveryid) =>
        {
            lock (s.Lock)
            {
                var u = s.User(username, password);
                if (u is null) return Results.Unauthorized();
                var list = s.Messages.Where(m => string.Equals(m.DeliveryID, deliveryid, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(m => m.CreateDate).ToList();
                foreach (var m in list.Where(m => m.FromOffice)) m.Seen = true; // the driver has read them
                return J(list.Select(m => new { m.MessageID, m.DeliveryID, m.Comment, m.CreateDate, m.CreatedBy, m.SeenByHQ }));
            }
        });
        api.MapPost("Rute/WriteComment", async (HttpRequest req) =>
        {
            var b = await Body(req);
            lock (s.Lock)
            {
                var u = s.User(Str(b, "Username"), Str(b, "Password"));
                if (u is null) return Results.Unauthorized();
                var d = s.Delivery(Str(b, "DeliveryId"));
                if (d is null) return Results.NotFound();
                var m = new MessageRec
                {
                    MessageID = s.Messages.Select(x => x.MessageID).DefaultIfEmpty(0).Max() + 1,
                    DeliveryID = d.DeliveryID, Comment = Str(b, "Comment") ?? "", CreatedBy = u.Username,
                    FromOffice = false, Seen = true, CreateDate = DateTime.Now, SeenByHQ = DateTime.MinValue
                };
                s.Messages.Add(m);
                Console.WriteLine($"Api: message from {u.Username} on {d.DeliveryID}: {m.Comment}");
                return J(true);
            }
        });

        // ---- pause (RouteHelper.GetPause / SavePause)
        api.MapGet("Pause/Get", (string? username, string? password, int routeId) =>
        {
            lock (s.Lock)
            {
                if (s.User(username, password) is null) return Results.Unauthorized();
                s.Pauses.TryGetValue(routeId, out var p);
                return J(new[]
                {
                    new
                    {
                        Username = (string?)null, Password = (string?)null, RouteID = routeId,
                        PauseStart = new DateTime(p.Start), PauseSlut = new DateTime(p.End),
                        PauseStartTicks = p.Start, PauseEndTicks = p.End
                    }
                });
            }
        });
        api.MapPost("Pause/Save", async (HttpRequest req) =>
        {
            var b = await Body(req);
            lock (s.Lock)
            {
                if (s.User(Str(b, "Username"), Str(b, "Password")) is null) return Results.Unauthorized();
                if (!int.TryParse(Str(b, "RouteId"), out var routeId)
                    || !long.TryParse(Str(b, "PauseStartTicks"), out var start)
                    || !long.TryParse(Str(b, "PauseEndTicks"), out var end)
                    || start < 0 || end < start || end > DateTime.MaxValue.Ticks)
                    return Results.BadRequest();
                s.Pauses[routeId] = (start, end);
                return J(true);
            }
        });

        // ---- events (DeliveryStatusHelper.LoadDeliveryStatuses)
        auth.MapGet("v1/deliverystatus/get", () =>
        {
            lock (s.Lock) return J(s.Statuses);
        });

        // ---- picklist (PluklisteHelper)
        auth.MapGet("v2/plukliste/get", (int actualrouteId) =>
        {
            lock (s.Lock)
            {
                var r = s.Route(actualrouteId);
                if (r is null) return Results.NotFound();
                return J(r.Stops.OrderBy(d => d.StopNr).SelectMany(d => d.Packages.Select(p => new
                {
                    RouteId = r.ActualRouteID, d.StopNr, d.DeliveryType, d.DeliveryID, ArtID = p.ID,
                    pakke_indhold = p.Content, Weight_pakke = p.Weight, Volumen_pakke = p.Volume,
                    d.DestName, d.DestZip, PakkeID = p.ID, p.HideDetails, p.KanLæsses,
                    PackageStatus = s.StatusName(p.Status), d.Afsender
                })));
            }
        });
        auth.MapGet("v2/plukliste/updateshowdetails", (string? pakkeId, string? hideDetails) =>
        {
            lock (s.Lock)
            {
                var p = s.Package(pakkeId);
                if (p is null) return Results.NotFound();
                if (!bool.TryParse(hideDetails, out var hide)) return Results.BadRequest();
                p.HideDetails = hide;
                return J(hide);
            }
        });
        auth.MapGet("v2/plukliste/close", (int actualrouteId, string? bruger) =>
        {
            lock (s.Lock)
            {
                var r = s.Route(actualrouteId);
                if (r is null) return Results.NotFound();
                r.LaveringsStatus = 5;
                Console.WriteLine($"Api: picklist of route {r.ActualRouteID} closed by {bruger}");
                return J(true);
            }
        });
        auth.MapGet("v2/plukliste/getleveringsstatus", (int actualrouteId) =>
        {
            lock (s.Lock)
            {
                var r = s.Route(actualrouteId);
                return r is null ? Results.NotFound() : J(r.LaveringsStatus);
            }
        });

        // ---- history (RouteHelper.LoadHistoricRoutes / GetHistoricRouteStop)
        auth.MapGet("historicroute/GetHistoricRoutes", (int userId) =>
        {
            lock (s.Lock)
            {
                return J(s.Routes.Where(r => r.DriverID == userId && r.Date < DateTime.Today)
                    .OrderByDescending(r => r.Date)
                    .Select(r => new
                    {
                        r.ActualRouteID, r.RouteID, r.VehicleID, EmployeeID = r.DriverID, DriveDate = r.Date,
                        Type = 1, r.LaveringsStatus, r.RouteRef, r.Comment, GPS_Tracker = "", r.PortNr,
                        Picked = r.LaveringsStatus == 5
                    }));
            }
        });
        auth.MapGet("historicroute/GetHistoricRouteDetails", (int actualRouteid) =>
        {
            lock (s.Lock)
            {
                var r = s.Route(actualRouteid);
                if (r is null) return Results.NotFound();
                return J(r.Stops.OrderBy(d => d.StopNr).SelectMany(d => d.Packages.Select(p => new
                {
                    r.Date, d.StopNr, d.DeliveryID, d.CustomerOrderRef, Colli = d.Packages.Count,
                    pakke_indhold = p.Content, pakke_ID = p.ID, d.DestName, d.DestAdr, d.DestAdr2, d.DestZip,
                    d.DestCity, d.DestContact, d.StopNrTekst, d.DeliveryType
                })));
            }
        });

        // ---- one package (DeliveryHelper.GetDelivery, PakkeHelper.Update)
        auth.MapGet("delivery/getdelivery", (string? pakke_id) =>
        {
            lock (s.Lock)
            {
                var p = s.Package(pakke_id);
                if (p is null) return Results.NotFound();
                var d = p.Delivery;
                return J(new
                {
                    PakkeId = p.ID, d.Route.RouteRef, d.StopNr, d.Hub, Colli = d.Packages.Count, d.Route.Date,
                    Weight = p.Weight, Volume = p.Volume, MappeNavn = d.DeliveryID, StatusName = s.StatusName(p.Status)
                });
            }
        });
        auth.MapPut("Delivery/Update", async (HttpRequest req) =>
        {
            var b = await Body(req);
            lock (s.Lock)
            {
                var p = s.Package(Str(b, "PakkeId"));
                if (p is null) return Results.NotFound();
                p.Weight = Num(b, "Weight") ?? p.Weight;
                p.Volume = Num(b, "Volume") ?? p.Volume;
                Console.WriteLine($"Api: package {p.ID} weight {p.Weight.ToString(Inv)} volume {p.Volume.ToString(Inv)}");
                return J(true);
            }
        });

        // ---- delivery header (DeliveryHelper, SMSHelper)
        auth.MapGet("DeliveryHeader/GetHeaderFromPakkeId", (string? pakkeId) =>
        {
            lock (s.Lock)
            {
                var p = s.Package(pakkeId);
                return p is null ? Results.NotFound() : J(Header(p.Delivery));
            }
        });
        auth.MapPost("DeliveryHeader/UpdateHubAndRemark", async (HttpRequest req) =>
        {
            var b = await Body(req);
            lock (s.Lock)
            {
                var d = s.Delivery(Str(b, "ID"));
                if (d is null) return Results.NotFound();
                if (int.TryParse(Str(b, "Planning_Status"), out var ps)) d.Planning_Status = ps;
                d.DestRemark = Str(b, "DestRemark_customer") ?? d.DestRemark;
                Console.WriteLine($"Api: header {d.DeliveryID} Planning_Status {d.Planning_Status} remark \"{d.DestRemark}\"");
                return J(true);
            }
        });
        auth.MapPost("DeliveryHeader/SendSMSAndUpdate", async (HttpRequest req) =>
        {
            var b = await Body(req);
            lock (s.Lock)
            {
                var d = s.Delivery(Str(b, "DeliveryID"));
                if (d is null) return Results.NotFound();
                var to = Str(b, "DestTelephone_Mob") ?? d.DestTelephone_Mob;
                var text = Str(b, "SMSTekst") ?? d.SMSTekst;
                d.AdviseringSendt = DateTime.Now;
                s.SmsLog.Add(new SmsSent(d.DeliveryID, to, text, d.AdviseringSendt));
                Console.WriteLine($"Api: SMS sent to {to} for {d.DeliveryID}: {text}");
                return J(true);
            }
        });
        auth.MapGet("DeliveryHeader/UpdateAdviseringTime", (string? deliveryId) =>
        {
            lock (s.Lock)
            {
                var d = s.Delivery(deliveryId);
                if (d is null) return Results.NotFound();
                d.AdviseringSendt = DateTime.Now;
                Console.WriteLine($"Api: advising time of {d.DeliveryID} set to {d.AdviseringSendt:HH:mm}");
                return J(true);
            }
        });

        // ---- uploads (PakkeHelper.UploadPhoto / UploadSignature: multipart, the file's field named after the file)
        api.MapPost("Pakke/UploadFile", async (HttpRequest req) =>
        {
            if (!req.HasFormContentType) return Results.BadRequest();
            var form = await req.ReadFormAsync();
            var file = form.Files.FirstOrDefault();
            if (file is null || file.Length == 0) return Results.BadRequest();
            var deliveryId = form["deliveryId"].ToString();
            var imageType = form["imageType"].ToString();
            var safe = string.Concat(Path.GetFileName(file.FileName).Select(c => char.IsLetterOrDigit(c) || c is '.' or '-' or '_' ? c : '_'));
            var name = $"{deliveryId}_{imageType}_{DateTime.Now:yyyyMMddHHmmssfff}_{safe}";
            name = string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            var path = Path.Combine(s.UploadDir, name);
            await using (var fs = File.Create(path)) await file.CopyToAsync(fs);
            var url = $"{req.Scheme}://{req.Host}/uploads/{Uri.EscapeDataString(name)}";
            lock (s.Lock) s.Uploads.Add(new Upload(deliveryId, imageType, file.FileName, path, url));
            Console.WriteLine($"Api: saved {imageType} for {deliveryId}: {path} ({file.Length} bytes)");
            return J(url);
        });
        app.MapGet("/uploads/{name}", (string name) =>
        {
            var path = Path.Combine(s.UploadDir, Path.GetFileName(name));
            return File.Exists(path) ? Results.File(path, "application/octet-stream") : Results.NotFound();
        });

        // ---- package status (PakkeHelper.InsertStatus); a delivery's ID sets all its packages (event 80)
        auth.MapPost("v1/pakkestatus/insert", async (HttpRequest req) =>
        {
            var b = await Body(req);
            lock (s.Lock)
            {
                var id = Str(b, "packageId");
                var p = s.Package(id);
                var targets = p is not null ? new List<PackageRec> { p } : s.Delivery(id)?.Packages;
                if (targets is null || targets.Count == 0) return Results.NotFound();
                if (!int.TryParse(Str(b, "statusId"), out var statusId) || s.Status(statusId) is null)
                    return Results.BadRequest();
                foreach (var t in targets)
                {
                    t.Status = statusId;
                    s.StatusLog.Add(new StatusEvent(t.ID, statusId, s.StatusName(statusId), Str(b, "bruger") ?? "",
                        Str(b, "datoTid") ?? "", Str(b, "comments") ?? "", Str(b, "signature") ?? "", Str(b, "url") ?? "",
                        bool.TryParse(Str(b, "manuelregistrering"), out var man) && man, DateTime.Now));
                    Console.WriteLine($"Api: package {t.ID} -> {statusId} {s.StatusName(statusId)} (by {Str(b, "bruger")})");
                }
                return J(true);
            }
        });
    }

    static object Header(DeliveryRec d) => new
    {
        ID = d.DeliveryID,
        Weight_Actual = d.Packages.Sum(p => p.Weight),
        Volumen_Actual = d.Packages.Sum(p => p.Volume),
        d.Planning_Status,
        DestRemark_customer = d.DestRemark
    };

    /// <summary>One row of Rute/Get: a package with its stop, route and current status (the app's RouteStop).</summary>
    static Dictionary<string, object?> RouteStopRow(State s, UserRec driver, PackageRec p)
    {
        var d = p.Delivery;
        var r = d.Route;
        var status = s.Status(p.Status);
        return new Dictionary<string, object?>
        {
            ["RouteStopGroupBy"] = $"{r.ActualRouteID}-{d.StopNr}",
            ["Date"] = r.Date,
            ["DeliveryID"] = d.DeliveryID,
            ["CustomerID"] = d.CustomerID,
            ["Colli"] = d.Packages.Count,
            ["StopNrTekst"] = d.StopNrTekst,
            ["pakke_indhold"] = p.Content,
            ["pakke_ID"] = p.ID,
            ["DestName"] = d.DestName,
            ["FirstName"] = d.FirstName,
            ["DestAttention"] = d.DestAttention,
            ["DestAdr"] = d.DestAdr,
            ["DestAdr2"] = d.DestAdr2,
            ["DestZip"] = d.DestZip,
            ["DestCity"] = d.DestCity,
            ["DestContact"] = d.DestContact,
            ["DestTelephone_Mob"] = d.DestTelephone_Mob,
            ["DestTelephone"] = d.DestTelephone,
            ["DestMail"] = d.DestMail,
            ["DelTime"] = $"{d.TimeFirst} - {d.TimeLast}",
            ["TVArrivalTime"] = d.TVArrivalTime,
            ["Time_first"] = State.At(r.Date, d.TimeFirst),
            ["Time_last"] = State.At(r.Date, d.TimeLast),
            ["DeliveryText"] = d.DeliveryText,
            ["DestRemark"] = d.DestRemark,
            ["DeliveryStatusID"] = p.Status,
            ["DeliveryStatus"] = status?.Name ?? s.StatusName(p.Status),
            ["Chauffør"] = driver.Name,
            ["ChaufførTlf"] = driver.Phone,
            ["Leverandør"] = d.Afsender,
            ["CustomerOrderRef"] = d.CustomerOrderRef,
            ["StopNr"] = d.StopNr,
            ["Leveringstype"] = d.Leveringstype,
            ["RouteRef"] = r.RouteRef,
            ["Actual"] = true,
            ["ActualRouteId"] = r.ActualRouteID,
            ["NewDriverComment"] = s.NewDriverComment(d),
            ["PrePayment"] = d.PrePayment,
            ["Planning_Status"] = d.Planning_Status.ToString(Inv),
            ["ServiceCode"] = d.ServiceCode,
            ["DeliveryType"] = d.DeliveryType,
            ["SMSTekst"] = d.SMSTekst,
            ["AdviseringSendt"] = d.AdviseringSendt,
            ["HouseNumber"] = d.HouseNumber,
            ["RoadName"] = d.RoadName,
            ["Afsender"] = d.Afsender,
            ["AntalBillederKrævet"] = d.AntalBillederKrævet,
            ["Instruks"] = d.Instruks,
            ["InstrukstypeID"] = d.InstrukstypeID,
            ["AnvendPlacering"] = !string.IsNullOrEmpty(d.Placering),
            ["PlaceringAngivetDato"] = string.IsNullOrEmpty(d.Placering) ? null : r.Date,
            ["Pakkestatus"] = s.StatusName(p.Status),
            ["Placering"] = string.IsNullOrEmpty(d.Placering) ? null : d.Placering,
            ["Vægt"] = p.Weight,
            ["Volumen"] = p.Volume,
            ["Startrute"] = State.At(r.Date, r.Start),
            ["SlutRute"] = State.At(r.Date, r.End),
            ["ManuelleScanSetting"] = d.ManuelleScanSetting
        };
    }
}
