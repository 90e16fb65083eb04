// Stand-in for a Secret Server vault: the in-memory state (users, folders, secrets, templates, launchers,
// ticket systems, tokens, check-outs, access requests, launched sessions) that the REST and SOAP endpoints read and change.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;

namespace SecretServer.StandIn;

public class SeedData
{
    public string Version { get; set; } = "11.7.0";
    public int TokenLifetimeSeconds { get; set; } = 1200;
    public List<User> Users { get; set; } = new();
    public List<Folder> Folders { get; set; } = new();
    public List<Template> Templates { get; set; } = new();
    public List<Launcher> Launchers { get; set; } = new();
    public List<TicketSystem> TicketSystems { get; set; } = new();
    public List<Secret> Secrets { get; set; } = new();
}

public class User
{
    public int Id { get; set; }
    public string UserName { get; set; }
    public string Password { get; set; }
    public string DisplayName { get; set; }
    public string EmailAddress { get; set; }
    public HashSet<int> FavoriteSecrets { get; set; } = new();
    public HashSet<int> FavoriteFolders { get; set; } = new();
}

public class Folder
{
    public int Id { get; set; }
    public string Name { get; set; }
    public int ParentId { get; set; } = -1;
}

public class Template
{
    public int Id { get; set; }
    public string Name { get; set; }
}

public class Launcher
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Application { get; set; }
    public int TypeId { get; set; }
    public bool Recorded { get; set; }
    /// <summary>The name of the field the user is asked for at launch (the computer to connect to); none when null.</summary>
    public string PromptedField { get; set; }
}

public class TicketSystem
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public bool Active { get; set; }
    public bool IsDefault { get; set; }
}

public class Field
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Slug { get; set; }
    public string Value { get; set; }
    public bool IsPassword { get; set; }
    public bool IsNotes { get; set; }
    public bool IsFile { get; set; }
}

public class Secret
{
    public int Id { get; set; }
    public string Name { get; set; }
    public int TemplateId { get; set; }
    public int FolderId { get; set; } = -1;
    public bool Active { get; set; } = true;
    public bool CheckOutEnabled { get; set; }
    public int CheckOutIntervalMinutes { get; set; } = 30;
    public bool RequiresComment { get; set; }
    public bool RequiresApproval { get; set; }
    public List<int> LauncherIds { get; set; } = new();
    public List<Field> Fields { get; set; } = new();

    // check-out state
    public int? CheckedOutUserId { get; set; }
    public DateTime CheckOutExpires { get; set; }

    public bool IsRestricted => CheckOutEnabled || RequiresComment;

    public string FieldValue(params string[] slugs) =>
        slugs.Select(s => Fields.FirstOrDefault(f => string.Equals(f.Slug, s, StringComparison.OrdinalIgnoreCase))?.Value)
             .FirstOrDefault(v => v != null) ?? string.Empty;
}

/// <summary>A request for access to a secret that requires approval; another user approves or denies it.</summary>
public class AccessRequest
{
    public int Id { get; set; }
    public int SecretId { get; set; }
    public int UserId { get; set; }
    public string Comment { get; set; }
    public string TicketNumber { get; set; }
    public int? TicketSystemId { get; set; }
    public DateTime RequestDate { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime ExpirationDate { get; set; }
    public string Status { get; set; } = "Pending";
    public int? ReviewerId { get; set; }
    public string ResponseComment { get; set; }
}

/// <summary>A launched session: the keys the SOAP service hands out and the state it keeps.</summary>
public class LaunchedSession
{
    public Guid Guid { get; set; }
    public Guid SessionGuid { get; set; }
    public string SessionKey { get; set; }
    public int SecretId { get; set; }
    public int UserId { get; set; }
    public Launcher Launcher { get; set; }
    public string PromptFieldValue { get; set; }
    public byte[] Key { get; set; }
    public byte[] Iv { get; set; }
    public byte[] SessionAesKey { get; set; }
    public byte[] SessionAesIv { get; set; }
    public bool Ended { get; set; }
    public int StatusUpdates { get; set; }
    public int Screenshots { get; set; }
    public int Segments { get; set; }
    public bool RecordingComplete { get; set; }
}

public class Store
{
    private readonly object sync = new();
    public SeedData Data { get; }
    public ConcurrentDictionary<string, (int UserId, DateTime Expires)> AccessTokens { get; } = new();
    public ConcurrentDictionary<string, int> RefreshTokens { get; } = new();
    public ConcurrentDictionary<Guid, LaunchedSession> Sessions { get; } = new();
    public List<AccessRequest> AccessRequests { get; } = new();

    public Store(SeedData data)
    {
        Data = data;
    }

    public static Store Load(string path)
    {
        var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        return new Store(JsonSerializer.Deserialize<SeedData>(File.ReadAllText(path), options));
    }

    public object Lock => sync;

    public (string Access, string Refresh) IssueTokens(int userId)
    {
        var access = NewToken();
        var refresh = NewToken();
        AccessTokens[access] = (userId, DateTime.UtcNow.AddSeconds(Data.TokenLifetimeSeconds));
        RefreshTokens[refresh] = userId;
        return (access, refresh);
    }

    public User UserForToken(string token)
    {
        if (token != null && AccessTokens.TryGetValue(token, out var entry) && entry.Expires > DateTime.UtcNow)
        {
            return Data.Users.FirstOrDefault(u => u.Id == entry.UserId);
        }

        return null;
    }

    private static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();

    public Folder Folder(int id) => Data.Folders.FirstOrDefault(f => f.Id == id);

    public string FolderPath(int folderId)
    {
        var names = new List<string>();
        for (var folder = Folder(folderId); folder != null; folder = Folder(folder.ParentId))
        {
            names.Insert(0, folder.Name);
        }

        return "\\" + string.Join("\\", names);
    }

    public bool IsInFolder(int folderId, int ancestorId, bool includeSubfolders)
    {
        if (folderId == ancestorId)
        {
            return true;
        }

        if (!includeSubfolders)
        {
            return false;
        }

        for (var folder = Folder(folderId); folder != null; folder = Folder(folder.ParentId))
        {
            if (folder.ParentId == ancestorId)
            {
                return true;
            }
        }

        return false;
    }

    public Template Template(int id) => Data.Templates.FirstOrDefault(t => t.Id == id);

    public Secret Secret(int id) => Data.Secrets.FirstOrDefault(s => s.Id == id);

    /// <summary>Releases check-outs whose time has run out.</summary>
    public void ExpireCheckOut(Secret secret)
    {
        if (secret.CheckedOutUserId != null && secret.CheckOutExpires <= DateTime.UtcNow)
        {
            secret.CheckedOutUserId = null;
        }
    }

    public int MinutesRemaining(Secret secret) =>
        secret.CheckedOutUserId == null ? 0 : (int)Math.Ceiling((secret.CheckOutExpires - DateTime.UtcNow).TotalMinutes);

    /// <summary>Whether the user may view a secret that requires approval: an approved request whose time has come and not run out.</summary>
    public bool HasApproval(Secret secret, User user)
    {
        lock (sync)
        {
            var now = DateTime.UtcNow;
            return !secret.RequiresApproval || AccessRequests.Any(r => r.SecretId == secret.Id && r.UserId == user.Id && r.Status == "Approved"
                && r.StartDate <= now && now < r.ExpirationDate);
        }
    }
}
