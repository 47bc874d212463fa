/*
 * Runs a shark minion that speeds up leftward across the playfield, loops its sprites, damages the
 * player on contact, and takes one damage from each player bullet that touches it. Init must run
 * before the first Update, because it adds the renderer, kinematic body and trigger collider that
 * the rest relies on. Eight hits or passing the left edge destroy it.
 */
using UnityEngine;

public class SharkMinion : MonoBehaviour
{
    private Sprite[] sprites;
    private SpriteRenderer sr;
    private BoxCollider2D col;

    private float frameTime = 0.1f;
    private int currentFrame = 0;
    private float frameTimer = 0f;
    private float acceleration = 2f;
    private float maxSpeed = 4.2f;
    private float speed = 0f;
    private int hp = 8;
    private float scale = 2.5f;
    private bool isFlickering = false;

    public void Init(Sprite[] animSprites, float sharkScale)
    {
        sprites = animSprites;
        scale = sharkScale;

        sr = gameObject.AddComponent<SpriteRenderer>();
        sr.sortingOrder = 7;
        transform.localScale = Vector3.one * scale;

        if (sprites.Length > 0)
            sr.sprite = sprites[0];

        Rigidbody2D rb = gameObject.AddComponent<Rigidbody2D>();
        rb.bodyType = RigidbodyType2D.Kinematic;

        col = gameObject.AddComponent<BoxCollider2D>();
        col.isTrigger = true;
        // The hitbox is 35% of the sprite's bounds in local units, and the transform's scale then
        // applies on top.
        if (sr.sprite != null)
            col.size = sr.sprite.bounds.size * 0.35f;

        gameObject.tag = "Enemy";
    }

    void Update()
    {
        // Speed grows by 2 per second up to 4.2, reaching the cap after 2.1 s.
        speed = Mathf.Min(speed + acceleration * Time.deltaTime, maxSpeed);
        transform.position += Vector3.left * speed * Time.deltaTime;

        frameTimer += Time.deltaTime;
        if (frameTimer >= frameTime)
        {
            frameTimer = 0f;
            currentFrame = (currentFrame + 1) % sprites.Length;
            sr.sprite = sprites[currentFrame];
        }

        float leftBound = GameBoundary.Instance != null
            ? GameBoundary.Instance.LeftBound - 1f
            : -7f;

        // The shark is removed one unit past the left edge, or at x -7 without a GameBoundary.
        if (transform.position.x < leftBound)
            Destroy(gameObject);
    }

    public void TakeHit(int damage = 1)
    {
        hp -= damage;
        // A lethal hit destroys the shark at once. Otherwise a flicker starts unless one is
        // already running, so rapid hits don't stack flickers.
        if (hp <= 0)
        {
            Destroy(gameObject);
            return;
        }

        // 单次受击闪烁
        if (!isFlickering)
            StartCoroutine(FlickerEffect());
    }

    private System.Collections.IEnumerator FlickerEffect()
    {
        isFlickering = true;
        // The loop runs twice. Each pass dims the sprite to 30% alpha for 0.05 s, then restores it
        // for 0.05 s, about 0.2 s in all.
        for (float t = 0f; t < 0.2f; t += 0.1f)
        {
            if (sr != null) sr.color = new Color(1f, 1f, 1f, 0.3f);
            yield return new WaitForSeconds(0.05f);
            if (sr != null) sr.color = Color.white;
            yield return new WaitForSeconds(0.05f);
        }
        if (sr != null) sr.color = Color.white;
        isFlickering = false;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            PlayerController player = other.GetComponent<PlayerController>();
            if (player != null && !player.IsInvincible())
                player.TakeDamage("Shark Minion");
        }
        else if (other.CompareTag("PlayerBullet"))
        {
            // Bullets are recognised by their tag, and each contact deals the default 1 damage.
            TakeHit();
        }
    }
}
