// Stand-in for the Parse .NET SDK (ParseClient, ParseObject, ParseQuery and its LINQ extensions):
// only the members the project calls. Instead of a Parse server, each class is kept as a JSON
// array of rows in VSTOCK_DATA/parse/<Class>.json (VSTOCK_DATA defaults to ~/.vstock), read on each
// query and written on each save or delete; queries are evaluated in memory. A class the app only
// reads is seeded on first use from seed/<Class>.json beside this assembly.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Parse
{
    public static class ParseClient
    {
        public class Configuration
        {
            public string ApplicationId { get; set; }
            public string WindowsKey { get; set; }
            public string Server { get; set; }
            public TimeSpan HttpTimeOut { get; set; }
        }

        public static Configuration CurrentConfiguration { get; private set; }

        /// <summary>
        /// Only stores the configuration. The SDK sends requests to Server using these keys and
        /// timeout, but nothing in this stub reads them: every object and query goes to the local
        /// class files instead.
        /// </summary>
        public static void Initialize(Configuration configuration) => CurrentConfiguration = configuration;
    }

    public class ParseObject
    {
        readonly Dictionary<string, object> data = new Dictionary<string, object>();

        public ParseObject(string className) { ClassName = className; }

        public string ClassName { get; }
        public string ObjectId { get; set; }
        public DateTime? CreatedAt { get; private set; }
        public DateTime? UpdatedAt { get; private set; }

        public static ParseQuery<ParseObject> GetQuery(string className) => new ParseQuery<ParseObject>(className);

        public object this[string key]
        {
            get => data[key];
            set => data[key] = value;
        }

        public void Add(string key, object value)
        {
            if (data.ContainsKey(key))
                throw new ArgumentException("Key already exists", key);
            data[key] = value;
        }

        public bool ContainsKey(string key) => data.ContainsKey(key);

        public T Get<T>(string key) => (T)Convert.ChangeType(Field(key), typeof(T), CultureInfo.InvariantCulture);

        /// <summary>A field, or the built-in objectId, createdAt and updatedAt; a missing one throws.</summary>
        internal object Field(string key)
        {
            switch (key)
            {
                case "objectId": return ObjectId;
                case "createdAt": return CreatedAt;
                case "updatedAt": return UpdatedAt;
                default: return data[key];
            }
        }

        /// <summary>
        /// The SDK takes the id and both timestamps from the server's reply. This stub makes the
        /// 10-character id itself and stamps both times from this machine's UTC clock, and the
        /// returned task has already completed.
        /// </summary>
        public Task SaveAsync()
        {
            var now = DateTime.UtcNow;
            Store.Update(ClassName, rows =>
            {
                if (ObjectId == null)
                {
                    ObjectId = Guid.NewGuid().ToString("N").Substring(0, 10);
                    CreatedAt = now;
                }
                UpdatedAt = now;
                rows.RemoveAll(r => (string)r["objectId"] == ObjectId);
                rows.Add(ToJson());
            });
            return Task.CompletedTask;
        }

        public Task DeleteAsync()
        {
            Store.Update(ClassName, rows => rows.RemoveAll(r => (string)r["objectId"] == ObjectId));
            return Task.CompletedTask;
        }

        JObject ToJson()
        {
            var row = new JObject
            {
                ["objectId"] = ObjectId,
                ["createdAt"] = CreatedAt.Value.ToString("o"),
                ["updatedAt"] = UpdatedAt.Value.ToString("o"),
            };
            foreach (var kv in data)
                row[kv.Key] = kv.Value is DateTime d
                    ? new JObject { ["__type"] = "Date", ["iso"] = d.ToUniversalTime().ToString("o") }
                    : kv.Value == null ? JValue.CreateNull() : JToken.FromObject(kv.Value);
            return row;
        }

        internal static ParseObject FromJson(string className, JObject row)
        {
            var o = new ParseObject(className) { ObjectId = (string)row["objectId"] };
            o.CreatedAt = ParseDate((string)row["createdAt"]);
            o.UpdatedAt = ParseDate((string)row["updatedAt"]);
            foreach (var p in row.Properties().Where(p => p.Name != "objectId" && p.Name != "createdAt" && p.Name != "updatedAt"))
                o.data[p.Name] = p.Value is JObject date && (string)date["__type"] == "Date" ? ParseDate((string)date["iso"])
                    : p.Value is JValue v ? v.Value : p.Value;
            return o;
        }

        static DateTime ParseDate(string iso) => DateTime.Parse(iso, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
    }

    public class ParseQuery<T> where T : ParseObject
    {
        readonly string className;
        readonly List<Func<ParseObject, bool>> filters = new List<Func<ParseObject, bool>>();
        Func<ParseObject, object> order;
        bool descending;
        int limit = 100;   // the server's default page size

        public ParseQuery(string className) { this.className = className; }

        ParseQuery<T> With(Action<ParseQuery<T>> change)
        {
            var q = new ParseQuery<T>(className) { order = order, descending = descending, limit = limit };
            q.filters.AddRange(filters);
            change(q);
            return q;
        }

        internal ParseQuery<T> Filter(Func<ParseObject, bool> filter) => With(q => q.filters.Add(o =>
        {
            try { return filter(o); }
            catch (KeyNotFoundException) { return false; }   // a row without the field does not match
        }));

        internal ParseQuery<T> Order(Func<ParseObject, object> key, bool desc) => With(q => { q.order = key; q.descending = desc; });

        public ParseQuery<T> WhereEqualTo(string key, object value) => Filter(o => Compare(o.Field(key), value) == 0);
        public ParseQuery<T> WhereGreaterThanOrEqualTo(string key, object value) => Filter(o => Compare(o.Field(key), value) >= 0);
        public ParseQuery<T> WhereLessThanOrEqualTo(string key, object value) => Filter(o => Compare(o.Field(key), value) <= 0);
        public ParseQuery<T> OrderByDescending(string key) => Order(o => o.Field(key), true);
        public ParseQuery<T> Limit(int count) => With(q => q.limit = count);
        public ParseQuery<T> Take(int count) => Limit(count);

        /// <summary>
        /// The file is read and filtered before the task is returned, so a broken class file throws
        /// at the call itself. With the SDK's network query, the error would come through the task
        /// instead.
        /// </summary>
        public Task<IEnumerable<T>> FindAsync()
        {
            IEnumerable<ParseObject> rows = Store.Read(className).Select(r => ParseObject.FromJson(className, r)).Where(o => filters.All(f => f(o)));
            if (order != null)
            {
                object Key(ParseObject o) { try { return order(o); } catch (KeyNotFoundException) { return null; } }
                var comparer = Comparer<object>.Create(Compare);
                rows = descending ? rows.OrderByDescending(Key, comparer) : rows.OrderBy(Key, comparer);
            }
            return Task.FromResult(rows.Take(limit).Cast<T>().ToList().AsEnumerable());
        }

        public async Task<T> FirstOrDefaultAsync() => (await Limit(1).FindAsync()).FirstOrDefault();

        static int Compare(object a, object b)
        {
            if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
            if (a is string || b is string) return string.CompareOrdinal(a.ToString(), b.ToString());
            if (a is DateTime || b is DateTime) return Convert.ToDateTime(a).CompareTo(Convert.ToDateTime(b));
            if (a is bool || b is bool) return a.Equals(b) ? 0 : -1;
            return Convert.ToDouble(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(b, CultureInfo.InvariantCulture));
        }
    }

    /// <summary>The LINQ forms the SDK translates into queries; here they run on each row.</summary>
    public static class ParseQueryExtensions
    {
        public static ParseQuery<TSource> Where<TSource>(this ParseQuery<TSource> source, Expression<Func<TSource, bool>> predicate)
            where TSource : ParseObject
        {
            var f = predicate.Compile();
            return source.Filter(o => f((TSource)o));
        }

        public static ParseQuery<TSource> OrderByDescending<TSource, TSelector>(this ParseQuery<TSource> source, Expression<Func<TSource, TSelector>> keySelector)
            where TSource : ParseObject
        {
            var f = keySelector.Compile();
            return source.Order(o => f((TSource)o), true);
        }
    }

    /// <summary>The class files under VSTOCK_DATA/parse.</summary>
    static class Store
    {
        static readonly object gate = new object();

        static string FilePath(string className)
        {
            var dir = Environment.GetEnvironmentVariable("VSTOCK_DATA");
            if (string.IsNullOrEmpty(dir))
                dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".vstock");
            dir = Path.Combine(dir, "parse");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, className + ".json");
        }

        internal static List<JObject> Read(string className)
        {
            lock (gate)
            {
                var path = FilePath(className);
                if (!File.Exists(path))
                    Seed(className, path);
                if (!File.Exists(path))
                    return new List<JObject>();
                return Load(path).Cast<JObject>().ToList();
            }
        }

        // Date-like text stays text; dates are stored as Parse does ({"__type":"Date","iso":...}).
        static JArray Load(string path)
        {
            using (var reader = new JsonTextReader(new StringReader(File.ReadAllText(path))) { DateParseHandling = DateParseHandling.None })
                return JArray.Load(reader);
        }

        internal static void Update(string className, Action<List<JObject>> change)
        {
            lock (gate)
            {
                var rows = Read(className);
                change(rows);
                File.WriteAllText(FilePath(className), new JArray(rows).ToString());
            }
        }

        // Seed rows carry only their fields; each gets an id and the seeding time.
        static void Seed(string className, string path)
        {
            var seed = Path.Combine(Path.GetDirectoryName(typeof(Store).Assembly.Location), "seed", className + ".json");
            if (!File.Exists(seed))
                return;
            var now = DateTime.UtcNow.ToString("o");
            var rows = Load(seed);
            foreach (JObject row in rows)
            {
                row.AddFirst(new JProperty("updatedAt", now));
                row.AddFirst(new JProperty("createdAt", now));
                row.AddFirst(new JProperty("objectId", Guid.NewGuid().ToString("N").Substring(0, 10)));
            }
            File.WriteAllText(path, rows.ToString());
        }
    }
}
