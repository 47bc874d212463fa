using System.Collections;
using UnityEngine;

/// <summary>
/// 정적 파워게이지 시스템 (7개 파워셀)
/// 파워셀 수집 → 7개 완료 → 파워업 발동 (5초간 이속↑ 연사↑ 폭탄 1발)
/// </summary>
public class PowerGaugeSystem : MonoBehaviour {
    public static PowerGaugeSystem Instance { get; private set; }

    [Header("Power-Up Settings")]
    public float powerUpDuration = 5f;    // 5초

    private bool isPlaying   = false;
    private float elapsed    = 0f;

    public bool IsPowerUpActive { get { return isPlaying; } }
    /// <summary>
    /// Runs from 0 to 1. For example, 2.5 s into a 5 s power-up gives 0.5.
    /// </summary>
    public float PowerUpProgress => isPlaying ? Mathf.Clamp01(elapsed / powerUpDuration) : 0f;

    private void Awake() {
        if (Instance == null) Instance = this;
        else Destroy(gameObject);
    }

    private void Update() {
        // 연속 게이지 없음 — 파워셀 수집이 유일한 충전 방식
    }

    /// <summary>
    /// 파워셀 7개 완료 시 파워업 발동.
    /// </summary>
    public void TriggerPowerUp() {
        // Triggers during an active power-up are ignored, so the bomb and fire bonuses are granted
        // only once.
        if (isPlaying) return;
        StartCoroutine(PowerUpRoutine());
    }

    private IEnumerator PowerUpRoutine() {
        isPlaying = true;

        if (DialogueSystem.Instance != null)
            DialogueSystem.Instance.PlayPowerActiveComment();
        if (PlayerFireSystem.Instance != null)
            PlayerFireSystem.Instance.ActivatePowerUp(powerUpDuration);
        if (BombSystem.Instance != null)
            BombSystem.Instance.AddBomb();
        if (CameraShake.Instance != null)
            CameraShake.Instance.Shake(0.15f, 0.06f);

        elapsed = 0f;
        // This countdown runs separately from the one inside PlayerFireSystem, though both use
        // powerUpDuration.
        while (elapsed < powerUpDuration) {
            elapsed += Time.deltaTime;
            yield return null;
        }
        isPlaying = false;
    }

    private void OnDestroy() {
        // Only the registered instance clears Instance, so a destroyed duplicate leaves it intact.
        if (Instance == this) Instance = null;
    }
}
