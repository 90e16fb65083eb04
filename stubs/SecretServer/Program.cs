// Stand-in for a Secret Server vault: a small ASP.NET Core program serving the REST endpoints
// (oauth2/token, api/v1, api/v2) and the SOAP launcher service that the client of 001 calls.
// Start: dotnet SecretServer.StandIn.dll --port 5080 --data path/to/secretserver-data.json [--version 9.0.0]
using System.Text.Json;
using SecretServer.StandIn;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
var port = builder.Configuration.GetValue("port", 5080);
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");

var dataPath = builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "secretserver-data.json");
var store = Store.Load(dataPath);
if (!string.IsNullOrEmpty(builder.Configuration["version"]))
{
    store.Data.Version = builder.Configuration["version"];
}

if (int.TryParse(builder.Configuration["tokenLifetime"], out var lifetime))
{
    store.Data.TokenLifetimeSeconds = lifetime;
}

var app = builder.Build();

// Every api/ call needs a valid bearer token.
app.Use(async (context, next) =>
{
    if (context.Request.Path.StartsWithSegments("/api"))
    {
        var header = context.Request.Headers.Authorization.ToString();
        var token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : null;
        var user = store.UserForToken(token);
        if (user == null)
        {
            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
            await context.Response.WriteAsJsonAsync(new { message = "Authentication failed or access token expired." });
            return;
        }

        context.Items["user"] = user;
    }

    await next();
});

User CurrentUser(HttpContext context) => (User)context.Items["user"];

IResult BadRequest(string code, string message) =>
    Results.Json(new { errorCode = code, message }, statusCode: StatusCodes.Status400BadRequest);

// ---- health check and authentication
const string healthCheck = "<health-check-marker>{\"AppName\":\"secretserver\",\"Healthy\":true}</health-check-marker>";
app.MapGet("/SS/Health/HealthCheck", () => Results.Text(healthCheck));
app.MapGet("/health", () => Results.Text(healthCheck));
app.MapGet("/healthcheck.aspx", () => Results.Text(healthCheck));

app.MapPost("/oauth2/token", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    int userId;
    switch (form["grant_type"].ToString())
    {
        case "password":
            var name = form["username"].ToString();
            name = name.Contains('\\') ? name.Substring(name.IndexOf('\\') + 1) : name;
            var user = store.Data.Users.FirstOrDefault(u => string.Equals(u.UserName, name, StringComparison.OrdinalIgnoreCase));
            if (user == null || user.Password != form["password"].ToString())
            {
                return Results.Json(new { error = "Login failed." }, statusCode: StatusCodes.Status400BadRequest);
            }

            userId = user.Id;
            break;
        case "refresh_token":
            if (!store.RefreshTokens.TryRemove(form["refresh_token"].ToString(), out userId))
            {
                return Results.Json(new { error = "invalid_grant" }, statusCode: StatusCodes.Status400BadRequest);
            }

            break;
        default:
            return Results.Json(new { error = "unsupported_grant_type" }, statusCode: StatusCodes.Status400BadRequest);
    }

    var tokens = store.IssueTokens(userId);
    return Results.Json(new
    {
        access_token = tokens.Access,
        token_type = "bearer",
        expires_in = store.Data.TokenLifetimeSeconds,
        refresh_token = tokens.Refresh
    });
});

// ---- server information
app.MapGet("/api/v1/users/current", (HttpContext context) =>
{
    var user = CurrentUser(context);
    return Results.Json(new { id = user.Id, userName = user.UserName, displayName = user.DisplayName, emailAddress = user.EmailAddress, domainId = -1, enabled = true });
});

app.MapGet("/api/v1/version", () =>
    Results.Json(new { model = new { version = store.Data.Version }, success = true, severity = "None", errors = Array.Empty<object>() }));

// A licence stand-in always answers unlicensed.
app.MapGet("/api/v1/licenses", () => Results.Json(new { isLicensed = false, isTrial = false, licenseEndDate = (DateTime?)null }));

