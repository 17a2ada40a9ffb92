// Stand-in for the trials REST server the app calls (UrlAPI + PrefAPI): every endpoint the app uses, computed from TrialsState.
using System.Net;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using TrialsServer;
using static TrialsServer.TrialsState;

int port = 5080;
int argAt = Array.IndexOf(args, "--port");
if (argAt >= 0 && argAt + 1 < args.Length) port = int.Parse(args[argAt + 1]);
else if (int.TryParse(Environment.GetEnvironmentVariable("TRIALS_PORT"), out var envPort)) port = envPort;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
var app = builder.Build();
var S = TrialsState.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));
const string P = "/selravan/rest_api/app_mobile";
const string BadChoice = "Select a valid choice. That choice is not one of the available choices.";

IResult Ok(object o, int status = 200) => Results.Json(o, Json, statusCode: status);
IResult Fail(string errors, int status = 200) => Ok(new { success = false, errors }, status);
IResult Done() => Ok(new { success = true });
string SessionUser(HttpContext c) => c.Request.Cookies.TryGetValue("sessionid", out var sid) && S.Sessions.TryGetValue(sid, out var u) ? u : null;
// Django's login_required answers a missing session with a redirect; the app reads 302 as "session expired".
IResult Expired(HttpContext c) => Results.Redirect("/accounts/login/?next=" + Uri.EscapeDataString(c.Request.Path));

void Get(string path, Func<IQueryCollection, string, IResult> h) => app.MapGet(P + path, (HttpContext c) =>
{
    var u = SessionUser(c);
    // Django's login_required builds next from the full path, query string included; this stub
    // passes only Request.Path, so the filters of a request such as /info/trials/?years=... are
    // missing from the redirect.
    if (u == null) return Expired(c);
    lock (S) return h(c.Request.Query, u);
});
void Post(string path, Func<IFormCollection, string, IResult> h) => app.MapPost(P + path, async (HttpContext c) =>
{
    var u = SessionUser(c);
    if (u == null) return Expired(c);
    var f = c.Request.HasFormContentType ? await c.Request.ReadFormAsync() : new FormCollection(null);
    lock (S) return h(f, u);
});
async Task<byte[]> Bytes(IFormFile file)
{
    using var ms = new MemoryStream();
    await file.CopyToAsync(ms);
    return ms.ToArray();
}

// Connectivity probe on the bare UrlAPI.
app.MapMethods("/", new[] { "GET", "HEAD" }, () => Ok(new { success = true, trials = S.Trials.Count, time = DateTime.Now }));

app.MapPost(P + "/auth/login/", async (HttpContext c) =>
{
    var f = c.Request.HasFormContentType ? await c.Request.ReadFormAsync() : new FormCollection(null);
    lock (S)
    {
        var user = S.Users.FirstOrDefault(x => x.Username == f["username"] && x.Password == f["password"]);
        if (user == null) return Fail("Invalid username or password", 401);
        var sid = Guid.NewGuid().ToString("N");
        S.Sessions[sid] = user.Username;
        c.Response.Cookies.Append("sessionid", sid, new CookieOptions { Path = "/", HttpOnly = true });
        return Ok(new { success = true, username = user.Username });
    }
});

// Forgot password: a plain HttpClient without the session.
app.MapGet(P + "/edit/password_change_ask", (string email) =>
{
    lock (S)
    {
        var user = S.Users.FirstOrDefault(x => string.Equals(x.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));
        if (user == null) return Fail("Error: There is no user registered with the email " + email);
        S.PasswordRequests.Add(user.Email);
        return Done();
    }
});

Get("/info/user/", (q, u) =>
{
    var user = S.Users.First(x => x.Username == u);
    return Ok(new { UserValue = new { user.Username, Groups = S.Teams.Where(t => user.Groups.Contains(t.Id)).Select(t => new { t.Id, t.Name }).ToList() } });
});

