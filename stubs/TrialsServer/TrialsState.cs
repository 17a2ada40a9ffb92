// Stand-in for the trials REST server's data: users, teams, lookups, trials, assessments, samples and uploads, kept in memory and seeded from seed.json.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace TrialsServer;

public class UserS { public string Username, Password, Email; public List<long> Groups = new(); }
public class TeamS { public long Id; public string Name; }
public class IndicationS { public long Code; public string Name; }
public class OrganismCodeS { public long Id, Indication; public string code, Scientific_name; public List<string> Crops = new(); }
public class OrganismTypeS { public long Id, OrganismCode; public string Name, Complete_name, Gs_from_code, Gs_to_code; }
public class RatingTypeS { public long Id; public string Code, Description; public List<long> Indications = new(); }
public class EvalMethodS { public long Id; public string Name, Description; public List<long> RatingTypes = new(); }
public class PhotoTypeS { public long Id; public string Code, Name, Description; }
public class PartRatedCodeS { public long Id; public string Code; public List<long> PhotoTypes = new(); }
public class PartRatedS { public long Id, PartRatedCode, PhotoType; public string Name; }
public class PredefinedS { public long Indication; public string Name, Description; public List<PredefinedCombS> Combinations = new(); }
public class PredefinedCombS { public long? Organism_type; public long Eval_method_type, Rating_type, Part_rated, Sample_class, Subsamples_number; public decimal? Sample_size; }
public class TrialS { public long Id, Owner_group_id; public string Code, Title, Year, Use; public List<string> Indications = new(); public List<PlotS> Plots = new(); public JsonObject Positioning; public List<AssS> Assessments = new(); }
public class PlotS { public long Id, Number, TreatNumber, Block, ColumnNumber; }
public class AssS { public long Id; public string EvNumber, EvDate, Comment = "", User, Use; public List<CropS> Crops = new(); }
public class CropS { public long Id; public string CropType, Variety, GsFrom = "", GsTo = ""; public List<OrgS> Organisms = new(); }
public class OrgS { public long Id, OrganismCode; public long? OrganismType; public string GsFrom = "", GsTo = ""; public List<CombS> Combinations = new(); }
public class CombS { public long Id, EvalMethodType, RatingType, PartRated, Subsamples_number = 1; public string Class = "1", Use; public decimal? Sample_size; }
public class SampleS { public long AssessmentId, PlotId, PartRatedId, Order; public List<EvalS> Evaluations = new(); public string Comment, ImageName, Latitude, Longitude, Altitude, Angle; [JsonIgnore] public byte[] Image; }
public class EvalS { public long combination_id; public JsonNode value; public bool? Missing; }
public class MediaS { public long Id, AssessmentId; public string Kind, FileName, Latitude, Longitude, Altitude, Angle; public byte[] Bytes; }

public class TrialsState
{
    public static readonly JsonSerializerOptions Json = new()
    {
        IncludeFields = true, PropertyNamingPolicy = null, PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true
    };
    // The app's TrialsPage.State enum, numbered from 1; the trial filter sends (int)State.X.
    public static readonly string[] StateNames = { "Insecticide", "Herbicide", "Fungicide", "Disease", "PGR", "SeedTreatment", "Variety" };

    public List<UserS> Users = new();
    public List<TeamS> Teams = new();
    public List<IndicationS> Indications = new();
    public List<OrganismCodeS> OrganismCodes = new();
    public List<OrganismTypeS> OrganismTypes = new();
    public List<RatingTypeS> RatingTypes = new();
    public List<EvalMethodS> EvalMethods = new();
    public List<PhotoTypeS> PhotoTypes = new();
    public List<PartRatedCodeS> PartRatedCodes = new();
    public List<PartRatedS> PartsRated = new();
    public List<PredefinedS> Predefined = new();
    public List<TrialS> Trials = new();
    public List<SampleS> Samples = new();
    [JsonIgnore] public List<MediaS> Media = new();
    [JsonIgnore] public Dictionary<string, string> Sessions = new();
    [JsonIgnore] public List<string> PasswordRequests = new();
    [JsonIgnore] public DateTime LastUpdate = DateTime.Now;
    long nextId;

