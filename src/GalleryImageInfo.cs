/*
 * Per-image overrides for a gallery entry; unlock type defaults to purchase at a cost of 100.
 */
using UnityEngine;

[System.Serializable]
public class GalleryImageInfo
{
    public string imageName;
    [TextArea(1, 3)]
    public string description;
    public Sprite artwork;
    public Sprite thumbnail;
    public bool isSecret;
    public RewardData.UnlockType unlockType = RewardData.UnlockType.Purchase;
    public int cost = 100;
}
