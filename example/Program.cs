// Starts the game as a phone would: the Loading scene fetches every bundle from the asset server stand-in, then
// the Title scene takes typed commands, one a line. Saves and the download cache stay in the folder given as the
// first argument (by default the user's local application data), so a restart keeps them.
using System;
using System.IO;

static class Program {
	static int Main(string[] args) {
		string saves = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "sliding-blocks");
		using (AssetServer server = Host.Start(saves)) {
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
