using UnityEngine;
using System.Collections;
using P31RestKit;

/// <summary>
/// Internal cross promo pop up, sends the player to the store page of a promoted game
/// </summary>
public class InternalCrossPromoPopUp: PopupBase {
    
    [SerializeField]
    private UITexture m_promo_game_texture;
    [SerializeField]
    private UILabel m_description_label;
    public static System.Action<string, string> s_internal_cross_promo_action = null;

    private int m_status = 0;
    
    public void hide_cross_promo_popup() {

        SessionManager.OnApplicationResumeEvent -= on_unpause;
    }

    /// <summary>
    /// Leaves the app for the store page of the promoted game and reports the confirmation, even
    /// when no link was found.
    /// </summary>
    public void send_to_app_store() {

        //dont redirect on editor
        if (Application.isEditor)
            return;

        if (!NetworkStateManager.isConnected) {
            PopupMessage.instance.show_no_internet_message();
            return;
        }

        //get app info from internal cross promo UI
        AppType appType = InternalCrossPromoUI.get_promotional_app();
        string packageName = string.Empty;
        string url = string.Empty;

        //if we have AppType available grab the url we want to launch
        if (appType != AppType.NONE) {
            packageName = URLData.Instance.get_package_by_app_type(appType);
            url = URLData.Instance.get_url_by_app_type(appType);
        }
        else {
            // if AppType is NONE then move on to generic android play store
            url = packageName = InternalCrossPromoUI.get_promotional_app_android_url();
        }

        // Launches only when both package name and URL are non-empty.
        if (packageName != string.Empty &&
            url != string.Empty) {

            MarketUtilities.launch_application(packageName, url);

            m_status = InternalCrossPromoUI.PromoStatus;

            // A status of 0 marks the first visit; the saved status becomes 1.
            if (m_status == 0) {
                //if we launch this game, you have liked the app
                InternalCrossPromoUI.PromoStatus = 1;
                PlayerPrefs.SetInt(InternalCrossPromoUI.PROMO_STATUS, 1);
            }
        }
        else {
        }

        if (s_internal_cross_promo_action != null) {
            //do we want to track views and our conversions
            s_internal_cross_promo_action("CrossPromoDialogConfirmed", InternalCrossPromoUI.get_promotional_app().ToString());
        }

    }

    public void hardware_back_pressed() {
        dismiss();
    }


    /// <summary>
    /// On resume, dismisses once the promoted game counts as installed, else keeps polling.
    /// </summary>
    public void on_unpause(bool restart) {
        if (InternalCrossPromoUI.promotion_completed())
            dismiss();
        else {
            StartCoroutine("check_for_app_install");
        }
    }

    protected override void on_show_start(){
		// The platinum timer is paused while the popup is up and restarted in on_dismiss_end.
		PuzzleGroupManager.Instance.stop_platinum_timer();
        //if we already have a game icon texture, name for promotional game
        //build custom description now
        if (m_promo_game_texture != null) {
            m_promo_game_texture.mainTexture = InternalCrossPromoUI.CurrentPromoButtonIcon;
        }
        if (m_description_label) {
            // The label's text is used as the format string, so it must contain {0}, and repeated
            // shows reformat an already filled-in text.
            m_description_label.text = string.Format(m_description_label.text, InternalCrossPromoUI.CurrentPromoGameName);
        }
    }

    protected override void on_show_end() {
        // Subscribed only once showing ends and unsubscribed on dismiss, so resume handling is
        // tied to the popup being visible.
        SessionManager.OnApplicationResumeEvent += on_unpause;
    }
    
    protected override void on_dismiss_end() {
        InternalCrossPromoUI.refresh();
        hide_cross_promo_popup();
		PuzzleGroupManager.Instance.start_platinum_timer();
    }

    /// <summary>
    /// Checks every 5 seconds until the promotion counts as complete, then dismisses.
    /// </summary>
    IEnumerator check_for_app_install() {

        while (!InternalCrossPromoUI.promotion_completed()) {
            yield return new WaitForSeconds(5);
        }

        dismiss();
    }
}
