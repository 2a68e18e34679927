using UnityEngine;

public class PopupSocialNetworking : PopupBase {
	[SerializeField]
	private UILabel m_description = null;
	
	/// <summary>
	/// Defaults to a screenshot post until show(string, bool) sets it.
	/// </summary>
	private bool m_use_screenshot = true;
	
	/// <summary>
	/// Shows the popup with the custom text for the tweet.
	/// </summary>
	/// <param name="description_string">
	/// A <see cref="System.String"/>
	/// </param>
	/// <param name="screenshot">Whether the post includes a screenshot.</param>
	public void show(string description_string, bool screenshot) {
		if (m_description != null) {
			m_description.text = description_string;
		}
		m_use_screenshot = screenshot;
		show();
	}

	/// <summary>
	/// post_to_twitter - When the user selects to post a tweet
	/// that is automated, let us do it!
	/// 
	/// </summary>
	public void post_to_twitter() {
		// The popup is dismissed before posting, so it is not part of any screenshot taken for the
		// post.
		dismiss();
		if (m_use_screenshot) {
			SocialNetworkingManager.Instance.screen_shot_then_post_to_twitter();
		} else {
			SocialNetworkingManager.Instance.post_to_twitter_without_screenshot();
		}
	}
	
	/// <summary>
	/// log_out_of_twitter - Logout and save state
	/// </summary>
	public void log_out_of_twitter() {
		dismiss();
		SocialNetworkingManager.Instance.log_out_twitter();
	}
}
