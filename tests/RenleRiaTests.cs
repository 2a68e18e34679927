/*
 * Drives the library's runtime in process: start prepares a data folder and attaches
 * RenleRiaManagerComponent to a new "PuzzleMain" object. Each test then fires HTTP calls, API
 * actions, leaderboard posts or file checks, and pumps frames with run_until until their listeners
 * have answered. Answers arrive only while frames run, so every asynchronous assertion comes after
 * a run_until. The leaderboard and network tests read shared singletons such as Manager.Instance,
 * Leaderboards.Instance and KVOCentral, so they need start to have run first. The hash, RC4,
 * buffer and JSON tests call the classes directly and need no frames.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using RenleRia;
using RenleRia.ApiActions;
using RenleRia.ApiActions.Internal;
using RenleRia.Errors;
using RenleRia.File;
using RenleRia.IAP;
using RenleRia.Leaderboards;
using RenleRia.Net;
using RenleRia.Utility;
using UnityEngine;
using Xunit;

/// <summary>
/// The maker's runtime as the game joins it: RenleRiaManagerComponent on the main object, with the
/// server stand-in running.
/// </summary>
public class RenleRiaTests
{
	/// <summary>
	/// Returns the folder from GameStart.in_process so tests can find the files the library writes
	/// there; the manager component must exist before anything uses Manager.Instance or
	/// Leaderboards.Instance.
	/// </summary>
	private static string start()
	{
		string folder = GameStart.in_process();
		new GameObject("PuzzleMain").AddComponent<RenleRiaManagerComponent>();
		return folder;
	}

	/// <summary>
	/// Runs frames, with real time passing, until the condition holds (the library's timers use the clock).
	/// </summary>
	private static void run_until(Func<bool> condition, float seconds = 5.0f)
	{
		// Polling stops at the deadline as well as on success, and the final assert then fails the
		// test instead of letting a missing answer hang it; each pass runs one frame and sleeps 20
		// ms, so the default 5 s allows about 250 frames.
		DateTime end = DateTime.Now.AddSeconds(seconds);
		while (!condition() && DateTime.Now < end)
		{
			PlayerLoop.run_frame();
			Thread.Sleep(20);
		}
		Assert.True(condition());
	}

	[Fact]
	public void http_calls_reach_the_server_and_a_bad_url_sets_error()
	{
		start();
		GCHttpCall get = new GCHttpCall("http://api.example/files/notes.txt", HttpMethods.GET);
		GCHttpCall head = new GCHttpCall("http://api.example/files/notes.txt", HttpMethods.HEAD);
		GCHttpCall post = new GCHttpCall("http://api.example/game", System.Text.Encoding.UTF8.GetBytes("{}"), HttpMethods.POST);
		post.set_header("Content-Type", "application/json");
		int answered = 0;
		foreach (GCHttpCall call in new[] { get, head, post })
		{
			// The success listener fires for any answer from the server, including the POST's 400,
			// which is why all three calls count toward answered == 3.
			call.add_success_listener(done => answered++);
			call.connect();
		}
		run_until(() => answered == 3);

		Assert.Equal(200, get.ResponseStatus);
		Assert.StartsWith("A file served", System.Text.Encoding.UTF8.GetString(get.ResponseData));
		Assert.Equal(200, head.ResponseStatus);
		// A HEAD answer carries no body, so only its status and headers are checked.
		Assert.False(string.IsNullOrEmpty(head.ResponseHeader("last-modified")));
		Assert.Equal(400, post.ResponseStatus);
		Assert.Contains("\"err\"", System.Text.Encoding.UTF8.GetString(post.ResponseData));

		// An unparseable URL sets Error in the constructor, before connect is ever called.
		Assert.NotNull(new GCHttpCall("not a url").Error);
	}

	[Fact]
	public void http_lines_end_at_cr_lf_and_an_absent_header_reads_empty()
	{
		GCBuffer buffer = new GCBuffer();
		byte[] bytes = System.Text.Encoding.ASCII.GetBytes("a\rb\r\ncd\r\n");
		buffer.append_bytes(bytes, 0, bytes.Length);
		// A lone \r stays inside the line and only the \r\n pair ends one, so "a\rb\r\ncd\r\n"
		// reads as "a\rb" and then "cd".
		Assert.Equal("a\rb", buffer.read_line());
		Assert.Equal("cd", buffer.read_line());

		HttpBase message = new HttpBase();
		// Asking for the values of an absent header first must neither throw nor make get_header
		// return anything but the empty string.
		message.get_headers("location");
		Assert.Equal(string.Empty, message.get_header("location"));
	}

	[Fact]
	public void leaderboards_post_fetch_and_save_through_the_server()
	{
		string folder = start();
		Leaderboards boards = Leaderboards.Instance;
		// Waiting until the server settings hold "2" for Leader.BoardUpdateInterval makes sure the
		// settings have loaded, so the board timer runs at 2 s before any score is posted.
		run_until(() => "2".Equals(Manager.Instance.ServerSettings.get_setting("Leader.BoardUpdateInterval")));

		boards.set_active_user("friend", "fb");
		Assert.True(boards.post_score(7, 2));
		boards.set_active_user("player", "fb");
		Assert.True(boards.post_score(10, 1));
		Assert.True(boards.post_score(5, 2));
		// This post to board 0 returns false, while the posts to boards 1 and 2 above are
		// accepted.
		Assert.False(boards.post_score(3, 0));
		string[] updates = new string[1];
		// SCORES_UPDATED is broadcast once the posted scores have gone round, and recording its
		// key is how run_until learns that the round trip is done.
		KVOCentral.add_observer(boards, Leaderboards.SCORES_UPDATED, KVOCentral.NotificationTypes.MessageBroadcast, (key, value) => updates[0] = key);
		run_until(() => updates[0] != null);

		UserScore[] asked = new UserScore[2];
		asked[0].user_id = "player";
		asked[0].user_type = "fb";
		asked[1].user_id = "friend";
		asked[1].user_type = "fb";
		UserScore[] answer = null;
		// The second argument picks board 2, and scores come back in the order asked: player
		// posted 5 there and friend posted 7, while player's 10 went to board 1 and does not show.
		boards.get_score((scores, error) => { Assert.Equal(GCErrorCodes.NoErr, error); answer = scores; }, 2, asked, true);
		run_until(() => answer != null);
		Assert.Equal(5, answer[0].score);
		Assert.Equal(7, answer[1].score);
		answer = null;
		boards.get_score((scores, error) => answer = scores, 2, asked, true);
		run_until(() => answer != null);
		// daily_scores lists only player's board 2 posts for the day, which here is the single 5.
		Assert.Equal(new[] { 5 }, answer[0].daily_scores);

		// a watched setting that changes to null keeps its interval (2 s): no fetch on every update
		int fetches = 0;
		KVOCentral.add_observer(boards, Leaderboards.SCORES_UPDATED, KVOCentral.NotificationTypes.MessageBroadcast, (key, value) => fetches++);
		KVOCentral.did_change_key(Manager.Instance.ServerSettings, "Leader.BoardUpdateInterval", null);
		DateTime end = DateTime.Now.AddSeconds(1.0);
		run_until(() => DateTime.Now > end);
		Assert.True(fetches <= 2);

		Assert.True(boards.save_leaderboards());
		GCJsonFile saved = new GCJsonFile();
		// save_leaderboards writes LeaderboardFile in the data folder, encrypted with
		// Manager.Instance.EKey: without the key the file fails to load, with it the file loads
		// and users are keyed as "user_id:user_type".
		Assert.False(saved.load_file(Path.Combine(folder, boards.LeaderboardFile)));
		Assert.True(saved.load_file(Path.Combine(folder, boards.LeaderboardFile), true, Manager.Instance.EKey));
		Hashtable users = (Hashtable)((Hashtable)saved.get_setting("leaderboard_key"))["users"];
		Assert.True(users.ContainsKey("player:fb") && users.ContainsKey("friend:fb"));
	}

	[Fact]
	public void a_paid_receipt_is_verified_a_made_up_one_refused_a_missing_one_reported_and_a_bodyless_request_answered()
	{
		start();
		// Only receipts that have been marked paid come back "verified"; every other receipt comes
		// back "invalid".
		RenleRiaRoutes.mark_receipt_paid("receipt-1");
		foreach (string receipt in new[] { "receipt-1", "made-up" })
		{
			GCIAPVerifier verifier = new GCIAPVerifier();
			verifier.ProductId = "coins_tier1";
			verifier.Receipt = receipt;
			object status = null;
			verifier.add_success_listener((action, result) => status = result);
			verifier.run_action();
			run_until(() => status != null);
			Assert.Equal(receipt == "made-up" ? "invalid" : "verified", status);
			// Each fresh verifier has run once, so UseCount is 1 on both passes.
			Assert.Equal(1, verifier.UseCount);
		}

		GCIAPVerifier empty = new GCIAPVerifier();
		object missing = null;
		// With neither ProductId nor Receipt set, run_action itself calls the missing-argument
		// listener, so no frames are needed before the assert.
		empty.add_missing_argument_listener((action, code) => missing = code);
		empty.run_action();
		Assert.NotNull(missing);

		// a request with no body goes as a GET; the server's answer (not found) is a failure
		GCBaseApiRequestAction no_body = new GCBaseApiRequestAction();
		object failure = null;
		no_body.add_failure_listener((action, code) => failure = code);
		no_body.run_action();
		run_until(() => failure != null);
		// The not-found answer is reported as GCErrorCodes.UknownServerError, not as a code of its
		// own.
		Assert.Equal(GCErrorCodes.UknownServerError, failure);
	}

	[Fact]
	public void debug_logging_reaches_the_log_event_listeners()
	{
		start();
		DebugManager.LogLevel = LogLevel.LogVerbose;
		string heard = null;
		DebugManager.OnLogEvent += (level, message) => heard = level + ": " + message;
		DebugManager.log_debug("seen");
		// LogVerbose lets debug messages through; the event text is the level name, then the
		// caller as "Class::method", a newline and the message.
		Assert.Equal("LogDebug: RenleRiaTests::debug_logging_reaches_the_log_event_listeners\nseen", heard);
	}

	[Fact]
	public void files_are_downloaded_and_checked_against_the_server()
	{
		string folder = start();
		string local = Path.Combine(folder, "notes.txt");
		string url = "http://api.example/files/notes.txt";
		string[] checks = new string[3];
		GCRemoteFileCheck missing = new GCRemoteFileCheck { RemoteUrl = url, LocalPath = local };
		missing.add_success_listener((action, result) => checks[0] = (string)result);
		missing.run_action();
		run_until(() => checks[0] != null);
		// With no local copy yet, the check answers "true", which means a download is needed.
		Assert.Equal("true", checks[0]);

		bool downloaded = false;
		GCDownloadFile download = new GCDownloadFile { RemoteUrl = url, LocalPath = local };
		download.add_success_listener((action, result) => downloaded = true);
		download.run_action();
		run_until(() => downloaded);
		Assert.StartsWith("A file served", System.IO.File.ReadAllText(local));

		bool failed = false;
		GCDownloadFile not_found = new GCDownloadFile { RemoteUrl = "http://api.example/files/none.txt", LocalPath = Path.Combine(folder, "none.txt") };
		not_found.add_failure_listener((action, result) => failed = true);
		not_found.run_action();
		run_until(() => failed);
		// A failed download leaves no file behind at LocalPath.
		Assert.False(System.IO.File.Exists(Path.Combine(folder, "none.txt")));

		// The local file is dated 20 years back when the check starts and 20 years ahead before
		// its answer arrives; the "true" answer shows the local time is read when run_action
		// starts, not when the server replies.
		System.IO.File.SetLastWriteTimeUtc(local, DateTime.UtcNow.AddYears(-20));
		GCRemoteFileCheck older = new GCRemoteFileCheck { RemoteUrl = url, LocalPath = local };
		older.add_success_listener((action, result) => checks[1] = (string)result);
		older.run_action();
		System.IO.File.SetLastWriteTimeUtc(local, DateTime.UtcNow.AddYears(20));
		run_until(() => checks[1] != null);
		Assert.Equal("true", checks[1]);

		GCRemoteFileCheck newer = new GCRemoteFileCheck { RemoteUrl = url, LocalPath = local };
		newer.add_success_listener((action, result) => checks[2] = (string)result);
		newer.run_action();
		run_until(() => checks[2] != null);
		// With the file now dated after the server's copy, the check answers "false".
		Assert.Equal("false", checks[2]);
	}

	[Fact]
	public void the_network_speed_is_reported_through_kvo()
	{
		start();
		double speed = double.NaN;
		// The callback receives the measured speed in kilobits; NaN marks a speed that has not
		// been reported yet.
		SystemInfoUtils.get_network_speed("http://api.example/files/notes.txt", 10, kilobits => speed = kilobits);
		run_until(() => !double.IsNaN(speed));
		Assert.True(speed >= 0.0);

		double editor_speed = double.NaN;
		// The editor speed test reports through a KVO broadcast on the manager's attached object
		// instead of a callback, carrying the speed as the value.
		KVOCentral.add_observer(Manager.Instance.AttachedGameObject, SystemInfoUtils.SPEED_TEST_DONE, KVOCentral.NotificationTypes.MessageBroadcast, (key, value) => editor_speed = (double)value);
		GCEditorSpeedTest.start_speed_test("http://api.example/files/notes.txt", 10);
		run_until(() => !double.IsNaN(editor_speed));
		Assert.True(editor_speed >= 0.0);

		// a server that never answers: the test times out and reports a failure
		editor_speed = double.NaN;
		// Port 0 lets the system pick a free port, and the listener accepts connections but never
		// replies, so the 1 s test times out and reports -1.0.
		System.Net.Sockets.TcpListener silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		silent.Start();
		GCEditorSpeedTest.start_speed_test("http://127.0.0.1:" + ((System.Net.IPEndPoint)silent.LocalEndpoint).Port + "/", 1);
		run_until(() => !double.IsNaN(editor_speed));
		silent.Stop();
		Assert.Equal(-1.0, editor_speed);
	}

	[Fact]
	public void json_files_are_saved_encrypted_and_need_their_key()
	{
		string path = Path.Combine(GameStart.new_data_folder(), "settings.json");
		GCJsonFile file = new GCJsonFile();
		file.create_file(path);
		file.set_setting("name", "value");
		file.set_setting("count", 3);
		Assert.True(file.save_file_as(path, true, "key one", true));
		// With encryption on, the plain value no longer appears in the file's text.
		Assert.DoesNotContain("value", System.IO.File.ReadAllText(path));

		GCJsonFile loaded = new GCJsonFile();
		// A wrong key makes load_file return false instead of loading garbage settings.
		Assert.False(loaded.load_file(path, true, "key two"));
		Assert.True(loaded.load_file(path, true, "key one"));
		Assert.Equal("value", loaded.get_setting("name"));
		// The count saved as int 3 reads back as long 3, and a key that was never set reads back
		// as null.
		Assert.Equal(3L, loaded.get_setting("count"));
		Assert.Null(loaded.get_setting("missing"));
	}

	[Fact]
	public void request_signing_hash_rules()
	{
		string hash = Crypto.gc_hash_crypt("ab", "one", "two", "three");
		// A hash is 13 characters and starts with its two-character salt, and the order of the
		// parts does not change it.
		Assert.Equal(13, hash.Length);
		Assert.StartsWith("ab", hash);
		Assert.Equal(hash, Crypto.gc_hash_crypt("ab", "three", "one", "two"));
		// Passing a whole hash as the salt gives the same hash back, so a stored hash can be
		// checked by hashing the parts with it as the salt.
		Assert.Equal(hash, Crypto.gc_hash_crypt(hash, "two", "three", "one"));
		Assert.NotEqual(hash, Crypto.gc_hash_crypt("ab", "one", "two", "four"));
		// Neither a hash nor a generated salt contains a double quote.
		Assert.DoesNotContain("\"", hash + Crypto.generate_crypt_salt());
		// gc_md5 returns the digest as 32 lower-case hex digits.
		Assert.Equal("098f6bcd4621d373cade4e832627b4f6", Crypto.gc_md5("test"));

		string code = Crypto.gc_rc4_encrypt("key", "device:12345");
		// The RC4 calls are deterministic: the same key and text always give the same output, and
		// decrypting with a different key does not recover the text.
		Assert.Equal(code, Crypto.gc_rc4_encrypt("key", "device:12345"));
		Assert.Equal("device:12345", Crypto.gc_rc4_decrypt("key", code));
		Assert.NotEqual("device:12345", Crypto.gc_rc4_decrypt("other", code));
		byte[] data = { 1, 2, 3, 4 };
		// The byte functions work in place on the array, so decrypting it with the same key
		// restores 1, 2, 3, 4.
		Crypto.gc_rc4_byte_encrypt(data, "key");
		Assert.True(Crypto.gc_rc4_byte_decrypt(data, "key"));
		Assert.Equal(new byte[] { 1, 2, 3, 4 }, data);
	}
}
