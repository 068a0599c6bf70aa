// Stand-in of the app's own server (cannot be had here): the seed's shapes and the in-memory state that
// every answer is computed from. Dates in the seed are days from today ("Day": 0 = today, -1 = yesterday).
using System.Text.Json;

namespace Api;

public class Seed
{
    public List<UserRec> Users { get; set; } = new();
    public List<StatusRec> Statuses { get; set; } = new();
    public List<RouteRec> Routes { get; set; } = new();
    public List<MessageRec> Messages { get; set; } = new();
}

public class UserRec
{
    public int ID { get; set; }
    public string Username { get; set; } = "";
    /// <summary>As the app sends it: TELVIDEXHelper.Hash(password), which is the identity, so plain text.</summary>
    public string Password { get; set; } = "";
    public string Name { get; set; } = "";
    public string Title { get; set; } = "";
    public short LicenseID { get; set; } = 1;
    public string Phone { get; set; } = "";
}

/// <summary>An event / package status (DeliveryStatusModel in the app).</summary>
public class StatusRec
{
    public long ID { get; set; }
    public string Name { get; set; } = "";
    public bool RequireComment { get; set; }
    public bool RequirePhoto { get; set; }
    public bool SenderPhotos { get; set; }
    public bool RequireSignature { get; set; }
    public bool ShowInApp { get; set; }
    public bool IsOpen { get; set; }
}

public class RouteRec
{
    public int ActualRouteID { get; set; }
    public int RouteID { get; set; }
    public string RouteRef { get; set; } = "";
    public int DriverID { get; set; }
    public int Day { get; set; }
    public string Start { get; set; } = "07:00";
    public string End { get; set; } = "16:00";
    /// <summary>5 = picklist closed (RouteStatus.AFSLUT in the app).</summary>
    public int LaveringsStatus { get; set; }
    public int VehicleID { get; set; }
    public string PortNr { get; set; } = "";
    public string Comment { get; set; } = "";
    public List<DeliveryRec> Stops { get; set; } = new();
    public DateTime Date;
}

/// <summary>One delivery (a stop of a route; its ID is the delivery header's ID) with its packages.</summary>
public class DeliveryRec
{
    public string DeliveryID { get; set; } = "";
    public int StopNr { get; set; }
    public string? StopNrTekst { get; set; }
    public int CustomerID { get; set; }
    public string CustomerOrderRef { get; set; } = "";
    public string DestName { get; set; } = "";
    public string FirstName { get; set; } = "";
    public string DestAttention { get; set; } = "";
    public string RoadName { get; set; } = "";
    public int HouseNumber { get; set; }
    public string DestAdr2 { get; set; } = "";
    public string DestZip { get; set; } = "";
    public string DestCity { get; set; } = "";
    public string DestContact { get; set; } = "";
    public string DestTelephone_Mob { get; set; } = "";
    public string DestTelephone { get; set; } = "";
    public string DestMail { get; set; } = "";
    public string TimeFirst { get; set; } = "08:00";
    public string TimeLast { get; set; } = "12:00";
    public int TVArrivalTime { get; set; }
    public string DeliveryText { get; set; } = "";
    /// <summary>The customer remark; DeliveryHeader.DestRemark_customer reads and writes it too.</summary>
    public string DestRemark { get; set; } = "";
    public string ServiceCode { get; set; } = "1";
    public string Leveringstype { get; set; } = "Levering";
    public int DeliveryType { get; set; } = 1;
    public string SMSTekst { get; set; } = "";
    /// <summary>3 or 4 = a shop (DeliveryPage records the advising time when the driver calls).</summary>
    public double PrePayment { get; set; }
    public string Afsender { get; set; } = "";
    public int AntalBillederKrævet { get; set; }
    public string Instruks { get; set; } = "";
    public int InstrukstypeID { get; set; }
    public string Placering { get; set; } = "";
    public int ManuelleScanSetting { get; set; }
    /// <summary>61 Holbæk (LicenseID 1), 62 Ringsted (LicenseID 2): the last digit is the licence.</summary>
    public int Hub { get; set; } = 61;
    public int Planning_Status { get; set; }
    public List<PackageRec> Packages { get; set; } = new();
    public DateTime AdviseringSendt;
    public RouteRec Route = null!;
    public string DestAdr => $"{RoadName} {HouseNumber}".Trim();
}

