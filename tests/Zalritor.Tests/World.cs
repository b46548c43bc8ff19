// Starts the game as the host does (fresh engine, PlayerPrefs folder, PHP server stand-in, settings, scenes),
// then runs the host's own typed commands and keeps what they print.
using System;
using System.IO;
using PhpServerStandIn;
using UnityEngine;
using Xunit;
using Zalritor;
using Zalritor.Host;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class World : IDisposable {
	public readonly PhpServer server = new PhpServer();
	public readonly StringWriter output = new StringWriter();
	public readonly string prefs;

	public World(string firstScene = "Preload", string prefsFolder = null) {
		PhotonNetwork.reset(); // an earlier test's connection, room and lobby rooms would stay: the new login could not connect
		EngineHost.reset();
		EngineHost.log.Clear(); // the log is the engine's, not the world's: an earlier test's lines would show in this one
		UnityEngine.Random.InitState(2); // else the sequence goes on from earlier tests (first seeded by the clock): bots play out differently
		freshStatics(typeof(Game).Assembly.GetTypes(), typeof(Screen), typeof(QualitySettings), typeof(RenderSettings), typeof(Cursor), typeof(Commands)); // Commands: the log lines shown so far
		prefs = prefsFolder ?? Path.Combine(Path.GetTempPath(), "zalritor-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(prefs);
		EngineHost.prefsFolder = prefs;
		EngineHost.echo = false;
		GameSettings settings = Scenes.loadSettings(Path.Combine(AppContext.BaseDirectory, "GameSettings.data"));
		settings.host = server.start();
		Scenes.registerAll(settings);
		Commands.output = output;
		EngineHost.loadSceneNow(firstScene);
	}

	// the static fields of the game and of the engine's settings as a new process has them: their values as first
	// initialized, collections copied anew
	static System.Collections.Generic.List<Tuple<System.Reflection.FieldInfo, object>> firstStatics;
	static void freshStatics(Type[] game, params Type[] engine) {
		const System.Reflection.BindingFlags all = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly;
		if (firstStatics == null) {
			firstStatics = new System.Collections.Generic.List<Tuple<System.Reflection.FieldInfo, object>>();
			foreach (Type t in System.Linq.Enumerable.Concat(game, engine)) {
				if (t.IsGenericTypeDefinition) continue;
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
				foreach (var f in t.GetFields(all))
					if (!f.IsLiteral && !f.IsInitOnly) firstStatics.Add(Tuple.Create(f, f.GetValue(null)));
			}
		}
		foreach (var s in firstStatics) {
			object v = s.Item2;
			if (v is Array) v = ((Array)v).Clone();
			else if (v is System.Collections.ICollection && v.GetType().IsGenericType && v.GetType().GetConstructor(new[] { v.GetType() }) != null)
				v = Activator.CreateInstance(v.GetType(), v);
			s.Item1.SetValue(null, v);
		}
	}

	// runs host commands, one per line; returns what they printed
	public string run(params string[] lines) {
		int start = output.GetStringBuilder().Length;
		foreach (string line in lines) Commands.run(line);
		return output.ToString().Substring(start);
	}

	public void Dispose() {
		server.Dispose();
		EngineHost.reset();
	}
}