Get("/info/trials/", (q, u) =>
{
    var user = S.Users.First(x => x.Username == u);
    List<string> Split(string v) => (v ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
    var trials = S.Trials.Where(t => user.Groups.Contains(t.Owner_group_id));
    if (q.ContainsKey("trial")) trials = trials.Where(t => t.Id == Id(q["trial"]));
    var years = Split(q["years"]);
    if (years.Count > 0) trials = trials.Where(t => years.Contains(t.Year));
    var teams = Split(q["teams"]).Select(Id).ToList();
    if (teams.Count > 0) trials = trials.Where(t => teams.Contains(t.Owner_group_id));
    var inds = Split(q["indications"]).Select(Id).Where(i => i >= 1 && i <= StateNames.Length).Select(i => StateNames[i.Value - 1]).ToList();
    if (inds.Count > 0) trials = trials.Where(t => t.Indications.Any(inds.Contains));
    return Ok(new { Trials = trials.Select(S.TrialView).ToList() });
});

Get("/info/predefined_evaluations/", (q, u) => Ok(new
{
    PredefinedEvaluations = S.Predefined.Where(p => p.Indication == Id(q["indication"])).Select(p => new
    {
        p.Name, p.Description,
        Predefined_Combintaions = p.Combinations.Select(c => new
        {
            Organism_type = S.OrganismTypes.Where(o => o.Id == c.Organism_type).Select(S.PredefinedOrganismTypeView).FirstOrDefault(),
            Eval_method_type = S.EvalMethods.Where(m => m.Id == c.Eval_method_type).Select(m => new { m.Id, m.Name }).First(),
            Rating_type = S.RatingTypes.Where(r => r.Id == c.Rating_type).Select(r => new { r.Id, r.Code }).First(),
            Part_rated = S.PartRatedView(c.Part_rated),
            c.Sample_class, c.Sample_size, c.Subsamples_number
        }).ToList()
    }).ToList()
}));

Get("/info/predefined_evaluations/last_update/", (q, u) => Ok(new { Last_update = S.LastUpdate }));

Get("/info/organism_types_by_indication/", (q, u) => Ok(new
{
    Organisms = S.OrganismTypes.Where(o => S.OrganismCodes.Any(c => c.Id == o.OrganismCode && c.Indication == Id(q["indication"])))
        .Select(S.PredefinedOrganismTypeView).ToList()
}));

Get("/info/organism_codes/", (q, u) =>
{
    var crop = q.ContainsKey("crop") ? S.FindCrop(Id(q["crop"])).c?.CropType ?? "" : null;
    return Ok(new
    {
        Organism_Codes = S.OrganismCodes.Where(c => c.Indication == Id(q["indication"]) && (crop == null || c.Crops.Count == 0 || c.Crops.Contains(crop)))
            .Select(c => new { c.Id, c.code, c.Scientific_name }).ToList()
    });
});

Get("/info/organism_indications/", (q, u) => Ok(new { Indications = S.Indications.Select(i => new { i.Name, i.Code }).ToList() }));

Get("/info/organism_types/", (q, u) => Ok(new
{
    Organisms = S.OrganismTypes.Where(o => o.OrganismCode == Id(q["organism_code"]))
        .Select(o => new { o.Id, o.Name, o.Complete_name, o.Gs_from_code, o.Gs_to_code }).ToList()
}));

Get("/info/rating_types/", (q, u) =>
{
    var code = S.OrganismCodes.FirstOrDefault(c => c.Id == Id(q["organism_code"]));
    return Ok(new { Rating_types = S.RatingTypes.Where(r => code != null && r.Indications.Contains(code.Indication)).Select(r => new { r.Id, r.Code, r.Description }).ToList() });
});

Get("/info/eval_method_types/", (q, u) =>
{
    var code = S.OrganismCodes.FirstOrDefault(c => c.Id == Id(q["organism_code"]));
    var rating = Id(q["rating_type"]);
    return Ok(new
    {
        Evaluation_method_types = S.EvalMethods.Where(m => code != null && rating != null && m.RatingTypes.Contains(rating.Value)
            && S.RatingTypes.Any(r => r.Id == rating && r.Indications.Contains(code.Indication))).Select(m => new { m.Id, m.Name, m.Description }).ToList()
    });
});

Get("/info/photo_types/", (q, u) => Ok(new { Photo_types = S.PhotoTypes.Select(p => new { p.Id, p.Name, p.Description }).ToList() }));

Get("/info/part_rated_codes/", (q, u) => Ok(new
{
    Part_rated_codes = S.PartRatedCodes.Where(c => c.PhotoTypes.Contains(Id(q["photo_type"]) ?? -1)).Select(c => new { c.Id, c.Code }).ToList()
}));

Get("/info/assessments/", (q, u) =>
{
    var trial = S.Trials.FirstOrDefault(t => t.Id == Id(q["trial_id"]));
    if (trial == null) return Fail("Wrong parameters", 400);
    return Ok(new { Trial_assessments = trial.Assessments.OrderBy(a => a.EvDate).ThenBy(a => a.EvNumber).Select(a => S.AssView(trial, a)).ToList() });
});

Get("/info/plots/", (q, u) =>
{
    var (t, a) = S.FindAss(Id(q["assessment"]));
    if (a == null) return Fail("Wrong parameters", 400);
    return Ok(new { success = true, plots = t.Plots });
});

Get("/info/samples_decimal/", (q, u) =>
{
    var (t, a) = S.FindAss(Id(q["assessment"]));
    var plot = t?.Plots.FirstOrDefault(p => p.Id == Id(q["plot"]));
    if (plot == null) return Fail("Wrong parameters", 400);
    return Ok(new
    {
        samples = S.Samples.Where(s => s.AssessmentId == a.Id && s.PlotId == plot.Id).OrderBy(s => s.Order).ThenBy(s => s.PartRatedId).Select(s => new
        {
            order = s.Order,
            plot = new { plot.Id, plot.Number, plot.TreatNumber },
            part_rated = S.PartsRated.Where(p => p.Id == s.PartRatedId).Select(p => new { p.Id, p.Name }).FirstOrDefault(),
            evaluations = s.Evaluations
        }).ToList()
    });
});

Post("/edit/assessment/", (f, u) =>
{
    var (t, a) = S.FindAss(Id(f["assessment"]));
    string evNumber = f["ev_number"];
    if (a == null || string.IsNullOrWhiteSpace(evNumber) || !DateTime.TryParse(f["ev_date"], out var evDate)) return Fail("Wrong parameters");
    if (t.Assessments.Any(x => x != a && x.EvNumber == evNumber)) return Fail($"The assessment {evNumber} already exists in the trial {t.Code}");
    a.EvNumber = evNumber;
    a.EvDate = evDate.ToString("yyyy-MM-dd");
    if (f.ContainsKey("comment")) a.Comment = f["comment"];
    return Done();
});

// Shared by /edit/evaluation/ and /import/image/: checks the assessment, plot, part rated and combinations.
string CheckSample(IFormCollection f, out AssS a, out PlotS plot, out long partRated, out List<EvalS> evals)
{
    TrialS t;
    (t, a) = S.FindAss(Id(f["assessment"]));
    plot = t?.Plots.FirstOrDefault(p => p.Id == Id(f["plot"]));
    partRated = Id(f["part_rated"]) ?? 0;
    evals = null;
    try { evals = ParseEvals(f["combinations"]); } catch (Exception) { }
    long pr = partRated;
    if (a == null || plot == null || evals == null || !S.PartsRated.Any(p => p.Id == pr)) return "Wrong parameters";
    var ids = Combs(a).Select(c => c.Id).ToHashSet();
    return evals.All(e => ids.Contains(e.combination_id)) ? null : "Error. The combination does not belong to the assessment.";
}

Post("/edit/evaluation/", (f, u) =>
{
    var error = CheckSample(f, out var a, out var plot, out var partRated, out var evals);
    var number = Id(f["number"]);
    if (error == null && number == null) error = "Wrong parameters";
    if (error != null) return Fail(error);
    var sample = S.Samples.FirstOrDefault(s => s.AssessmentId == a.Id && s.PlotId == plot.Id && s.PartRatedId == partRated && s.Order == number);
    if (sample == null) S.Samples.Add(sample = new SampleS { AssessmentId = a.Id, PlotId = plot.Id, PartRatedId = partRated, Order = number.Value });
    foreach (var e in evals)
    {
        sample.Evaluations.RemoveAll(x => x.combination_id == e.combination_id);
        sample.Evaluations.Add(e);
    }
    if (f.ContainsKey("sample_comment")) sample.Comment = f["sample_comment"];
    return Done();
});

Post("/edit/assessment_subsamples/", (f, u) =>
{
    var (t, a) = S.FindAss(Id(f["assessment"]));
    var partRated = Id(f["part_rated"]);
    var value = Id(f["value"]);
    var combs = a == null ? new List<CombS>() : Combs(a).Where(c => c.PartRated == partRated).ToList();
    if (combs.Count == 0 || value == null || value < 1) return Fail("Wrong parameters");
    combs.ForEach(c => c.Subsamples_number = value.Value);
    return Done();
});

Post("/edit/crop_gs/", (f, u) =>
{
    var (a, crop) = S.FindCrop(Id(f["crop"]));
    if (crop == null) return Fail("Wrong parameters");
    crop.GsFrom = f["gs_from"];
    crop.GsTo = f["gs_to"];
    return Done();
});

Post("/edit/organism_gs/", (f, u) =>
{
    var org = S.FindOrg(Id(f["organism"]));
    if (org == null) return Fail("Wrong parameters");
    if (S.Code(org).Indication != 2) return Fail("The GS can only be changed for a herbicide organism");
    org.GsFrom = f["gs_from"];
    org.GsTo = f["gs_to"];
    return Done();
});

Post("/edit/trial/", (f, u) =>
{
    var trial = S.Trials.FirstOrDefault(t => t.Id == Id(f["trial_id"]));
    var lat = Num(f["latitude"]);
    var lon = Num(f["longitude"]);
    if (trial == null || lat == null || lon == null) return Fail("Wrong parameters");
    trial.Positioning = new() { ["Latitude"] = lat, ["Longitude"] = lon, ["Altitude"] = Num(f["altitude"]), ["Altitude_ref"] = Num(f["altitude_ref"]) };
    return Done();
});

Post("/add/duplicate_assessment/", (f, u) =>
{
    var (t, a) = S.FindAss(Id(f["assessment"]));
    string evNumber = f["ev_number"];
    if (a == null || string.IsNullOrWhiteSpace(evNumber) || !DateTime.TryParse(f["ev_date"], out var evDate)) return Fail("Wrong parameters");
    if (t.Assessments.Any(x => x.EvNumber == evNumber)) return Fail($"The assessment {evNumber} already exists in the trial {t.Code}");
    t.Assessments.Add(new AssS { Id = S.NextId(), EvNumber = evNumber, EvDate = evDate.ToString("yyyy-MM-dd"), User = u, Use = a.Use, Crops = S.CopyCrops(a) });
    return Done();
});

// Two-step add: confirmation=false reports where it would be used (use 0 = already there, 1 = training, 2 = assessment).
Post("/add/combination/", (f, u) =>
{
    var (a, crop) = S.FindCrop(Id(f["crop"]));
    var type = f.ContainsKey("organism_type") ? S.OrganismTypes.FirstOrDefault(o => o.Id == Id(f["organism_type"])) : null;
    var code = S.OrganismCodes.FirstOrDefault(c => c.Id == (type != null ? type.OrganismCode : Id(f["organism_code"])));
    var eval = S.EvalMethods.FirstOrDefault(m => m.Id == Id(f["eval_method"]));
    var rating = S.RatingTypes.FirstOrDefault(r => r.Id == Id(f["rating_type"]));
    var prCode = S.PartRatedCodes.FirstOrDefault(c => c.Id == Id(f["part_rated_code"]));
    var photo = S.PhotoTypes.FirstOrDefault(p => p.Id == Id(f["photo_type"]));
    var field = crop == null ? "crop" : code == null ? (type == null && f.ContainsKey("organism_type") ? "organism_type" : "organism_code")
        : eval == null ? "eval_method" : rating == null ? "rating_type" : prCode == null ? "part_rated_code" : photo == null ? "photo_type" : null;
    if (field != null) return Fail($"{field}: {BadChoice}", 400);
    var sampleClass = Id(f["sample_class"]);
    if (sampleClass == null) return Fail("sample_class: Enter a whole number.", 400);
    var partRated = S.PartsRated.FirstOrDefault(p => p.PartRatedCode == prCode.Id && p.PhotoType == photo.Id);
    var org = crop.Organisms.FirstOrDefault(o => o.OrganismCode == code.Id && o.OrganismType == type?.Id);
    int use = a.Use == "TRAINING" ? 1 : 2;
    if (org != null && partRated != null && org.Combinations.Any(c => c.EvalMethodType == eval.Id && c.RatingType == rating.Id && c.PartRated == partRated.Id))
        return Ok(new { success = false, use = 0, errors = "Selected combination already exists" });
    if (!string.Equals(f["confirmation"], "true", StringComparison.OrdinalIgnoreCase))
        return Ok(new { success = false, use, errors = "Confirmation needed: the combination will be added for " + a.Use });
    if (partRated == null) S.PartsRated.Add(partRated = new PartRatedS { Id = S.NextId(), Name = prCode.Code, PartRatedCode = prCode.Id, PhotoType = photo.Id });
    if (org == null) crop.Organisms.Add(org = new OrgS { Id = S.NextId(), OrganismCode = code.Id, OrganismType = type?.Id });
    if (f.ContainsKey("gs_from")) org.GsFrom = f["gs_from"];
    if (f.ContainsKey("gs_to")) org.GsTo = f["gs_to"];
    org.Combinations.Add(new CombS
    {
        Id = S.NextId(), EvalMethodType = eval.Id, RatingType = rating.Id, PartRated = partRated.Id, Class = sampleClass.ToString(), Use = a.Use,
        Sample_size = Num(f["sample_size"]), Subsamples_number = Id(f["subsamples_number"]) ?? 1
    });
    return Ok(new { success = true, use });
});

app.MapPost(P + "/import/image/", async (HttpContext c) =>
{
    var u = SessionUser(c);
    if (u == null) return Expired(c);
    var f = await c.Request.ReadFormAsync();
    var file = f.Files["file"];
    var bytes = file == null ? null : await Bytes(file);
    lock (S)
    {
        var error = CheckSample(f, out var a, out var plot, out var partRated, out var evals);
        if (error == null && file == null) error = "Wrong parameters";
        if (error != null) return Fail(error);
        long order = 1 + S.Samples.Where(s => s.AssessmentId == a.Id && s.PlotId == plot.Id && s.PartRatedId == partRated).Select(s => s.Order).DefaultIfEmpty(0).Max();
        S.Samples.Add(new SampleS
        {
            AssessmentId = a.Id, PlotId = plot.Id, PartRatedId = partRated, Order = order, Evaluations = evals, Comment = f["sample_comment"],
            ImageName = file.FileName, Image = bytes, Latitude = f["latitude"], Longitude = f["longitude"], Altitude = f["altitude"], Angle = f["angle"]
        });
        return Done();
    }
});

foreach (var (path, kind) in new[] { ("/import/general_image/", "image"), ("/import/general_video/", "video") })
    app.MapPost(P + path, async (HttpContext c) =>
    {
        var u = SessionUser(c);
        if (u == null) return Expired(c);
        var f = await c.Request.ReadFormAsync();
        var file = f.Files["file"];
        var bytes = file == null ? null : await Bytes(file);
        lock (S)
        {
            var (t, a) = S.FindAss(Id(f["assessment"]));
            if (a == null || file == null) return Fail("Wrong parameters");
            S.Media.Add(new MediaS
            {
                Id = S.NextId(), AssessmentId = a.Id, Kind = kind, FileName = file.FileName, Bytes = bytes,
                Latitude = f["latitude"], Longitude = f["longitude"], Altitude = f["altitude"], Angle = f["angle"]
            });
            return Done();
        }
    });

await app.StartAsync();
Console.WriteLine("Trials server stand-in listening on " + string.Join(", ", app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses));
await app.WaitForShutdownAsync();

public partial class Program { }