// ---- folders
object FolderJson(Folder folder, User user) => new
{
    id = folder.Id,
    folderName = folder.Name,
    folderPath = store.FolderPath(folder.Id),
    parentFolderId = folder.ParentId,
    folderTypeId = 1,
    inheritPermissions = true,
    inheritSecretPolicy = true,
    favoriteFlag = user.FavoriteFolders.Contains(folder.Id)
};

object Page<T>(List<T> all, int skip, int take) => new
{
    skip,
    take,
    total = all.Count,
    hasPrev = skip > 0,
    hasNext = skip + take < all.Count,
    records = all.Skip(skip).Take(take).ToList(),
    success = true,
    severity = "None"
};

app.MapGet("/api/v1/folders", (HttpContext context) =>
{
    var q = context.Request.Query;
    var user = CurrentUser(context);
    var parent = q["filter.parentFolderId"].ToString();
    var text = q["filter.searchText"].ToString();
    var folders = store.Data.Folders
        .Where(f => string.IsNullOrEmpty(parent) || f.ParentId.ToString() == parent)
        .Where(f => string.IsNullOrEmpty(text) || f.Name.Contains(text, StringComparison.OrdinalIgnoreCase))
        .OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase)
        .Select(f => FolderJson(f, user)).ToList();
    return Results.Json(Page(folders, Int(q["skip"], 0), Int(q["take"], 100)));
});

app.MapGet("/api/v1/folders/{id:int}", (int id, HttpContext context) =>
{
    var folder = store.Folder(id);
    return folder == null ? BadRequest("API_FolderNotFound", "Folder not found.") : Results.Json(FolderJson(folder, CurrentUser(context)));
});

app.MapGet("/api/folders", (HttpContext context) =>
{
    var user = CurrentUser(context);
    var onlyFavorites = string.Equals(context.Request.Query["filter.IsFavorite"], "true", StringComparison.OrdinalIgnoreCase);
    var folders = store.Data.Folders.Where(f => !onlyFavorites || user.FavoriteFolders.Contains(f.Id)).Select(f => FolderJson(f, user));
    return Results.Json(new { folders });
});

app.MapPost("/api/folders/{id:int}", async (int id, HttpContext context) =>
{
    var user = CurrentUser(context);
    var body = await JsonDocument.ParseAsync(context.Request.Body);
    if (store.Folder(id) == null)
    {
        return BadRequest("API_FolderNotFound", "Folder not found.");
    }

    lock (store.Lock)
    {
        if (Bool(body.RootElement, "favoriteFlag"))
        {
            user.FavoriteFolders.Add(id);
        }
        else
        {
            user.FavoriteFolders.Remove(id);
        }
    }

    return Results.Json(new { folders = store.Data.Folders.Select(f => FolderJson(f, user)) });
});

// ---- secrets
object SummaryJson(Secret secret, User user)
{
    store.ExpireCheckOut(secret);
    return new
    {
        id = secret.Id,
        name = secret.Name,
        secretTemplateId = secret.TemplateId,
        secretTemplateName = store.Template(secret.TemplateId)?.Name,
        folderId = secret.FolderId,
        folderPath = store.FolderPath(secret.FolderId),
        active = secret.Active,
        checkedOut = secret.CheckedOutUserId != null,
        checkOutEnabled = secret.CheckOutEnabled,
        checkOutUserId = secret.CheckedOutUserId ?? -1,
        isRestricted = secret.IsRestricted,
        requiresComment = secret.RequiresComment,
        hasLauncher = secret.LauncherIds.Count > 0,
        isFavorite = user.FavoriteSecrets.Contains(secret.Id),
        inheritsPermissions = true
    };
}

object SecretJson(Secret secret, User user)
{
    store.ExpireCheckOut(secret);
    return new
    {
        id = secret.Id,
        name = secret.Name,
        secretTemplateId = secret.TemplateId,
        secretTemplateName = store.Template(secret.TemplateId)?.Name,
        folderId = secret.FolderId,
        active = secret.Active,
        checkOutEnabled = secret.CheckOutEnabled,
        checkedOut = secret.CheckedOutUserId != null,
        checkOutUserId = secret.CheckedOutUserId ?? -1,
        checkOutMinutesRemaining = store.MinutesRemaining(secret),
        checkOutIntervalMinutes = secret.CheckOutIntervalMinutes,
        isRestricted = secret.IsRestricted,
        requiresComment = secret.RequiresComment,
        isFavorite = user.FavoriteSecrets.Contains(secret.Id),
        items = secret.Fields.Select(f => new
        {
            itemId = secret.Id * 100 + f.Id,
            fieldId = f.Id,
            fieldName = f.Name,
            slug = f.Slug,
            fieldDescription = f.Name,
            isPassword = f.IsPassword,
            isNotes = f.IsNotes,
            isFile = f.IsFile,
            isList = false,
            itemValue = f.Value,
            filename = (string)null
        })
    };
}

