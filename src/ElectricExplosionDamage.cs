/*
 * Turns a jellyfish's electric burst into player damage: a player entering this trigger is hit
 * unless the owning jellyfish is dead or the player is invincible.
 */
using UnityEngine;

public class ElectricExplosionDamage : MonoBehaviour
{
    public JellyfishEnemy owner;

    private void OnTriggerEnter2D(Collider2D other)
    {
        // 水母死亡后停止伤害
        if (owner != null && owner.IsDead())
            return;

        if (other.CompareTag("Player"))
        {
            PlayerController player = other.GetComponent<PlayerController>();
            // 调用带来源标识的受伤接口
            if (player != null && !player.IsInvincible())
                player.TakeDamage("Jellyfish (Electric)");
        }
    }
}
