// Stand-in for Unity's engine (UnityEngine): TextAsset, Resources, AssetBundle, AssetBundleManifest, PlayerPrefs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine {
	public class TextAsset : Object {
		byte[] data;
		public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
		internal TextAsset(byte[] bytes) { data = bytes; }
		public string text => AssetFile.Utf8(data);
		public byte[] bytes => data;
	}

	public class AssetBundleManifest : Object {
		string[] bundles;
		internal AssetBundleManifest(string text) {
			bundles = text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
		}
		public string[] GetAllAssetBundles() => (string[])bundles.Clone();
	}

	// Turns an asset file (name and bytes) into the asset: a prefab, a manifest or a text asset.
	internal static class AssetFile {
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		internal static string Utf8(byte[] b) => Encoding.UTF8.GetString(b).TrimStart('\uFEFF');

		internal static Object Load(string file, byte[] bytes) {
			string name = Path.GetFileNameWithoutExtension(file);
			if (file.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase)) return Prefab(Utf8(bytes), file);
			if (Path.GetFileName(file) == "AssetBundleManifest") return new AssetBundleManifest(Utf8(bytes)) { name = name };
			return new TextAsset(bytes) { name = name };
		}

		// One line per object, "path: TypeName, TypeName"; the first line is the root.
		static GameObject Prefab(string text, string file) => Player.Asset(() => {
			var objects = new Dictionary<string, GameObject>();
			GameObject root = null;
			foreach (string raw in text.Split('\n')) {
				string line = raw.Trim();
				if (line.Length == 0 || line[0] == '#') continue;
				int colon = line.IndexOf(':');
				string path = (colon < 0 ? line : line.Substring(0, colon)).Trim();
				int slash = path.LastIndexOf('/');
				var go = new GameObject(root == null ? path : path.Substring(slash + 1));
				if (root != null) {
					string parentPath = slash < 0 ? null : path.Substring(0, slash);
					if (parentPath != null && !objects.ContainsKey(parentPath)) throw new FormatException(file + ": parent of " + path + " must come earlier");
					go.transform.parent = (parentPath == null ? root : objects[parentPath]).transform;
				}
				root = root ?? go;
				objects[path] = go;
				if (colon < 0) continue;
				foreach (string typeName in line.Substring(colon + 1).Split(',').Select(t => t.Trim()).Where(t => t.Length > 0))
					go.AddComponent(FindType(typeName) ?? throw new FormatException(file + ": unknown component " + typeName));
			}
			return root ?? throw new FormatException(file + ": empty prefab");
		});

		// A component type by simple name across the loaded assemblies, global or UnityEngine namespace first.
		static Type FindType(string name) {
			lock (types) {
				if (types.TryGetValue(name, out Type found)) return found;
				var candidates = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => {
					try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
				}).Where(t => (t.Name == name || t.FullName == name) && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract);
				found = candidates.OrderBy(t => t.Namespace == null || t.Namespace == "UnityEngine" ? 0 : 1).FirstOrDefault();
				if (found != null) types[name] = found;
				return found;
			}
		}
	}

	public static class Resources {
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		public static T Load<T>(string path) where T : Object => Load(path) as T;

		// Application.dataPath/Resources/<path>.<any extension>, one asset object per path.
		public static Object Load(string path) {
			string basePath = Path.Combine(Application.dataPath, "Resources", path);
			if (cache.TryGetValue(basePath, out Object asset) && asset != null) return asset;
			string dir = Path.GetDirectoryName(basePath), file = Path.GetFileName(basePath);
			if (!Directory.Exists(dir)) return null;
			string found = Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal)
				.FirstOrDefault(f => Path.GetFileName(f) == file || Path.GetFileNameWithoutExtension(f) == file);
			if (found == null) return null;
			return cache[basePath] = AssetFile.Load(Path.GetFileName(found), File.ReadAllBytes(found));
		}

		/// <summary>
		/// This is empty in this stub and returns nothing, whereas Unity's
		/// Resources.UnloadUnusedAssets frees assets that nothing references and returns an
		/// AsyncOperation.
		/// </summary>
		public static void UnloadUnusedAssets() { }
	}

	// A zip archive, one entry per asset.
	public class AssetBundle : Object {
		readonly List<(string file, byte[] bytes)> entries = new List<(string, byte[])>();
		readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		internal static AssetBundle FromBytes(byte[] bytes) {
			try {
				var bundle = new AssetBundle();
				using (var zip = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read))
					foreach (var e in zip.Entries.Where(e => !e.FullName.EndsWith("/"))) {
						var ms = new MemoryStream();
						using (var s = e.Open()) s.CopyTo(ms);
						bundle.entries.Add((e.FullName, ms.ToArray()));
					}
				return bundle;
			} catch (InvalidDataException) { return null; }
		}

		public Object mainAsset => entries.Count > 0 ? LoadAsset(entries[0].file) : null;

		public Object LoadAsset(string name) {
			var entry = entries.FirstOrDefault(e => string.Equals(e.file, name, StringComparison.OrdinalIgnoreCase)
				|| string.Equals(Path.GetFileNameWithoutExtension(e.file), name, StringComparison.OrdinalIgnoreCase));
			if (entry.file == null) return null;
			if (!loaded.TryGetValue(entry.file, out Object asset)) loaded[entry.file] = asset = AssetFile.Load(entry.file, entry.bytes);
			return asset;
		}

		public Object[] LoadAllAssets() => entries.Select(e => LoadAsset(e.file)).ToArray();

		public void Unload(bool unloadAllLoadedObjects) {
			if (unloadAllLoadedObjects) foreach (Object asset in loaded.Values) Destroy(asset);
			entries.Clear();
			loaded.Clear();
		}
	}

	// Kept in Application.persistentDataPath/PlayerPrefs.txt, one "type<TAB>key<TAB>value" line per key.
	public static class PlayerPrefs {
		static readonly Dictionary<string, (char type, string value)> prefs = new Dictionary<string, (char, string)>();
		static string loadedFrom;

		static string FilePath => Path.Combine(Application.persistentDataPath ?? "", "PlayerPrefs.txt");

		static Dictionary<string, (char type, string value)> Prefs() {
			if (loadedFrom == FilePath) return prefs;
			loadedFrom = FilePath;
			prefs.Clear();
			if (File.Exists(loadedFrom))
				foreach (string[] f in File.ReadAllLines(loadedFrom).Select(l => l.Split('\t')).Where(f => f.Length == 3 && f[0].Length == 1))
					prefs[Regex.Unescape(f[1])] = (f[0][0], Regex.Unescape(f[2]));
			return prefs;
		}

		static string Get(string key, char type) => Prefs().TryGetValue(key, out var v) && v.type == type ? v.value : null;

		/// <summary>
		/// Every set rewrites the whole file at once in this stub, whereas Unity's PlayerPrefs
		/// keeps changes in memory and writes them to disk on PlayerPrefs.Save or when the
		/// application quits.
		/// </summary>
		static void Set(string key, char type, string value) {
			Prefs()[key] = (type, value);
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(loadedFrom)));
			File.WriteAllLines(loadedFrom, prefs.Select(p => p.Value.type + "\t" + Escape(p.Key) + "\t" + Escape(p.Value.value)));
		}

		static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

		public static int GetInt(string key, int defaultValue = 0) => Get(key, 'i') is string s ? int.Parse(s, CultureInfo.InvariantCulture) : defaultValue;
		public static void SetInt(string key, int value) => Set(key, 'i', value.ToString(CultureInfo.InvariantCulture));
		public static float GetFloat(string key, float defaultValue = 0f) => Get(key, 'f') is string s ? float.Parse(s, CultureInfo.InvariantCulture) : defaultValue;
		public static void SetFloat(string key, float value) => Set(key, 'f', value.ToString("R", CultureInfo.InvariantCulture));
		/// <summary>
		/// This stub has no SetString, HasKey, DeleteKey, DeleteAll or Save, all of which Unity's
		/// PlayerPrefs has.
		/// </summary>
		public static string GetString(string key, string defaultValue = "") => Get(key, 's') ?? defaultValue;
	}
}
