// Stand-in for the Parse .NET/Unity SDK (namespace Parse): ParseObject and ParseQuery<T> over a local store.
// The store is one JSON file: { "ClassName": [ { "objectId": "...", field: value, ... }, ... ], ... }, named by the
// environment variable PARSE_STORE (default: parse_store.json in the data folder, UnityEngine.Engine.dataDir).
// Every save and query re-reads the file under a lock and writes it back, so two runs sharing the file see each
// other's rows. DateTime values are kept as {"__type":"Date","iso":"..."} (Parse's own encoding) and come back as
// DateTime (UTC). Tasks are already complete when returned; their continuations run on the thread pool.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Parse {
	public class ParseObject {
		readonly string m_className;
		string m_objectId;
		Dictionary<string, object> m_data = new Dictionary<string, object>();

		public ParseObject(string className) {
			m_className = className;
		}

		public object this[string key] {
			get { lock (ParseStore.sync) { return m_data[key]; } }
			set { lock (ParseStore.sync) { m_data[key] = value; } }
		}

		public ICollection<string> Keys {
			get { lock (ParseStore.sync) { return m_data.Keys.ToList(); } }
		}

		public bool ContainsKey(string key) {
			lock (ParseStore.sync) { return m_data.ContainsKey(key); }
		}

		public void Remove(string key) {
			lock (ParseStore.sync) { m_data.Remove(key); }
		}

		public T Get<T>(string key) {
			object value;
			lock (ParseStore.sync) {
				if (!m_data.TryGetValue(key, out value)) {
					throw new KeyNotFoundException("Key " + key + " not found in " + m_className);
				}
			}
			return ConvertTo<T>(value);
		}

		public bool TryGetValue<T>(string key, out T result) {
			object value;
			lock (ParseStore.sync) {
				if (!m_data.TryGetValue(key, out value)) {
					result = default(T);
					return false;
				}
			}
			try {
				result = ConvertTo<T>(value);
				return true;
			} catch (Exception) {
				result = default(T);
				return false;
			}
		}

		static T ConvertTo<T>(object value) {
			if (value == null || value is T) {
				return (T)value;
			}
			Type t = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			return (T)Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
		}

		public Task SaveAsync() {
			try {
				lock (ParseStore.sync) {
					Dictionary<string, object> store = ParseStore.Read();
					List<object> rows = ParseStore.Rows(store, m_className);
					Dictionary<string, object> row = null;
					if (m_objectId != null) {
						row = ParseStore.FindRow(rows, m_objectId);
					}
					if (row == null) {
						if (m_objectId == null) {
							m_objectId = Guid.NewGuid().ToString("N").Substring(0, 10);
						}
						row = new Dictionary<string, object>();
						rows.Add(row);
					}
					// The stored row is rebuilt from this object's whole field set, so fields that
					// another run saved in the meantime are lost, while Parse sends only the
					// changed keys and the server merges them.
					row.Clear();
					row["objectId"] = m_objectId;
					foreach (KeyValuePair<string, object> kv in m_data) {
						row[kv.Key] = ParseStore.Encode(kv.Value);
					}
					ParseStore.Write(store);
				}
				return Task.CompletedTask;
			} catch (Exception e) {
				return Task.FromException(e);
			}
		}

		public Task<ParseObject> FetchAsync() {
			try {
				lock (ParseStore.sync) {
					Dictionary<string, object> row = m_objectId == null ? null
						: ParseStore.FindRow(ParseStore.Rows(ParseStore.Read(), m_className), m_objectId);
					if (row == null) {
						// A missing object gives an InvalidOperationException here, while the SDK
						// fails the task with a ParseException whose code is ObjectNotFound.
						throw new InvalidOperationException("Object not found: " + m_className + " " + m_objectId);
					}
					Load(row);
				}
				return Task.FromResult(this);
			} catch (Exception e) {
				return Task.FromException<ParseObject>(e);
			}
		}

		internal void Load(Dictionary<string, object> row) {
			m_objectId = (string)row["objectId"];
			m_data = new Dictionary<string, object>();
			foreach (KeyValuePair<string, object> kv in row) {
				if (kv.Key != "objectId") {
					m_data[kv.Key] = ParseStore.Decode(kv.Value);
				}
			}
		}

		public static ParseQuery<ParseObject> GetQuery(string className) {
			return new ParseQuery<ParseObject>(className);
		}
	}

	public class ParseQuery<T> where T : ParseObject {
		readonly string m_className;
		readonly List<Func<Dictionary<string, object>, bool>> m_where = new List<Func<Dictionary<string, object>, bool>>();
		string m_orderDescending;
		/// <summary>
		/// -1 means no limit, so a query without Limit returns every matching row, while a Parse
		/// query returns at most 100 rows by default.
		/// </summary>
		int m_limit = -1;

		public ParseQuery(string className) {
			m_className = className;
		}

		ParseQuery<T> With(Action<ParseQuery<T>> change) {
			ParseQuery<T> q = new ParseQuery<T>(m_className);
			q.m_where.AddRange(m_where);
			q.m_orderDescending = m_orderDescending;
			q.m_limit = m_limit;
			change(q);
			return q;
		}

		public ParseQuery<T> WhereEqualTo(string key, object value) {
			// An array field matches only when the whole stored list equals value, while Parse
			// also matches an array that contains value; for example, a stored ["a","b"] never
			// matches "a" here.
			return With(q => q.m_where.Add(row => row.ContainsKey(key) && ParseStore.Same(row[key], value)));
		}

		public ParseQuery<T> WhereContainedIn<TIn>(string key, IEnumerable<TIn> values) {
			List<TIn> list = values.ToList();
			return With(q => q.m_where.Add(row => row.ContainsKey(key) && list.Any(v => ParseStore.Same(row[key], v))));
		}

		public ParseQuery<T> WhereExists(string key) {
			return With(q => q.m_where.Add(row => row.ContainsKey(key) && row[key] != null));
		}

		public ParseQuery<T> OrderByDescending(string key) {
			return With(q => q.m_orderDescending = key);
		}

		public ParseQuery<T> Limit(int count) {
			return With(q => q.m_limit = count);
		}

		List<T> Run() {
			lock (ParseStore.sync) {
				IEnumerable<Dictionary<string, object>> rows = ParseStore.Rows(ParseStore.Read(), m_className)
					.Cast<Dictionary<string, object>>()
					.Where(r => m_where.All(w => w(r)));
				if (m_orderDescending != null) {
					string key = m_orderDescending;
					rows = rows.OrderByDescending(r => r.ContainsKey(key) ? r[key] : null, ParseStore.order);
				}
				if (m_limit >= 0) {
					rows = rows.Take(m_limit);
				}
				List<T> result = new List<T>();
				foreach (Dictionary<string, object> row in rows) {
					ParseObject po = new ParseObject(m_className);
					po.Load(row);
					result.Add((T)po);
				}
				return result;
			}
		}

		public Task<IEnumerable<T>> FindAsync() {
			try {
				return Task.FromResult<IEnumerable<T>>(Run());
			} catch (Exception e) {
				return Task.FromException<IEnumerable<T>>(e);
			}
		}

		public Task<T> FirstOrDefaultAsync() {
			try {
				return Task.FromResult(Limit(1).Run().FirstOrDefault());
			} catch (Exception e) {
				return Task.FromException<T>(e);
			}
		}
	}

	// The file behind the objects and queries.
	static class ParseStore {
		internal static readonly object sync = new object();

		static string path {
			get {
				string p = Environment.GetEnvironmentVariable("PARSE_STORE");
				if (string.IsNullOrEmpty(p)) {
					p = Path.Combine(UnityEngine.Engine.dataDir, "parse_store.json");
				}
				return p;
			}
		}

		internal static Dictionary<string, object> Read() {
			string p = path;
			if (File.Exists(p)) {
				Dictionary<string, object> store = MiniJSON.Json.Deserialize(File.ReadAllText(p)) as Dictionary<string, object>;
				if (store != null) {
					return store;
				}
			}
			return new Dictionary<string, object>();
		}

		internal static void Write(Dictionary<string, object> store) {
			string p = Path.GetFullPath(path);
			Directory.CreateDirectory(Path.GetDirectoryName(p));
			// Written aside and moved over, so a reader never sees half a file.
			string tmp = p + "." + Environment.ProcessId + ".tmp";
			File.WriteAllText(tmp, MiniJSON.Json.Serialize(store));
			File.Move(tmp, p, true);
		}

		internal static List<object> Rows(Dictionary<string, object> store, string className) {
			object rows;
			if (!store.TryGetValue(className, out rows) || !(rows is List<object>)) {
				rows = new List<object>();
				store[className] = rows;
			}
			return (List<object>)rows;
		}

		internal static Dictionary<string, object> FindRow(List<object> rows, string objectId) {
			foreach (object o in rows) {
				Dictionary<string, object> row = o as Dictionary<string, object>;
				if (row != null && objectId.Equals(row["objectId"])) {
					return row;
				}
			}
			return null;
		}

		// Field value -> what MiniJSON writes (DateTime tagged as Parse does).
		internal static object Encode(object value) {
			if (value is DateTime) {
				DateTime dt = ((DateTime)value).ToUniversalTime();
				return new Dictionary<string, object> { { "__type", "Date" }, { "iso", dt.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture) } };
			}
			if (value is IDictionary) {
				Dictionary<string, object> d = new Dictionary<string, object>();
				foreach (DictionaryEntry de in (IDictionary)value) {
					d[de.Key.ToString()] = Encode(de.Value);
				}
				return d;
			}
			if (value is IDictionary<string, object>) {
				Dictionary<string, object> d = new Dictionary<string, object>();
				foreach (KeyValuePair<string, object> kv in (IDictionary<string, object>)value) {
					d[kv.Key] = Encode(kv.Value);
				}
				return d;
			}
			if (value is IEnumerable && !(value is string)) {
				List<object> l = new List<object>();
				foreach (object o in (IEnumerable)value) {
					l.Add(Encode(o));
				}
				return l;
			}
			return value;
		}

		// What MiniJSON read -> field value.
		internal static object Decode(object value) {
			Dictionary<string, object> d = value as Dictionary<string, object>;
			if (d != null) {
				object type;
				if (d.TryGetValue("__type", out type) && "Date".Equals(type)) {
					return DateTime.Parse((string)d["iso"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
				}
				Dictionary<string, object> r = new Dictionary<string, object>();
				foreach (KeyValuePair<string, object> kv in d) {
					r[kv.Key] = Decode(kv.Value);
				}
				return r;
			}
			List<object> l = value as List<object>;
			if (l != null) {
				return l.Select(Decode).ToList();
			}
			return value;
		}

		static bool IsNumber(object o) {
			return o is int || o is long || o is double || o is float || o is short || o is byte || o is decimal;
		}

		internal static bool Same(object stored, object wanted) {
			if (IsNumber(stored) && IsNumber(wanted)) {
				return Convert.ToDouble(stored, CultureInfo.InvariantCulture) == Convert.ToDouble(wanted, CultureInfo.InvariantCulture);
			}
			return Equals(stored, wanted);
		}

		// Numbers by value, then strings; missing values sort lowest.
		internal static readonly IComparer<object> order = Comparer<object>.Create((a, b) => {
			if (a == null || b == null) {
				return (a == null ? 0 : 1) - (b == null ? 0 : 1);
			}
			if (IsNumber(a) && IsNumber(b)) {
				return Convert.ToDouble(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(b, CultureInfo.InvariantCulture));
			}
			return string.CompareOrdinal(a.ToString(), b.ToString());
		});
	}
}