public class PackageRec
{
    public string ID { get; set; } = "";
    public string Content { get; set; } = "";
    public double Weight { get; set; }
    public double Volume { get; set; }
    public int Status { get; set; } = 1;
    public int KanLæsses { get; set; } = 1;
    public bool HideDetails { get; set; }
    public DeliveryRec Delivery = null!;
}

public class MessageRec
{
    public int MessageID { get; set; }
    public string DeliveryID { get; set; } = "";
    public string Comment { get; set; } = "";
    public string CreatedBy { get; set; } = "Kontoret";
    /// <summary>Minutes before the server's start (seed only).</summary>
    public int AgeMinutes { get; set; }
    /// <summary>Seen by the driver: an unseen office message makes the stop's NewDriverComment true.</summary>
    public bool Seen { get; set; }
    public bool FromOffice { get; set; } = true;
    public DateTime CreateDate;
    public DateTime SeenByHQ;
}

public record StatusEvent(string PackageId, int StatusId, string StatusName, string User, string DatoTid, string Comment,
    string Signature, string Url, bool Manual, DateTime Received);
public record SmsSent(string DeliveryID, string To, string Text, DateTime Sent);
public record Upload(string DeliveryId, string ImageType, string FileName, string Path, string Url);

/// <summary>The server's state; every handler locks it. Tests reach it through Server.StateOf(app).</summary>
public class State
{
    public readonly object Lock = new();
    public List<UserRec> Users = new();
    public List<StatusRec> Statuses = new();
    public List<RouteRec> Routes = new();
    public List<MessageRec> Messages = new();
    public Dictionary<int, (long Start, long End)> Pauses = new();
    public List<StatusEvent> StatusLog = new();
    public List<SmsSent> SmsLog = new();
    public List<Upload> Uploads = new();
    public string UploadDir = "";

    public static State Load(string seedPath, string uploadDir)
    {
        var opts = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true
        };
        var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedPath), opts)
                   ?? throw new InvalidDataException("empty seed: " + seedPath);
        var now = DateTime.Now;
        var s = new State
        {
            Users = seed.Users, Statuses = seed.Statuses, Routes = seed.Routes, Messages = seed.Messages,
            UploadDir = uploadDir
        };
        foreach (var r in s.Routes)
        {
            r.Date = DateTime.Today.AddDays(r.Day);
            foreach (var d in r.Stops)
            {
                d.Route = r;
                d.StopNrTekst ??= d.StopNr.ToString();
                foreach (var p in d.Packages) p.Delivery = d;
            }
        }
        int id = 1;
        foreach (var m in s.Messages)
        {
            m.MessageID = m.MessageID == 0 ? id : m.MessageID;
            id = Math.Max(id, m.MessageID) + 1;
            m.CreateDate = now.AddMinutes(-m.AgeMinutes);
            m.SeenByHQ = m.FromOffice ? m.CreateDate : DateTime.MinValue;
        }
        Directory.CreateDirectory(uploadDir);
        return s;
    }

    public IEnumerable<DeliveryRec> Deliveries => Routes.SelectMany(r => r.Stops);
    public IEnumerable<PackageRec> Packages => Deliveries.SelectMany(d => d.Packages);

    public UserRec? User(string? username, string? password) =>
        Users.FirstOrDefault(u => string.Equals(u.Username, username, StringComparison.OrdinalIgnoreCase)
                                  && u.Password == password);

    public UserRec? UserByName(string? username) =>
        Users.FirstOrDefault(u => string.Equals(u.Username, username, StringComparison.OrdinalIgnoreCase));

    public RouteRec? Route(int actualRouteId) => Routes.FirstOrDefault(r => r.ActualRouteID == actualRouteId);

    public PackageRec? Package(string? id) =>
        Packages.FirstOrDefault(p => string.Equals(p.ID, id?.Trim(), StringComparison.OrdinalIgnoreCase));

    public DeliveryRec? Delivery(string? id) =>
        Deliveries.FirstOrDefault(d => string.Equals(d.DeliveryID, id?.Trim(), StringComparison.OrdinalIgnoreCase));

    public StatusRec? Status(long id) => Statuses.FirstOrDefault(s => s.ID == id);

    public string StatusName(long id) => Status(id)?.Name ?? $"Status {id}";

    public bool NewDriverComment(DeliveryRec d) =>
        Messages.Any(m => m.DeliveryID == d.DeliveryID && m.FromOffice && !m.Seen);

    public static DateTime At(DateTime date, string hhmm) =>
        TimeSpan.TryParse(hhmm, System.Globalization.CultureInfo.InvariantCulture, out var t) ? date.Date + t : date.Date;
}