    // Seed dates may be "today", "today-7" or "yyyy-MM-dd"; years "current", "current-1" or a number.
    public static TrialsState Load(string path)
    {
        var s = JsonSerializer.Deserialize<TrialsState>(File.ReadAllText(path), Json);
        foreach (var t in s.Trials)
        {
            if (t.Year.StartsWith("current")) t.Year = (DateTime.Today.Year + Offset(t.Year, "current")).ToString();
            foreach (var a in t.Assessments)
            {
                if (a.EvDate.StartsWith("today")) a.EvDate = DateTime.Today.AddDays(Offset(a.EvDate, "today")).ToString("yyyy-MM-dd");
                foreach (var o in a.Crops.SelectMany(c => c.Organisms).Where(o => o.OrganismType != null))
                    o.OrganismCode = s.OrganismTypes.First(x => x.Id == o.OrganismType).OrganismCode;
            }
        }
        s.nextId = 1 + s.Trials.SelectMany(t => t.Plots.Select(p => p.Id).Append(t.Id).Concat(t.Assessments.SelectMany(AllIds)))
            .Concat(s.PartsRated.Select(p => p.Id)).Max();
        return s;
    }

    static int Offset(string v, string word) => v == word ? 0 : int.Parse(v.Substring(word.Length));
    static IEnumerable<long> AllIds(AssS a) => a.Crops.SelectMany(c => c.Organisms.SelectMany(o => o.Combinations.Select(cb => cb.Id).Append(o.Id)).Append(c.Id)).Append(a.Id);

    public long NextId() => nextId++;
    public static string Today => DateTime.Today.ToString("yyyy-MM-dd");

    public (TrialS t, AssS a) FindAss(long? id) => Trials.SelectMany(t => t.Assessments.Select(a => (t, a))).FirstOrDefault(x => x.a.Id == id);
    public (AssS a, CropS c) FindCrop(long? id) => Trials.SelectMany(t => t.Assessments).SelectMany(a => a.Crops.Select(c => (a, c))).FirstOrDefault(x => x.c.Id == id);
    public OrgS FindOrg(long? id) => Trials.SelectMany(t => t.Assessments).SelectMany(a => a.Crops).SelectMany(c => c.Organisms).FirstOrDefault(o => o.Id == id);
    public static IEnumerable<CombS> Combs(AssS a) => a.Crops.SelectMany(c => c.Organisms).SelectMany(o => o.Combinations);

    public OrganismCodeS Code(OrgS o) => OrganismCodes.First(x => x.Id == o.OrganismCode);
    public string OrgName(OrgS o) => o.OrganismType != null ? OrganismTypes.First(x => x.Id == o.OrganismType).Name : Code(o).code;

