using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Opens and closes the upgrade shop. The shop itself (canvas, rows, BGM and magazine panels) is
/// UpgradeTestLayout; this class adds the open key (T) during battle, Esc to close, the upgrade
/// centre music, and the panel hide/restore the BGM shops ask for.
/// </summary>
public class UpgradeShopUI : MonoBehaviour
{
    public static UpgradeShopUI Instance { get; private set; }

    private const string ShopBGMPath = "Sounds/BGM2/アップグレードセンター";

    // Keeps IsOpen true for the rest of the frame in which the shop closed, so the same Esc press
    // is not also read by PauseMenu as a pause.
    private bool closingThisFrame;

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public bool IsOpen()
    {
        return closingThisFrame || (UpgradeTestLayout.Instance != null && UpgradeTestLayout.Instance.IsOpen());
    }

    void Update()
    {
        Keyboard kb = Keyboard.current;
        if (kb == null || UpgradeTestLayout.Instance == null) return;

        if (UpgradeTestLayout.Instance.IsOpen())
        {
            if (!kb.escapeKey.wasPressedThisFrame) return;
            // Help (drawn over the shop) and the BGM shops close themselves on Esc; the magazine
            // shelf has no Esc of its own.
            if (HelpMenu.Instance != null && HelpMenu.Instance.IsOpen()) return;
            if (BuyBGMTestLayout.Instance != null && BuyBGMTestLayout.Instance.IsOpen) return;
            if (BGMShopUI.Instance != null && BGMShopUI.Instance.IsOpen) return;
            UISound.PlayClick();
            if (MagazineShelfUI.IsPopupOpen) MagazineShelfUI.HidePopup();
            else if (MagazineShelfUI.IsOpen) MagazineShelfUI.HideShelf();
            else CloseShop(false);
            return;
        }

        if (kb.tKey.wasPressedThisFrame && CanOpen()) OpenShop();
    }

    bool CanOpen()
    {
        if (PauseMenu.IsPaused || OptionTestLayout.IsPaused || GameOverScreen.IsGameOver || StageManager.IsInputBlocked) return false;
        if (BombSystem.Instance != null && BombSystem.Instance.IsCutInPlaying) return false;
        if (DialogueSystem.Instance != null && DialogueSystem.Instance.IsShowingDialogue()) return false;
        if (StageStoryViewer.Instance != null && StageStoryViewer.Instance.IsActive) return false;
        if (HelpMenu.Instance != null && HelpMenu.Instance.IsOpen()) return false;
        return UpgradeTestLayout.Instance.IsInitialized;
    }

    void OpenShop()
    {
        UISound.PlayClick();
        // Runs however the shop closes (Esc, its BACK button, a stage reset).
        UpgradeTestLayout.Instance.onClose = OnLayoutClosed;
        UpgradeTestLayout.Instance.OpenShop();
        BGMManager.Instance?.PlayContextBGM(ShopBGMPath);
        Debug.Log("[UpgradeShopUI] Shop opened");
    }

    /// <summary>
    /// immediate closes at once (stage reset); otherwise the panel slides out first.
    /// </summary>
    public void CloseShop(bool immediate)
    {
        UpgradeTestLayout layout = UpgradeTestLayout.Instance;
        if (layout == null || !layout.IsOpen()) return;
        if (immediate)
        {
            FinishClose();
            return;
        }
        // Hovering the panel must not bring it back while it slides out to close.
        layout.BlockSlideIn = true;
        layout.ForceSlideOut(FinishClose);
    }

    void FinishClose()
    {
        UpgradeTestLayout layout = UpgradeTestLayout.Instance;
        if (layout == null || !layout.IsOpen()) return;
        layout.CloseShop();
    }

    void OnLayoutClosed()
    {
        UpgradeTestLayout.Instance.BlockSlideIn = false;
        if (BGMManager.Instance != null)
        {
            BGMManager.Instance.StopContextBGM();
            if (!string.IsNullOrEmpty(BGMManager.Instance.BattleBGMPath))
                BGMManager.Instance.PlayBattleTrackNow(BGMManager.Instance.BattleBGMPath);
        }
        closingThisFrame = true;
        StartCoroutine(ClearClosingNextFrame());
        Debug.Log("[UpgradeShopUI] Shop closed");
    }

    IEnumerator ClearClosingNextFrame()
    {
        yield return null;
        closingThisFrame = false;
    }

    /// <summary>
    /// A BGM shop hides the upgrade panel (false) and restores it (true): the panel slides out and
    /// stays out until restored, after which hovering brings it back.
    /// </summary>
    public void SetPanelActive(bool active)
    {
        UpgradeTestLayout layout = UpgradeTestLayout.Instance;
        if (layout == null) return;
        layout.BlockSlideIn = !active;
        if (!active) layout.ForceSlideOut(null);
    }

    // Nothing stays to clear: the BGM shop's canvas takes the pointer, and the exit resets the row or panel hover.
    public void ClearHighlight()
    {
    }
}
