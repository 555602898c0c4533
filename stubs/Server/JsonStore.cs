// Stand-in for the backend's database: the records the app's ApiClientService pulls and pushes, kept as JSON
// documents in the shapes the app deserializes (one array per collection), loaded from the shipped seed on the
// first start and saved to store.json in the data folder after every change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace AlviLin.Stubs.Server
{
    public class JsonStore
    {
        public static readonly JsonSerializerOptions WriteOptions = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        private readonly string _file;
        private readonly JsonObject _root;

        public object Sync { get; } = new object();

        public JsonStore(string seedFile, string dataFolder)
        {
            Directory.CreateDirectory(dataFolder);
            _file = Path.Combine(dataFolder, "store.json");
            _root = JsonNode.Parse(File.ReadAllText(File.Exists(_file) ? _file : seedFile)).AsObject();
            Save();
        }

        public JsonObject Root => _root;

        public JsonArray Collection(string name)
        {
            if (!(_root[name] is JsonArray array))
            {
                array = new JsonArray();
                _root[name] = array;
            }
            return array;
        }

        public IEnumerable<JsonObject> Records(string name) => Collection(name).OfType<JsonObject>();

        public JsonObject Find(string name, string id) =>
            id == null ? null : Records(name).FirstOrDefault(r => SameId(r["Id"], id));

        public void Save()
        {
            var temp = _file + ".tmp";
            File.WriteAllText(temp, _root.ToJsonString(WriteOptions));
            File.Move(temp, _file, true);
        }

        /// <summary>
        /// Adds the record or overwrites the members it carries on the stored one, and stamps it as changed now
        /// so the next pull of every device picks it up.
        /// </summary>
        public JsonObject Upsert(string name, JsonObject record)
        {
            var now = Now();
            var stored = Find(name, IdOf(record));
            if (stored == null)
            {
                stored = new JsonObject();
                Collection(name).Add(stored);
            }
            foreach (var member in record.ToList())
            {
                stored[member.Key] = member.Value?.DeepClone();
            }
            stored["CreatedTime"] ??= now;
            stored["ModifiedTime"] = now;
            return stored;
        }

        public static string Now() => DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);

        public static string IdOf(JsonNode record) => record?["Id"]?.ToString();

        public static bool SameId(JsonNode node, string id) =>
            node != null && string.Equals(node.ToString(), id, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Reads a time as the app sends it ("o" format, with or without an offset); a time without an offset
        /// is taken as UTC, as the app stores the server's UTC times without their kind.
        /// </summary>
        public static DateTime ParseTime(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return DateTime.MinValue;
            return DateTime.Parse(value, CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }

        public static DateTime ModifiedTime(JsonNode record) => ParseTime(record?["ModifiedTime"]?.ToString());

        /// <summary>
        /// Drops the reference bookkeeping of the app's serializer ($id, $ref stubs that point into the payload,
        /// and the {"$values": [...]} wrapping of arrays), so stored records stand on their own when served back.
        /// </summary>
        public static JsonNode Clean(JsonNode node)
        {
            if (node is JsonObject wrapper && wrapper["$values"] is JsonArray values)
            {
                wrapper.Remove("$values");
                return Clean(values);
            }
            if (node is JsonObject obj)
            {
                obj.Remove("$id");
                foreach (var member in obj.ToList())
                {
                    if (member.Value is JsonObject child && child.ContainsKey("$ref"))
                        obj.Remove(member.Key);
                    else if (Clean(member.Value) is JsonNode cleaned && cleaned != member.Value)
                        obj[member.Key] = cleaned;
                }
            }
            else if (node is JsonArray array)
            {
                for (var i = array.Count - 1; i >= 0; i--)
                {
                    if (array[i] is JsonObject child && child.ContainsKey("$ref"))
                        array.RemoveAt(i);
                    else if (Clean(array[i]) is JsonNode cleaned && cleaned != array[i])
                        array[i] = cleaned;
                }
            }
            return node;
        }

        /// <summary>
        /// Removes a navigation member from an uploaded record, keeping the id it stands for in its key member.
        /// </summary>
        public static JsonObject Detach(JsonObject record, string navigation, string key)
        {
            if (record[navigation] is JsonObject target)
            {
                if (key != null && record[key] == null && target["Id"] != null)
                    record[key] = target["Id"].DeepClone();
                record.Remove(navigation);
                return target;
            }
            record.Remove(navigation);
            return null;
        }
    }
}
