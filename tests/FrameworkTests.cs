/*
 * Checks the framework pieces used throughout the game: KVOCentral key-value notifications,
 * CoroutineManager's one routine per owner and name, the pop-out menu button's slide, and
 * InputManager's layered touch reporting. The KVO test runs without the player loop; the others
 * start the in-process runtime with GameStart.in_process and step it frame by frame or second by
 * second through PlayerLoop. Private fields are set by reflection where a component exposes no
 * setter, and a small IInputLayer records how many touch results it was asked about.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using RenleRia;
using UnityEngine;
using Xunit;

/// <summary>
/// The maker's framework pieces that the rest of the library runs on.
/// </summary>
public class FrameworkTests
{
	[Fact]
	public void kvo_observers_get_only_their_notification_until_removed()
	{
		object observed = new object();
		List<string> heard = new List<string>();
		System.Action<string, object> will = (key, value) => heard.Add("will " + key + "=" + value);
		System.Action<string, object> did = (key, value) => heard.Add("did " + key + "=" + value);
		System.Action<string, object> message = (key, value) => heard.Add("message " + key + "=" + value);
		// add_observer returns true for each new observer; each of the three is tied to one
		// notification type.
		Assert.True(KVOCentral.add_observer(observed, "score", KVOCentral.NotificationTypes.WillChange, will));
		Assert.True(KVOCentral.add_observer(observed, "score", KVOCentral.NotificationTypes.DidChange, did));
		Assert.True(KVOCentral.add_observer(observed, "score", KVOCentral.NotificationTypes.MessageBroadcast, message));

		KVOCentral.will_change_key(observed, "score", 1);
		KVOCentral.did_change_key(observed, "score", 2);
		KVOCentral.broadcast_message(observed, "score", 3);
		// A change on another object under the same key must reach none of the observers.
		KVOCentral.did_change_key(new object(), "score", 4);
		// Each notification type reaches only the observer registered for that type.
		Assert.Equal(new[] { "will score=1", "did score=2", "message score=3" }, heard);

		KVOCentral.remove_observer(observed, "score", will);
		// Removing with a null object also removes the did observer, since none of the three is
		// heard afterwards and the count stays at three.
		KVOCentral.remove_observer(null, "score", did);
		KVOCentral.remove_observer(observed, "score", message);
		KVOCentral.will_change_key(observed, "score", 5);
		KVOCentral.did_change_key(observed, "score", 6);
		KVOCentral.broadcast_message(observed, "score", 7);
		Assert.Equal(3, heard.Count);

		// an observer that adds another from its callback: the others are still told
		List<string> told = new List<string>();
		foreach (KVOCentral.NotificationTypes type in new[] { KVOCentral.NotificationTypes.WillChange, KVOCentral.NotificationTypes.DidChange })
		{
			// Each type gets an observer that adds another observer of the same type while being
			// notified, followed by an ordinary observer; the keys are the type names.
			KVOCentral.add_observer(observed, type.ToString(), type, (key, value) => KVOCentral.add_observer(observed, key, type, (later, ignored) => told.Add("later")));
			KVOCentral.add_observer(observed, type.ToString(), type, (key, value) => told.Add(key));
		}
		KVOCentral.will_change_key(observed, "WillChange", 1);
		KVOCentral.did_change_key(observed, "DidChange", 2);
		// Both ordinary observers are still told, and the observer added during dispatch is not
		// called by that same dispatch, so "later" never appears.
		Assert.Equal(new[] { "WillChange", "DidChange" }, told);
	}

	private static IEnumerator count_frames(List<int> frames, int count)
	{
		for (int i = 0; i < count; ++i)
		{
			// Records the frame number on each step, and yielding null resumes the routine on the
			// next frame.
			frames.Add(Time.frameCount);
			yield return null;
		}
	}

	[Fact]
	public void coroutine_manager_runs_one_routine_per_owner_and_name()
	{
		GameStart.in_process();
		object owner = new object();
		List<int> frames = new List<int>();

		Assert.True(CoroutineManager.Instance.start_coroutine(owner, "count", count_frames(frames, 3)));
		// A second routine with the same owner and name is refused while the first runs, but the
		// same name under another owner is accepted.
		Assert.False(CoroutineManager.Instance.start_coroutine(owner, "count", count_frames(frames, 3)));
		Assert.True(CoroutineManager.Instance.start_coroutine(new object(), "count", count_frames(new List<int>(), 1)));
		PlayerLoop.run_seconds(1.0f);
		// The routine's first step runs at once on frame 0, and the next two on frames 1 and 2.
		Assert.Equal(new[] { 0, 1, 2 }, frames);

		frames.Clear();
		Assert.True(CoroutineManager.Instance.start_coroutine(owner, "count", count_frames(frames, 100)));
		PlayerLoop.run_frame();
		CoroutineManager.Instance.stop_coroutine(owner, "count");
		PlayerLoop.run_seconds(1.0f);
		// One step runs on start and one on the following frame, so stopping then leaves two
		// frames recorded.
		Assert.Equal(2, frames.Count);
		// Stopping frees the owner and name pair, so a new routine under them is accepted.
		Assert.True(CoroutineManager.Instance.start_coroutine(owner, "count", count_frames(frames, 1)));
	}

	[Fact]
	public void a_pop_out_menu_button_moves_its_panel_out_and_back_by_the_whole_displacement()
	{
		GameStart.in_process();
		GameObject panel = new GameObject("Panel");
		GameObject button = new GameObject("Button");
		button.AddComponent<BoxCollider>();
		UIPopOutMenuButton pop_out = button.AddComponent<UIPopOutMenuButton>();
		// The panel and the displacement are private fields, so they are set by reflection before
		// the first click.
		typeof(UIPopOutMenuButton).GetField("m_pop_out_panel", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(pop_out, panel);
		typeof(UIPopOutMenuButton).GetField("m_displacement", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(pop_out, new Vector3(200.0f, 0.0f, 0.0f));
		for (int click = 1; click <= 4; ++click)
		{
			button.SendMessage("OnClick");
			PlayerLoop.run_seconds(1.0f);
			// Odd clicks move the panel out by the full 200 and even clicks move it back to 0:
			// click 1 gives 200 × 1, click 2 gives 200 × 0.
			Assert.Equal(new Vector3(200.0f * (click % 2), 0.0f, 0.0f), panel.transform.localPosition);
		}
	}

	private class Layer : IInputLayer
	{
		public bool m_let_through;
		public int m_asked;

		public bool should_continue_processing(List<TouchResult> touch_results)
		{
			// Adds the number of results it was shown, so the test can count how many touch
			// results reached this layer.
			m_asked += touch_results.Count;
			return m_let_through;
		}
	}

	[Fact]
	public void input_manager_reports_host_touches_unless_a_layer_stops_them()
	{
		GameStart.in_process();
		List<TouchResult> reported = new List<TouchResult>();
		Layer layer = new Layer { m_let_through = true };
		InputManager.add_input_layer(layer);
		InputManager.OnTouchResultEvent += results => reported.AddRange(results);

		// A fed touch is expected to produce a Began and an Ended result over the following
		// frames.
		Input.feed_touch(new Vector2(100.0f, 200.0f));
		PlayerLoop.run_frame();
		PlayerLoop.run_frame();
		PlayerLoop.run_frame();
		Assert.Equal(new[] { TouchPhase.Began, TouchPhase.Ended }, reported.ConvertAll(result => result.Phase));
		Assert.Equal(new Vector2(100.0f, 200.0f), reported[0].ScreenTouchPosition);

		layer.m_let_through = false;
		Input.feed_touch(new Vector2(1.0f, 1.0f));
		PlayerLoop.run_frame();
		// With the layer refusing, the third touch result is not reported, but the layer still saw
		// it: two earlier results plus one gives three.
		Assert.Equal(2, reported.Count);
		Assert.Equal(3, layer.m_asked);
		// InputManager holds its layers statically, so the layer is removed to keep it out of
		// later tests.
		InputManager.remove_input_layer(layer);
	}
}
