// Stand-in for the Prime31 Etcetera plugin for Android (not the vendor's plugin): the store review
// prompt is not shown; each request is recorded and logged.
using System.Collections.Generic;
using UnityEngine;

public static class EtceteraAndroid
{
	private static List<(string title, string message, bool is_amazon_app_store)> s_review_prompts = new List<(string title, string message, bool is_amazon_app_store)>();

	/// <summary>
	/// Stand-in only: every review prompt the game asked for.
	/// </summary>
	public static IReadOnlyList<(string title, string message, bool is_amazon_app_store)> review_prompts() { return s_review_prompts; }

	public static void askForReviewNow(string title, string message, bool is_amazon_app_store)
	{
		s_review_prompts.Add((title, message, is_amazon_app_store));
		Debug.Log("Etcetera stand-in: review prompt \"" + title + "\": " + message + (is_amazon_app_store ? " (Amazon app store)" : ""));
	}
}
