using System;
using System.Collections;
using System.Reflection;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one global player: tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game as the host does, in a fresh save folder, and runs it to the title.</summary>
public abstract class GameTest : IDisposable {
	protected readonly string Saves = Directory.CreateTempSubdirectory("game-test").FullName;
	protected AssetServer Server;

	protected GameTest() {
		Player.Reset();
		Player.Exceptions.Clear();
		Start();
	}

	/// <summary>
	/// Starts (or restarts) the program on the same save folder; a new program holds no bundles in memory. loading,
	/// when given, gets the Loading scene's LoadingManager once the scene is built, before it starts.
	/// </summary>
	protected void Start(string bundles = null, TextWriter log = null, Action<LoadingManager> loading = null) {
		Server?.Dispose();
		Player.Reset();
		((IDictionary)typeof(AssetBundleLoader).GetField("assetDatas", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
		Server = Host.Start(Saves, 0, bundles);
		if (loading != null) {
			Player.Frame();
			loading(LoadingManager.Instance);
		}
		Assert.True(Host.LoadToTitle(log ?? TextWriter.Null));
	}

	protected static string Do(string command) { return Host.Command(command); }

	public virtual void Dispose() {
		Server.Dispose();
		Player.Reset();
		Assert.Empty(Player.Exceptions);
	}
}
