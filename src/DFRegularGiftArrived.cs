/*
 * Drives the popup that announces a regular gift. UpdateView fills the name, description and
 * sprite from the gift's booster type, and Show makes the panel visible. The visibility event then
 * fades the panel in, brings it forward and starts the light rotation. Either button or Escape
 * calls Hide, which fades the panel out and reports the gift to the close callback. Init runs
 * lazily from every entry point, so child lookups and event hookups happen on the first Show,
 * UpdateView or visibility change.
 */
using UnityEngine;
using System;

public class DFRegularGiftArrived : MonoBehaviour
{
    //==========================
    // PRIVATE DATA
    //==========================
    private RegularGiftBox m_gift;
    private dfPanel m_panel;
    private dfPanel m_window;
    private dfButton m_buttonCancel;
    private dfButton m_buttonOk;
    private dfLabel m_giftName;
    private dfLabel m_giftHelp;
    private dfSprite m_giftSprite;
    private dfSprite m_spriteLight;
    private bool m_isClosing = false;
    private bool m_isInitialized = false;
    private Action<RegularGiftBox> m_onCloseCallback;

    //==========================
    // INITIALIZATION FUNCTION
    //==========================
    private void Init()
    {
        // This guard keeps the click and visibility handlers from being subscribed more than once.
        if (m_isInitialized) { return; }
        m_isInitialized = true;

        m_panel = GetComponent<dfPanel>();
        m_window = m_panel.Find<dfPanel>("WindowRegularGiftArrived");
        m_buttonCancel = m_window.Find<dfButton>("ButtonCancel");
        m_buttonOk = m_window.Find<dfButton>("ButtonOk");
        m_giftName = m_window.Find<dfLabel>("LabelTitle");
        m_giftHelp = m_window.Find<dfLabel>("LabelDesc");
        m_giftSprite = m_window.Find<dfSprite>("SpriteGift");
        m_spriteLight = m_window.Find<dfSprite>("SpriteLight");

        m_buttonCancel.Click += this.OnButtonApplyClick;
        m_buttonOk.Click += this.OnButtonApplyClick;

        m_panel.IsVisibleChanged += HandleIsVisibleChanged;
    }

    //==========================
    // EVENT HANDLER FUNCTIONS
    //==========================
    private void HandleIsVisibleChanged(dfControl control, bool value)
    {
        Init();
        if (value)
        {
            m_panel.BringToFront();
            FadeIn();
        }

        // On the game screen the avatar popups are hidden while this popup is visible and shown
        // again when it hides.
        if (MenuController.instance.isGameScreen)
        {
            CommonSpace.instance.gameController.ShowPopupAvatars(!value);
        }
        Helper.DFRotateLight(m_spriteLight, value);
    }

    private void OnButtonApplyClick(dfControl control, dfMouseEventArgs mouseEvent)
    {
        Hide();
    }

    public void OnKeyEscape()
    {
        Hide();
    }

    //==========================
    // SHOW/HIDE FUNCTIONS
    //==========================
    private void FadeIn()
    {
        LeanTween.value(gameObject, Helper.DFUpdateOpacity, 0.0f, 1.0f, 0.2f).setOnUpdateParam(m_panel);
    }

    public void Show()
    {
        CommonSpace.instance.audioSound.Click();
        Init();
        m_panel.Show();
    }

    public void Hide()
    {
        // m_isClosing blocks a second Hide while the fade-out runs. It is reset only in the
        // tween's completion.
        if (m_isClosing || !m_panel.IsVisible) { return; }

        CommonSpace.instance.audioSound.Click();
        m_isClosing = true;
        // Cancelling first stops a fade-in that is still running from fighting the fade-out.
        LeanTween.cancel(gameObject);
        LeanTween.value(gameObject, Helper.DFUpdateOpacity, 1.0f, 0.0f, 0.2f).setOnUpdateParam(m_panel).setOnComplete(delegate(object x) {
            m_panel.IsVisible = false;
            m_isClosing = false;
        });
        // The callback fires when the fade starts, not when the panel actually becomes invisible.
        if (m_onCloseCallback != null) { m_onCloseCallback(m_gift); }
    }

    //==========================
    // VIEW FUNCTIONS
    //==========================
    public void UpdateView(RegularGiftBox gift, Action<RegularGiftBox> onClose)
    {
        Init();
        m_gift = gift;
        m_onCloseCallback = onClose;
        // A missing gift or gift unit leaves the three fields empty instead of showing stale data.
        if (m_gift != null && m_gift.giftUnit != null)
        {
            SetData(m_gift.giftUnit);
        }
        else
        {
            ClearData();
        }
    }

    private void ClearData()
    {
        m_giftName.Text = String.Empty;
        m_giftHelp.Text = String.Empty;
        m_giftSprite.SpriteName = String.Empty;
    }

    private void SetData(RegularGiftUnit gift)
    {
        ClearData();
        m_giftName.Text = CommonSpace.instance.goods.GetBoosterName(gift.inventoryType);
        m_giftHelp.Text = CommonSpace.instance.goods.GetBoosterDesc(gift.inventoryType);
        m_giftSprite.SpriteName = CommonSpace.instance.goods.GetBoosterSpriteName(gift.inventoryType);
    }
}