// Access rules of a restricted secret: an approved access request when one is required, an open check-out by the caller, a comment when one is required.
IResult Deny(Secret secret, User user, string comment)
{
    if (secret == null)
    {
        return BadRequest("API_SecretNotFound", "Secret not found.");
    }

    if (!store.HasApproval(secret, user))
    {
        return BadRequest("SecretAccessApprovalNotApproved", "Access to this secret requires an approved access request.");
    }

    store.ExpireCheckOut(secret);
    if (secret.CheckOutEnabled && secret.CheckedOutUserId != user.Id)
    {
        return secret.CheckedOutUserId == null
            ? BadRequest("API_CheckoutRequired", "Secret must be checked out before it can be viewed.")
            : BadRequest("API_CheckedOutByAnotherUser", "Secret is checked out by another user.");
    }

    if (secret.RequiresComment && string.IsNullOrWhiteSpace(comment))
    {
        return BadRequest("API_CommentRequired", "A comment is required to view this secret.");
    }

    return null;
}

app.MapGet("/api/v1/secrets", (HttpContext context) =>
{
    var q = context.Request.Query;
    var user = CurrentUser(context);
    var folder = q["filter.folderId"].ToString();
    var subfolders = string.Equals(q["filter.includeSubFolders"], "true", StringComparison.OrdinalIgnoreCase);
    var text = q["filter.searchText"].ToString();
    var templateId = q["filter.secretTemplateId"].ToString();
    var templateNames = q.Where(p => p.Key.StartsWith("filter.secretTemplateName", StringComparison.OrdinalIgnoreCase))
        .SelectMany(p => p.Value.ToArray()).Where(v => !string.IsNullOrEmpty(v)).ToList();
    var includeRestricted = !string.Equals(q["filter.includeRestricted"], "false", StringComparison.OrdinalIgnoreCase);

    IEnumerable<Secret> found;
    lock (store.Lock)
    {
        found = store.Data.Secrets.Where(s => s.Active).Where(s =>
                string.IsNullOrEmpty(folder) || (int.TryParse(folder, out var folderId) && (folderId == -1 && subfolders || store.IsInFolder(s.FolderId, folderId, subfolders))))
            .Where(s => string.IsNullOrEmpty(text) || s.Name.Contains(text, StringComparison.OrdinalIgnoreCase))
            .Where(s => string.IsNullOrEmpty(templateId) || s.TemplateId.ToString() == templateId)
            .Where(s => templateNames.Count == 0 || templateNames.Contains(store.Template(s.TemplateId)?.Name, StringComparer.OrdinalIgnoreCase))
            .Where(s => includeRestricted || !s.IsRestricted)
            .ToList();
    }

    var descending = string.Equals(q["sortDirection"], "DESC", StringComparison.OrdinalIgnoreCase);
    found = q["sortBy"].ToString().ToLowerInvariant() switch
    {
        "id" or "secretid" => descending ? found.OrderByDescending(s => s.Id) : found.OrderBy(s => s.Id),
        _ => descending ? found.OrderByDescending(s => s.Name, StringComparer.OrdinalIgnoreCase) : found.OrderBy(s => s.Name, StringComparer.OrdinalIgnoreCase)
    };
    return Results.Json(Page(found.Select(s => SummaryJson(s, user)).ToList(), Int(q["skip"], 0), Int(q["take"], 100)));
});

app.MapGet("/api/v1/secrets/favoriteFolders", (HttpContext context) =>
{
    var user = CurrentUser(context);
    return Results.Json(store.Data.Secrets.Where(s => user.FavoriteSecrets.Contains(s.Id)).Select(s => SummaryJson(s, user)));
});

