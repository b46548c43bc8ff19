// The start, in Unity's place: PlayerPrefs folder, the PHP server stand-in, the settings, the scenes, then Preload and typed commands.
using System;
using System.IO;
using PhpServerStandIn;
using UnityEngine;

namespace Zalritor.Host {
	public static class Program {
		public static int Main(string[] args) {
			// "--prefs DIR" overrides the default folder; any other argument is the script path,
			// and the last one given wins.
			string prefs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".zalritor");
			string script = null;
			for (int i = 0; i < args.Length; i++) {
				if (args[i] == "--prefs" && i + 1 < args.Length) prefs = args[++i];
				else script = args[i];
			}
			Directory.CreateDirectory(prefs);
			EngineHost.prefsFolder = prefs;
			EngineHost.echo = false;

			using (PhpServer server = new PhpServer()) {
				// the web server's accounts outlive a restart, as a real server's would
				string accounts = Path.Combine(prefs, "server-accounts.txt");
				loadAccounts(server, accounts);
				GameSettings settings = Scenes.loadSettings(Path.Combine(AppContext.BaseDirectory, "GameSettings.data"));
				// Whatever start returns becomes the settings' host.
				settings.host = server.start();
				Scenes.registerAll(settings);
				EngineHost.loadSceneNow("Preload");

				// Without a script, commands come from standard input until it ends.
				TextReader input = script == null ? Console.In : new StreamReader(script);
				string line;
				while ((line = input.ReadLine()) != null) {
					bool more = Commands.run(line);
					// Accounts are rewritten after every command while a lock on the server object
					// is held.
					lock (server) saveAccounts(server, accounts);
					if (!more || EngineHost.quitRequested) break;
				}
			}
			return 0;
		}

		static void loadAccounts(PhpServer server, string path) {
			if (!File.Exists(path)) return;
			foreach (string line in File.ReadAllLines(path)) {
				string[] v = line.Split('\t');
				// Lines with fewer than seven tab-separated fields are skipped, and a later line
				// with the same login replaces an earlier one.
				if (v.Length < 7) continue;
				server.accounts[v[0]] = new Account {
					login = v[0], password = v[1], nickname = v[2], countryCode = v[3],
					xp = int.Parse(v[4]), status = int.Parse(v[5]), banned = v[6] == "1"
				};
			}
		}

		static void saveAccounts(PhpServer server, string path) {
			// The whole file is overwritten in the seven-field tab-separated format that
			// loadAccounts reads, with banned written as 1 or 0.
			using (StreamWriter w = new StreamWriter(path))
				foreach (Account a in server.accounts.Values)
					w.WriteLine(string.Join("\t", a.login, a.password, a.nickname, a.countryCode, a.xp, a.status, a.banned ? "1" : "0"));
		}
	}
}
