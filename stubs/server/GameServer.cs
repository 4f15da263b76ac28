// Stand-in for the game's ranking server (not its code; a game's server is not rebuilt here).
// It listens on 127.0.0.1 at the given port, reads each request as NetworkControl.Encode builds
// it, keeps each player in memory by UID and answers from that state.
// Start: dotnet run --project stubs/server -- PORT [gift=N] [special=N] [time=N] [seconds=N] [adtype=NAME]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace Server
{
	public class GameServer : IDisposable
	{
		private class Player
		{
			public int Best;
			public JsonObject LastScore;
			public string FbId;
			public string FbName;
			public int Tapjoy;
			public string AdId;
			public readonly Dictionary<string, int> Counts = new Dictionary<string, int>();
			public bool GiftClaimed;
			public bool SpecialClaimed;
			public DateTime TimeEventEnd;
		}

		// The options: event points, the time event's countdown and the ad type.
		public int GiftPoint = 300;
		public int SpecialPoint = 500;
		public int TimePoint = 100;
		public int TimeEventSeconds = 6 * 60 * 60;
		public string AdType = "FACEBOOK";

		public readonly Dictionary<string, int> PromotionClicks = new Dictionary<string, int>();

		private readonly Dictionary<long, Player> players = new Dictionary<long, Player>();
		private readonly HttpListener listener = new HttpListener();
		private long nextUid = 1;

		public GameServer(int port)
		{
			listener.Prefixes.Add($"http://127.0.0.1:{port}/");
			listener.Start();
			Task.Run(Listen);
		}

		public static void Main(string[] args)
		{
			GameServer server = new GameServer(int.Parse(args[0]));
			foreach (string[] option in args.Skip(1).Select(a => a.Split('=')))
			{
				switch (option[0])
				{
				case "gift": server.GiftPoint = int.Parse(option[1]); break;
				case "special": server.SpecialPoint = int.Parse(option[1]); break;
				case "time": server.TimePoint = int.Parse(option[1]); break;
				case "seconds": server.TimeEventSeconds = int.Parse(option[1]); break;
				case "adtype": server.AdType = option[1]; break;
				}
			}
			Console.WriteLine($"Game server stand-in on 127.0.0.1:{args[0]}");
			Thread.Sleep(Timeout.Infinite);
		}

		public void Dispose() => listener.Close();

		// A player's best score, or -1 for an unknown UID.
		public int BestScore(long uid)
		{
			lock (players) return players.TryGetValue(uid, out Player player) ? player.Best : -1;
		}

		public int Count(long uid, string page)
		{
			lock (players) return players[uid].Counts.GetValueOrDefault(page);
		}

		public int TapjoyPoints(long uid)
		{
			lock (players) return players[uid].Tapjoy;
		}

		public string AdId(long uid)
		{
			lock (players) return players[uid].AdId;
		}

		public int Players
		{
			get { lock (players) return players.Count; }
		}

		private async Task Listen()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await listener.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}
				string body = new StreamReader(context.Request.InputStream).ReadToEnd();
				string page = context.Request.Url.Segments.Last();
				JsonObject answer;
				try
				{
					lock (players) answer = Answer(page, Decode(body));
				}
				catch (Exception)
				{
					answer = Fail();
				}
				byte[] bytes = Encoding.UTF8.GetBytes(answer.ToJsonString());
				context.Response.ContentType = "application/json";
				context.Response.OutputStream.Write(bytes);
				context.Response.Close();
			}
		}

		// cont= then base64 (with %2B for +) of the JSON and "&sum=" its checksum, XOR 21; null when
		// the checksum does not match, and it throws when the request is malformed.
		public static JsonObject Decode(string body)
		{
			byte[] bytes = Convert.FromBase64String(body.Substring("cont=".Length).Replace("%2B", "+"));
			string text = Encoding.UTF8.GetString(bytes.Select(b => (byte)(b ^ 21)).ToArray());
			int at = text.LastIndexOf("&sum=", StringComparison.Ordinal);
			string json = text.Substring(0, at);
			int sum = Encoding.UTF8.GetBytes(json).Sum(b => b) % 1000;
			return sum == int.Parse(text.Substring(at + "&sum=".Length)) ? JsonNode.Parse(json) as JsonObject : null;
		}

		private JsonObject Answer(string page, JsonObject request)
		{
			if (request == null) return Fail();
			switch (page)
			{
			case "regist.php":
				players[nextUid] = new Player { TimeEventEnd = DateTime.UtcNow.AddSeconds(TimeEventSeconds) };
				return Success(new JsonObject { ["UID"] = nextUid++ });
			case "get_ad_type.php":
				return Success(new JsonObject { ["AD_TYPE"] = AdType });
			case "facebook_info.php":
				Player friend = players.Values.FirstOrDefault(p => p.FbId != null && p.FbId == request["FB_ID"]?.ToString());
				return Success(new JsonObject { ["DATA"] = friend == null ? null : Entry(friend) });
			}
			if (!long.TryParse(request["UID"]?.ToString(), out long uid) || !players.TryGetValue(uid, out Player player)) return Fail();
			switch (page)
			{
			case "score.php":
				player.LastScore = request;
				player.Best = Math.Max(player.Best, (int)request["SCORE"]);
				return Success();
			case "highscore_fix.php":
				player.Best = Math.Max(player.Best, (int)request["SCORE"]);
				return Success();
			case "get_ranking.php":
				return Ranking(player);
			case "facebook_set.php":
				player.FbId = request["FB_ID"]?.ToString();
				player.FbName = request["FB_NAME"]?.ToString();
				return Success();
			case "facebook_delete.php":
				player.FbId = player.FbName = null;
				return Success();
			case "set_char_count.php":
			case "set_friend_count.php":
			case "set_gacha_count.php":
				player.Counts[page] = (int)request["DATA"];
				return Success();
			case "set_tapjoy.php":
				player.Tapjoy += (int)request["POINT"];
				return Success();
			case "set_adid.php":
				player.AdId = request["ADID"]?.ToString();
				return Success();
			case "buydog.php":
				JsonNode signed = JsonNode.Parse(request["SIGNEDDATA"]?.ToString() ?? "null");
				bool same = signed?["productId"]?.ToString() == request["PRODUCTID"]?.ToString() && signed?["orderId"]?.ToString() == request["ORDERID"]?.ToString();
				return same ? Success() : Fail();
			case "buydogios.php":
			case "restoredogios.php":
				return string.IsNullOrEmpty(request["PAYLOAD"]?.ToString()) ? Fail() : Success();
			case "get_event.php":
				return Success(new JsonObject
				{
					["GIFT_EVENT"] = (player.GiftClaimed ? 0 : GiftPoint).ToString(),
					["SPECIAL_EVENT"] = (player.SpecialClaimed ? 0 : SpecialPoint).ToString(),
					["TIME_EVENT_SECOND"] = SecondsLeft(player)
				});
			case "set_gift_event.php":
				return Claim(ref player.GiftClaimed, GiftPoint);
			case "set_special_event.php":
				return Claim(ref player.SpecialClaimed, SpecialPoint);
			case "set_time_event.php":
				if (SecondsLeft(player) > 0) return Success(new JsonObject { ["EVENT_SECOND"] = SecondsLeft(player) });
				player.TimeEventEnd = DateTime.UtcNow.AddSeconds(TimeEventSeconds);
				return Success(new JsonObject { ["EVENT_POINT"] = TimePoint, ["EVENT_SECOND"] = TimeEventSeconds });
			case "click_promotion.php":
				string gameId = request["GAME_ID"]?.ToString() ?? string.Empty;
				PromotionClicks[gameId] = PromotionClicks.GetValueOrDefault(gameId) + 1;
				return Success();
			}
			return Fail();
		}

		private JsonObject Ranking(Player player)
		{
			List<Player> ranked = players.Values.OrderByDescending(p => p.Best).ToList();
			int rank = ranked.IndexOf(player) + 1;
			return Success(new JsonObject
			{
				["GLOBAL_RANK"] = new JsonArray(ranked.Select(p => (JsonNode)Entry(p)).ToArray()),
				["COUNTRY_RANK"] = new JsonArray(ranked.Select(p => (JsonNode)Entry(p)).ToArray()),
				["MY_DATA"] = Entry(player),
				["MY_GLOBAL_RANK"] = rank,
				["MY_COUNTRY_RANK"] = rank
			});
		}

		private static JsonObject Entry(Player player) => new JsonObject { ["FB_ID"] = player.FbId ?? "0", ["SCORE"] = player.Best };

		private static JsonObject Claim(ref bool claimed, int point)
		{
			if (claimed) return Success();
			claimed = true;
			return Success(new JsonObject { ["EVENT_POINT"] = point });
		}

		private static int SecondsLeft(Player player) => Math.Max(0, (int)Math.Ceiling((player.TimeEventEnd - DateTime.UtcNow).TotalSeconds));

		private static JsonObject Success(JsonObject answer = null)
		{
			answer ??= new JsonObject();
			answer["RESULT"] = "SUCCESS";
			return answer;
		}

		private static JsonObject Fail() => new JsonObject { ["RESULT"] = "FAIL" };
	}
}
