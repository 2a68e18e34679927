/*
 * Fills a theme tile from a Theme. init reads the theme's state once and shows the buy, select,
 * locked or current button that matches it, along with the current or other background, the name,
 * the coin price, the optional platinum requirement and the screenshot. A null theme turns the
 * tile into a coming-soon placeholder with blank labels. Price and State fall back to 0 and
 * ComingSoon when no theme is set.
 */
using UnityEngine;

/// <summary>
/// UI script for a theme selection button.
/// </summary>
public class UIThemeButton : UIActionButtonWithInt
{
    [SerializeField]private UILabel m_platinum_label = null;
    [SerializeField]private UILabel m_coin_label = null;
    [SerializeField]private GameObject m_buy_button = null;
    [SerializeField]private GameObject m_select_button = null;
    [SerializeField]private GameObject m_locked_button = null;
    [SerializeField]private GameObject m_current_button = null;
    [SerializeField]private GameObject m_background_current = null;
    [SerializeField]private GameObject m_background_other = null;
    [SerializeField]private GameObject m_coming_soon = null;
    [SerializeField]private UITexture m_screen_shot = null;

    /// <summary>
    /// Null until init runs, and again after init is called with null; the properties read it.
    /// </summary>
    private Theme m_theme_ref = null;

    public int Price
    {
        get 
        { 
            return (m_theme_ref == null) ? 0 : m_theme_ref.Price; 
        } 
    }

    public Theme.State State
    {
        get
        {
            return (m_theme_ref == null) ? Theme.State.ComingSoon : (Theme.State)m_theme_ref.get_state();
        }
    }

    public Theme Theme
    {
        get
        {
            return m_theme_ref;
        }
    }

    public void init(Theme theme)
    {
        m_theme_ref = theme;

        if (m_theme_ref != null)
        {
            // The state is read once so all the toggles below agree; for example, Current shows
            // the current button and current background and hides the other background.
            Theme.State state = m_theme_ref.get_state();
            m_buy_button.SetActive(state == Theme.State.Buyable);
            m_select_button.SetActive(state == Theme.State.Selectable);
            m_locked_button.SetActive(state == Theme.State.Locked);
            m_current_button.SetActive(state == Theme.State.Current);
            m_background_current.SetActive(state == Theme.State.Current);
            // Reads activeSelf, so the choice holds while this button is inactive.
            m_background_other.SetActive(!m_background_current.activeSelf);
            m_label.text = theme.Name;
            m_coin_label.text = m_theme_ref.Price.ToString();

            if (m_platinum_label != null)
            {
                m_platinum_label.text = m_theme_ref.PlatinumRequirement.ToString();
            }

            m_coming_soon.SetActive(false);
            m_screen_shot.gameObject.SetActive(true);

            // Disabling and enabling the UITexture might be a hack where something is failing somewhere else...some of the in game screenshots are not updating until this occurs
            if (m_screen_shot.mainTexture != m_theme_ref.ScreenShot)
            {
                m_screen_shot.enabled = false;
                m_screen_shot.mainTexture = m_theme_ref.ScreenShot;
                m_screen_shot.enabled = true;
            }
        }
        else
        {
            // On the placeholder path, m_platinum_label keeps whatever text it had before.
            m_label.text = string.Empty;
            m_coin_label.text = string.Empty;
            m_buy_button.SetActive(false);
            m_select_button.SetActive(false);
            m_locked_button.SetActive(false);
            m_current_button.SetActive(false);
            m_background_current.SetActive(false);
            m_background_other.SetActive(true);
            m_coming_soon.SetActive(true);
            m_screen_shot.gameObject.SetActive(false);
        }
    }
}
