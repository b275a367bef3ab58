// Stand-in for the game's asset server: serves version.txt, the manifest bundle and the asset bundles from a folder.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

// GET /version.txt, /<lang>/<version>/<platform>/<platform> (manifest), /<lang>/<version>/<platform>/<category>/<name>.
public class AssetServer : IDisposable {
	readonly string root;
	readonly TcpListener listener;

	public string Url { get; }

	/// <summary>Port 0 takes a free port.</summary>
	public AssetServer(string root, int port = 0) {
		this.root = Path.GetFullPath(root);
		listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
		Task.Run(Accept);
	}

	async Task Accept() {
		while (true) {
			TcpClient client;
			try { client = await listener.AcceptTcpClientAsync(); } catch (Exception) { return; }
			_ = Task.Run(() => Serve(client));
		}
	}

	void Serve(TcpClient client) {
		using (client)
			try {
				client.ReceiveTimeout = client.SendTimeout = 30000;
				var stream = client.GetStream();
				var reader = new StreamReader(stream, Encoding.ASCII);
				string[] request = (reader.ReadLine() ?? "").Split(' ');
				while (!string.IsNullOrEmpty(reader.ReadLine())) { }
				byte[] body = request.Length == 3 && request[0] == "GET" ? Content(request[1]) : null;
				string head = body == null ? "404 Not Found" : "200 OK";
				body = body ?? Encoding.ASCII.GetBytes("not found");
				stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 " + head + "\r\nContent-Type: application/octet-stream\r\nContent-Length: "
					+ body.Length + "\r\nConnection: close\r\n\r\n"));
				stream.Write(body);
			} catch (Exception) { }
	}

	byte[] Content(string target) {
		string[] parts = Uri.UnescapeDataString(target.Split('?')[0]).Split('/', StringSplitOptions.RemoveEmptyEntries);
		if (parts.Any(p => p == "." || p == ".." || p.Contains('\\'))) return null;
		if (parts.Length == 1 && parts[0] == "version.txt") {
			string file = Path.Combine(root, "version.txt");
			return File.Exists(file) ? File.ReadAllBytes(file) : null;
		}
		if (parts.Length == 4 && parts[2] == parts[3]) {
			string list = string.Join("\n", Directory.GetDirectories(root).SelectMany(Directory.GetDirectories)
				.Select(d => Path.GetRelativePath(root, d).Replace('\\', '/')).OrderBy(b => b, StringComparer.Ordinal));
			return Zip(new[] { ("AssetBundleManifest", Encoding.UTF8.GetBytes(list)) });
		}
		string folder = parts.Length == 5 ? Path.Combine(root, parts[3], parts[4]) : null;
		if (folder == null || !Directory.Exists(folder)) return null;
		return Zip(Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal).Select(f => (Path.GetFileName(f), File.ReadAllBytes(f))));
	}

	static byte[] Zip(System.Collections.Generic.IEnumerable<(string name, byte[] bytes)> files) {
		var ms = new MemoryStream();
		using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
			foreach (var (name, bytes) in files)
				using (var s = zip.CreateEntry(name).Open()) s.Write(bytes);
		return ms.ToArray();
	}

	public void Dispose() { listener.Stop(); }
}
