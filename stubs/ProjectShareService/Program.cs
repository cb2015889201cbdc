// Local stand-in of the cloud share REST service (the v2.4 repositories API) and of the URL
// discovery service that hands out its base URLs.
// - Folders, files and file access keys are JSON instances under SHARE_DATA_DIR/<projectId>/.
// - File content lives in an Azurite blob store (AZURITE_BLOB_ENDPOINT, account devstoreaccount1,
//   container "projectshare", blob "<projectId>/<fileId>"); clients reach it only through the SAS
//   URLs signed here.
// - Every request to /v2.4 carries "Authorization: Token <delegate token>" as the sign-in
//   stand-in (stubs/ConnectClient) issues it: "userId|userName" in base64.
// Start: dotnet run --project stubs/ProjectShareService -- --urls http://127.0.0.1:5080
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Azure;
using Azure.Storage;
using Azure.Storage.Blobs;
using Azure.Storage.Sas;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
    builder.WebHost.UseUrls("http://127.0.0.1:5080");
var config = builder.Configuration;
var blobEndpoint = (config["AZURITE_BLOB_ENDPOINT"] ?? "http://127.0.0.1:10000/devstoreaccount1").TrimEnd('/');
var share = new Share(
    config["SHARE_DATA_DIR"] ?? Path.Combine(Path.GetTempPath(), "ProjectShareService"),
    new BlobContainerClient(new Uri(blobEndpoint + "/projectshare"), new StorageSharedKeyCredential(blobEndpoint.Substring(blobEndpoint.LastIndexOf('/') + 1),
        config["AZURITE_ACCOUNT_KEY"] ?? "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==")));
var app = builder.Build();

string Self(HttpRequest r) => $"{r.Scheme}://{r.Host}";

// Discovery: the service base URL (no trailing slash) and the web portal base URL.
app.MapGet("/WebService/GetUrl", (HttpRequest req, string url) =>
{
    var found = url == "ProjectShare.Url" ? Self(req) : url == "ProjectSharedFederatedUI.URL" ? Self(req) + "/portal/" : null;
    if (found == null) return Share.Error(404, "UrlNotFound", "Unknown url name: " + url);
    return Share.Json(200, new JsonObject { ["result"] = new JsonObject { ["url"] = found } });
});

// The delegate token names the user.
app.Use(async (ctx, next) =>
{
    if (ctx.Request.Path.StartsWithSegments("/v2.4"))
    {
        var user = UserOfToken(ctx.Request.Headers.Authorization.ToString());
        if (user == null)
        {
            await Share.Error(401, "InvalidToken", "The token is missing or invalid").ExecuteAsync(ctx);
            return;
        }
        ctx.Items["user"] = user;
    }
    await next();
});

string UserOfToken(string header)
{
    if (!header.StartsWith("Token ")) return null;
    try
    {
        var user = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split('|')[0];
        return Guid.TryParse(user, out _) ? user : null;
    }
    catch (FormatException)
    {
        return null;
    }
}

var api = app.MapGroup("/v2.4/repositories/{repo}");
api.MapGet("/ProjectShare/{cls}", (HttpContext ctx, string repo, string cls) =>
    share.Run(ctx, repo, null, (p, u, b) => share.Query(p, cls, ctx.Request.Query["$filter"])));
api.MapGet("/ProjectShare/File/{id}", (HttpContext ctx, string repo, string id) =>
    share.Run(ctx, repo, null, (p, u, b) => share.GetFile(p, id)));
api.MapGet("/ProjectShare/File/{id}/FileAccess.FileAccessKey", (HttpContext ctx, string repo, string id) =>
    share.Run(ctx, repo, null, (p, u, b) => share.AccessKey(p, u, id, ctx.Request.Query["$filter"])));
api.MapPost("/ProjectShare/{cls}", async (HttpContext ctx, string repo, string cls) =>
    share.Run(ctx, repo, await Share.Body(ctx), (p, u, b) => share.Create(p, u, cls, b)));
api.MapPost("/ProjectShare/{cls}/{id}", async (HttpContext ctx, string repo, string cls, string id) =>
    share.Run(ctx, repo, await Share.Body(ctx), (p, u, b) => share.Update(p, u, cls, id, b)));
api.MapPost("/FileAccess/FileAccessKey/{key}/UploadConfirmation", (HttpContext ctx, string repo, string key) =>
    share.Run(ctx, repo, null, (p, u, b) => share.Confirm(p, u, key)));

