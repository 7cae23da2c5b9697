// Stand-in for the app's back end: a small working replacement answering the routes in
// shared/server-api.md (and no others) from state kept in memory. Councils, topics, posts and
// report types come from the data file named on the command line; council responses to reports
// come from operator lines on standard input ("respond <AntennoReportCode> <title> | <message>").
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

if (args.Length == 0 || args[0].StartsWith("--"))
{
	Console.Error.WriteLine("usage: dotnet run --project stubs/Server -- <data.json> [--urls http://127.0.0.1:5080]");
	return 1;
}
var dataPath = Path.GetFullPath(args[0]);
var dataDir = Path.GetDirectoryName(dataPath);
var data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(dataPath));
var started = DateTime.UtcNow;
var st = new State();

var builder = WebApplication.CreateBuilder(args[1..]);
if (builder.Configuration["urls"] == null) builder.WebHost.UseUrls("http://127.0.0.1:5080");
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();

app.Use(async (ctx, next) =>
{
	await next();
	Console.WriteLine($"{ctx.Request.Method} {ctx.Request.Path}{ctx.Request.QueryString} -> {ctx.Response.StatusCode}");
});

// ---- helpers ----
static async Task<JToken> Body(HttpRequest r)
{
	using var sr = new StreamReader(r.Body);
	var s = await sr.ReadToEndAsync();
	return string.IsNullOrWhiteSpace(s) ? null : JsonConvert.DeserializeObject<JToken>(s, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
}
static IResult Json(object o) => Results.Content(JsonConvert.SerializeObject(o), "application/json");

Dev DeviceOf(HttpRequest r)
{
	var token = r.Headers["serverToken"].ToString();
	lock (st) return token == "" ? null : st.Devices.FirstOrDefault(d => d.Token == token);
}
Prof ProfileOf(HttpRequest r, long p)
{
	var d = DeviceOf(r);
	return d != null && d.Profile.Id == p ? d.Profile : null;
}
DateTime At(double days) => started.AddDays(days).AddTicks(-(started.Ticks % TimeSpan.TicksPerSecond));
bool Live(Post p, DateTime now) => At(p.PublishFromDays) <= now && (p.PublishToDays == null || now <= At(p.PublishToDays.Value));
List<Place> Eligible(Council c, Post p, Prof pr) => pr.ExcludedTopics.Contains(p.TopicId) ? new List<Place>()
	: pr.Places.Where(pl => c.Covers(pl.Lat, pl.Lng) && !pr.ExcludedPlaceTopics.Contains((pl.PlaceId, p.TopicId))).ToList();
long CipId(long postId, long placeId)
{
	if (!st.CipIds.TryGetValue((postId, placeId), out var id)) st.CipIds[(postId, placeId)] = id = st.NextCip++;
	return id;
}
object Item(Council c, Post p, Prof pr, List<Place> places) => new
{
	Id = p.Id, PublicId = $"{c.Code}-{p.Id}", p.PublicPostURL, ProviderId = c.Id, ProviderCode = c.Code, LogoFilename = c.LogoFile,
	p.TopicId, TopicName = c.Topics.FirstOrDefault(t => t.Id == p.TopicId)?.Name, p.Title, p.ShortDescription, p.Description,
	PublishFrom = At(p.PublishFromDays), PublishTo = p.PublishToDays == null ? (DateTime?)null : At(p.PublishToDays.Value),
	p.ExternalLinkUrl, p.ExternalLinkText, IsThanked = pr.Thanked.Contains(p.Id), p.ResponseEnabled,
	ContentItemPlaces = places.Select(pl => new { ContentItemPlaceId = CipId(p.Id, pl.PlaceId), pl.PlaceId, ContentItemId = p.Id }).ToList()
};
Report ReportOf(Prof pr, long sid) => st.Reports.FirstOrDefault(r => r.Profile == pr && r.ServerId == sid);

// ---- 1-4: config ----
app.MapPost("/api/config", async (HttpRequest req) =>
{
	if (await Body(req) is not JObject d) return Results.BadRequest();
	var uid = (string)d["DeviceUniqueIdentifier"];
	var sentId = (long?)d["Id"] ?? 0;
	lock (st)
	{
		var dev = st.Devices.FirstOrDefault(x => uid != null ? x.Uid == uid : sentId != 0 && x.Id == sentId);
		var isNew = dev == null;
		if (isNew)
		{
			dev = new Dev { Id = st.NextDevice++, Uid = uid, Token = Guid.NewGuid().ToString("N"), Registered = DateTime.UtcNow, Profile = new Prof { Id = st.NextProfile++ } };
			st.Devices.Add(dev);
		}
		dev.GcmToken = (string)d["GcmToken"] ?? dev.GcmToken;
		dev.MobileDeviceInfo = (string)d["MobileDeviceInfo"] ?? dev.MobileDeviceInfo;
		dev.LastActive = DateTime.UtcNow;
		var root = $"{req.Scheme}://{req.Host}";
		Console.WriteLine($"register: device {dev.Id} profile {dev.Profile.Id} ({(isNew ? "new" : "known")}, app {(string)d["AppVersionString"]})");
		return Json(new
		{
			ConfigProfileId = dev.Profile.Id, DeviceId = dev.Id, ApiBaseUri = root + "/api", ApiVersion = 1, AppVersionIsTooOld = false,
			ServerToken = dev.Token, ConfigureProfileApiUri = root + "/api/config", ImagesUri = root + "/images",
			CreatedDate = dev.Registered, DeviceRegisteredDate = dev.Registered, DeviceLastActiveDate = dev.LastActive,
			SupportCode = $"S{dev.Profile.Id:D4}", data.SupportEmailAddress, data.TermsUrl, data.PrivacyUrl
		});
	}
});
app.MapPut("/api/config/notificationToken", async (HttpRequest req) =>
{
	var dev = DeviceOf(req);
	if (dev == null) return Results.Unauthorized();
	if (await Body(req) is not JObject d) return Results.BadRequest();
	lock (st) dev.GcmToken = (string)d["GcmToken"];
	Console.WriteLine($"token: device {dev.Id} messaging token {dev.GcmToken}");
	return Results.Ok();
});
app.MapPut("/api/config/mobileDeviceInfo", async (HttpRequest req) =>
{
	var dev = DeviceOf(req);
	if (dev == null) return Results.Unauthorized();
	var info = await Body(req);
	lock (st) dev.MobileDeviceInfo = info?.ToString();
	return Results.Ok();
});
app.MapGet("/api/config/isAlive", () => Json("alive"));

// ---- 5-8: posts ----
app.MapGet("/api/profile/{p:long}/contentitems/undelivered", (HttpRequest req, long p) =>
{
	var pr = ProfileOf(req, p);
	if (pr == null) return Results.Unauthorized();
	lock (st)
	{
		var now = DateTime.UtcNow;
		var items = new List<object>();
		foreach (var c in data.Councils)
			foreach (var post in c.Posts)
			{
				if (pr.Delivered.Contains(post.Id) || !Live(post, now)) continue;
				var places = Eligible(c, post, pr);
				if (places.Count == 0) continue;
				pr.Delivered.Add(post.Id);
				items.Add(Item(c, post, pr, places));
			}
		Console.WriteLine($"posts: {items.Count} delivered to profile {p} (app {req.Headers["appVersion"]})");
		return Json(items);
	}
});
app.MapGet("/api/contentItems/{ids}", (HttpRequest req, string ids) =>
{
	var dev = DeviceOf(req);
	if (dev == null) return Results.Unauthorized();
	var wanted = ids.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(long.Parse).ToHashSet();
	lock (st)
		return Json(data.Councils.SelectMany(c => c.Posts.Where(p => wanted.Contains(p.Id))
			.Select(p => Item(c, p, dev.Profile, dev.Profile.Places.Where(pl => c.Covers(pl.Lat, pl.Lng)).ToList()))).ToList());
});
IResult Thank(HttpRequest req, long p, long id, bool thanked)
{
	var pr = ProfileOf(req, p);
	if (pr == null) return Results.Unauthorized();
	if (!data.Councils.Any(c => c.Posts.Any(x => x.Id == id))) return Results.NotFound();
	lock (st) { if (thanked) pr.Thanked.Add(id); else pr.Thanked.Remove(id); }
	Console.WriteLine($"{(thanked ? "thank" : "unthank")}: profile {p} post {id}");
	return Json(new { Key = id, Value = thanked });
}
app.MapPut("/api/profile/{p:long}/contentitems/{id:long}/thank", (HttpRequest req, long p, long id) => Thank(req, p, id, true));
app.MapPut("/api/profile/{p:long}/contentitems/{id:long}/unthank", (HttpRequest req, long p, long id) => Thank(req, p, id, false));
app.MapPut("/api/profile/{p:long}/contentitems/{id:long}/shared", (HttpRequest req, long p, long id) =>
{
	var pr = ProfileOf(req, p);
	if (pr == null) return Results.Unauthorized();
	lock (st) pr.Shares.Add(id);
	Console.WriteLine($"share: profile {p} post {id}");
	return Results.Ok();
});

// ---- 9-13: places and exclusions ----
app.MapPost("/api/profile/{p:long}/places", async (HttpRequest req, long p) =>
{
	var pr = ProfileOf(req, p);
	if (pr == null) return Results.Unauthorized();
	var b = await Body(req) as JObject;
	var lat = (double?)b?["Location"]?["Lat"];
	var lng = (double?)b?["Location"]?["Lng"];
	if (lat == null || lng == null) return Results.BadRequest();
	lock (st)
	{
		var pl = new Place { PlaceId = st.NextPlace++, PlaceName = (string)b["PlaceName"], AddressText = (string)b["AddressText"], ExternalPlaceId = (string)b["ExternalPlaceId"], Lat = lat.Value, Lng = lng.Value };
		pr.Places.Add(pl);
		var inside = string.Join(",", data.Councils.Where(c => c.Covers(pl.Lat, pl.Lng)).Select(c => c.Code));
		Console.WriteLine($"place: profile {p} added place {pl.PlaceId} '{pl.PlaceName}' ({pl.Lat}, {pl.Lng}) councils [{inside}]");
		return Json(new { pl.PlaceId, pl.PlaceName, pl.AddressText, pl.ExternalPlaceId, Location = new { Lat = pl.Lat, Lng = pl.Lng } });
	}
});
app.MapPut("/api/profile/{p:long}/places/{id:long}/rename", async (HttpRequest req, long p, long id) =>
{
	var pr = ProfileOf(req, p);
	if (pr == null) return Results.Unauthorized();
	var b = await Body(req);
	lock (st)
	{
		var pl = pr.Places.FirstOrDefault(x => x.PlaceId == id);
		if (pl == null) return Results.NotFound();
		pl.PlaceName = (string)b?["PlaceName"];
		Console.WriteLine($"place: profile {p} renamed place {id} to '{pl.PlaceName}'");
		return Results.Ok();
	}
});
app.MapDelete("/api/profile/{p:long}/places/{id:long}", (HttpRequest req, long p, long id) =>
{
	var pr = ProfileOf(req, p);
	if (pr == null) return Results.Unauthorized();
	lock (st)
	{
		if (pr.Places.RemoveAll(x => x.PlaceId == id) == 0) return Results.NotFound();
		pr.ExcludedPlaceTopics.RemoveWhere(e => e.Item1 == id);
		Console.WriteLine($"place: profile {p} deleted place {id}");
		return Results.Ok();
	}
});
app.MapPost("/api/profile/{p:long}/excludedPlaceTopic", async (HttpRequest req, long p) =>
{
	var pr = ProfileOf(req, p);
	if (pr == null) return Results.Unauthorized();
	if (await Body(req) is not JArray list) return Results.BadRequest();
	lock (st)
		foreach (var e in list)
		{
			pr.ExcludedPlaceTopics.Add(((long)e["PlaceId"], (long)e["TopicId"]));
			Console.WriteLine($"exclude: profile {p} place {e["PlaceId"]} topic {e["TopicId"]} (post {e["ContentItemId"]})");
		}
	return Results.Ok();
});
app.MapPost("/api/profile/{p:long}/excludedProfileTopic", async (HttpRequest req, long p) =>
{
	var pr = ProfileOf(req, p);
	if (pr == null) return Results.Unauthorized();
	if (await Body(req) is not JObject e) return Results.BadRequest();
	lock (st) pr.ExcludedTopics.Add((long)e["TopicId"]);
	Console.WriteLine($"exclude: profile {p} topic {e["TopicId"]} (post {e["ContentItemId"]})");
	return Results.Ok();
});

// ---- 14-19: issue reports ----
app.MapGet("/api/profile/{p:long}/issueReports/reportTypes", (HttpRequest req, long p) =>
{
	var pr = ProfileOf(req, p);
	if (pr == null) return Results.Unauthorized();
	lock (st)
		return Json(data.Councils.Where(c => pr.Places.Any(pl => c.Covers(pl.Lat, pl.Lng)))
			.SelectMany(c => c.ReportTypes).GroupBy(t => (long)t["Id"]).Select(g => g.First()).ToList());
});
app.MapPut("/api/profile/{p:long}/issueReports/reportTypes/check", async (HttpRequest req, long p) =>
{
	if (ProfileOf(req, p) == null) return Results.Unauthorized();
	if (await Body(req) is not JObject b) return Results.BadRequest();
	var (typeId, lat, lng) = ((long)b["IssueReportTypeId"], (double)b["Lat"], (double)b["Lng"]);
	var councils = data.Councils.Where(c => c.Takes(typeId, lat, lng)).ToList();
	Console.WriteLine($"check: type {typeId} at ({lat}, {lng}) -> [{string.Join(",", councils.Select(c => c.Code))}]");
	return Json(councils.Select(c => new { ProviderCode = c.Code, LogoFileName = c.LogoFile, ProviderWebsiteURL = c.Website }).ToList());
});
app.MapPost("/api/profile/{p:long}/issueReports", async (HttpRequest req, long p) =>
{
	var pr = ProfileOf(req, p);
	if (pr == null) return Results.Unauthorized();
	if (await Body(req) is not JObject b) return Results.BadRequest();
	var (typeId, lat, lng, tracking) = ((long?)b["IssueReportTypeId"] ?? 0, (double?)b["Lat"], (double?)b["Lng"], (long?)b["TrackingId"] ?? 0);
	lock (st)
	{
		var same = st.Reports.FirstOrDefault(r => r.Profile == pr && tracking != 0 && r.TrackingId == tracking);
		if (same != null) return Json(same.Body);
		var council = lat == null || lng == null ? null : data.Councils.FirstOrDefault(c => c.Takes(typeId, lat.Value, lng.Value));
		if (council == null) return Results.BadRequest("no council takes this report type at this location");
		var r = new Report { ServerId = st.NextReport++, Profile = pr, Council = council, TrackingId = tracking, Body = b };
		r.Code = "R" + r.ServerId;
		b["ServerId"] = r.ServerId;
		b["AntennoReportCode"] = r.Code;
		b["ProviderWebsiteURL"] = council.Website;
		b["IssueReportResponseEnabled"] = true;
		st.Reports.Add(r);
		Console.WriteLine($"report: {r.Code} (ServerId {r.ServerId}) from profile {p} to {council.Code}, type {typeId} at ({lat}, {lng}): {b["IssueDescription"]}");
		return Json(b);
	}
});
app.MapPost("/api/profile/{p:long}/issueReports/{sid:long}/files", async (HttpRequest req, long p, long sid, string pid = null) =>
{
	var pr = ProfileOf(req, p);
	if (pr == null) return Results.Unauthorized();
	var ms = new MemoryStream();
	await req.Body.CopyToAsync(ms);
	lock (st)
	{
		var r = ReportOf(pr, sid);
		if (r == null) return Results.NotFound();
		r.Photos[pid ?? ""] = ms.ToArray();
		Console.WriteLine($"photo: {r.Code} pid {pid} {ms.Length} bytes ({req.ContentType})");
		return Results.Ok();
	}
});
app.MapPut("/api/profile/{p:long}/issueReports/{sid:long}/complete", (HttpRequest req, long p, long sid) =>
{
	var pr = ProfileOf(req, p);
	if (pr == null) return Results.Unauthorized();
	lock (st)
	{
		var r = ReportOf(pr, sid);
		if (r == null) return Results.NotFound();
		r.Completed = true;
		Console.WriteLine($"report: {r.Code} complete with {r.Photos.Count} photo(s), sent to {r.Council.Name}");
		return Json("Complete");
	}
});
app.MapDelete("/api/profile/{p:long}/issueReports/{sid:long}", (HttpRequest req, long p, long sid) =>
{
	var pr = ProfileOf(req, p);
	if (pr == null) return Results.Unauthorized();
	lock (st)
	{
		var r = ReportOf(pr, sid);
		if (r == null) return Results.NotFound();
		st.Reports.Remove(r);
		Console.WriteLine($"report: {r.Code} deleted by profile {p}");
		return Results.Ok();
	}
});

// ---- 20-22: council responses ----
app.MapGet("/api/profile/{p:long}/issueReportsResponse/unreceived", (HttpRequest req, long p) =>
{
	var pr = ProfileOf(req, p);
	if (pr == null) return Results.Unauthorized();
	lock (st)
		return Json(st.Reports.Where(r => r.Profile == pr).SelectMany(r => r.Responses.Where(x => !x.Received).Select(x => new
		{
			x.Id, IssueReportId = r.ServerId, ResponseInitiatedTime = x.Initiated, ResponseTimeProviderTZ = x.ProviderTime,
			ResponseTitle = x.Title, ResponseAlertMessage = $"{r.Council.Name}: {x.Title}", AntennoReportCode = r.Code, ResponseMessage = x.Message
		})).ToList());
});
async Task<IResult> Acknowledge(HttpRequest req, long p, bool viewed)
{
	var pr = ProfileOf(req, p);
	if (pr == null) return Results.Unauthorized();
	var ids = (await Body(req))?.ToObject<List<long>>() ?? new List<long>();
	lock (st)
	{
		var mine = st.Reports.Where(r => r.Profile == pr).SelectMany(r => r.Responses).ToList();
		foreach (var x in mine.Where(x => ids.Contains(x.Id)))
		{
			x.Received = true;
			x.Viewed |= viewed;
		}
		Console.WriteLine($"{(viewed ? "viewed" : "received")}: profile {p} responses [{string.Join(",", ids)}]");
		return Json(mine.Count(x => viewed ? !x.Viewed : !x.Received));
	}
}
app.MapPut("/api/profile/{p:long}/issueReportsResponse/received", (HttpRequest req, long p) => Acknowledge(req, p, false));
app.MapPut("/api/profile/{p:long}/issueReportsResponse/viewed", (HttpRequest req, long p) => Acknowledge(req, p, true));

// ---- 23-26: tracking ----
void Track(JToken action, bool onlyIfNew)
{
	if (onlyIfNew && st.Tracking.Any(t => JToken.DeepEquals(t["DeviceId"], action["DeviceId"]) && JToken.DeepEquals(t["TableName"], action["TableName"])
		&& JToken.DeepEquals(t["RecordId"], action["RecordId"]) && JToken.DeepEquals(t["Activity"], action["Activity"]))) return;
	st.Tracking.Add(action);
	Console.WriteLine($"track: device {action["DeviceId"]} {action["Activity"]} {action["TableName"]} {action["RecordId"]}");
}
app.MapPut("/api/tracking/{deviceId:long}/appstart", (HttpRequest req, long deviceId) =>
{
	if (DeviceOf(req) == null) return Results.Unauthorized();
	lock (st) Track(new JObject { ["DeviceId"] = deviceId, ["Activity"] = "APP_START", ["ActivityDate"] = DateTime.UtcNow }, false);
	return Results.Ok();
});
app.MapPut("/api/tracking", async (HttpRequest req) =>
{
	if (DeviceOf(req) == null) return Results.Unauthorized();
	if (await Body(req) is not JObject a) return Results.BadRequest();
	lock (st) Track(a, false);
	return Results.Ok();
});
app.MapPut("/api/tracking/list", async (HttpRequest req, bool? onlyIfNew) =>
{
	if (DeviceOf(req) == null) return Results.Unauthorized();
	if (await Body(req) is not JArray list) return Results.BadRequest();
	lock (st)
		foreach (var a in list) Track(a, onlyIfNew ?? true);
	return Results.Ok();
});

// ---- logos and geo-IP ----
app.MapGet("/images/logos/{file}", (string file) =>
{
	var c = data.Councils.FirstOrDefault(x => x.LogoFile == file);
	var path = c == null ? null : Path.Combine(dataDir, c.LogoFile);
	return path != null && File.Exists(path) ? Results.File(path, "image/png") : Results.NotFound();
});
app.MapGet("/v1/ip/geo.json", () => data.GeoIP == null ? Results.NotFound() : Json(data.GeoIP));

// ---- operator lines on standard input ----
void Operator(string line)
{
	var m = Regex.Match(line, @"^respond\s+(\S+)\s+(.*?)\s*\|\s*(.*)$");
	if (!m.Success)
	{
		Console.WriteLine("operator: expected: respond <AntennoReportCode> <title> | <message>");
		return;
	}
	lock (st)
	{
		var r = st.Reports.FirstOrDefault(x => string.Equals(x.Code, m.Groups[1].Value, StringComparison.OrdinalIgnoreCase));
		if (r == null)
		{
			Console.WriteLine($"operator: no report {m.Groups[1].Value}");
			return;
		}
		var x = new Resp { Id = st.NextResponse++, Initiated = DateTime.UtcNow, ProviderTime = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified), Title = m.Groups[2].Value, Message = m.Groups[3].Value };
		r.Responses.Add(x);
		Console.WriteLine($"operator: response {x.Id} from {r.Council.Code} to report {r.Code} (ServerId {r.ServerId}, profile {r.Profile.Id}): {x.Title}");
	}
}
app.Lifetime.ApplicationStarted.Register(() =>
{
	Console.WriteLine($"server: {data.Councils.Count} councils, {data.Councils.Sum(c => c.Posts.Count)} posts from {dataPath}; listening on {string.Join(", ", app.Urls)}");
	Task.Run(() =>
	{
		string line;
		while ((line = Console.ReadLine()) != null)
			if (line.Trim() != "") Operator(line.Trim());
	});
});

