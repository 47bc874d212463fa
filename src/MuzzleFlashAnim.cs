/*
 * Plays a sprite sequence on this object's SpriteRenderer, one frame per frameTime seconds, then
 * destroys the object; Init has to supply the frames first.
 */
using UnityEngine;

public class MuzzleFlashAnim : MonoBehaviour
{
    private Sprite[] sprites;

    private float frameTime;

    private float timer;

    private int frame;

    private SpriteRenderer sr;

    public void Init(Sprite[] spr, float ft)
    {
        sprites = spr;
        frameTime = ft;
        sr = GetComponent<SpriteRenderer>();
    }

    private void Update()
    {
        timer += Time.deltaTime;
        if (timer >= frameTime)
        {
            // Resetting to zero drops any overshoot, so at most one frame advances per Update, and
            // index 0 is never assigned here.
            timer = 0f;
            frame++;
            if (frame >= sprites.Length)
            {
                Object.Destroy(base.gameObject);
            }
            else if (sr != null)
            {
                sr.sprite = sprites[frame];
            }
        }
    }
}