    public static long? Id(string v) => double.TryParse(v?.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? (long)d : null;
    public static decimal? Num(string v) => decimal.TryParse(v?.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : null;

    // The app's combinations text: [{"id":57, "value":3},{"id":58, "value":0,"missing":true}]; values may be written ".5".
    public static List<EvalS> ParseEvals(string text)
    {
        var arr = (JsonArray)JsonNode.Parse(Regex.Replace(text, @":\s*(-?)\.(\d)", ":${1}0.$2"));
        return arr.Select(n =>
        {
            bool missing = n["missing"]?.GetValue<bool>() == true;
            return new EvalS { combination_id = Id(n["id"].ToString()).Value, value = missing ? null : n["value"]?.DeepClone(), Missing = missing ? true : null };
        }).ToList();
    }

    int NumImages(AssS a) => Samples.Count(s => s.AssessmentId == a.Id && s.Image != null) + Media.Count(m => m.AssessmentId == a.Id && m.Kind == "image");

    public object TrialView(TrialS t)
    {
        var ass = t.Assessments;
        string Latest(IEnumerable<AssS> l) => l.Select(a => a.EvDate).DefaultIfEmpty("0001-01-01").Max();
        var orgs = ass.SelectMany(a => a.Crops).SelectMany(c => c.Organisms).ToList();
        var withSamples = ass.Where(a => Samples.Any(s => s.AssessmentId == a.Id)).ToList();
        return new
        {
            t.Id, t.Code, t.Title, Year = int.Parse(t.Year), t.Use, t.Owner_group_id,
            Crops = ass.SelectMany(a => a.Crops).Select(c => c.CropType).Distinct().ToList(),
            Organisms = orgs.Select(OrgName).Distinct().ToList(),
            Organism_codes = orgs.Select(o => Code(o).code).Distinct().Select(n => new { Name = n }).ToList(),
            NumAssessments = ass.Count, NumImages = ass.Sum(NumImages), NumPlots = t.Plots.Count,
            Latest_assessment_date = withSamples.Count > 0 ? Latest(withSamples) : Latest(ass),
            Latest_assessment_date_ignoring_samples = Latest(ass),
            Latest_assessment_date_ignoring_samples_until_today = Latest(ass.Where(a => string.CompareOrdinal(a.EvDate, Today) <= 0)),
            t.Plots, t.Positioning
        };
    }

    public object PartRatedView(long id)
    {
        var p = PartsRated.First(x => x.Id == id);
        var code = PartRatedCodes.First(x => x.Id == p.PartRatedCode);
        var pt = PhotoTypes.First(x => x.Id == p.PhotoType);
        return new { p.Id, p.Name, PartRatedCode = new { code.Id, code.Code }, PhotoType = new { pt.Id, pt.Code, pt.Name } };
    }

    public object AssView(TrialS t, AssS a)
    {
        var samples = Samples.Where(s => s.AssessmentId == a.Id).ToList();
        var combs = Combs(a).ToList();
        long order = 0;
        return new
        {
            a.Id, TrialId = t.Id, CodeTrial = t.Code, a.EvNumber, a.EvDate, a.Comment, a.User, a.Use,
            NumImages = NumImages(a), NumPlots = t.Plots.Count, NumVideos = Media.Count(m => m.AssessmentId == a.Id && m.Kind == "video"),
            NumPlotsWithImages = samples.Where(s => s.Image != null).Select(s => s.PlotId).Distinct().Count(),
            NumPlotsWithAssessments = samples.Select(s => s.PlotId).Distinct().Count(),
            SampleTypes = combs.Select(c => PhotoTypes.First(p => p.Id == PartsRated.First(x => x.Id == c.PartRated).PhotoType).Name).Distinct().ToList(),
            PartsRated = combs.Select(c => c.PartRated).Distinct().Select(id => PartsRated.First(x => x.Id == id)).Select(p => new { p.Id, p.Name }).ToList(),
            Crops = a.Crops.Select(c => new
            {
                c.Id, CropType = new { Name = c.CropType }, c.Variety, c.GsFrom, c.GsTo,
                Organisms = c.Organisms.Select(o => new
                {
                    o.Id, OrganismType = new { Name = OrgName(o), Code(o).Indication }, o.GsFrom, o.GsTo,
                    Combinations = o.Combinations.Select(cb => new
                    {
                        cb.Id, ServerOrder = ++order, cb.Class, cb.Use, cb.Sample_size, cb.Subsamples_number,
                        PartRated = PartRatedView(cb.PartRated),
                        RatingType = RatingTypes.Where(r => r.Id == cb.RatingType).Select(r => new { r.Id, r.Code }).First(),
                        EvalMethodType = EvalMethods.Where(m => m.Id == cb.EvalMethodType).Select(m => new { m.Id, m.Name }).First()
                    }).ToList()
                }).ToList()
            }).ToList()
        };
    }

    public object PredefinedOrganismTypeView(OrganismTypeS o) => new { o.Id, o.Name, CompleteName = o.Complete_name, GsFromCode = o.Gs_from_code, GsToCode = o.Gs_to_code };

    // Copy of an assessment's crop → organism → combination tree, same order, new ids.
    public List<CropS> CopyCrops(AssS a)
    {
        var crops = JsonSerializer.Deserialize<List<CropS>>(JsonSerializer.Serialize(a.Crops, Json), Json);
        foreach (var c in crops)
        {
            c.Id = NextId();
            foreach (var o in c.Organisms)
            {
                o.Id = NextId();
                foreach (var cb in o.Combinations) cb.Id = NextId();
            }
        }
        return crops;
    }
}