app.Run();
return 0;

// ---- data file ----
class Data
{
	public string SupportEmailAddress, TermsUrl, PrivacyUrl;
	public JObject GeoIP;
	public List<Council> Councils = new();
}
class Council
{
	public long Id;
	public string Code, Name, LogoFile, Website;
	public Area Area;
	public List<Topic> Topics = new();
	public List<JObject> ReportTypes = new();
	public List<Post> Posts = new();

	// Great-circle distance from the area's centre, in km.
	public bool Covers(double lat, double lng)
	{
		double Rad(double d) => d * Math.PI / 180;
		var a = Math.Pow(Math.Sin(Rad(lat - Area.Lat) / 2), 2) + Math.Cos(Rad(Area.Lat)) * Math.Cos(Rad(lat)) * Math.Pow(Math.Sin(Rad(lng - Area.Lng) / 2), 2);
		return 6371 * 2 * Math.Asin(Math.Sqrt(a)) <= Area.RadiusKm;
	}
	public bool Takes(long typeId, double lat, double lng) => Covers(lat, lng) && ReportTypes.Any(t => (long)t["Id"] == typeId);
}
class Area { public double Lat, Lng, RadiusKm; }
class Topic { public long Id; public string Name; }
class Post
{
	public long Id, TopicId;
	public string Title, ShortDescription, Description, ExternalLinkUrl, ExternalLinkText, PublicPostURL;
	public double PublishFromDays;
	public double? PublishToDays;
	public bool ResponseEnabled;
}