app.Run();

class Share(string root, BlobContainerClient container)
{
    private readonly object _gate = new();
    private bool _containerReady;

    public static IResult Json(int status, JsonNode body) => Results.Text(body.ToJsonString(), "application/json", Encoding.UTF8, status);

    public static IResult Error(int status, string id, string message) =>
        Json(status, new JsonObject { ["errorId"] = id, ["errorMessage"] = message });

    static IResult List(IEnumerable<JsonObject> instances) => Json(200, new JsonObject { ["instances"] = new JsonArray(instances.ToArray()) });

    static IResult Changed(int status, string change, JsonObject instance) =>
        Json(status, new JsonObject { ["changedInstance"] = new JsonObject { ["change"] = change, ["instanceAfterChange"] = instance } });

    public static async Task<JsonNode> Body(HttpContext ctx)
    {
        try { return await JsonNode.ParseAsync(ctx.Request.Body); }
        catch (System.Text.Json.JsonException) { return null; }
    }

    /// <summary>
    /// The repository segment is "&lt;repository&gt;--&lt;projectId&gt;". One request at a time
    /// reads and changes the store.
    /// </summary>
    public IResult Run(HttpContext ctx, string repo, JsonNode body, Func<string, string, JsonNode, IResult> handle)
    {
        var at = repo.LastIndexOf("--");
        if (at < 0 || !Guid.TryParse(repo.Substring(at + 2), out var project))
            return Error(404, "RepositoryNotFound", "Unknown repository: " + repo);
        lock (_gate)
            return handle(project.ToString(), (string)ctx.Items["user"], body);
    }

    // ----- instances on disk: {instanceId, className, parent, deleted, properties}

    string FileOf(string p, string id) => Path.Combine(root, p, id + ".json");

    JsonObject Load(string p, string id) =>
        Guid.TryParse(id, out _) && File.Exists(FileOf(p, id)) ? JsonNode.Parse(File.ReadAllText(FileOf(p, id))).AsObject() : null;

    void Save(string p, JsonObject rec)
    {
        Directory.CreateDirectory(Path.Combine(root, p));
        File.WriteAllText(FileOf(p, (string)rec["instanceId"]), rec.ToJsonString());
    }

    JsonObject New(string p, string cls, string parent, JsonObject properties, string id = null)
    {
        var rec = new JsonObject { ["instanceId"] = id ?? Guid.NewGuid().ToString("D"), ["className"] = cls, ["parent"] = parent, ["deleted"] = false, ["properties"] = properties };
        Save(p, rec);
        return rec;
    }

    JsonObject Find(string p, string cls, string id)
    {
        var rec = Load(p, id);
        return rec != null && (string)rec["className"] == cls && !(bool)rec["deleted"] ? rec : null;
    }

    IEnumerable<JsonObject> Children(string p, string cls, string parent)
    {
        var dir = Path.Combine(root, p);
        if (!Directory.Exists(dir)) return [];
        return Directory.GetFiles(dir, "*.json").Select(f => JsonNode.Parse(File.ReadAllText(f)).AsObject())
            .Where(r => (string)r["className"] == cls && (string)r["parent"] == parent && !(bool)r["deleted"])
            .OrderBy(r => (string)r["properties"]["Name"], StringComparer.OrdinalIgnoreCase);
    }

    static JsonObject Props(JsonObject rec) => rec["properties"].AsObject();

    // A folder's full path is "<projectId>/A/B"; an instance's Path is that of its folder.
    string FullPath(string p, JsonObject folder) =>
        (string)folder["parent"] == null ? p : FullPath(p, Load(p, (string)folder["parent"])) + "/" + (string)Props(folder)["Name"];

    JsonObject Out(string p, JsonObject rec, BlobSasPermissions access = BlobSasPermissions.Read)
    {
        var props = Props(rec).DeepClone().AsObject();
        props["Path"] = (string)rec["parent"] == null ? "" : FullPath(p, Load(p, (string)rec["parent"]));
        if ((string)rec["className"] == "File")
            props["AccessUrl"] = Sas(p, (string)rec["instanceId"], access);
        return new JsonObject { ["instanceId"] = rec["instanceId"].DeepClone(), ["schemaName"] = "ProjectShare", ["className"] = rec["className"].DeepClone(), ["properties"] = props };
    }

