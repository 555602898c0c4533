// Stand-in for the backend the app talks to (AuthenticationService: /v1/Account; ApiClientService: /sync/v1/...;
// the "Ask Debi" job dispatcher): serves the records of the JsonStore changed since the time the app sends, checks
// passwords against the users' Identity hashes, issues the bearer tokens the sync calls must carry, and keeps what
// the app uploads. It listens on 127.0.0.1 only and answers for any host name, so the app reaches it through its
// settings or through the phone's HTTP proxy setting.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace AlviLin.Stubs.Server
{
    public static class ServerApp
    {
        private static readonly TimeSpan TokenLifetime = TimeSpan.FromHours(12);

        // The speed a route of the Directions stand-in is driven at, in km/h.
        private const double DrivingSpeed = 40;

        // Route names of the "modified since" and "Delta" pulls, and the store collection behind each.
        private static readonly Dictionary<string, string> Pulls = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["AlviLinUsers"] = "Users", ["AssetTypes"] = "AssetTypes", ["WorkCycles"] = "WorkCycles",
            ["Organisations"] = "Organisations", ["GlobalAttributes"] = "GlobalAttributes", ["OptionLists"] = "OptionLists",
            ["DeviceProfiles"] = "DeviceProfiles", ["Workflows"] = "Workflows", ["Workstreams"] = "Workstreams",
            ["WorkflowItems"] = "WorkflowItems", ["WorkflowTaskRules"] = "WorkflowTaskRules", ["ValidationRules"] = "ValidationRules",
            ["PrePopulationAttributes"] = "PrePopulationAttributes", ["Jobs"] = "Jobs", ["JobLocations"] = "JobLocations",
            ["JobContacts"] = "JobContacts", ["JobAttributes"] = "JobAttributes", ["JobItems"] = "JobItems",
            ["JobNotes"] = "JobNotes", ["JobAssets"] = "JobAssets", ["JobTaskItems"] = "JobTaskItems"
        };

        // Collections whose records hang off a job by JobId, or off a job item by JobItemId.
        private static readonly string[] JobChildren = { "JobLocations", "JobContacts", "JobAttributes", "JobItems", "JobAssets" };

        /// <summary>
        /// Settings (command line "--Port 5080 --DataFolder dir --Seed file", or the environment):
        /// Port (default 5080), DataFolder (default "server-data" beside the program), Seed (default the
        /// seed.json shipped beside the program).
        /// </summary>
        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var port = builder.Configuration.GetValue("Port", 5080);
            var dataFolder = builder.Configuration["DataFolder"] ?? Path.Combine(AppContext.BaseDirectory, "server-data");
            var seed = builder.Configuration["Seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            builder.Logging.SetMinimumLevel(LogLevel.Warning);

            var app = builder.Build();
            var store = new JsonStore(seed, dataFolder);
            var hasher = new PasswordHasher<object>();

            // ---- account (AuthenticationService) ----
            app.MapPost("/v1/Account/Login", async (HttpContext ctx) =>
            {
                var body = await ReadBody(ctx);
                var userName = body?["username"]?.ToString() ?? "";
                var password = body?["password"]?.ToString() ?? "";
                JsonObject user;
                lock (store.Sync)
                {
                    user = store.Records("Users").FirstOrDefault(u =>
                        string.Equals(u["UserName"]?.ToString(), userName, StringComparison.OrdinalIgnoreCase));
                }
                var hash = user?["PasswordHash"]?.ToString();
                if (user == null || hash == null || user["IsActive"]?.GetValue<bool>() != true || user["IsDeleted"]?.GetValue<bool>() == true
                    || hasher.VerifyHashedPassword(null, hash, password) == PasswordVerificationResult.Failed)
                {
                    return Results.Unauthorized();
                }
                var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
                // Tokens are kept in the store, so a device's session outlives a restart of the server.
                lock (store.Sync)
                {
                    store.Collection("Tokens").Add(new JsonObject
                    {
                        ["Id"] = token,
                        ["UserId"] = JsonStore.IdOf(user),
                        ["Expires"] = DateTime.UtcNow.Add(TokenLifetime).ToString("o", System.Globalization.CultureInfo.InvariantCulture)
                    });
                    store.Save();
                }
                return Results.Json(token);
            });

            app.MapGet("/v1/Account/ChallengeToken", (HttpContext ctx) =>
                CurrentUser(ctx, store) != null ? Results.Ok() : Results.Unauthorized());

            // ---- unauthenticated: the login page's logo, files, and the dispatcher ----
            app.MapGet("/sync/v1/ServiceProvider/LogoUrl", (HttpContext ctx) =>
            {
                string logo;
                lock (store.Sync) logo = store.Root["ServiceProvider"]?["LogoFile"]?.ToString();
                return logo == null ? Results.NotFound() : Results.Json($"{ctx.Request.Scheme}://{ctx.Request.Host}/files/{logo}");
            });

            app.MapGet("/files/{name}", (string name) =>
            {
                var path = Path.Combine(AppContext.BaseDirectory, "files", Path.GetFileName(name));
                return File.Exists(path) ? Results.File(path, "image/png") : Results.NotFound();
            });

            app.MapPost("/bestjob", async (HttpContext ctx) =>
            {
                var body = await ReadBody(ctx);
                lock (store.Sync)
                {
                    return AssignNearestJob(store, body?["user"]?.ToString(),
                        Number(body?["location"]?["latitude"]), Number(body?["location"]?["longitude"]));
                }
            });

            // ---- Directions (CustomMap.CalculateRoute): one route of one leg, the straight line at a fixed speed ----
            app.MapGet("/maps/api/directions/json", (string origin, string destination) =>
            {
                // This route imitates Google's Directions API. That API also accepts addresses and
                // place ids, and it returns road routes with polylines, steps and start and end
                // locations. Here origin and destination must be "lat,lng" pairs, since anything
                // else fails to parse. Other query values, such as a key or a travel mode, are
                // ignored. The single leg carries only distance and duration.
                var from = origin.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                var to = destination.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                var km = Distance(from[0], from[1], to[0], to[1]);
                var minutes = (int)Math.Ceiling(km / DrivingSpeed * 60);
                var leg = new
                {
                    distance = new { text = km.ToString("0.0", CultureInfo.InvariantCulture) + " km", value = (int)Math.Round(km * 1000) },
                    duration = new { text = minutes + " mins", value = minutes * 60 }
                };
                return Results.Json(new { status = "OK", routes = new[] { new { legs = new[] { leg } } } });
            });

            // ---- sync API (ApiClientService), bearer token required ----
            var sync = app.MapGroup("/sync/v1");
            sync.AddEndpointFilter(async (context, next) =>
                CurrentUser(context.HttpContext, store) == null ? Results.Unauthorized() : await next(context));

            sync.MapGet("/ControlTypes", () => Serve(store, "ControlTypes", DateTime.MinValue));

            foreach (var route in new[] { "modified", "ByLastModified", "modifiedV2" })
            {
                sync.MapGet("/{collection}/" + route + "/{since}", (string collection, string since) =>
                    Pulls.TryGetValue(collection, out var name) ? Serve(store, name, JsonStore.ParseTime(since)) : Results.NotFound());
            }

            // Delta: the app sends what it holds ({Id, ModifiedTime}); it gets what it lacks or holds in an older state.
            foreach (var route in new[] { "Delta", "Delta2", "DeltaByUser" })
            {
                sync.MapPost("/{collection}/" + route, async (string collection, HttpContext ctx) =>
                {
                    if (!Pulls.TryGetValue(collection, out var name))
                        return Results.NotFound();
                    var held = (JsonStore.Clean(await ReadBody(ctx)) as JsonArray ?? new JsonArray()).OfType<JsonObject>()
                        .GroupBy(m => m["Id"]?.ToString() ?? "", StringComparer.OrdinalIgnoreCase)
                        .ToDictionary(g => g.Key, g => g.Max(JsonStore.ModifiedTime), StringComparer.OrdinalIgnoreCase);
                    lock (store.Sync)
                    {
                        return Json(store.Records(name).Where(r =>
                            !held.TryGetValue(JsonStore.IdOf(r), out var time) || JsonStore.ModifiedTime(r) > time));
                    }
                });
            }

            // Active-workflow pulls: the body lists the workflow ids whose items or task rules are wanted.
            sync.MapPost("/WorkflowItems/active/{since}", async (string since, HttpContext ctx) =>
            {
                var workflows = Ids(await ReadBody(ctx));
                lock (store.Sync)
                {
                    return Json(Changed(store, "WorkflowItems", JsonStore.ParseTime(since))
                        .Where(i => workflows.Contains(i["WorkflowId"]?.ToString() ?? "")));
                }
            });
            sync.MapPost("/WorkflowTaskRules/active/{since}", async (string since, HttpContext ctx) =>
            {
                var workflows = Ids(await ReadBody(ctx));
                lock (store.Sync)
                {
                    var tasks = store.Records("WorkflowItems").Where(i => workflows.Contains(i["WorkflowId"]?.ToString() ?? ""))
                        .Select(JsonStore.IdOf).ToHashSet(StringComparer.OrdinalIgnoreCase);
                    return Json(Changed(store, "WorkflowTaskRules", JsonStore.ParseTime(since))
                        .Where(r => tasks.Contains(r["WorkflowTask_Id"]?.ToString() ?? "")));
                }
            });

            // Job items of the jobs the app names (all when it names none), changed since the time.
            sync.MapPost("/JobItems/modified/{since}", async (string since, HttpContext ctx) =>
            {
                var jobs = Ids(await ReadBody(ctx));
                lock (store.Sync)
                {
                    return Json(Changed(store, "JobItems", JsonStore.ParseTime(since))
                        .Where(i => jobs.Count == 0 || jobs.Contains(i["JobId"]?.ToString() ?? "")));
                }
            });

            // Assets of the jobs the app names.
            sync.MapPost("/JobAssets", async (HttpContext ctx) =>
            {
                var jobs = Ids(await ReadBody(ctx));
                lock (store.Sync)
                {
                    return Json(store.Records("JobAssets").Where(a => jobs.Contains(a["JobId"]?.ToString() ?? "")));
                }
            });

            // Attributes of the assets the app names (ids or {Id, ...}; all when it names none), changed since the time.
            sync.MapPost("/JobAssets/Attributes/{since}", async (string since, HttpContext ctx) =>
            {
                var assets = Ids(await ReadBody(ctx));
                lock (store.Sync)
                {
                    return Json(Changed(store, "AssetAttributes", JsonStore.ParseTime(since))
                        .Where(a => assets.Count == 0 || assets.Contains(a["AssetId"]?.ToString() ?? "")));
                }
            });

            // ---- uploads ----
            sync.MapPut("/JobItems/BatchUpdate", async (HttpContext ctx) =>
            {
                var items = JsonStore.Clean(await ReadBody(ctx)) as JsonArray;
                if (items == null)
                    return Results.BadRequest();
                lock (store.Sync)
                {
                    foreach (var item in items.OfType<JsonObject>())
                        StoreJobItem(store, item.DeepClone().AsObject());
                    store.Save();
                }
                return Results.Ok();
            });

            sync.MapPut("/JobNotes", async (HttpContext ctx) =>
            {
                var notes = JsonStore.Clean(await ReadBody(ctx)) as JsonArray;
                if (notes == null)
                    return Results.BadRequest();
                lock (store.Sync)
                {
                    foreach (var note in notes.OfType<JsonObject>())
                        StoreNote(store, note.DeepClone().AsObject(), null);
                    store.Save();
                }
                return Results.Ok();
            });

            sync.MapPost("/Jobs/AddHistoryEvents", async (HttpContext ctx) => { return await Append(store, ctx, "JobHistoryEvents"); });
            sync.MapPost("/Jobs/ActivityLogs", async (HttpContext ctx) => { return await Append(store, ctx, "ActivityLogs"); });

            sync.MapPut("/AlviLinUsers/{id}/UpdateLocation", async (string id, HttpContext ctx) =>
            {
                var gps = JsonStore.Clean(await ReadBody(ctx)) as JsonObject;
                lock (store.Sync)
                {
                    var user = store.Find("Users", id);
                    if (user == null || gps == null)
                        return Results.NotFound();
                    store.Upsert("Users", new JsonObject
                    {
                        ["Id"] = id,
                        ["LastLocation"] = gps,
                        ["LastLocationTimeStamp"] = JsonStore.Now()
                    });
                    store.Save();
                }
                return Results.Ok();
            });

            return app;
        }

        private static string CurrentUser(HttpContext ctx, JsonStore store)
        {
            var header = ctx.Request.Headers.Authorization.ToString();
            if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                return null;
            var token = header.Substring(7).Trim();
            lock (store.Sync)
            {
                var entry = store.Find("Tokens", token);
                return entry != null && JsonStore.ParseTime(entry["Expires"]?.ToString()) > DateTime.UtcNow
                    ? entry["UserId"]?.ToString() : null;
            }
        }

        private static async Task<JsonNode> ReadBody(HttpContext ctx)
        {
            using var reader = new StreamReader(ctx.Request.Body);
            var text = await reader.ReadToEndAsync();
            return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
        }

        /// <summary>
        /// Ids named in a body: plain values (ids) or objects carrying an Id (sync metadata).
        /// </summary>
        private static HashSet<string> Ids(JsonNode body) =>
            (JsonStore.Clean(body) as JsonArray ?? new JsonArray()).Where(n => n != null)
            .Select(n => n is JsonObject o ? o["Id"]?.ToString() : n.ToString())
            .Where(id => id != null).ToHashSet(StringComparer.OrdinalIgnoreCase);

        private static double? Number(JsonNode node) => node is JsonValue value && value.TryGetValue<double>(out var d) ? d : null;

        private static IEnumerable<JsonObject> Changed(JsonStore store, string name, DateTime since) =>
            store.Records(name).Where(r => JsonStore.ModifiedTime(r) > since);

        private static IResult Serve(JsonStore store, string name, DateTime since)
        {
            lock (store.Sync)
            {
                return Json(Changed(store, name, since));
            }
        }

        private static IResult Json(IEnumerable<JsonNode> records) =>
            Results.Content(new JsonArray(records.Select(r => r.DeepClone()).ToArray()).ToJsonString(JsonStore.WriteOptions), "application/json");

        private static async Task<IResult> Append(JsonStore store, HttpContext ctx, string name)
        {
            var records = JsonStore.Clean(await ReadBody(ctx)) as JsonArray;
            if (records == null)
                return Results.BadRequest();
            lock (store.Sync)
            {
                var list = store.Collection(name);
                foreach (var record in records.OfType<JsonObject>())
                {
                    var copy = record.DeepClone().AsObject();
                    if (name == "JobHistoryEvents" && (copy["Id"] == null || copy["Id"].ToString() == "0"))
                        copy["Id"] = list.Count + 1;
                    copy["ReceivedTime"] = JsonStore.Now();
                    list.Add(copy);
                }
                store.Save();
            }
            return Results.Ok();
        }

        /// <summary>
        /// One uploaded job item: the job's own fields it carries (status, assignee, outcome, attributes), its task
        /// items, notes and asset go to their collections; the item is kept without its navigation members.
        /// </summary>
        private static void StoreJobItem(JsonStore store, JsonObject item)
        {
            var itemId = JsonStore.IdOf(item);
            var job = JsonStore.Detach(item, "Job", "JobId");
            if (job != null && store.Find("Jobs", JsonStore.IdOf(job)) is JsonObject stored)
            {
                var reassigned = job.ContainsKey("AssignedUserId") && job["AssignedUserId"]?.ToString() != stored["AssignedUserId"]?.ToString();
                var update = new JsonObject { ["Id"] = JsonStore.IdOf(job) };
                foreach (var key in new[] { "CurrentStatusId", "AssignedUserId", "Outcome", "OutcomeById", "OutcomeTime", "CurrentStatusModifiedTime", "ModifiedBy" }
                    .Where(job.ContainsKey))
                    update[key] = job[key]?.DeepClone();
                store.Upsert("Jobs", update);
                foreach (var attribute in (job["JobAttributes"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                {
                    JsonStore.Detach(attribute, "Job", null);
                    attribute["JobId"] = JsonStore.IdOf(job);
                    store.Upsert("JobAttributes", attribute);
                }
                if (reassigned)
                    TouchJob(store, JsonStore.IdOf(job));
            }

            foreach (var taskItem in (item["TaskItems"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().ToList())
            {
                JsonStore.Detach(taskItem, "DisplayedControlType", "DisplayedControlTypeId");
                JsonStore.Detach(taskItem, "ValidValueList", "ValidValueListId");
                JsonStore.Detach(taskItem, "WorkflowTaskItem", "WorkflowTaskItemId");
                JsonStore.Detach(taskItem, "ReportTemplate", "ReportTemplateId");
                JsonStore.Detach(taskItem, "JobItem", null);
                taskItem["JobItemId"] = itemId;
                store.Upsert("JobTaskItems", taskItem.DeepClone().AsObject());
            }
            foreach (var note in (item["Notes"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().ToList())
                StoreNote(store, note.DeepClone().AsObject(), itemId);
            foreach (var task in (item["JobTasks"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().ToList())
                StoreJobItem(store, task.DeepClone().AsObject());

            if (JsonStore.Detach(item, "Asset", "AssetId") is JsonObject asset && asset["Id"] != null)
            {
                foreach (var attribute in (asset["Attributes"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().ToList())
                {
                    JsonStore.Detach(attribute, "Asset", null);
                    attribute["AssetId"] = JsonStore.IdOf(asset);
                    store.Upsert("AssetAttributes", attribute.DeepClone().AsObject());
                }
                foreach (var navigation in new[] { "Attributes", "AssetType", "Job", "ParentAsset", "SubAssets" })
                    asset.Remove(navigation);
                store.Upsert("JobAssets", asset);
            }
            foreach (var navigation in new[] { "TaskItems", "Notes", "JobTasks" })
                item.Remove(navigation);
            JsonStore.Detach(item, "WorkflowItem", "WorkflowItem_Id");
            JsonStore.Detach(item, "JobTaskSet", "JobTaskSetId");
            store.Upsert("JobItems", item);
        }

        private static void StoreNote(JsonStore store, JsonObject note, string jobItemId)
        {
            JsonStore.Detach(note, "JobItem", null);
            if (jobItemId != null)
                note["JobItemId"] = jobItemId;
            store.Upsert("JobNotes", note);
        }

        /// <summary>
        /// Marks a job's records as changed, so the device of a newly assigned user pulls them even though their
        /// times lie before its last pull.
        /// </summary>
        private static void TouchJob(JsonStore store, string jobId)
        {
            var now = JsonStore.Now();
            var items = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var assets = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var name in JobChildren)
            {
                foreach (var record in store.Records(name).Where(r => JsonStore.SameId(r["JobId"], jobId)))
                {
                    record["ModifiedTime"] = now;
                    if (name == "JobItems") items.Add(JsonStore.IdOf(record));
                    if (name == "JobAssets") assets.Add(JsonStore.IdOf(record));
                }
            }
            foreach (var record in store.Records("JobTaskItems").Concat(store.Records("JobNotes"))
                .Where(r => items.Contains(r["JobItemId"]?.ToString() ?? "")))
                record["ModifiedTime"] = now;
            foreach (var record in store.Records("AssetAttributes").Where(r => assets.Contains(r["AssetId"]?.ToString() ?? "")))
                record["ModifiedTime"] = now;
        }

        /// <summary>
        /// "Ask Debi": gives the user the open unassigned job nearest to the position sent, at the first status of
        /// its work cycle.
        /// </summary>
        private static IResult AssignNearestJob(JsonStore store, string userId, double? latitude, double? longitude)
        {
            if (store.Find("Users", userId) == null || latitude == null || longitude == null)
                return Results.BadRequest();
            var completed = store.Records("WorkCycles").SelectMany(c => (c["WorkCycleStatuses"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                .Where(s => s["IsCompletedStatus"]?.GetValue<bool>() == true).Select(JsonStore.IdOf).ToHashSet();
            var job = store.Records("Jobs")
                .Where(j => string.IsNullOrEmpty(j["AssignedUserId"]?.ToString()) && j["IsDeleted"]?.GetValue<bool>() != true
                            && !completed.Contains(j["CurrentStatusId"]?.ToString() ?? ""))
                .Select(j => (Job: j, Gps: store.Records("JobLocations").FirstOrDefault(l => JsonStore.SameId(l["JobId"], JsonStore.IdOf(j)))?["GPS"]))
                .Where(x => Number(x.Gps?["Latitude"]) != null && Number(x.Gps?["Longitude"]) != null)
                .OrderBy(x => Distance(latitude.Value, longitude.Value, Number(x.Gps["Latitude"]).Value, Number(x.Gps["Longitude"]).Value))
                .Select(x => x.Job).FirstOrDefault();
            if (job == null)
                return Results.NotFound();

            var workflow = store.Find("Workflows", job["WorkflowId"]?.ToString());
            var firstStatus = (store.Find("WorkCycles", workflow?["WorkcycleId"]?.ToString())?["WorkCycleStatuses"] as JsonArray ?? new JsonArray())
                .OfType<JsonObject>().Where(s => s["IsDeleted"]?.GetValue<bool>() != true)
                .OrderBy(s => s["Sequence"]?.GetValue<int>() ?? 0).FirstOrDefault();
            store.Upsert("Jobs", new JsonObject
            {
                ["Id"] = JsonStore.IdOf(job),
                ["AssignedUserId"] = userId,
                ["CurrentStatusId"] = firstStatus?["Id"]?.DeepClone() ?? job["CurrentStatusId"]?.DeepClone(),
                ["CurrentStatusModifiedTime"] = JsonStore.Now(),
                ["ModifiedBy"] = userId
            });
            TouchJob(store, JsonStore.IdOf(job));
            store.Save();
            return Results.Json(new { jobId = JsonStore.IdOf(job), number = job["Number"]?.GetValue<long>() });
        }

        /// <summary>
        /// Great-circle distance in kilometres.
        /// </summary>
        private static double Distance(double lat1, double lng1, double lat2, double lng2)
        {
            double Rad(double d) => d * Math.PI / 180;
            var a = Math.Pow(Math.Sin(Rad(lat2 - lat1) / 2), 2)
                    + Math.Cos(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Pow(Math.Sin(Rad(lng2 - lng1) / 2), 2);
            return 6371 * 2 * Math.Asin(Math.Sqrt(a));
        }
    }
}
