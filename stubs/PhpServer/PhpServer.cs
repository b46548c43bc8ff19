// Stand-in for the game's PHP web server (playerLogin, getRank, playerSetCountryCode, playerUpdate,
// getLeaders, reportPlayer, callback): a plain HTTP server on 127.0.0.1 with its own in-memory store,
// answering in the formats the game sends and parses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PhpServerStandIn {
	public class Account {
		public string login, password, nickname, countryCode = "XX";
		public int xp, status; // status 1: banned from chat
		public bool banned;
	}

	public class PhpServer : IDisposable {
		public const string hashDomain = "HASH_DOMAIN_PLACEHOLDER";
		public readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
		public readonly List<Dictionary<string, string>> reports = new List<Dictionary<string, string>>();
		public readonly List<string> lobbyChat = new List<string>();
		public readonly Dictionary<string, string> lobbyPlayers = new Dictionary<string, string>();
		public string news = "Welcome! No news today.";
		public bool createdIPAccountReply; // on: a new guest address's first login only creates its account and answers createdIPAccount
		public string url { get; private set; }
		HttpListener listener;
		int guests;

		public string start() {
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			listener = new HttpListener();
			url = "http://127.0.0.1:" + port;
			listener.Prefixes.Add(url + "/");
			listener.Start();
			new Thread(serve) { IsBackground = true }.Start();
			return url;
		}

		void serve() {
			while (listener != null && listener.IsListening) {
				HttpListenerContext ctx;
				try { ctx = listener.GetContext(); } catch { return; }
				string reply;
				try {
					var form = readForm(ctx.Request);
					string page = ctx.Request.Url.AbsolutePath;
					page = page.Substring(page.LastIndexOf('/') + 1);
					lock (this) reply = answer(page, form, ctx.Request.RemoteEndPoint.Address.ToString());
				} catch (Exception e) {
					reply = "error: " + e.Message;
				}
				byte[] body = Encoding.UTF8.GetBytes(reply ?? string.Empty);
				try {
					ctx.Response.StatusCode = reply == null ? 404 : 200;
					ctx.Response.ContentLength64 = body.Length;
					ctx.Response.OutputStream.Write(body, 0, body.Length);
					ctx.Response.Close();
				} catch (Exception) { } // closed by Dispose while answering (the test's world has ended)
			}
		}

		static Dictionary<string, string> readForm(HttpListenerRequest req) {
			string data = req.Url.Query.TrimStart('?');
			if (req.HasEntityBody)
				using (var r = new StreamReader(req.InputStream, Encoding.UTF8)) data = r.ReadToEnd();
			var form = new Dictionary<string, string>();
			foreach (string pair in data.Split('&')) {
				if (pair.Length == 0) continue;
				int eq = pair.IndexOf('=');
				string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
				form[key] = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
			}
			return form;
		}

		static string field(Dictionary<string, string> form, string key) {
			string v;
			return form.TryGetValue(key, out v) ? v : string.Empty;
		}

		// One reply per page, in the plain text formats the game parses.
		public string answer(string page, Dictionary<string, string> form, string address) {
			switch (page) {
				case "playerLogin.php": return playerLogin(form, address);
				case "getRank.php": return rank(field(form, "loginName")).ToString();
				case "playerSetCountryCode.php": {
					Account a = find(field(form, "login"));
					if (a == null) return "noAccount";
					a.countryCode = field(form, "countryCode").Trim().ToUpperInvariant();
					return "success";
				}
				case "playerUpdate.php": return playerUpdate(form);
				case "getLeaders.php":
					return string.Join("~", accounts.Values.Where(a => !a.banned).OrderByDescending(a => a.xp).Take(199)
						.Select(a => a.nickname.Replace(",", " ") + "," + a.xp + (a.countryCode == null ? "" : "," + a.countryCode))); // no country: two fields
				case "reportPlayer.php":
					reports.Add(form);
					Console.WriteLine("  server reportPlayer.php: " + string.Join("  ", form.Select(kv => kv.Key + "=" + kv.Value)));
					return "success";
				case "callback.php": return callback(form);
			}
			return null;
		}

		Account find(string login) {
			Account a;
			return login != null && accounts.TryGetValue(login, out a) ? a : null;
		}

		string playerLogin(Dictionary<string, string> form, string address) {
			string login = field(form, "formLogin"), pass = field(form, "formPassword"), nick = field(form, "formNickname");
			if (login == "Guest" && field(form, "requestNickname") == "1") {
				// a guest is known by its address: the id sent back is that address
				Account g = find(address);
				if (g == null) {
					g = new Account { login = address, password = address, nickname = "Guest" + (++guests) };
					accounts[address] = g;
					if (createdIPAccountReply) return "createdIPAccount";
				}
				if (g.banned) return "banned";
				return g.login + "~" + g.xp + "~" + g.nickname;
			}
			if (login.Length == 0 || pass.Length == 0) return "missingLoginOrPass";
			Account acc = find(login);
			if (field(form, "guiMode") == "newAccount") {
				if (acc != null) return "accountAlreadyExists";
				if (nick.Length == 0) nick = login;
				if (accounts.Values.Any(a => string.Equals(a.nickname, nick, StringComparison.OrdinalIgnoreCase))) return "nicknameTaken";
				accounts[login] = new Account { login = login, password = pass, nickname = nick };
				return "createdAccount";
			}
			if (acc == null) return "noAccount";
			if (acc.password != pass) return "wrongPassword";
			if (acc.banned) return "banned";
			return acc.nickname + "~" + acc.xp + "~" + acc.status;
		}

		// rank 1 is the most XP; 0 for an unknown login
		public int rank(string login) {
			Account a = find(login);
			return a == null ? 0 : 1 + accounts.Values.Count(o => o.xp > a.xp);
		}

		string playerUpdate(Dictionary<string, string> form) {
			Account a = find(field(form, "login"));
			int xp;
			if (a == null || !int.TryParse(field(form, "xp"), out xp)) return "noAccount";
			if (field(form, "hash") != hash(xp, a.xp)) return "badHash";
			a.xp = xp;
			string nick = field(form, "nickname");
			if (nick.Length > 0) a.nickname = nick;
			return "success";
		}

		// the checksum the game computes in GameManager.savePlayerData, from the new and the stored XP
		public static string hash(int curXP, int initXP) {
			string digits = string.Empty + curXP + (initXP + curXP * 2);
			var sb = new StringBuilder();
			int charVal = digits[0] - '0', last = charVal;
			foreach (char c in digits) {
				int d = c - '0';
				charVal += d + last * 7;
				if (last > 5) charVal += 1;
				if (d < 5) charVal += 3;
				charVal += d * 13;
				while (charVal >= hashDomain.Length) charVal -= hashDomain.Length;
				sb.Append(hashDomain[charVal]);
				last = d;
			}
			return sb.ToString();
		}

		string callback(Dictionary<string, string> form) {
			string login = field(form, "formLogin");
			switch (field(form, "callback")) {
				case "getNews": return news;
				case "getLobbyChat": return string.Join("~", lobbyChat.Skip(Math.Max(0, lobbyChat.Count - 50)));
				case "sendLobbyChat":
					lobbyChat.AddRange(field(form, "myMessagesTxt").Split('~').Where(m => m.Trim().Length > 0));
					return "success";
				case "addLobbyPlayer":
					lobbyPlayers[login] = field(form, "formNickname");
					return "success";
				case "getLobbyNicknames": return string.Join("~", lobbyPlayers.Values);
				case "removeLobbyPlayer":
					lobbyPlayers.Remove(login);
					return "success";
			}
			return null;
		}

		public void Dispose() {
			var l = listener;
			listener = null;
			if (l != null) l.Close();
		}
	}
}
