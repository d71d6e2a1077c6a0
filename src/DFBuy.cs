/*
 * Drives a purchase dialog for lives or for one inventory type. A caller sets the goods with
 * SetBuyType, which binds the controls on first use and fills the image, count, title and
 * description, and then calls Show. When the panel becomes visible it fades in and the light
 * starts rotating. Buy either grants the purchase at once in the full version or runs a store
 * purchase; on success it reports to the caller's delegate, logs analytics and hides the dialog.
 * Hide also fires the delegate, so each SetBuyType reports to its caller at most once.
 */
using System;
using UnityEngine;

/**
 * Buy Inventory
 */
public class DFBuy : MonoBehaviour {
  /// <summary>
  /// Names of child controls under the panel; Init finds them by these exact names, so they must
  /// match the UI hierarchy.
  /// </summary>
  private const string WindowBuy = "WindowBuy";
  private const string ButtonBuy = "ButtonBuy";
  private const string ButtonCancel = "ButtonCancel";
  private const string LabelText = "LabelText";
  private const string LabelTitle = "LabelTitle";
  private const string LabelDesc = "LabelDesc";
  private const string SpriteImage = "Sprite";
  private const string SpriteLight = "SpriteLight";


  private dfPanel m_panel;
  private dfPanel m_windowBuy;
  private dfButton m_buttonBuy;
  private dfButton m_buttonCancel;
  private dfLabel m_labelText;
  private dfLabel m_labelTitle;
  private dfLabel m_labelDesc;
  private dfSprite m_spriteImage, m_spriteLight;

  private bool m_isClosing;
  private bool m_isInitializing;

  private bool m_isBuyLives;
  private bool m_isBuyInventory;
  private InventoryType m_inventoryType;
  private int m_count = 0;

  private OnBoughtDelegate m_onBoughtCallback;
  private bool m_isBuySuccessfull;

  public delegate void OnBoughtDelegate(bool success, int count);

  public DFBuy() {}

  /** 
   * Init UI Elements 
   */
  private void Init() {
    // The flag is never cleared, so lookups and event subscriptions run only once; running again
    // would attach every handler a second time.
    if (m_isInitializing)
      return;
    m_isInitializing = true;

    m_panel = GetComponent<dfPanel>();
    m_windowBuy = m_panel.Find<dfPanel>(WindowBuy);
    m_buttonBuy = m_windowBuy.Find<dfButton>(ButtonBuy);
    m_buttonCancel = m_windowBuy.Find<dfButton>(ButtonCancel);
    m_labelText = m_windowBuy.Find<dfLabel>(LabelText);
    m_labelTitle = m_windowBuy.Find<dfLabel>(LabelTitle);
    m_labelDesc = m_windowBuy.Find<dfLabel>(LabelDesc);
    m_spriteImage = m_windowBuy.Find<dfSprite>(SpriteImage);
    m_spriteLight = m_windowBuy.Find<dfSprite>(SpriteLight);

    m_buttonBuy.Click += new MouseEventHandler(OnButtonBuyClick);
    m_buttonCancel.Click += new MouseEventHandler(OnButtonCancelClick);
    m_panel.IsVisibleChanged += new PropertyChangedEventHandler<bool>(HandleIsVisibleChanged);
  }

  private void OnButtonCancelClick(dfControl control, dfMouseEventArgs mouseEvent) {
    Hide();
  }

  private void OnButtonBuyClick(dfControl control, dfMouseEventArgs mouseEvent) {
    Buy();
  }

  /// <summary>
  /// Resetting on each show keeps a result from an earlier purchase from reaching a later callback.
  /// </summary>
  private void HandleIsVisibleChanged(dfControl control, bool value) {
    if (value) {
      m_isBuySuccessfull = false;
      Init();
      m_panel.BringToFront();
      FadeIn();
      Helper.DFRotateLight(m_spriteLight, true);
    }
    else {
      Helper.DFRotateLight(m_spriteLight, false);
    }
  }

  /**
   * Set inap type
   */
  public void SetBuyType(bool isLives, bool isAutoLives, bool isInventory, InventoryType inventoryType, 
    int count, OnBoughtDelegate callback) {
    m_isBuySuccessfull = false;
    m_isBuyLives = isLives;
    m_isBuyInventory = isInventory;
    m_inventoryType = inventoryType;
    m_onBoughtCallback = callback;
    m_count = count;

    Init();

    m_spriteImage.SpriteName = GetSpriteName();
    m_labelText.Text = string.Format("{0}", m_count);
    // Format index {1} picks only the name; m_count is passed but does not appear in the title.
    m_labelTitle.Text = string.Format("{1}", m_count,
      m_isBuyLives ? GetLivesName(isAutoLives) : GetInventoryName());
    // isInventory affects only the sprite; whenever isLives is false, the title and description
    // come from the booster entry for m_inventoryType.
    m_labelDesc.Text = m_isBuyLives ? GetLivesText(isAutoLives) : GetInventoryText(); 
  }

