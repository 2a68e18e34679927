/*
 * A popup whose button moves the main screen's style selector to its next page type, then closes.
 */
using UnityEngine;

public class PopupOutOfPuzzles : PopupBase
{
    private void go_to_premium_setlists()
    {
        GameUIManager.MainScreen.PuzzleGroupStyleSelector.show_next_page_type();
        dismiss();
    }
}
