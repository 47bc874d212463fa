using System.Collections;
using UnityEngine;

/// <summary>
/// Common base of the bosses (Boss, PenguinBoss, ScorpionBoss): the interface StageManager,
/// EnemyManager and the HUD use, and the explosions played before a boss's death sequence.
/// </summary>
public abstract class BaseBoss : MonoBehaviour
{
    // A field, not an event: the subclasses invoke it themselves.
    public System.Action OnBossDefeated;

    private const int ExplosionCount = 6;
    private const float ExplosionInterval = 0.15f;
    private const float ExplosionLife = 0.5f;

    public abstract void TakeHit(int damage = 1);
    public abstract void ConfigureForStage(int hp, float rate, float hSpeed, float hRange, float scale, float eSpeed, float patInterval);
    public abstract void SetColliderScale(float scale);
    public abstract int GetCurrentHP();
    public abstract int GetMaxHP();
    public abstract string GetBossName();
    public abstract bool IsHittable();
    public abstract Sprite GetIdleSprite();

    /// <summary>
    /// A short run of explosions at random points over the boss; it ends once the last one has
    /// faded.
    /// </summary>
    protected IEnumerator PlayPreDeathExplosions()
    {
        Sprite[] frames = Resources.LoadAll<Sprite>("ElectricExplosion");
        if (frames.Length == 0) yield break;
        // Numbered frames sort by length first, so "_2" comes before "_10".
        System.Array.Sort(frames, (a, b) => a.name.Length != b.name.Length ? a.name.Length.CompareTo(b.name.Length) : string.CompareOrdinal(a.name, b.name));

        SpriteRenderer own = GetComponent<SpriteRenderer>();
        float spread = own != null ? Mathf.Max(0.5f, Mathf.Min(own.bounds.extents.x, own.bounds.extents.y)) : 1f;
        Debug.Log($"[BaseBoss] Pre-death explosions on {GetBossName()}");

        for (int i = 0; i < ExplosionCount; i++)
        {
            Vector3 at = transform.position + (Vector3)(UnityEngine.Random.insideUnitCircle * spread);
            StartCoroutine(Explosion(at, frames, own));
            yield return new WaitForSeconds(ExplosionInterval);
        }
        yield return new WaitForSeconds(ExplosionLife);
    }

    private IEnumerator Explosion(Vector3 position, Sprite[] frames, SpriteRenderer own)
    {
        GameObject obj = new GameObject("BossExplosion");
        obj.transform.position = position;
        SpriteRenderer sr = obj.AddComponent<SpriteRenderer>();
        if (own != null)
        {
            sr.sortingLayerName = own.sortingLayerName;
            sr.sortingOrder = own.sortingOrder + 1;
        }
        for (float t = 0f; t < ExplosionLife; t += Time.deltaTime)
        {
            float k = t / ExplosionLife;
            sr.sprite = frames[Mathf.Min(frames.Length - 1, (int)(k * frames.Length))];
            obj.transform.localScale = Vector3.one * Mathf.Lerp(0.6f, 1.6f, k);
            sr.color = new Color(1f, 1f, 1f, 1f - k);
            yield return null;
        }
        Destroy(obj);
    }
}
