// The cloud store's data: nodes (files and folders) with ids, parents, names, kinds, status and
// content properties, kept in DATA/cloud/nodes.json, their content in DATA/cloud/content/ID.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace LocalServer
{
    public sealed class ContentProps
    {
        public long Size { get; set; }
        public string Md5 { get; set; }
        public string ContentType { get; set; }
        public string Extension { get; set; }
        public long Version { get; set; }
        public DateTimeOffset? ContentDate { get; set; }
    }

    /// <summary>One node as the client's Node model reads it (camelCase keys).</summary>
    public sealed class CloudNode
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Kind { get; set; }
        public List<string> Parents { get; set; } = new();
        public string Status { get; set; } = "AVAILABLE";
        public long Version { get; set; } = 1;
        public bool IsRoot { get; set; }
        public string LocalId { get; set; }
        public string Description { get; set; }
        public List<string> Labels { get; set; } = new();
        public JsonNode Settings { get; set; }
        /// <summary>Owner-scoped key-values, e.g. {"CloudDriveDesktop":{"reupload":"true"}}.</summary>
        public JsonNode Properties { get; set; }
        public DateTimeOffset CreatedDate { get; set; }
        public DateTimeOffset ModifiedDate { get; set; }
        public ContentProps ContentProperties { get; set; }
        /// <summary>The checkpoint at which this node last changed (for the changes feed).</summary>
        public long Seq { get; set; }
    }

    public sealed class CloudStore
    {
        public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
        {
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        private sealed class State
        {
            public long Checkpoint { get; set; }
            public List<CloudNode> Nodes { get; set; } = new();
        }

        private readonly object _lock = new();
        private readonly string _dir;
        private readonly State _state;

        public CloudStore(string dataDir)
        {
            _dir = Path.Combine(dataDir, "cloud");
            Directory.CreateDirectory(Path.Combine(_dir, "content"));
            var file = Path.Combine(_dir, "nodes.json");
            _state = File.Exists(file)
                ? JsonSerializer.Deserialize<State>(File.ReadAllText(file), Json)
                : new State();
            if(!_state.Nodes.Any(n => n.IsRoot))
            {
                Add(new CloudNode { Kind = "FOLDER", IsRoot = true });
            }
        }

        public object Lock => _lock;
        public string Dir => _dir;
        public long Checkpoint => _state.Checkpoint;
        public CloudNode Root => _state.Nodes.First(n => n.IsRoot);
        public IEnumerable<CloudNode> All => _state.Nodes;

        /// <summary>The quota from DATA/settings.json ({"quota": bytes}), 5 GiB by default.</summary>
        public long Quota => Setting("quota", 5L * 1024 * 1024 * 1024);

        /// <summary>The multipart upload part size from DATA/settings.json ({"partSize": bytes}), 16 MiB by default.</summary>
        public long PartSize => Setting("partSize", 16L * 1024 * 1024);

        private long Setting(string name, long absent)
        {
            var file = Path.Combine(Path.GetDirectoryName(_dir), "settings.json");
            if(File.Exists(file) && JsonNode.Parse(File.ReadAllText(file))?[name] is JsonNode q)
            {
                return q.GetValue<long>();
            }
            return absent;
        }

        public long UsedBytes => _state.Nodes
            .Where(n => n.Status != "PURGED" && n.ContentProperties != null)
            .Sum(n => n.ContentProperties.Size);

        public string ContentPath(string id) => Path.Combine(_dir, "content", id);
        public string TempPath() => Path.Combine(_dir, "content", "tmp-" + Guid.NewGuid().ToString("N"));

        public CloudNode Get(string id) => _state.Nodes.FirstOrDefault(n => n.Id == id);

        public CloudNode Add(CloudNode node)
        {
            node.Id ??= NewId();
            node.CreatedDate = node.ModifiedDate = DateTimeOffset.UtcNow;
            _state.Nodes.Add(node);
            Save(node);
            return node;
        }

        /// <summary>Marks a node changed: as the cloud store does on every change of a node (name,
        /// parents, status, content), a new version; then a new modified date and checkpoint, and saves.</summary>
        public void Touch(CloudNode node)
        {
            node.Version++;
            Save(node);
        }

        private void Save(CloudNode node)
        {
            node.ModifiedDate = DateTimeOffset.UtcNow;
            node.Seq = ++_state.Checkpoint;
            File.WriteAllText(Path.Combine(_dir, "nodes.json"), JsonSerializer.Serialize(_state, Json));
        }

        public IEnumerable<CloudNode> Children(string parentId) =>
            _state.Nodes.Where(n => n.Parents.Contains(parentId));

        public CloudNode FindChild(string parentId, string name) =>
            Children(parentId).FirstOrDefault(n => n.Status == "AVAILABLE" &&
                                                   string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>Moves a stored temp file in as the node's content and sets its content properties.</summary>
        public void SetContent(CloudNode node, string tempFile, string contentType, DateTimeOffset? contentDate)
        {
            var md5 = Md5Of(tempFile);
            File.Move(tempFile, ContentPath(node.Id), true);
            var old = node.ContentProperties;
            node.ContentProperties = new ContentProps
            {
                Size = new FileInfo(ContentPath(node.Id)).Length,
                Md5 = md5,
                ContentType = contentType ?? ContentTypeOf(node.Name),
                Extension = Path.GetExtension(node.Name ?? "").TrimStart('.').ToLowerInvariant(),
                Version = (old?.Md5 != null ? old.Version : 0) + 1,
                ContentDate = contentDate ?? old?.ContentDate ?? DateTimeOffset.UtcNow
            };
        }

        public static string Md5Of(string file)
        {
            using var stream = File.OpenRead(file);
            return Convert.ToHexStringLower(MD5.HashData(stream));
        }

        /// <summary>Sets the status of a node and, for folders, of everything under it.</summary>
        public void SetStatus(CloudNode node, string status)
        {
            node.Status = status;
            Touch(node);
            foreach(var child in Children(node.Id).ToList())
            {
                SetStatus(child, status);
            }
        }

        /// <summary>
        /// Answers a filters expression as the service takes it: "key:value" terms joined by AND
        /// or OR (e.g. "kind:FILE AND parents:ID AND name:a\ b"), values escaped with backslashes.
        /// </summary>
        public static bool Matches(CloudNode node, string filters)
        {
            if(string.IsNullOrWhiteSpace(filters))
            {
                return true;
            }
            // OR and AND inside parentheses belong to one term, e.g. type:(PHOTOS OR VIDEOS).
            return Regex.Split(filters, @"\s+OR\s+(?![^(]*\))")
                .Any(any => Regex.Split(any.Trim(), @"\s+AND\s+(?![^(]*\))")
                    .All(term => MatchesTerm(node, term.Trim())));
        }

        private static bool MatchesTerm(CloudNode node, string term)
        {
            var colon = term.IndexOf(':');
            if(colon < 0)
            {
                return node.Name?.Contains(term, StringComparison.OrdinalIgnoreCase) == true;
            }
            var key = term[..colon].Trim();
            var value = term[(colon + 1)..].Trim().Trim('"', '(', ')').Replace("\\", "");
            bool Eq(string s) => string.Equals(s, value, StringComparison.OrdinalIgnoreCase) ||
                                 (value.EndsWith('*') && s?.StartsWith(value.TrimEnd('*'), StringComparison.OrdinalIgnoreCase) == true);
            return key switch
            {
                "id" => Eq(node.Id),
                "name" => Eq(node.Name),
                "kind" => Eq(node.Kind),
                "status" => Eq(node.Status),
                "parents" => node.Parents.Any(Eq),
                "isRoot" => Eq(node.IsRoot ? "true" : "false"),
                "labels" => node.Labels.Any(Eq),
                "description" => Eq(node.Description),
                "contentProperties.md5" => Eq(node.ContentProperties?.Md5),
                "contentProperties.contentType" => Eq(node.ContentProperties?.ContentType),
                "contentProperties.extension" => Eq(node.ContentProperties?.Extension),
                // The search's free text and its kinds of content.
                "all" => node.Name?.Contains(value, StringComparison.OrdinalIgnoreCase) == true,
                "type" => value.Split(" OR ", StringSplitOptions.TrimEntries).Any(t => node.ContentProperties?.ContentType?.StartsWith(
                    t.ToUpperInvariant() switch { "PHOTOS" => "image/", "VIDEOS" => "video/", _ => t }, StringComparison.OrdinalIgnoreCase) == true),
                _ => true
            };
        }

        public static string ContentTypeOf(string name)
        {
            switch(Path.GetExtension(name ?? "").ToLowerInvariant())
            {
                case ".jpg": case ".jpeg": return "image/jpeg";
                case ".png": return "image/png";
                case ".gif": return "image/gif";
                case ".heic": return "image/heic";
                case ".mp4": return "video/mp4";
                case ".mov": return "video/quicktime";
                case ".pdf": return "application/pdf";
                case ".txt": return "text/plain";
                default: return "application/octet-stream";
            }
        }

        public static string NewId()
        {
            var bytes = RandomNumberGenerator.GetBytes(16);
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
