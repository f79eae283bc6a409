// Replacement of the app's backend (not the real one): its data, kept as JSON files and file
// contents in the data folder it is given. The folder starts as a copy of Shipped/ (example
// accounts, article catalogue, scene media); every change is written back to it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace StandInServer
{
    public class Account
    {
        public int UserId { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string UserRight { get; set; }
        public string ApplicationType { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public List<JsonElement> Organisations { get; set; } = new List<JsonElement>();
        public int AppBackgroundId { get; set; }

        /// <summary>What the app receives: everything but the password.</summary>
        public object Data() => new { UserId, Email, UserRight, ApplicationType, ExpirationDate, Organisations, AppBackgroundId };
    }

    public class SyncLog
    {
        public Guid Id { get; set; }
        public int Type { get; set; }
        public string EntityType { get; set; }
        public string Data { get; set; }
        public DateTime CreationDate { get; set; }
    }

    public class CatalogueScene
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Keypoints { get; set; }
        public int Type { get; set; }
    }

    public class CataloguePackage
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Keypoints { get; set; }
    }

    public class CatalogueArticle
    {
        public long Uid { get; set; }
        public string Name { get; set; }
        public string AppleId { get; set; }
        public string GoogleId { get; set; }
        public DateTime LastUpdated { get; set; }
        public CataloguePackage Package { get; set; }
        public List<CatalogueScene> Scenes { get; set; } = new List<CatalogueScene>();

        /// <summary>The article as listed, without its content.</summary>
        public object Summary() => new { Uid, Name, AppleId, GoogleId, LastUpdated };
    }

    public class ArticleGroup
    {
        public long Uid { get; set; }
        public string Name { get; set; }
        public List<long> Articles { get; set; } = new List<long>();
    }

    public class Organisation
    {
        public long Uid { get; set; }
        public List<long> Articles { get; set; } = new List<long>();
        public List<ArticleGroup> Groups { get; set; } = new List<ArticleGroup>();
    }

    public class Catalogue
    {
        public List<CatalogueArticle> Articles { get; set; } = new List<CatalogueArticle>();
        public List<long> DrillStore { get; set; } = new List<long>();
        public List<Organisation> Organisations { get; set; } = new List<Organisation>();
    }

    public class SharedFile
    {
        public Guid Id { get; set; }
        public string FileName { get; set; }
        public int FileType { get; set; }
        public int SenderUserId { get; set; }
        public int RecipientUserId { get; set; }
    }

    /// <summary>A payment the billing stand-in knows of (only a test's own call adds one); Claimed once a confirmation used it.</summary>
    public class Payment
    {
        public int UserId { get; set; }
        public string Product { get; set; }
        public bool Claimed { get; set; }
    }

    public class DataStore
    {
        private static readonly JsonSerializerOptions _jsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web)
        {
            ReadCommentHandling = JsonCommentHandling.Skip,
            WriteIndented = true
        };

        private readonly object _lock = new object();
        private readonly string _folder;

        public DataStore(string folder, string shippedFolder)
        {
            _folder = Path.GetFullPath(folder);
            foreach (var file in Directory.GetFiles(shippedFolder, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(_folder, Path.GetRelativePath(shippedFolder, file));
                if (!File.Exists(target))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
            }
            Directory.CreateDirectory(Path.Combine(_folder, "logs"));
        }

        /// <summary>Runs <paramref name="work"/> alone, on the data as stored.</summary>
        public T Locked<T>(Func<T> work)
        {
            lock (_lock)
            {
                return work();
            }
        }

        public T Read<T>(string name) where T : new()
        {
            var path = Path.Combine(_folder, name);
            return File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path), _jsonOptions) : new T();
        }

        public void Write<T>(string name, T value)
        {
            File.WriteAllText(Path.Combine(_folder, name), JsonSerializer.Serialize(value, _jsonOptions));
        }

        public Account FindAccount(string email)
        {
            return Read<List<Account>>("accounts.json").FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The account when the password is its own; no account has a missing or empty one.</summary>
        public Account FindAccount(string email, string password)
        {
            var account = FindAccount(email);
            return account != null && account.Password == password ? account : null;
        }

        /// <summary>The user's logs after the one with <paramref name="after"/>; all of them when it is Empty or unknown.</summary>
        public List<SyncLog> LogsAfter(int userId, Guid after)
        {
            var logs = Read<List<SyncLog>>(logsFile(userId));
            var index = logs.FindIndex(l => l.Id == after);
            return logs.Skip(index + 1).ToList();
        }

        /// <summary>Appends the logs unless the user's last log is not <paramref name="after"/>.</summary>
        public bool AppendLogs(int userId, Guid after, List<SyncLog> newLogs)
        {
            var logs = Read<List<SyncLog>>(logsFile(userId));
            if (logs.Count > 0 && logs[logs.Count - 1].Id != after)
            {
                return false;
            }
            logs.AddRange(newLogs);
            Write(logsFile(userId), logs);
            return true;
        }

        public string FilePath(Guid id) => Path.Combine(_folder, "files", id.ToString());

        private static string logsFile(int userId) => Path.Combine("logs", userId + ".json");
    }
}