app.MapPut("/api/v1/secrets/favorite", async (HttpContext context) =>
{
    var user = CurrentUser(context);
    var body = (await JsonDocument.ParseAsync(context.Request.Body)).RootElement;
    var secret = store.Secret(Int(body.GetProperty("secretId").ToString(), 0));
    if (secret == null)
    {
        return BadRequest("API_SecretNotFound", "Secret not found.");
    }

    lock (store.Lock)
    {
        if (Bool(body, "isFavorite"))
        {
            user.FavoriteSecrets.Add(secret.Id);
        }
        else
        {
            user.FavoriteSecrets.Remove(secret.Id);
        }

        return Results.Json(user.FavoriteSecrets.Contains(secret.Id));
    }
});

app.MapGet("/api/v1/secrets/{id:int}", (int id, HttpContext context) =>
{
    var secret = store.Secret(id);
    return Deny(secret, CurrentUser(context), null) ?? Results.Json(SecretJson(secret, CurrentUser(context)));
});

app.MapGet("/api/v1/secrets/{id:int}/stub", (int id, HttpContext context) =>
{
    var secret = store.Secret(id);
    return Deny(secret, CurrentUser(context), null) ?? Results.Json(SecretJson(secret, CurrentUser(context)));
});

app.MapPost("/api/v1/secrets/{id:int}/stub", async (int id, HttpContext context) =>
{
    var body = (await JsonDocument.ParseAsync(context.Request.Body)).RootElement;
    var secret = store.Secret(id);
    return Deny(secret, CurrentUser(context), Str(body, "comment")) ?? Results.Json(SecretJson(secret, CurrentUser(context)));
});

app.MapPost("/api/v1/secrets/{id:int}/restricted", async (int id, HttpContext context) =>
{
    var body = (await JsonDocument.ParseAsync(context.Request.Body)).RootElement;
    var secret = store.Secret(id);
    return Deny(secret, CurrentUser(context), Str(body, "comment")) ?? Results.Json(SummaryJson(secret, CurrentUser(context)));
});

app.MapPut("/api/v1/secrets/{id:int}/ViewCommentSecret", (int id) =>
{
    var secret = store.Secret(id);
    return secret == null ? BadRequest("API_SecretNotFound", "Secret not found.") : Results.Json(secret.RequiresComment);
});

// ---- check-out
object StateJson(Secret secret, User user) => new
{
    id = secret.Id,
    secretName = secret.Name,
    folderId = secret.FolderId,
    folderName = store.Folder(secret.FolderId)?.Name,
    isActive = secret.Active,
    isCheckedOut = secret.CheckedOutUserId != null,
    isCheckedOutByCurrentUser = secret.CheckedOutUserId == user.Id,
    checkedOutUserId = secret.CheckedOutUserId,
    checkedOutUserDisplayName = store.Data.Users.FirstOrDefault(u => u.Id == secret.CheckedOutUserId)?.DisplayName,
    checkOutIntervalMinutes = secret.CheckOutIntervalMinutes,
    checkOutMinutesRemaining = store.MinutesRemaining(secret),
    secretState = !store.HasApproval(secret, user) ? "RequiresApproval"
        : secret.CheckOutEnabled && secret.CheckedOutUserId != user.Id
        ? (secret.RequiresComment ? "RequiresCheckoutAndComment" : "RequiresCheckout")
        : secret.RequiresComment ? "RequiresComment" : "None",
    availableActions = new { extendCheckOut = secret.CheckedOutUserId == user.Id },
    role = "View"
};

app.MapGet("/api/v1/secrets/{id:int}/check-out-state", (int id, HttpContext context) =>
{
    var secret = store.Secret(id);
    if (secret == null)
    {
        return BadRequest("API_SecretNotFound", "Secret not found.");
    }

    lock (store.Lock)
    {
        store.ExpireCheckOut(secret);
        return Results.Json(StateJson(secret, CurrentUser(context)));
    }
});

