using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// UI script for puzzle group selection buttons that reference special puzzle groups.
/// 
/// Special puzzle groups are referred to as Puzzle Packs and Platinum Packs.
/// </summary>
public class UISpecialPuzzleGroupSelectButton : UIPuzzleGroupSelectButton
{
    /// <summary>
    /// Fired after every click, after the main screen is told.
    /// </summary>
    public static Action s_button_pressed_event = null;

    [SerializeField]private UISprite m_platinum_progress_bar = null;
    [SerializeField]private UILabel m_platinum_progress_bar_label = null;
    [SerializeField]private GameObject m_platinum_progress_bar_parent = null;

    [SerializeField]private GameObject m_purchase_button = null;
    [SerializeField]private UILabel m_purchase_button_label = null;

    [SerializeField]private UITexture m_puzzle_group_icon = null;
    
    public override void init(Action<UIActionButton> button_pressed_event, int group_index)
    {
        // Don't set the button press event to our action -- only special puzzle groups need to know about this
        base.init(null, group_index);

        // Overrides the group from base.init with the pack group, which may be null. Base has
        // already built banners from the non-pack group at this index.
        this.PuzzleGroup = PuzzleGroupManager.Instance.get_puzzle_pack_group(group_index);        
        m_can_click_button = PuzzleGroupManager.Instance.is_group_pack_available;
        this.IsSpecialPuzzleGroup = true;
        
        if (this.PuzzleGroup != null)
        {
            refresh_ui();
            set_show_download_information_banner(true);

            if (this.PuzzleGroup.IsIncludedInGamePackage == false)
            {
                // Base.init may already have subscribed for the non-pack group, so it is removed
                // first; the listener filters by reference, so only this group's downloads act.
                PuzzleGroup.s_started_loading_asset_bundle_event -= puzzle_group_download_started_listener;
                PuzzleGroup.s_started_loading_asset_bundle_event += puzzle_group_download_started_listener;
            }

            if (m_purchase_button_label != null)
            {
                m_purchase_button_label.text = PuzzleGroupManager.Instance.PuzzlePackCost.ToString();
            }

            if (m_puzzle_group_icon != null)
            {
                m_puzzle_group_icon.mainTexture = this.PuzzleGroup.PuzzlePackButtonTexture;

                // Until the real texture arrives the default premium texture is used; the listener
                // unsubscribes itself after one update.
                if (this.PuzzleGroup.PuzzlePackButtonTexture == PuzzleGroupManager.Instance.DefaultPremiumTexture)
                {
                    // Replace the default premium texture with something better once the puzzle group loads it
                    this.PuzzleGroup.m_texture_downloaded_event += texture_downloaded_listener;
                }
            }
        }
    }

    private void texture_downloaded_listener()
    {
        this.PuzzleGroup.m_texture_downloaded_event -= texture_downloaded_listener;
        this.m_puzzle_group_icon.mainTexture = this.PuzzleGroup.PuzzlePackButtonTexture;
    }

    /// <summary>
    /// Updates the progress bar fill on this puzzle group select button.
    /// 
    /// The progress bar will either be the number of puzzles complete towards the next platinum, or the number of platinums
    /// if the player is in platinum mode.
    /// </summary>
    /// <param name="platinum_mode">Whether or not the group is in platinum mode.</param>
    /// <param name="progress_amount">The amount of puzzles complete towards the next platinum OR the number of platinums complete.</param>
    /// <param name="progress_total">The total amount of puzzles that need to be completed to get the next platinum OR the total number of platinums available.</param>
    public void update_progress(bool platinum_mode, int progress_amount, int progress_total)
    {
        // Note that PlatinumMode must be on to use this function
        if (platinum_mode)
        {
            update_progress_platinum();
        }
        else
        {
            update_progress_normal(progress_amount, progress_total);
        }
    }

