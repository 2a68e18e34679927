/*
 * When clicked, opens the configured link, or shows the no-internet dialog if the manager reports
 * no connection; an empty link does nothing.
 */
using UnityEngine;

public class UIWWWButton : UIButtonBase
{
    [SerializeField]private string m_hyperlink = string.Empty;

    protected override void OnClick()
    {
        if (GameUIManager.Instance.is_internet_available() == false)
        {
            GameUIManager.Instance.show_no_internet_dialog();
        }
        else if (string.IsNullOrEmpty(m_hyperlink) == false)
        {
            Application.OpenURL(m_hyperlink);
        }
    }
}
