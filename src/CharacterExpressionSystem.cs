using UnityEngine;

/// <summary>
/// The pilot's current expression, changed by battle events.
/// </summary>
public class CharacterExpressionSystem : MonoBehaviour
{
    private enum Expression { Normal, Hurt, Worried, Happy, Serious }

    public static CharacterExpressionSystem Instance { get; private set; }

    private Expression current = Expression.Normal;

    private void Awake()
    {
        // The first instance wins; a duplicate destroys its whole GameObject.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    public void OnPlayerDamaged() { SetExpression(Expression.Hurt); }
    public void OnLowHealth() { SetExpression(Expression.Worried); }
    public void OnHealthRestored() { SetExpression(Expression.Happy); }
    public void OnBossAppear() { SetExpression(Expression.Serious); }
    public void OnBossDefeated() { SetExpression(Expression.Happy); }
    public void ResetExpression() { SetExpression(Expression.Normal); }

    private void SetExpression(Expression next)
    {
        // Repeating the current expression is ignored, so only real changes are logged.
        if (current == next) return;
        current = next;
        Debug.Log($"[CharacterExpressionSystem] Expression: {current}");
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }
}