// ---- state in memory ----
class State
{
	public long NextDevice = 101, NextProfile = 1, NextPlace = 1, NextReport = 1001, NextResponse = 1, NextCip = 1;
	public List<Dev> Devices = new();
	public Dictionary<(long, long), long> CipIds = new();
	public List<Report> Reports = new();
	public List<JToken> Tracking = new();
}
class Dev
{
	public long Id;
	public string Uid, Token, GcmToken, MobileDeviceInfo;
	public DateTime Registered, LastActive;
	public Prof Profile;
}
class Prof
{
	public long Id;
	public List<Place> Places = new();
	public HashSet<long> Delivered = new(), Thanked = new(), ExcludedTopics = new();
	public HashSet<(long, long)> ExcludedPlaceTopics = new();
	public List<long> Shares = new();
}
class Place
{
	public long PlaceId;
	public string PlaceName, AddressText, ExternalPlaceId;
	public double Lat, Lng;
}
class Report
{
	public long ServerId, TrackingId;
	public string Code;
	public Prof Profile;
	public Council Council;
	public JObject Body;
	public Dictionary<string, byte[]> Photos = new();
	public bool Completed;
	public List<Resp> Responses = new();
}
class Resp
{
	public long Id;
	public DateTime Initiated, ProviderTime;
	public string Title, Message;
	public bool Received, Viewed;
}
