/*
 * A popup for using one power. It shows the power's cost, description and any reason it cannot be
 * used, then switches between a default layout and an out-of-coins layout. The out-of-coins layout
 * picks its sub-layout from the "NotEnoughCoinsPopup" case study. show records the power type,
 * on_show_start reads the power and sets two flags, and on_show_end uses those flags to toggle the
 * layouts, the confirm button and the objects tied to each power type. use_power, open_shop and
 * free_coins each dismiss the popup.
 */
using System;
using UnityEngine;

public class PopupPowerPanel : PopupBase
{
    [System.Serializable]
    private class PowerPanelPieceDescription
    {
        /// <summary>
        /// The objects shown only while this entry's power type is the one on display.
        /// </summary>
        public GameObject[]                             m_related_gameobjects               = null;
        public PowerBase.PowerType                      m_power_type                        = PowerBase.PowerType.None;
    }

    [SerializeField]    private GameObject              m_default_layout                    = null;
    [SerializeField]    private GameObject              m_out_of_coins_layout               = null;
    [SerializeField]    private GameObject              m_out_of_coins_sublayout_a          = null;
    [SerializeField]    private GameObject              m_out_of_coins_sublayout_b          = null;
    [SerializeField]    private GameObject              m_out_of_coins_sublayout_c          = null;
    [SerializeField]    private GameObject              m_out_of_coins_sublayout_d          = null;
    [SerializeField]    private UIExternalIAPButton     m_infinite_coins_button             = null;
    [SerializeField]    private GameObject              m_confirm_button                    = null;

    [SerializeField]    private UILabel                 m_cost_label                        = null;
    [SerializeField]    private UILabel                 m_cannot_use_label                  = null;
    [SerializeField]    private UILabel                 m_description_label                 = null;


    [SerializeField]    private PowerPanelPieceDescription[] m_power_panel_pieces           = null;
    [SerializeField]    private string                  m_cannot_afford_text                = "Cannot Afford";

    private PowerBase.PowerType                         m_current_power_type                = PowerBase.PowerType.None;
    /// <summary>
    /// Both flags start true. on_show_start recomputes them on every show, and on_show_end reads
    /// them.
    /// </summary>
    private bool                                        m_can_use_power                     = true;
    private bool                                        m_can_afford_power                  = true;

    public void show(PowerBase.PowerType power_type)
    {
        m_current_power_type                            = power_type;
        show();
    }

    protected override void on_show_start()
    {
        if (PowerManager.Instance != null)
        {
            PowerBase current_power     = PowerManager.Instance.get_power(m_current_power_type);
            m_cost_label.text           = current_power.currency_cost.ToString();

            // Reset on every show, so a failed affordability check from an earlier show does not
            // carry over.
            m_can_afford_power          = true;

            if (m_description_label)
            {
                m_description_label.text    = current_power.power_description_string;
            }

            if (m_cannot_use_label)
            {
                // The order gives priority: a power that cannot be used shows its own upper-cased
                // reason, and the coin check is reached only when the power is usable.
                if (!current_power.can_use_power())
                {
                    m_cannot_use_label.text = current_power.cannot_use_string.ToUpper();
                }
                else if (!PowerManager.Instance.can_spend_currency_amount(m_current_power_type))
                {
                    m_cannot_use_label.text     = m_cannot_afford_text;
                    m_can_afford_power          = false;
                }
                else
                {
                    m_cannot_use_label.text     = string.Empty;
                }

                // The power counts as usable only when no reason text was set, so the affordable
                // case with an empty label gives true.
                m_can_use_power                 = string.IsNullOrEmpty(m_cannot_use_label.text);
            }
            else
            {
                // Without the label neither check runs, so both flags stay true.
                m_can_use_power                 = true;
            }
        }
    }

    protected override void on_show_end()
    {
        m_out_of_coins_layout.SetActive(!m_can_afford_power);
        // The default layout is shown exactly when the out-of-coins layout ends up inactive in the
        // hierarchy.
        m_default_layout.SetActive(!m_out_of_coins_layout.activeInHierarchy);

        m_confirm_button.SetActive(m_can_afford_power && m_can_use_power);
        
        // A/B tests for the out-of-coins layout
        Case layout_case = CaseStudyManager.get_current_case_study_case("NotEnoughCoinsPopup");
        // Sub-layout a is the fallback when no case study is running. Each sub-layout matches a
        // substring of the case's parameter name, so a name holding several of these words turns
        // on several sub-layouts.
        m_out_of_coins_sublayout_a.SetActive(!m_can_afford_power && (layout_case == null || layout_case.m_parameter_name.Contains("Old")));
        m_out_of_coins_sublayout_b.SetActive(!m_can_afford_power && layout_case != null && layout_case.m_parameter_name.Contains("Get"));
        m_out_of_coins_sublayout_c.SetActive(!m_can_afford_power && layout_case != null && layout_case.m_parameter_name.Contains("Free"));
        m_out_of_coins_sublayout_d.SetActive(!m_can_afford_power && layout_case != null && layout_case.m_parameter_name.Contains("Infinite"));
        
        if (m_out_of_coins_sublayout_d.activeSelf)
        {
            // The infinite-coins button takes its IAP offer from the parameter name of the
            // separate "InfiniteCoinsPrice" case. With no such case, the button keeps its current
            // offer.
            Case infinite_case = CaseStudyManager.get_current_case_study_case("InfiniteCoinsPrice");
            if (infinite_case != null)
            {
                m_infinite_coins_button.set_iap_offer(infinite_case.m_parameter_name);
            }
        }

        // Entries are matched by power type. Example: showing a power turns on every object listed
        // under entries of that type and turns off the objects of all other entries.
        for (int i = 0; i < m_power_panel_pieces.Length; ++i)
        {
            for (int ii = 0; ii < m_power_panel_pieces[i].m_related_gameobjects.Length; ++ii)
            {
                if (m_power_panel_pieces[i].m_related_gameobjects[ii])
                {
                    m_power_panel_pieces[i].m_related_gameobjects[ii].SetActive(m_power_panel_pieces[i].m_power_type == m_current_power_type);
                }
            }
        }
    }

    public void use_power()
    {
        // The affordability check comes first, so use_power is not called when the coins fall
        // short. The sound plays only when use_power reports success.
        if (PowerManager.Instance.can_spend_currency_amount(m_current_power_type) &&
            PowerManager.Instance.use_power(m_current_power_type))
        {
            SoundManager.play_sound_static(SoundItem.SoundEnum.USE_POWER);
        }

        // The popup closes whether or not the power was used.
        dismiss();
    }

    private void open_shop()
    {
        dismiss();
        GameUIManager.Instance.open_shop(ShopScreen.ShopPage.Coins);
    }

    private void free_coins()
    {
        // The popup closes before the free-coins ad logic runs.
        dismiss();
        SongAdLogic.on_free_coins_button_click();
    }
}
