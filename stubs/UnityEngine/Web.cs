// Stand-in for Unity's engine (UnityEngine): WWW (http(s) and file:// downloads) and Caching (its disk cache).
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine {
	public class WWW : IDisposable {
		static readonly HttpClient http = new HttpClient();
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		volatile bool done;
		byte[] data;
		string failure;
		AssetBundle bundle;

		// Starts the request at once; cacheFile, when given, receives the bytes of a successful download.
		public WWW(string url) : this(url, null) { }
		WWW(string url, string cacheFile) {
			Task.Run(async () => {
				try {
					data = await Fetch(url, cancel.Token);
					if (cacheFile != null) {
						Directory.CreateDirectory(Path.GetDirectoryName(cacheFile));
						string part = cacheFile + "." + Guid.NewGuid().ToString("N");
						File.WriteAllBytes(part, data);
						File.Move(part, cacheFile, true);
					}
				} catch (Exception e) { failure = e.Message; data = null; }
				done = true;
			});
		}

		static async Task<byte[]> Fetch(string url, CancellationToken token) {
			if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) return await File.ReadAllBytesAsync(url.Substring(7), token);
			if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
				throw new ArgumentException("unsupported URL: " + url);
			using (var response = await http.GetAsync(url, token)) {
				if (!response.IsSuccessStatusCode) throw new HttpRequestException((int)response.StatusCode + " " + response.ReasonPhrase);
				return await response.Content.ReadAsByteArrayAsync(token);
			}
		}

		public static WWW LoadFromCacheOrDownload(string url, int version) {
			string file = Caching.FileOf(url, version);
			if (Caching.IsVersionCached(url, version)) {
				File.SetLastWriteTimeUtc(file, DateTime.UtcNow);
				return new WWW("file://" + file);
			}
			return new WWW(url, file);
		}

		public bool isDone => done;
		public string error => done ? failure : null;
		public byte[] bytes => done && data != null ? data : Array.Empty<byte>();
		public string text => AssetFile.Utf8(bytes);
		public AssetBundle assetBundle => bundle ?? (bundle = done && data != null ? AssetBundle.FromBytes(data) : null);

		public void Dispose() { if (!done) cancel.Cancel(); }
	}

	// The disk cache of LoadFromCacheOrDownload: temporaryCachePath/UnityCache/<hash of url>_<version>.
	public static class Caching {
		public static bool ready => true;
		public static int expirationDelay { get; set; } = 150 * 24 * 60 * 60;

		static string Folder => Path.Combine(Application.temporaryCachePath, "UnityCache");

		internal static string FileOf(string url, int version) =>
			Path.Combine(Folder, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(url))) + "_" + version);

		// A cached file unused for longer than expirationDelay seconds has expired.
		public static bool IsVersionCached(string url, int version) {
			var file = new FileInfo(FileOf(url, version));
			if (file.Exists && (DateTime.UtcNow - file.LastWriteTimeUtc).TotalSeconds > expirationDelay) file.Delete();
			return File.Exists(file.FullName);
		}

		public static bool CleanCache() {
			// This always gives true; Unity's CleanCache gives false while the cache is in use.
			if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
			return true;
		}
	}
}
