using UnityEngine;

/// <summary>
/// Shared colours and sprites of the code-built UI.
/// </summary>
public static class UITheme
{
    public static readonly Color TitleColor = new Color(0.55f, 0.95f, 1f, 1f);
    public static readonly Color TextColor = new Color(0.9f, 0.95f, 1f, 1f);
    public static readonly Color TextDim = new Color(0.6f, 0.7f, 0.8f, 0.8f);
    public static readonly Color CyanBright = new Color(0.2f, 0.85f, 1f, 1f);
    public static readonly Color CyanDark = new Color(0.05f, 0.3f, 0.4f, 0.9f);
    public static readonly Color PanelOverlay = new Color(0f, 0f, 0f, 0.7f);
    public static readonly Color ButtonTint = new Color(0.8f, 0.95f, 1f, 1f);
    public static readonly Color BannerColor = new Color(1f, 0.9f, 0.3f, 1f);
    public static readonly Color HealthBarColor = new Color(0.2f, 0.9f, 0.4f, 1f);
    public static readonly Color HealthBarLow = new Color(1f, 0.75f, 0.1f, 1f);
    public static readonly Color HealthBarCritical = new Color(1f, 0.2f, 0.2f, 1f);

    private static Sprite lifeBarSprite, fillSprite;

    /// <summary>Background of the boss HP bar; null when the sprite is not in Resources.</summary>
    public static Sprite GetLifeBarSprite()
    {
        if (lifeBarSprite == null) lifeBarSprite = Resources.Load<Sprite>("UI/MenuButton/ProgressBar_Background");
        return lifeBarSprite;
    }

    /// <summary>Fill of the boss HP bar; null when the sprite is not in Resources.</summary>
    public static Sprite GetFillSprite()
    {
        if (fillSprite == null) fillSprite = Resources.Load<Sprite>("UI/MenuButton/ProgressBarForeground");
        return fillSprite;
    }
}
