// Starts the game as a phone would: the Loading scene fetches every bundle from the asset server stand-in, then
// the Title scene takes typed commands, one a line. Saves and the download cache stay in the folder given as the
// first argument (by default the user's local application data), so a restart keeps them. The asset server keeps
// one port, so that the cache, kept by URL, serves the next start too.
using System;
using System.IO;

static class Program {
	const int Port = 47811;

	static int Main(string[] args) {
		string saves = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "sliding-blocks");
		using (AssetServer server = Host.Start(saves, Port)) {
			if (!Host.LoadToTitle(Console.Out)) {
				Console.WriteLine("the game did not reach the title");
				return 1;
			}
			Console.WriteLine(Host.Help);
			string line;
			while ((line = Console.ReadLine()) != null && line.Trim() != "quit") Console.WriteLine(Host.Command(line));
		}
		return 0;
	}
}