    public void update_progress_platinum()
    {
        // A platinum group with platinum mode on will always have 100% progress on the normal progress bar (it shows the total number of
        // puzzles available and you have completed)
        this.ProgressFillAmount = 1.0f;

        // Show the platinum progress bar as well (this is showing the number of platinums for the group and the number of puzzles only for the next
        // platinum.  until it hits the next platinum, it will be zero)
        if (m_platinum_progress_bar != null)
        {
            // Guarded on the bar but sets the parent, so the parent must be assigned whenever the
            // bar is.
            m_platinum_progress_bar_parent.SetActive(this.PuzzleGroup.CurrentPlatinumRecords > 0);
        }

        if (m_platinum_progress_bar_label != null)
        {
            m_platinum_progress_bar_label.text = this.PuzzleGroup.CurrentPlatinumRecords.ToString();
            m_platinum_progress_bar_label.gameObject.SetActive(this.PuzzleGroup.CurrentPlatinumRecords > 0);
        }

        if (m_progress_bar_parent != null)
        {
            // Normal bar is hidden once at least one platinum exists, so only one bar shows.
            m_progress_bar_parent.SetActive(this.PuzzleGroup.CurrentPlatinumRecords <= 0);
        }
    }

    public void update_progress_normal(int progress_amount, int progress_total)
    {
        // Zero progress_total gives NaN or infinity; 3 of 12 gives 0.25, shown as "25%".
        this.ProgressFillAmount = (float)progress_amount / (float)progress_total;
    }

    private void buy_premium_group()
    {
        PopupPurchaseSpecialPuzzlePack popupPurchasePuzzlePack = PopupUIManager.Instance.get_popup(PopupBase.PopupType.PurchaseSpecialPuzzlePack) as PopupPurchaseSpecialPuzzlePack;
        if (popupPurchasePuzzlePack != null)
        {
            // refresh_ui is passed as the callback, so the button updates after a purchase.
            popupPurchasePuzzlePack.show(this.PuzzleGroup, PowerManager.Instance.CurrentCurrency, refresh_ui);
        }
    }

    public void OnClick()
    {
        GameUIManager.MainScreen.puzzle_group_button_clicked(this);

        if (s_button_pressed_event != null)
        {
            s_button_pressed_event();
        }
    }

    /// <summary>
    /// Does nothing for a slot with no pack group; assumes the progress fields are non-null.
    /// </summary>
    public void refresh_ui()
    {
        if (this.PuzzleGroup == null)
        {
            return;
        }

        // Refreshes the display when showing a purchase completed popup for this puzzle pack group
        if (this.PuzzleGroup.IsPlatinumMode)
        {
            m_progress_bar_parent.SetActive(false);
            m_platinum_progress_bar_label.text = this.PuzzleGroup.CurrentPlatinumRecords.ToString();
            m_platinum_progress_bar_parent.gameObject.SetActive(this.PuzzleGroup.SpecialPackIsPurchased);
        }
        else
        {
            UnityHelper.set_active_and_tag(m_platinum_progress_bar_parent.gameObject, false, "Untagged", "Keep Off");
            UnityHelper.set_active_and_tag(m_platinum_progress_bar_label.gameObject, false, "Untagged", "Keep Off");
            UnityHelper.set_active_and_tag(m_progress_bar_parent.gameObject, this.PuzzleGroup.SpecialPackIsPurchased, "Untagged", "Keep Off");
        }
        
        // Runs after the visibility set-up above, and in platinum mode update_progress_platinum
        // overrides the normal bar visibility.
        this.update_progress(this.PuzzleGroup.IsPlatinumMode, this.PuzzleGroup.NumberOfPuzzlesCompleted, this.PuzzleGroup.TotalNumberOfPuzzles);
        
        if (this.PuzzleGroup != null && m_purchase_button != null)
        {
            UnityHelper.set_active_and_tag(m_purchase_button.gameObject, !this.PuzzleGroup.SpecialPackIsPurchased, "Untagged", "Keep Off");
        }
    }

    void OnEnable()
    {
        StartCoroutine(refresh_ui_on_enable());
    }

    IEnumerator refresh_ui_on_enable()
    {
        // Deferred to the frame's end so enable-time layout and data are ready before reading the
        // group.
        yield return new WaitForEndOfFrame();
        refresh_ui();
    }
}
