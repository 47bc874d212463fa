/*
 * Builds the achievements panel from RewardManager's data and shows a popup for each newly
 * unlocked achievement. RefreshAchievements destroys the previous rows, sorts the achievements by
 * sortOrder and has CreateAchievementItem fill one prefab copy each by finding child objects by
 * name, then UpdateStatsDisplay writes the unlocked count. Unlock events from RewardManager are
 * subscribed only while the panel is enabled, and each one rebuilds the list and enqueues a popup.
 * Popups play one at a time: ShowNextPopup dequeues, ShowAchievementPopup schedules HidePopup
 * after popupDuration, and HidePopup schedules ShowNextPopup 0.5 s later, with isShowingPopup
 * marking that this chain is running.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI manager for the achievements panel.
/// Displays all achievements with progress and unlock status.
/// </summary>
public class AchievementUI : MonoBehaviour
{
    [Header("Achievement List")]
    public Transform listContainer;        // Container for achievement items
    public GameObject achievementItemPrefab;  // Prefab with icon, name, progress bar

    [Header("Stats Display")]
    public Text unlockedCountText;          // "Achievements: 3/15"
    public Text totalCoinsEarnedText;

    [Header("Navigation")]
    public Button backButton;

    [Header("Achievement Popup")]
    public GameObject achievementPopup;  // UI popup for new achievements
    public Image popupIcon;
    public Text popupTitle;
    public Text popupDescription;
    public Text popupReward;
    public float popupDuration = 3f;

    /// <summary>
    /// Rows created by CreateAchievementItem, kept so the next refresh can destroy them.
    /// </summary>
    private List<GameObject> achievementItems = new List<GameObject>();
    private Queue<AchievementData> popupQueue = new Queue<AchievementData>();
    /// <summary>
    /// True from the first dequeue until ShowNextPopup finds the queue empty; while it is true,
    /// QueueAchievementPopup only enqueues.
    /// </summary>
    private bool isShowingPopup = false;

    private void Start()
    {
        if (backButton != null)
        {
            backButton.onClick.AddListener(() => {
                UISound.PlayClick();
                OnBackButtonClicked();
            });
        }

        if (achievementPopup != null)
        {
            achievementPopup.SetActive(false);
        }

        // On first activation OnEnable runs before Start, so the list is built twice then, and the
        // second pass destroys the rows from the first.
        RefreshAchievements();
    }

    private void OnEnable()
    {
        RefreshAchievements();

        // Subscribe to achievement events
        if (RewardManager.Instance != null)
        {
            // Subscribes only if RewardManager exists at the moment of enabling; a panel enabled
            // before the manager exists gets no unlock events until it is enabled again.
            RewardManager.Instance.OnAchievementUnlocked += OnAchievementUnlocked;
        }
    }

    private void OnDisable()
    {
        if (RewardManager.Instance != null)
        {
            RewardManager.Instance.OnAchievementUnlocked -= OnAchievementUnlocked;
        }
    }

    /// <summary>
    /// Refresh all achievements display
    /// </summary>
    public void RefreshAchievements()
    {
        // Without the manager, the rows already on screen are left as they are.
        if (RewardManager.Instance == null)
        {
            return;
        }

        // Clear existing items
        foreach (var item in achievementItems)
        {
            // Destroy takes effect at the end of the frame, so old rows are still children of the
            // container while the new ones are added.
            Destroy(item);
        }
        achievementItems.Clear();

        // Get all achievements sorted by order
        List<AchievementData> achievements = RewardManager.Instance.GetAllAchievements();
        // Sorts ascending by sortOrder; List.Sort is unstable, so achievements that share a
        // sortOrder can appear in any order.
        achievements.Sort((a, b) => a.sortOrder.CompareTo(b.sortOrder));

        // Create UI for each achievement
        foreach (AchievementData achievement in achievements)
        {
            CreateAchievementItem(achievement);
        }

        UpdateStatsDisplay();
    }

    /// <summary>
    /// Create a UI item for an achievement
    /// </summary>
    private void CreateAchievementItem(AchievementData achievement)
    {
        if (listContainer == null || achievementItemPrefab == null)
        {
            return;
        }

        GameObject itemObj = Instantiate(achievementItemPrefab, listContainer);
        achievementItems.Add(itemObj);

        bool isUnlocked = RewardManager.Instance.IsAchievementUnlocked(achievement);
        int progress = RewardManager.Instance.GetAchievementProgress(achievement);

        // Set icon
        Image icon = itemObj.transform.Find("Icon")?.GetComponent<Image>();
        // GetComponentInChildren also checks the row's root object, so without a child named Icon
        // the first Image found, which may be a background, receives the sprite.
        if (icon == null) icon = itemObj.GetComponentInChildren<Image>();
        if (icon != null)
        {
            if (isUnlocked)
            {
                icon.sprite = achievement.icon;
                icon.color = Color.white;
            }
            else
            {
                // Locked rows use lockedIcon when it is set and the normal icon otherwise, tinted
                // to 30% brightness with full alpha.
                icon.sprite = achievement.lockedIcon != null ? achievement.lockedIcon : achievement.icon;
                icon.color = new Color(0.3f, 0.3f, 0.3f, 1f);  // Darkened for locked
            }
        }

        // Set name (hide if secret and locked)
        Text nameText = itemObj.transform.Find("Title")?.GetComponent<Text>();
        if (nameText != null)
        {
            if (achievement.isSecret && !isUnlocked)
            {
                nameText.text = "???";
            }
            else
            {
                nameText.text = achievement.achievementName;
            }
            nameText.color = isUnlocked ? Color.white : Color.gray;
        }

        // Set description (hide if secret and locked)
        Text descText = itemObj.transform.Find("Description")?.GetComponent<Text>();
        if (descText != null)
        {
            if (achievement.isSecret && !isUnlocked)
            {
                descText.text = "Secret achievement";
            }
            else
            {
                descText.text = achievement.description;
            }
            descText.color = isUnlocked ? Color.white : Color.gray;
        }

        // Set progress bar
        Slider progressBar = itemObj.GetComponentInChildren<Slider>();
        if (progressBar != null)
        {
            if (isUnlocked)
            {
                // An unlocked row always shows a full bar, whatever progress the manager reports.
                progressBar.value = 1f;
            }
            else
            {
                // GetProgress divides by requirement and clamps to 0..1, so progress 4 with
                // requirement 10 gives 0.4 and progress 15 gives 1.
                progressBar.value = achievement.GetProgress(progress);
            }
        }

        // Set progress text
        Text progressText = itemObj.transform.Find("ProgressText")?.GetComponent<Text>();
        if (progressText != null)
        {
            if (isUnlocked)
            {
                progressText.text = "COMPLETE";
                progressText.color = Color.green;
            }
            else
            {
                // Shows the raw counts without clamping, so progress 15 with requirement 10 reads
                // 15/10.
                progressText.text = achievement.GetProgressText(progress);
                progressText.color = Color.yellow;
            }
        }

        // Set reward info
        Text rewardText = itemObj.transform.Find("RewardText")?.GetComponent<Text>();
        if (rewardText != null)
        {
            // Zero or negative rewards leave the text empty instead of showing +0 coins.
            if (achievement.coinReward > 0)
            {
                rewardText.text = $"+{achievement.coinReward} coins";
            }
            else
            {
                rewardText.text = "";
            }
        }

        // Completed indicator
        Transform completedIndicator = itemObj.transform.Find("CompletedIndicator");
        if (completedIndicator != null)
        {
            // Set in both directions because each row is a fresh prefab copy, which replaces the
            // prefab's default active state.
            completedIndicator.gameObject.SetActive(isUnlocked);
        }
    }

    /// <summary>
    /// Update stats display
    /// </summary>
    private void UpdateStatsDisplay()
    {
        if (RewardManager.Instance == null)
        {
            return;
        }

        if (unlockedCountText != null)
        {
            // The total counts every achievement from the manager, secret ones included.
            int unlocked = RewardManager.Instance.GetUnlockedAchievementCount();
            int total = RewardManager.Instance.GetAllAchievements().Count;
            unlockedCountText.text = $"Achievements: {unlocked}/{total}";
        }
    }

    /// <summary>
    /// Handle new achievement unlocked
    /// </summary>
    private void OnAchievementUnlocked(AchievementData achievement)
    {
        // Each unlock rebuilds the whole list before its popup is queued.
        RefreshAchievements();
        QueueAchievementPopup(achievement);
    }

    /// <summary>
    /// Queue an achievement popup to show
    /// </summary>
    public void QueueAchievementPopup(AchievementData achievement)
    {
        popupQueue.Enqueue(achievement);

        // Starts the chain only when idle; otherwise the ShowNextPopup that HidePopup schedules
        // reaches this entry in queue order.
        if (!isShowingPopup)
        {
            ShowNextPopup();
        }
    }

    /// <summary>
    /// Show the next popup in queue
    /// </summary>
    private void ShowNextPopup()
    {
        // An empty queue is the only point where the chain ends and the flag clears.
        if (popupQueue.Count == 0)
        {
            isShowingPopup = false;
            return;
        }

        isShowingPopup = true;
        AchievementData achievement = popupQueue.Dequeue();
        ShowAchievementPopup(achievement);
    }

    /// <summary>
    /// Show achievement popup UI
    /// </summary>
    private void ShowAchievementPopup(AchievementData achievement)
    {
        if (achievementPopup == null)
        {
            return;
        }

        achievementPopup.SetActive(true);

        // Set icon
        if (popupIcon != null && achievement.icon != null)
        {
            // When the achievement has no icon, the previous popup's sprite stays.
            popupIcon.sprite = achievement.icon;
        }

        // Set title
        if (popupTitle != null)
        {
            popupTitle.text = achievement.achievementName;
        }

        // Set description
        if (popupDescription != null)
        {
            popupDescription.text = achievement.description;
        }

        // Set reward
        if (popupReward != null)
        {
            if (achievement.coinReward > 0)
            {
                popupReward.text = $"+{achievement.coinReward} coins";
            }
            else
            {
                popupReward.text = "";
            }
        }

        // Auto-hide after duration
        CancelInvoke(nameof(HidePopup));
        // Cancelling first leaves at most one hide pending. Invoke runs on scaled time, so with
        // popupDuration 3 each popup takes about 3.5 s of game time including the 0.5 s gap, and a
        // Time.timeScale of 0 pauses the chain.
        Invoke(nameof(HidePopup), popupDuration);
    }

    /// <summary>
    /// Hide current popup
    /// </summary>
    private void HidePopup()
    {
        // During the 0.5 s gap isShowingPopup is still true, so a popup queued then waits for
        // ShowNextPopup instead of starting at once.
        if (achievementPopup != null)
        {
            achievementPopup.SetActive(false);
        }

        // Show next popup after a short delay
        Invoke(nameof(ShowNextPopup), 0.5f);
    }

    /// <summary>
    /// Handle back button click
    /// </summary>
    private void OnBackButtonClicked()
    {
        // Deactivating the panel triggers OnDisable, which unsubscribes from unlock events.
        gameObject.SetActive(false);
    }
}