    // ----- blobs

    BlobClient Blob(string p, string id)
    {
        if (!_containerReady)
        {
            container.CreateIfNotExists();
            _containerReady = true;
        }
        return container.GetBlobClient(p + "/" + id);
    }

    string Sas(string p, string id, BlobSasPermissions access) =>
        Blob(p, id).GenerateSasUri(access, DateTimeOffset.UtcNow.AddHours(1)).ToString();

    // Marks the file's content as there, with the uploaded blob's length; false when nothing is uploaded.
    bool TakeUpload(string p, JsonObject file)
    {
        try { Props(file)["Size"] = Blob(p, (string)file["instanceId"]).GetProperties().Value.ContentLength; }
        catch (RequestFailedException e) when (e.Status == 404) { return false; }
        Props(file)["FileExists"] = true;
        return true;
    }

    static string Now => DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

    static bool LockedByOther(JsonObject file, string user) =>
        (bool)Props(file)["Locked"] && (string)Props(file)["ModifiedBy"] != user;

    static void Touch(JsonObject file, string user)
    {
        Props(file)["ModifiedBy"] = user;
        Props(file)["ModifiedTimeStamp"] = Now;
    }

    // ----- endpoints

    public IResult Query(string p, string cls, string filter)
    {
        if (cls != "File" && cls != "Folder") return Error(404, "ClassNotFound", "Unknown class: " + cls);
        var m = Regex.Match(filter ?? "", @"^\$id eq '([^']*)'$");
        if (m.Success)
        {
            var rec = Find(p, cls, m.Groups[1].Value);
            return List(rec == null ? [] : [Out(p, rec)]);
        }
        m = Regex.Match(filter ?? "", @"^FolderHasContent-backward-Folder\.\$id eq '([^']*)'$");
        if (!m.Success) return Error(400, "InvalidFilter", "Unsupported filter: " + filter);
        if (Find(p, "Folder", m.Groups[1].Value) == null) return Error(404, "InstanceNotFound", "The folder is not found");
        return List(Children(p, cls, m.Groups[1].Value).Select(r => Out(p, r)).ToList());
    }

    public IResult GetFile(string p, string id)
    {
        var rec = Find(p, "File", id);
        return rec == null ? Error(404, "InstanceNotFound", "The file is not found") : List([Out(p, rec)]);
    }

    public IResult Create(string p, string user, string cls, JsonNode body)
    {
        if (body?["instance"] is not JsonObject instance) return Error(400, "InvalidRequest", "The request has no instance");
        var given = instance["properties"] as JsonObject ?? new JsonObject();
        if (cls == "Folder" && given["RootFolder"]?.GetValue<bool>() == true)
        {
            if ((string)instance["instanceId"] != p) return Error(400, "InvalidRequest", "The root folder's id must be the project id");
            if (Load(p, p) != null) return Error(409, "InstanceExists", "The project's root folder exists");
            return Changed(201, "Created", Out(p, New(p, "Folder", null, new JsonObject { ["Name"] = p, ["Description"] = null, ["RootFolder"] = true }, p)));
        }

        var parent = (string)instance["relationshipInstances"]?[0]?["relatedInstance"]?["instanceId"];
        if (Find(p, "Folder", parent) == null) return Error(404, "InstanceNotFound", "The parent folder is not found");
        var name = (string)given["Name"];
        if (string.IsNullOrEmpty(name)) return Error(400, "InvalidRequest", "The name is missing");
        if (cls == "Folder")
        {
            if (Children(p, "Folder", parent).Any(f => (string)Props(f)["Name"] == name)) return Error(409, "InstanceExists", "A folder of that name exists");
            return Changed(201, "Created", Out(p, New(p, "Folder", parent, new JsonObject { ["Name"] = name, ["Description"] = (string)given["Description"], ["ContentType"] = "Folder" })));
        }
        if (cls != "File") return Error(404, "ClassNotFound", "Unknown class: " + cls);
        var file = New(p, "File", parent, new JsonObject
        {
            ["Name"] = name, ["Description"] = null, ["Size"] = long.Parse(given["Size"]?.ToString() ?? "0"),
            ["ModifiedTimeStamp"] = Now, ["ModifiedBy"] = user, ["Locked"] = false, ["FileExists"] = false,
        });
        return Changed(201, "Created", Out(p, file, BlobSasPermissions.Read | BlobSasPermissions.Write | BlobSasPermissions.Create));
    }