app.MapPost("/api/v1/secrets/{id:int}/check-out", (int id, HttpContext context) =>
{
    var user = CurrentUser(context);
    var secret = store.Secret(id);
    if (secret == null || !secret.CheckOutEnabled)
    {
        return BadRequest("API_CheckOutNotEnabled", "Check out is not enabled for this secret.");
    }

    lock (store.Lock)
    {
        store.ExpireCheckOut(secret);
        if (secret.CheckedOutUserId != null && secret.CheckedOutUserId != user.Id)
        {
            return BadRequest("API_CheckedOutByAnotherUser", "Secret is checked out by another user.");
        }

        secret.CheckedOutUserId = user.Id;
        secret.CheckOutExpires = DateTime.UtcNow.AddMinutes(secret.CheckOutIntervalMinutes);
        return Results.Json(new { responseCodes = Array.Empty<string>(), secretId = secret.Id, success = true });
    }
});

IResult Extend(int id, User user)
{
    var secret = store.Secret(id);
    lock (store.Lock)
    {
        if (secret != null)
        {
            store.ExpireCheckOut(secret);
        }

        if (secret == null || secret.CheckedOutUserId != user.Id)
        {
            return BadRequest("API_NotCheckedOut", "Secret is not checked out by the current user.");
        }

        secret.CheckOutExpires = secret.CheckOutExpires.AddMinutes(secret.CheckOutIntervalMinutes);
        return Results.Json(new { checkOutMinutesRemaining = store.MinutesRemaining(secret), checkOutIntervalMinutes = secret.CheckOutIntervalMinutes, success = true });
    }
}

app.MapPost("/api/v1/secrets/{id:int}/checkout", (int id, HttpContext context) => Extend(id, CurrentUser(context)));
app.MapPost("/api/v1/secrets/{id:int}/check-out-extension", (int id, HttpContext context) => Extend(id, CurrentUser(context)));

app.MapPost("/api/v1/secrets/{id:int}/checkin", async (int id, HttpContext context) =>
{
    var user = CurrentUser(context);
    var body = (await JsonDocument.ParseAsync(context.Request.Body)).RootElement;
    var secret = store.Secret(id);
    lock (store.Lock)
    {
        if (secret != null)
        {
            store.ExpireCheckOut(secret);
        }

        if (secret == null || secret.CheckedOutUserId == null || (secret.CheckedOutUserId != user.Id && !Bool(body, "forceCheckIn")))
        {
            return BadRequest("API_NotCheckedOut", "Secret is not checked out by the current user.");
        }

        secret.CheckedOutUserId = null;
        return Results.Json(SummaryJson(secret, user));
    }
});

// ---- access requests: the requester creates, reads and cancels them; another user approves or denies them
object AccessRequestJson(AccessRequest request) => new
{
    secretAccessRequestId = request.Id,
    completed = request.Status != "Pending",
    requestDate = request.RequestDate,
    status = request.Status,
    statusDescription = request.ResponseComment ?? request.Status,
    requestComment = request.Comment,
    startDate = request.StartDate,
    expirationDate = request.ExpirationDate
};

DateTime Date(string value, DateTime fallback) =>
    DateTime.TryParse(value, null, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out var date) ? date : fallback;

app.MapPost("/api/v1/secrets/requestaccess", async (HttpContext context) =>
{
    var user = CurrentUser(context);
    var body = (await JsonDocument.ParseAsync(context.Request.Body)).RootElement;
    var secret = store.Secret(Int(Str(body, "secretId"), 0));
    if (secret == null || !secret.RequiresApproval)
    {
        return BadRequest("API_AccessRequestNotRequired", "The secret does not require an access request.");
    }

    if (string.IsNullOrWhiteSpace(Str(body, "requestComment")) && string.IsNullOrWhiteSpace(Str(body, "ticketNumber")))
    {
        return BadRequest("API_CommentRequired", "A comment or ticket number is required.");
    }

    var start = Date(Str(body, "startDate"), DateTime.UtcNow);
    var end = Date(Str(body, "expirationDate"), start.AddHours(1));
    if (end <= start)
    {
        return BadRequest("API_InvalidDateRange", "The expiration date must follow the start date.");
    }

    lock (store.Lock)
    {
        var request = new AccessRequest
        {
            Id = store.AccessRequests.Count + 1,
            SecretId = secret.Id,
            UserId = user.Id,
            Comment = Str(body, "requestComment"),
            TicketNumber = Str(body, "ticketNumber"),
            TicketSystemId = int.TryParse(Str(body, "ticketSystemId"), out var ticketSystemId) ? ticketSystemId : null,
            RequestDate = DateTime.UtcNow,
            StartDate = start,
            ExpirationDate = end
        };
        store.AccessRequests.Add(request);
        return Results.Json(AccessRequestJson(request));
    }
});