  /**
   * Sprites
   */
  private string GetSpriteName() {
    Goods goods = CommonSpace.instance.goods;
    // Returns an empty sprite name when the purchase is neither lives nor inventory.
    if (m_isBuyLives)
      return goods.GetLifeSpriteName();
    else
    if (m_isBuyInventory)
      return goods.GetBoosterSpriteName(m_inventoryType);
    else
      return string.Empty;
  }

  /**
   * Names
   */
  private string GetLivesName(bool isAutoLives) {
    return  CommonSpace.instance.goods.GetLifeName(isAutoLives);
  }

  private string GetLivesText(bool isAutoLives) {
    return CommonSpace.instance.goods.GetLifeDesc(isAutoLives);
  }

  private string GetInventoryName() {
    return CommonSpace.instance.goods.GetBoosterName(m_inventoryType);
  }


  private string GetInventoryText() {
    return CommonSpace.instance.goods.GetBoosterDesc(m_inventoryType);
  }

  /** 
   * Buy process 
   */
  private void Buy() {
    // The full version skips the store and treats the purchase as successful immediately.
    if (Settings.isFullVersion) {
      OnBuyComplete(true);
    }
    else {
      // A new Buy is made per click, and withMoves is passed as false, so only the plain booster
      // SKUs are requested, never the _moves ones.
      Buy buy = new Buy();
      buy.Execute(m_isBuyLives, m_inventoryType, false, OnBuyComplete);
    }
  }

  /**
   * On buy callback
   */
  private void ExecuteOnBoughtCallback() {
    // Clearing after the call means that, after a success, the later call from Hide does nothing,
    // and a second Hide does not report again.
    if (m_onBoughtCallback != null) {
      m_onBoughtCallback(m_isBuySuccessfull, m_count);
      m_onBoughtCallback = null;
    }
  }

  /**
   * On Buy Complete
   */
  private void OnBuyComplete(bool success) {
    m_isBuySuccessfull = success;
    // A failure leaves the dialog open for a retry; the false result reaches the caller only when
    // Hide fires the callback.
    if (m_isBuySuccessfull) {
      ExecuteOnBoughtCallback();
      BackOffice();
      Hide();
    }
  }

  public void OnKeyEscape() {
    Hide();
  }

  public InventoryType inventoryType {
    get { return m_inventoryType; }
  }

  /**
   * Fading...
   */
  private void FadeIn() {
    LeanTween.value(gameObject, Helper.DFUpdateOpacity, 0f, 1f, 0.5f).setOnUpdateParam(m_panel);
  }

  public void Show() {
    CommonSpace.instance.audioSound.Click();
    // SetBuyType must run first, because m_panel and the visibility handler are set up only in
    // Init; showing the panel then triggers the fade-in through HandleIsVisibleChanged.
    m_panel.Show();
  }

  public void Hide() {
    // Skips a repeated Hide during the 0.2 s fade-out and a Hide on an already hidden panel; in
    // those cases the callback is not fired.
    if (m_isClosing || !m_panel.IsVisible)
      return;
    ExecuteOnBoughtCallback();
    CommonSpace.instance.audioSound.Click();
    m_isClosing = true;
    // Stops any tween still running on this object, such as the 0.5 s fade-in, before the fade-out
    // starts.
    LeanTween.cancel(gameObject);
    LeanTween.value(gameObject, Helper.DFUpdateOpacity, 1f, 0f, 0.2f).
      setOnUpdateParam(m_panel).
      setOnComplete(delegate(object x) {
        // Visibility changes only after the fade ends, and that change stops the light rotation in
        // HandleIsVisibleChanged.
        m_panel.IsVisible = false;
        m_isClosing = false;
      });
  }

  private void BackOffice() {
    if (Settings.isPlayerVersion) {
      try {
        // The level number comes from the game screen or the map screen; if neither is active, or
        // the number is 0 or less, no analytics are sent.
        int num = 0;
        if (MenuController.instance.isGameScreen)
          num = CommonSpace.instance.gameController.levelNum;
        else 
        if (MenuController.instance.isMapScreen)
          num = CommonSpace.instance.mapModel.GetCurrentLevelNum();
        if (num > 0) {
          CommonSpace.instance.backOffice.GameAnalytics(m_isBuyLives ? GameState.BUY_LIFE : GameState.BUY_INVENTORY, 
            num, (int)m_inventoryType, 0, 0.0f, false, false);
          TrackerAdX.instance.Sale();
        }
      }
      catch (System.Exception e) {
        // Analytics errors are logged and swallowed so that a completed purchase still hides the
        // dialog afterwards.
        Debug.LogException(e);
      }
    }
  }
}
