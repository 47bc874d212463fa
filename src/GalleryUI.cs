/*
 * Builds a grid of reward tiles from RewardManager, shows each tile as unlocked art or a tinted
 * locked placeholder, and opens one shared detail panel when a tile is clicked. RefreshGallery
 * tears the grid down and rebuilds it, filling displayedRewards in sorted order. Tile click
 * handlers, the detail panel and the prev/next buttons all address rewards by their index in that
 * list. currentFullViewIndex holds the reward shown in the panel, or -1 when nothing unlocked is
 * shown. While enabled, the component rebuilds the grid on unlock events and refreshes only the
 * stats text on coin events.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GalleryUI : MonoBehaviour
{
    [Header("Gallery Grid")]
    public Transform gridContainer;
    public GameObject rewardItemPrefab;
    public int columns = 4;
    public float itemSpacing = 10f;

    [Header("Full View")]
    public GameObject fullViewPanel;
    public Image fullViewImage;
    public Text fullViewTitle;
    public Text fullViewDescription;
    public Button fullViewCloseButton;
    public Button fullViewPrevButton;
    public Button fullViewNextButton;

    [Header("Locked Overlay")]
    public Sprite lockedSprite;
    /// <summary>
    /// Multiplies the sprite colours of locked tiles and of the locked detail view; alpha stays 1
    /// so locked tiles remain opaque.
    /// </summary>
    public Color lockedTint = new Color(0.2f, 0.2f, 0.2f, 1f);

    [Header("Stats Display")]
    public Text unlockedCountText;
    public Text coinsText;

    [Header("Navigation")]
    public Button backButton;

    /// <summary>
    /// Rewards in grid order; each tile's click handler captures its index in this list, so the
    /// list must always be rebuilt together with the tiles.
    /// </summary>
    private List<RewardData> displayedRewards = new List<RewardData>();
    /// <summary>
    /// Spawned tile objects, kept only so RefreshGallery can destroy them before building new ones.
    /// </summary>
    private List<GameObject> rewardItems = new List<GameObject>();
    /// <summary>
    /// -1 means the panel is closed or showing a locked reward; ShowPreviousReward and
    /// ShowNextReward both return early while it is -1.
    /// </summary>
    private int currentFullViewIndex = -1;

    private void Start()
    {
        // Button listeners are added once here rather than in OnEnable, so disabling and
        // re-enabling the gallery does not stack duplicate handlers.
        SetupButtons();
        RefreshGallery();

        if (fullViewPanel != null)
        {
            fullViewPanel.SetActive(false);
        }
    }

    private void OnEnable()
    {
        RefreshGallery();

        // Subscribes only if the manager already exists when the gallery is enabled; if it appears
        // later, no events arrive until the gallery is enabled again.
        if (RewardManager.Instance != null)
        {
            RewardManager.Instance.OnRewardUnlocked += OnRewardUnlocked;
            RewardManager.Instance.OnCoinsChanged += OnCoinsChanged;
        }
    }

    private void OnDisable()
    {
        if (RewardManager.Instance != null)
        {
            // Paired with OnEnable, so a hidden gallery (for example after the back button) stops
            // rebuilding on unlocks.
            RewardManager.Instance.OnRewardUnlocked -= OnRewardUnlocked;
            RewardManager.Instance.OnCoinsChanged -= OnCoinsChanged;
        }
    }

    private void SetupButtons()
    {
        if (fullViewCloseButton != null)
        {
            fullViewCloseButton.onClick.AddListener(() => { UISound.PlayClick(); CloseFullView(); });
        }

        if (fullViewPrevButton != null)
        {
            fullViewPrevButton.onClick.AddListener(() => { UISound.PlayClick(); ShowPreviousReward(); });
        }

        if (fullViewNextButton != null)
        {
            fullViewNextButton.onClick.AddListener(() => { UISound.PlayClick(); ShowNextReward(); });
        }

        if (backButton != null)
        {
            backButton.onClick.AddListener(() => { UISound.PlayClick(); OnBackButtonClicked(); });
        }
    }

    public void RefreshGallery()
    {
        // Without a manager the existing grid is left untouched, stats included.
        if (RewardManager.Instance == null) return;

        // Clear existing items
        foreach (var item in rewardItems)
        {
            // Destroy is deferred to the end of the frame, so the old tiles remain under
            // gridContainer for the rest of this frame alongside the new ones.
            Destroy(item);
        }
        rewardItems.Clear();
        // Cleared together with the tiles so tile indices restart at 0.
        displayedRewards.Clear();

        // The list is sorted in place next; List.Sort is not stable, so rewards sharing a
        // sortOrder can appear in any relative order.
        List<RewardData> rewards = RewardManager.Instance.GetAllRewards();

        // Sort by sortOrder
        rewards.Sort((a, b) => a.sortOrder.CompareTo(b.sortOrder));

        // Create items for each reward
        foreach (var reward in rewards)
        {
            // Added before CreateRewardItem because the new tile reads displayedRewards.Count - 1
            // as its own index.
            displayedRewards.Add(reward);
            CreateRewardItem(reward);
        }

        UpdateStatsDisplay();
    }

    private void CreateRewardItem(RewardData reward)
    {
        // On this early return the reward stays in displayedRewards with no tile, so indices still
        // match list positions.
        if (gridContainer == null || rewardItemPrefab == null) return;

        GameObject item = Instantiate(rewardItemPrefab, gridContainer);
        rewardItems.Add(item);

        bool isUnlocked = RewardManager.Instance.IsRewardUnlocked(reward);

        // Setup thumbnail
        Image thumbnail = item.GetComponentInChildren<Image>();
        // GetComponentInChildren checks the tile root before its children, so an Image on the
        // prefab root is the one that gets the sprite.
        if (thumbnail != null)
        {
            if (isUnlocked)
            {
                // Falls back to the full artwork when a reward has no thumbnail.
                thumbnail.sprite = reward.thumbnail != null ? reward.thumbnail : reward.artwork;
                thumbnail.color = Color.white;
            }
            else
            {
                // With no lockedSprite assigned, the locked tile shows the real thumbnail darkened
                // by lockedTint.
                thumbnail.sprite = lockedSprite != null ? lockedSprite : reward.thumbnail;
                thumbnail.color = lockedTint;
            }
        }

        // Setup click button
        Button button = item.GetComponent<Button>();
        if (button != null)
        {
            // Copied to a local so each lambda keeps its own value; the third reward added
            // captures 2.
            int index = displayedRewards.Count - 1;
            button.onClick.AddListener(() => { UISound.PlayClick(); OnRewardItemClicked(index); });
        }

        // Setup name text (if exists)
        Text nameText = item.GetComponentInChildren<Text>();
        if (nameText != null)
        {
            // Only locked secret rewards hide their name; locked non-secret rewards show it just
            // as unlocked ones do.
            if (isUnlocked)
            {
                nameText.text = reward.rewardName;
            }
            else if (reward.isSecret)
            {
                nameText.text = "???";
            }
            else
            {
                nameText.text = reward.rewardName;
            }
        }
    }

    private void OnRewardItemClicked(int index)
    {
        if (index < 0 || index >= displayedRewards.Count) return;

        RewardData reward = displayedRewards[index];
        bool isUnlocked = RewardManager.Instance.IsRewardUnlocked(reward);

        // Unlocked rewards open the navigable full view; locked ones show unlock info instead.
        if (isUnlocked)
        {
            ShowFullView(index);
        }
        else
        {
            ShowLockedInfo(reward);
        }
    }

    private void ShowFullView(int index)
    {
        if (fullViewPanel == null) return;
        if (index < 0 || index >= displayedRewards.Count) return;

        currentFullViewIndex = index;
        RewardData reward = displayedRewards[index];

        fullViewPanel.SetActive(true);

        if (fullViewImage != null)
        {
            // The image colour is not reset here; a tint set by ShowLockedInfo is cleared only by
            // CloseFullView.
            fullViewImage.sprite = reward.artwork;
        }

        if (fullViewTitle != null)
        {
            fullViewTitle.text = reward.rewardName;
        }

        if (fullViewDescription != null)
        {
            fullViewDescription.text = reward.description;
        }

        // Must follow the assignment of currentFullViewIndex, because the button checks scan
        // outward from it.
        UpdateNavigationButtons();
    }

    private void ShowLockedInfo(RewardData reward)
    {
        if (fullViewPanel == null) return;

        fullViewPanel.SetActive(true);

        if (fullViewImage != null)
        {
            fullViewImage.sprite = lockedSprite;
            fullViewImage.color = lockedTint;
        }

        if (fullViewTitle != null)
        {
            fullViewTitle.text = reward.isSecret ? "???" : reward.rewardName;
        }

        if (fullViewDescription != null)
        {
            if (reward.isSecret)
            {
                fullViewDescription.text = "This reward is a secret!\nKeep playing to discover it.";
            }
            else
            {
                // A StageComplete reward with requirement 3 shows "LOCKED", a blank line, then
                // "Complete Stage 3".
                fullViewDescription.text = $"LOCKED\n\n{reward.GetUnlockDescription()}";
            }
        }

        // Disable navigation for locked items
        if (fullViewPrevButton != null) fullViewPrevButton.gameObject.SetActive(false);
        if (fullViewNextButton != null) fullViewNextButton.gameObject.SetActive(false);
        // Setting -1 turns the prev/next handlers into no-ops while locked info is shown.
        currentFullViewIndex = -1;
    }

    private void CloseFullView()
    {
        if (fullViewPanel != null)
        {
            fullViewPanel.SetActive(false);
        }

        if (fullViewImage != null)
        {
            // Undoes lockedTint so the next unlocked artwork displays in its true colours.
            fullViewImage.color = Color.white;
        }

        currentFullViewIndex = -1;
    }

    private void ShowPreviousReward()
    {
        // At index 0, or -1 for a closed or locked view, there is nothing before to search.
        if (currentFullViewIndex <= 0) return;

        // Find previous unlocked reward
        for (int i = currentFullViewIndex - 1; i >= 0; i--)
        {
            // Locked rewards are skipped; with states unlocked, locked, unlocked and current index
            // 2, the loop checks 1, then shows 0.
            if (RewardManager.Instance.IsRewardUnlocked(displayedRewards[i]))
            {
                ShowFullView(i);
                return;
            }
        }
    }

    private void ShowNextReward()
    {
        // Returns at -1 or on the last index, where no later reward exists.
        if (currentFullViewIndex < 0 || currentFullViewIndex >= displayedRewards.Count - 1) return;

        // Find next unlocked reward
        for (int i = currentFullViewIndex + 1; i < displayedRewards.Count; i++)
        {
            // With states unlocked, locked, unlocked, locked and current index 0, the loop skips 1
            // and shows 2; from 2 it finds nothing and the view stays.
            if (RewardManager.Instance.IsRewardUnlocked(displayedRewards[i]))
            {
                ShowFullView(i);
                return;
            }
        }
    }

    private void UpdateNavigationButtons()
    {
        // Repeats the prev/next searches so each button is shown only when pressing it would move;
        // at index 2 of unlocked, locked, unlocked, locked, only prev is shown.
        bool canGoPrev = false;
        bool canGoNext = false;

        // Check if there's a previous unlocked reward
        for (int i = currentFullViewIndex - 1; i >= 0; i--)
        {
            if (RewardManager.Instance.IsRewardUnlocked(displayedRewards[i]))
            {
                canGoPrev = true;
                break;
            }
        }

        // Check if there's a next unlocked reward
        for (int i = currentFullViewIndex + 1; i < displayedRewards.Count; i++)
        {
            if (RewardManager.Instance.IsRewardUnlocked(displayedRewards[i]))
            {
                canGoNext = true;
                break;
            }
        }

        if (fullViewPrevButton != null) fullViewPrevButton.gameObject.SetActive(canGoPrev);
        if (fullViewNextButton != null) fullViewNextButton.gameObject.SetActive(canGoNext);
    }

    private void UpdateStatsDisplay()
    {
        if (RewardManager.Instance == null) return;

        if (unlockedCountText != null)
        {
            int unlocked = RewardManager.Instance.GetUnlockedRewardCount();
            int total = RewardManager.Instance.GetTotalRewardCount();
            // Produces text such as "Unlocked: 3/12".
            unlockedCountText.text = $"Unlocked: {unlocked}/{total}";
        }

        if (coinsText != null)
        {
            // N0 inserts group separators for the current culture, so 1234567 shows as "1,234,567"
            // under en-US.
            coinsText.text = $"Coins: {RewardManager.Instance.GetCoins():N0}";
        }
    }

    private void OnRewardUnlocked(RewardData reward)
    {
        // Rebuilds the whole grid; an open detail panel keeps its current content.
        RefreshGallery();
    }

    private void OnCoinsChanged(int newAmount)
    {
        // Only the stats text depends on coins, so the grid is left as is.
        UpdateStatsDisplay();
    }

    private void OnBackButtonClicked()
    {
        // Deactivating the object triggers OnDisable, which unsubscribes from the manager's
        // events.
        gameObject.SetActive(false);
    }
}
