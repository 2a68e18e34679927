/*
 * Runs the exit dialog. init removes the more-games buttons when Platforms.IsAmazon is true.
 * OnEnable shows the downloading layout in place of the default one while any puzzle group is
 * downloading. quit puts off the game quit until after the next fixed update, and dismiss hides
 * the dialog and then raises s_exit_screen_dismissed.
 */
using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// UI script for the exit dialog.
/// </summary>
public class ExitScreen : MonoBehaviour
{
    public static event Action s_exit_screen_dismissed = null;

    [SerializeField]private GameObject m_default_layout = null;
    [SerializeField]private GameObject m_downloading_layout = null;

    [SerializeField]private GameObject[] m_more_games_buttons = null;

    public void init()
    {
        // DISABLE MORE GAMES BUTTONS FROM EXIT
        if (Platforms.IsAmazon)
        {
            foreach (GameObject MoreGamesButton in m_more_games_buttons)
            {
                if (MoreGamesButton != null)
                {
                    // Unity's == treats destroyed objects as null, so a second init call skips the
                    // entries it already removed.
                    GameObject.DestroyImmediate(MoreGamesButton.gameObject);
                }
            }
        }
    }

    private void OnEnable()
    {
        // The layout is chosen again on every enable, so a download that ends while the dialog is
        // open does not change it until the dialog is reopened.
        if (PuzzleGroupManager.Instance.is_any_puzzle_downloading())
        {
            if (m_default_layout != null)
            {
                m_default_layout.SetActive(false);
            }

            if (m_downloading_layout != null)
            {
                m_downloading_layout.SetActive(true);
            }
        }
        else
        {
            if (m_downloading_layout != null)
            {
                m_downloading_layout.SetActive(false);
            }

            if (m_default_layout != null)
            {
                m_default_layout.SetActive(true);
            }
        }
    }

    private void show_more_games_interstitial()
    {
        StartCoroutine(AdSystem4Pics.show_more_games_interstitial(AdSystem4Pics.InterstitialPlacement.MoreGamesExitScreen));
    }

    private void quit()
    {
        StartCoroutine(quit_next_update());
    }

    private IEnumerator quit_next_update()
    {
        yield return new WaitForFixedUpdate();
        AdSystem.quit_game();
    }

    private void dismiss()
    {
        this.gameObject.SetActive(false);

        if (s_exit_screen_dismissed != null)
        {
            // Raised after the dialog is inactive, so listeners already see it hidden.
            s_exit_screen_dismissed();
        }
    }
}
