// Stand-in for the game's native phone plugin: the alert dialog, printed to the console.
public static class NativeLauncher {
	public static void showAlert(string title, string message) { System.Console.WriteLine("[alert] " + title + ": " + message); }
}