// The requester sees the own requests of a secret, any other user the requests waiting for a review.
app.MapGet("/api/v1/secrets/{id:int}/accessrequests", (int id, HttpContext context) =>
{
    var user = CurrentUser(context);
    lock (store.Lock)
    {
        return Results.Json(store.AccessRequests.Where(r => r.SecretId == id && (r.UserId == user.Id || r.Status == "Pending"))
            .Select(AccessRequestJson).ToList());
    }
});

app.MapPost("/api/v1/secrets/accessrequests/actions", async (HttpContext context) =>
{
    var user = CurrentUser(context);
    var body = (await JsonDocument.ParseAsync(context.Request.Body)).RootElement;
    var status = Str(body, "status");
    lock (store.Lock)
    {
        var request = store.AccessRequests.FirstOrDefault(r => r.Id == Int(Str(body, "secretAccessRequestId"), 0));
        if (request == null)
        {
            return BadRequest("API_AccessRequestNotFound", "Access request not found.");
        }

        var allowed = request.Status == "Pending" && (status == "Canceled" ? request.UserId == user.Id
            : (status == "Approved" || status == "Denied") && request.UserId != user.Id);
        if (!allowed)
        {
            return BadRequest("API_AccessDenied", "The access request cannot be changed by this user.");
        }

        request.Status = status;
        request.ReviewerId = user.Id;
        request.ResponseComment = Str(body, "responseComment");
        return Results.Json(AccessRequestJson(request));
    }
});

// ---- secret details used by the launch flow
app.MapGet("/api/v1/secrets/{id:int}/internal", (int id) =>
{
    var secret = store.Secret(id);
    if (secret == null)
    {
        return BadRequest("API_SecretNotFound", "Secret not found.");
    }

    var launchers = store.Data.Launchers.Where(l => secret.LauncherIds.Contains(l.Id)).Select(l => new { typeId = l.Id, name = l.Name, isRecorded = l.Recorded });
    return Results.Json(new { id = secret.Id, launchers });
});

app.MapGet("/api/v1/secrets/{id:int}/launchers", (int id) =>
{
    var secret = store.Secret(id);
    var records = store.Data.Launchers.Where(l => secret != null && secret.LauncherIds.Contains(l.Id)).Select(l => new
    {
        launcherId = l.Id,
        launcherName = l.Name,
        application = l.Application,
        isCustom = false,
        restrictedHost = false,
        restrictedHosts = Array.Empty<string>(),
        promptedField = l.PromptedField == null ? null : new { name = l.PromptedField, promptableField = true }
    }).ToList();
    return Results.Json(Page(records, 0, records.Count == 0 ? 1 : records.Count));
});

app.MapGet("/api/v2/secrets/{id:int}/launcher", (int id) =>
{
    var secret = store.Secret(id);
    return Results.Json(store.Data.Launchers.Where(l => secret != null && secret.LauncherIds.Contains(l.Id)).Select(l => new
    {
        launcherId = l.Id,
        launcherName = l.Name,
        application = l.Application,
        restrictedHost = false,
        approvedList = false,
        restrictedHosts = Array.Empty<object>(),
        promptedField = l.PromptedField == null ? null : new { name = l.PromptedField, promptableField = true }
    }));
});

app.MapGet("/api/v1/secrets/{id:int}/gatewaysSites", (int id) => Results.Json(new { sites = Array.Empty<object>() }));