    public IResult Update(string p, string user, string cls, string id, JsonNode body)
    {
        var rec = Find(p, cls, id);
        if (rec == null) return Error(404, "InstanceNotFound", "The instance is not found");
        var props = Props(rec);
        var given = body?["instance"]?["properties"] as JsonObject ?? new JsonObject();
        if (cls == "Folder")
        {
            var name = (string)given["Name"];
            if (name != null && Children(p, "Folder", (string)rec["parent"]).Any(f => (string)f["instanceId"] != id && (string)Props(f)["Name"] == name))
                return Error(409, "InstanceExists", "A folder of that name exists");
            if (name != null) props["Name"] = name;
            if (given.ContainsKey("Description")) props["Description"] = (string)given["Description"];
            Save(p, rec);
            return Changed(200, "Modified", Out(p, rec));
        }

        // Soft delete: the instance stays on disk, marked deleted, and is no longer found.
        if (body?["requestOptions"]?["CustomOptions"]?["IsDeleted"]?.GetValue<bool>() == true)
        {
            if (LockedByOther(rec, user)) return Error(409, "FileLocked", "The file is locked by another user");
            rec["deleted"] = true;
            Touch(rec, user);
            Save(p, rec);
            return Changed(200, "Deleted", Out(p, rec));
        }
        // Anyone may unlock (free) a file; a lock held by another user refuses a lock and any
        // other change.
        if (given["Locked"] is JsonNode locked)
        {
            if (locked.GetValue<bool>() && LockedByOther(rec, user)) return Error(409, "FileLocked", "The file is locked by another user");
            props["Locked"] = locked.GetValue<bool>();
        }
        else if (LockedByOther(rec, user))
            return Error(409, "FileLocked", "The file is locked by another user");
        if (given["Size"] != null) props["Size"] = long.Parse(given["Size"].ToString());
        if (given["FileExists"]?.GetValue<bool>() == true && !TakeUpload(p, rec))
            return Error(409, "NoContent", "The file's content is not uploaded");
        if (given.ContainsKey("CustomProperties")) props["CustomProperties"] = given["CustomProperties"]?.DeepClone();
        if (given["Name"] != null) props["Name"] = (string)given["Name"];
        if (given.ContainsKey("Description")) props["Description"] = (string)given["Description"];
        Touch(rec, user);
        Save(p, rec);
        return Changed(200, "Modified", Out(p, rec));
    }

    public IResult AccessKey(string p, string user, string id, string filter)
    {
        var file = Find(p, "File", id);
        if (file == null) return Error(404, "InstanceNotFound", "The file is not found");
        var m = Regex.Match(filter ?? "", @"^Permissions eq '(Read|Write)'$");
        if (!m.Success) return Error(400, "InvalidFilter", "Unsupported filter: " + filter);
        var write = m.Groups[1].Value == "Write";
        if (write && LockedByOther(file, user)) return Error(409, "FileLocked", "The file is locked by another user");
        var key = New(p, "FileAccessKey", id, new JsonObject { ["Permissions"] = m.Groups[1].Value });
        return List([new JsonObject
        {
            ["instanceId"] = key["instanceId"].DeepClone(), ["schemaName"] = "FileAccess", ["className"] = "FileAccessKey",
            ["properties"] = new JsonObject { ["Permissions"] = m.Groups[1].Value, ["Url"] = Sas(p, id, write ? BlobSasPermissions.Write | BlobSasPermissions.Create : BlobSasPermissions.Read) },
        }]);
    }

    /// <summary>
    /// Takes the uploaded content of a write key into its file and uses the key up.
    /// </summary>
    public IResult Confirm(string p, string user, string keyId)
    {
        var key = Load(p, keyId);
        if (key == null || (string)key["className"] != "FileAccessKey" || (string)Props(key)["Permissions"] != "Write")
            return Error(404, "InstanceNotFound", "The access key is not found");
        var file = Find(p, "File", (string)key["parent"]);
        if (file == null) return Error(404, "InstanceNotFound", "The file is not found");
        if (!TakeUpload(p, file)) return Error(409, "NoContent", "The file's content is not uploaded");
        Touch(file, user);
        Save(p, file);
        File.Delete(FileOf(p, keyId));
        return Changed(201, "Created", Out(p, file));
    }
}
