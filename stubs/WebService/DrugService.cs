// Stand-in for the drug-reference web service at WebHelper.BASE_URL, which can't be had here: the
// routes that WebHelper and UserHelper call, answered from a small data file read at start and from
// the drugs posted since. Lists are JSON arrays and an empty one is "[]"; a drug's mech and misc
// travel as base64 of zlib data, as Drug.UnZipStr reads them.
using System.IO.Compression;
using System.Text;
using System.Text.Json.Nodes;

namespace WebService
{
    public class DrugService
    {
        readonly JsonObject data;
        readonly object gate = new object();

        DrugService(string dataFile)
        {
            data = JsonNode.Parse(File.ReadAllText(dataFile)).AsObject();
            foreach (JsonNode drug in data["drugs"].AsArray())
                foreach (string field in new[] { "mech", "misc" })
                    drug[field] = Zip((string)drug[field]);
        }

        /// <summary>
        /// The web service on url (http://127.0.0.1:PORT; port 0 takes a free one), not yet started.
        /// </summary>
        public static WebApplication Create(string url, string dataFile)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls(url);
            var app = builder.Build();
            new DrugService(dataFile).Map(app);
            return app;
        }

        void Map(WebApplication app)
        {
            const string system = "/api/systems/{s:int}", cat = system + "/cats/{c:int}", subcat = cat + "/subcats/{sc:int}";
            app.MapGet("/api/systems/", () => List("systems"));
            app.MapGet(system + "/", (int s) => List("systems", ("id", s)));
            app.MapGet(system + "/cats/", (int s) => List("cats", ("sys_id", s)));
            app.MapGet(cat + "/", (int s, int c) => List("cats", ("sys_id", s), ("id", c)));
            app.MapGet(cat + "/subcats/", (int s, int c) => List("subcats", ("sys_id", s), ("cat_id", c)));
            app.MapGet(subcat + "/", (int s, int c, int sc) => List("subcats", ("sys_id", s), ("cat_id", c), ("id", sc)));
            app.MapGet(subcat + "/drugs/", (int s, int c, int sc) => List("drugs", ("sys_id", s), ("cat_id", c), ("subcat_id", sc)));
            // A single drug is one object, not an array.
            app.MapGet(subcat + "/drugs/{d:int}/", (int s, int c, int sc, int d) =>
            {
                JsonNode drug = Find("drugs", ("sys_id", s), ("cat_id", c), ("subcat_id", sc), ("id", d)).FirstOrDefault();
                return Json(drug?.ToJsonString() ?? "[]");
            });
            // An id of 0 or none is any; title matches any part of the title, in any case.
            app.MapGet("/api/search", (string entity, int? sys, int? cat, int? subcat, string title) =>
            {
                if (entity != "drugs" && entity != "cats" && entity != "subcats")
                    return Results.NotFound();
                return List(entity, ("sys_id", sys ?? 0), ("cat_id", cat ?? 0), ("subcat_id", subcat ?? 0)).Title(title);
            });
            app.MapGet("/users/login/", (HttpRequest request) => IsUser(request) ? Results.Ok() : Results.Unauthorized());
            app.MapPost(subcat + "/drugs/", async (HttpRequest request, int s, int c, int sc) =>
            {
                if (!IsUser(request))
                    return Results.Unauthorized();
                JsonObject drug = (await JsonNode.ParseAsync(request.Body)).AsObject();
                int id;
                lock (gate)
                {
                    JsonArray drugs = data["drugs"].AsArray();
                    id = drugs.Select(d => (int)d["id"]).DefaultIfEmpty(0).Max() + 1;
                    drug["id"] = id;
                    drug["sys_id"] = s;
                    drug["cat_id"] = c;
                    drug["subcat_id"] = sc;
                    drugs.Add(drug);
                }
                return Results.Text(id.ToString(), "text/plain", statusCode: StatusCodes.Status201Created);
            });
        }

        /// <summary>
        /// The rows of a table whose fields have the given ids; an id of 0 is any.
        /// </summary>
        List<JsonNode> Find(string table, params (string field, int id)[] ids)
        {
            lock (gate)
                return data[table].AsArray()
                    .Where(row => ids.All(f => f.id == 0 || (int)row[f.field] == f.id))
                    .Select(row => row.DeepClone()).ToList();
        }

        Answer List(string table, params (string field, int id)[] ids) => new Answer(Find(table, ids));

        static IResult Json(string json) => Results.Content(json, "application/json");

        bool IsUser(HttpRequest request)
        {
            string header = request.Headers.Authorization.ToString();
            if (!header.StartsWith("Basic "))
                return false;
            string[] pair;
            try
            {
                pair = Encoding.ASCII.GetString(Convert.FromBase64String(header.Substring(6))).Split(':', 2);
            }
            catch (FormatException)
            {
                return false;
            }
            lock (gate)
                return pair.Length == 2 && data["users"].AsArray()
                    .Any(u => (string)u["username"] == pair[0] && (string)u["password"] == pair[1]);
        }

        static string Zip(string text)
        {
            using var output = new MemoryStream();
            using (var zlib = new ZLibStream(output, CompressionLevel.Optimal))
                zlib.Write(Encoding.UTF8.GetBytes(text));
            return Convert.ToBase64String(output.ToArray());
        }

        /// <summary>
        /// A JSON array of rows, which a search narrows by title.
        /// </summary>
        class Answer : IResult
        {
            readonly List<JsonNode> rows;

            public Answer(List<JsonNode> rows) { this.rows = rows; }

            public Answer Title(string title) => string.IsNullOrWhiteSpace(title) ? this
                : new Answer(rows.Where(row => ((string)row["title"]).Contains(title, StringComparison.OrdinalIgnoreCase)).ToList());

            public Task ExecuteAsync(HttpContext context) => Json(new JsonArray(rows.ToArray()).ToJsonString()).ExecuteAsync(context);
        }
    }
}