app.MapGet("/api/v1/secrets/{id:int}/fields/{slug}", (int id, string slug, HttpContext context) =>
{
    var secret = store.Secret(id);
    var denied = Deny(secret, CurrentUser(context), null);
    var field = secret?.Fields.FirstOrDefault(f => string.Equals(f.Slug, slug, StringComparison.OrdinalIgnoreCase));
    return denied ?? (field == null ? BadRequest("API_FieldNotFound", "Field not found.") : Results.Text(field.Value ?? string.Empty));
});

app.MapGet("/api/v1/secrets/{id:int}/field/{slug}/lists", (int id, string slug) => Results.Json(Array.Empty<object>()));

// ---- templates and ticket systems
app.MapGet("/api/v1/templates", () =>
{
    var records = store.Data.Templates.OrderBy(t => t.Name, StringComparer.OrdinalIgnoreCase).Select(t => new
    {
        id = t.Id,
        name = t.Name,
        active = true,
        secretCount = store.Data.Secrets.Count(s => s.TemplateId == t.Id)
    }).ToList();
    return Results.Json(Page(records, 0, Math.Max(records.Count, 1)));
});

app.MapGet("/api/v1/ticket-systems", (HttpContext context) =>
{
    var includeInactive = string.Equals(context.Request.Query["includeInActive"], "true", StringComparison.OrdinalIgnoreCase);
    return Results.Json(store.Data.TicketSystems.Where(t => includeInactive || t.Active).Select(t => new
    {
        ticketSystemId = t.Id,
        name = t.Name,
        description = t.Description,
        active = t.Active,
        isDefault = t.IsDefault
    }));
});

// ---- launching
app.MapPost("/api/v1/secret-launcher-async", async (HttpContext context) =>
{
    var user = CurrentUser(context);
    var body = (await JsonDocument.ParseAsync(context.Request.Body)).RootElement;
    var secret = store.Secret(Int(Str(body, "secretId"), 0));
    var denied = Deny(secret, user, null);
    if (denied != null)
    {
        return denied;
    }

    var launcherId = Int(Str(body, "launcherId"), 0);
    var launcher = store.Data.Launchers.FirstOrDefault(l => l.Id == launcherId && secret.LauncherIds.Contains(l.Id));
    if (launcher == null)
    {
        return BadRequest("API_LauncherNotFound", "The launcher is not available for this secret.");
    }

    var session = Soap.NewSession(secret, launcher, user);
    session.PromptFieldValue = launcher.PromptedField == null ? null : Str(body, "promptFieldValue");
    store.Sessions[session.Guid] = session;
    const int apiVersion = 4;
    var baseUrl = $"{context.Request.Scheme}://{context.Request.Host}/";
    return Results.Json(new
    {
        ssUrl = baseUrl,
        baseUrl,
        guid = session.Guid,
        sessionGuid = session.SessionGuid,
        encodedUrl = Uri.EscapeDataString(baseUrl + "webservices/LauncherService{0}"),
        launcherType = launcher.Application,
        launcherTypeId = launcher.TypeId,
        apiVersion
    });
});

app.MapPost("/webservices/launcher/{version:int}", async (int version, HttpContext context) =>
{
    using var reader = new StreamReader(context.Request.Body);
    var (status, body) = Soap.Handle(store, await reader.ReadToEndAsync());
    return Results.Text(body, "application/soap+xml; charset=utf-8", statusCode: status);
});

app.Run();

static int Int(string value, int fallback) => int.TryParse(value, out var result) ? result : fallback;

static bool Bool(JsonElement element, string name) =>
    Prop(element, name) is { } value && (value.ValueKind == JsonValueKind.True || (value.ValueKind == JsonValueKind.String && value.GetString() == "true"));

static string Str(JsonElement element, string name) =>
    Prop(element, name) is { } value && value.ValueKind != JsonValueKind.Null ? (value.ValueKind == JsonValueKind.String ? value.GetString() : value.ToString()) : null;

// Property lookup without regard to case: the client sends PascalCase or camelCase names.
static JsonElement? Prop(JsonElement element, string name)
{
    if (element.ValueKind != JsonValueKind.Object)
    {
        return null;
    }

    foreach (var property in element.EnumerateObject())
    {
        if (string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase))
        {
            return property.Value;
        }
    }

    return null;
}
