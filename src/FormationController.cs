/*
 * Moves a group of Enemy objects as one formation that drifts left each frame, with extra motion
 * chosen by FormationMovementType. Initialize picks an arrangement from the movement type and
 * fills the per-enemy lists: angles for circles, offsets for lines and V shapes, trail distances
 * for snakes. Each Update removes dead or inactive enemies, moves the shared center, records the
 * snake trail, then calls UpdateEnemyPositions to place every enemy. The per-enemy lists are
 * indexed in step with formationEnemies, so every removal takes the same index from each. The
 * formation destroys itself when empty or past the left bound, and OnDestroy restores each
 * survivor's move speed.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 敵編隊隊列控制器
/// 控制敵人以各種隊列向左移動
/// </summary>
public class FormationController : MonoBehaviour
{
    [Header("Formation Settings")]
    public FormationMovementType movementType;
    /// <summary>
    /// Overwritten by Initialize from the movement type, so a value set in the inspector does not
    /// survive initialization.
    /// </summary>
    public FormationArrangement arrangement;
    
    public enum FormationMovementType
    {
        RotatingCircle,      // 旋轉圓形
        RotatingEllipse,     // 旋轉橢圓
        SineWave,            // 正弦波運動
        ZigZag,              // Z字形移動
        Pulse,               // 脈衝運動
        Figure8,             // 8字形運動
        Pendulum,            // 擺動運動
    }
    
    public enum FormationArrangement
    {
        Circle,              // 圓形排列
        Line,                // 直線排列
        VShape,              // V字形排列
        Snake,               // 蛇形排列
    }

    public float moveSpeed = 2f;
    public float rotationSpeed = 90f;

    public float radius = 1.5f;
    public float lineSpacing = 0.8f;
    
    public float sineAmplitude = 2f;
    public float sineFrequency = 2f;
    
    public float zigzagWidth = 2f;
    public float zigzagInterval = 1f;
    /// <summary>
    /// +1 moves the ZigZag center up and -1 moves it down; it flips when the center reaches a
    /// vertical limit.
    /// </summary>
    private int zigzagDirection = 1;
    
    public float pulseMinRadius = 0.5f;
    public float pulseMaxRadius = 2f;
    public float pulseSpeed = 2f;
    
    public float pendulumAngle = 45f;
    public float pendulumSpeed = 2f;
    
    // 編隊中的敵人
    private List<Enemy> formationEnemies = new List<Enemy>();
    
    // 隊列中心
    private Vector3 centerPosition;
    /// <summary>
    /// Figure8 and Pendulum oscillate the center's y around this start height, while SineWave
    /// oscillates around y = 0.
    /// </summary>
    private Vector3 initialCenterPosition;
    
    // 當前旋轉角度
    private float currentRotation;
    
    // 敵人位置
    private List<float> enemyAngles = new List<float>();
    /// <summary>
    /// Holds fixed offsets from the center, one per enemy at the same index, for the Line and
    /// VShape arrangements.
    /// </summary>
    private List<Vector3> enemyOffsets = new List<Vector3>();
    
    // 運動計時器
    private float sineTimer;
    private float zigzagTimer;
    private float pulseTimer;
    /// <summary>
    /// Circle radius used only in Pulse mode; the other circle modes use radius directly.
    /// </summary>
    private float currentPulseRadius;
    private float figure8Timer;
    private float pendulumTimer;

    // 蛇形跟隨系統（基於走過的路徑，不受dt影響）
    private List<Vector3> trailPositions = new List<Vector3>();  // 記錄走過的路徑點
    /// <summary>
    /// Cumulative path length from the oldest kept point, so entries only grow and the last entry
    /// is the total length of the path kept.
    /// </summary>
    private List<float> trailDistances = new List<float>();       // 每個路徑點到起點的累計距離
    /// <summary>
    /// How far back along the path, measured from the newest point, each enemy sits.
    /// </summary>
    private List<float> enemyTrailOffsets = new List<float>();    // 每個敵人在路徑上的偏移距離
    public float snakeFollowDistance = 1.5f;  // 敵人之間的距離
    private bool useTrail = false;  // 是否使用路徑跟隨

    /// <summary>
    /// 初始化編隊
    /// </summary>
    public void Initialize(List<Enemy> enemies, Vector3 startCenter, FormationMovementType type)
    {
        // Keeps the caller's list object itself, so removals made here also change the caller's
        // list.
        formationEnemies = enemies;
        centerPosition = startCenter;
        initialCenterPosition = startCenter;
        movementType = type;
        
        // 重置所有狀態
        currentRotation = 0f;
        sineTimer = 0f;
        zigzagTimer = 0f;
        zigzagDirection = 1;
        pulseTimer = 0f;
        // Starts at the base radius so the first placement inside Initialize uses a sensible size
        // before any Pulse update runs.
        currentPulseRadius = radius;
        figure8Timer = 0f;
        pendulumTimer = 0f;

        // 根據運動類型設置排列方式
        switch (type)
        {
            // Each movement type forces one arrangement: rotating and pulsing types use a circle,
            // SineWave and ZigZag use a snake, Figure8 a line, and Pendulum a V.
            case FormationMovementType.RotatingCircle:
            case FormationMovementType.RotatingEllipse:
            case FormationMovementType.Pulse:
                arrangement = FormationArrangement.Circle;
                break;
            case FormationMovementType.SineWave:
            case FormationMovementType.ZigZag:
                arrangement = FormationArrangement.Snake;
                break;
            case FormationMovementType.Figure8:
                arrangement = FormationArrangement.Line;
                break;
            case FormationMovementType.Pendulum:
                arrangement = FormationArrangement.VShape;
                break;
        }

        // 初始化敵人位置
        enemyAngles.Clear();
        enemyOffsets.Clear();

        if (arrangement == FormationArrangement.Circle)
        {
            // 圓形排列
            float angleStep = 360f / enemies.Count;
            // Spreads enemies evenly around the circle: with 4 enemies the step is 90, giving
            // start angles 0, 90, 180 and 270 degrees.
            for (int i = 0; i < enemies.Count; i++)
            {
                enemyAngles.Add(i * angleStep);
            }
        }
        else if (arrangement == FormationArrangement.Line)
        {
            // 直線排列
            float totalWidth = (enemies.Count - 1) * lineSpacing;
            // Centers the row on the formation center: 5 enemies with spacing 0.8 give a width of
            // 3.2 and x offsets of -1.6, -0.8, 0, 0.8 and 1.6.
            float startOffset = -totalWidth / 2f;
            for (int i = 0; i < enemies.Count; i++)
            {
                enemyOffsets.Add(new Vector3(startOffset + i * lineSpacing, 0, 0));
            }
        }
        else if (arrangement == FormationArrangement.VShape)
        {
            // V字形排列
            float spacing = lineSpacing * 0.8f;
            float verticalSpacing = lineSpacing * 0.5f;
            // Index 0 is the tip of the V at the center; the arms then rise in left and right
            // pairs.
            enemyOffsets.Add(Vector3.zero);
            
            // With 4 enemies and spacing 0.8, half is 2, and the loop adds (-0.64, 0.4), (0.64,
            // 0.4), then (-1.28, 0.8); the right partner of the last pair is skipped because the
            // count is already reached.
            int half = enemies.Count / 2;
            for (int i = 1; i <= half; i++)
            {
                enemyOffsets.Add(new Vector3(-i * spacing, i * verticalSpacing, 0));
                // Stops an even-sized group from getting one offset more than it has enemies.
                if (enemyOffsets.Count < enemies.Count)
                {
                    enemyOffsets.Add(new Vector3(i * spacing, i * verticalSpacing, 0));
                }
            }
        }
        else if (arrangement == FormationArrangement.Snake)
        {
            // 蛇形排列 - 使用路徑跟隨系統
            useTrail = true;
            // Clears old trail data so the cumulative distances start again from zero.
            trailPositions.Clear();
            trailDistances.Clear();
            enemyTrailOffsets.Clear();

            // 預先生成向右延伸的路徑歷史，讓敵人能跟隨
            int trailLength = Mathf.CeilToInt(enemies.Count * snakeFollowDistance / 0.05f) + 1;
            // Builds a straight path running right from the start center in 0.05 steps, oldest
            // point first and the start center last. With 4 enemies and follow distance 1.5, it
            // reaches about 6 units to the right, so even the last enemy has a point to sit on at
            // once.
            for (int t = trailLength; t >= 0; t--)
            {
                Vector3 pos = new Vector3(startCenter.x + t * 0.05f, startCenter.y, 0);
                trailPositions.Add(pos);
                // The oldest point starts the cumulative distance at zero; each later point adds
                // the 0.05 step.
                if (trailDistances.Count == 0)
                {
                    trailDistances.Add(0f);
                }
                else
                {
                    trailDistances.Add(trailDistances[trailDistances.Count - 1] + 0.05f);
                }
            }

            // 設置每個敵人在路徑上的偏移
            for (int i = 0; i < enemies.Count; i++)
            {
                // Enemy i sits i times the follow distance behind the newest trail point, so enemy
                // 0 rides on the center itself.
                enemyTrailOffsets.Add(i * snakeFollowDistance);
            }

            // 初始化offsets
            for (int i = 0; i < enemies.Count; i++)
            {
                enemyOffsets.Add(new Vector3(i * snakeFollowDistance, 0, 0));
            }
        }
        
        // Places the enemies now instead of leaving them at their spawn positions until the next
        // Update.
        UpdateEnemyPositions();
    }

    void Update()
    {
        // Until Initialize supplies enemies, Update does nothing; this also covers an empty list
        // passed to Initialize.
        if (formationEnemies.Count == 0)
            return;

        // 清理已死亡的敵人
        for (int i = formationEnemies.Count - 1; i >= 0; i--)
        {
            // The loop runs backwards so RemoveAt does not shift enemies that are still to be
            // checked.
            if (formationEnemies[i] == null || !formationEnemies[i].gameObject.activeInHierarchy)
            {
                formationEnemies.RemoveAt(i);
                // The index guards are needed because each arrangement fills only some of these
                // lists, and the rest stay shorter or empty.
                if (i < enemyAngles.Count) enemyAngles.RemoveAt(i);
                if (i < enemyOffsets.Count) enemyOffsets.RemoveAt(i);
                if (i < enemyTrailOffsets.Count) enemyTrailOffsets.RemoveAt(i);
            }
        }

        if (formationEnemies.Count == 0)
        {
            // A formation with no living members removes itself; OnDestroy then has nobody to
            // restore.
            Destroy(gameObject);
            return;
        }

        // 更新中心位置
        centerPosition += Vector3.left * moveSpeed * Time.deltaTime;

        // 根據運動類型更新
        switch (movementType)
        {
            // Rotation grows without bound in degrees; only its sine and cosine are used, so
            // wrapping is not needed.
            case FormationMovementType.RotatingCircle:
            case FormationMovementType.RotatingEllipse:
                currentRotation += rotationSpeed * Time.deltaTime;
                break;

            case FormationMovementType.SineWave:
                sineTimer += Time.deltaTime;
                float maxYOffset = sineAmplitude;
                if (GameBoundary.Instance != null)
                {
                    // Sets the swing from the playfield height, leaving 1 unit at top and bottom:
                    // bounds of 5 and -5 give an offset of 4, which replaces sineAmplitude.
                    maxYOffset = (GameBoundary.Instance.TopBound - GameBoundary.Instance.BottomBound - 2f) / 2f;
                }
                // Sets y directly rather than adding to it, so the wave is centered on y = 0
                // whatever the spawn height.
                centerPosition.y = Mathf.Sin(sineTimer * sineFrequency) * maxYOffset;
                break;

            case FormationMovementType.ZigZag:
                // 之字形：在上下邊界之間來回移動
                float minY = -2f;
                float maxY = 2f;
                if (GameBoundary.Instance != null)
                {
                    minY = GameBoundary.Instance.BottomBound + 1f;
                    maxY = GameBoundary.Instance.TopBound - 1f;
                }

                // Moves the center vertically at zigzagWidth units per second, then clamps it into
                // the limits and reverses direction at whichever edge it reached.
                centerPosition.y += zigzagDirection * zigzagWidth * Time.deltaTime;

                // 到達邊界時反轉方向
                if (centerPosition.y <= minY)
                {
                    centerPosition.y = minY;
                    zigzagDirection = 1;
                }
                else if (centerPosition.y >= maxY)
                {
                    centerPosition.y = maxY;
                    zigzagDirection = -1;
                }
                break;

            case FormationMovementType.Pulse:
                currentRotation += rotationSpeed * Time.deltaTime;
                pulseTimer += Time.deltaTime * pulseSpeed;
                // Maps the sine from -1..1 to 0..1 for the lerp: with limits 0.5 and 2, the radius
                // swings between them and sits at 1.25 when the sine is 0.
                currentPulseRadius = Mathf.Lerp(pulseMinRadius, pulseMaxRadius, (Mathf.Sin(pulseTimer) + 1f) / 2f);
                break;

            case FormationMovementType.Figure8:
                // y is set from the timer's sine, while x gets a velocity at twice that frequency
                // added to the leftward drift; the two together trace a figure eight relative to
                // the drift.
                figure8Timer += Time.deltaTime * sineFrequency;
                // 8字形運動：Y軸正弦波 + X軸正弦波
                float yOffset = Mathf.Sin(figure8Timer) * sineAmplitude;
                float xOffset = Mathf.Sin(figure8Timer * 2f) * sineAmplitude * 0.5f;
                centerPosition.y = initialCenterPosition.y + yOffset;
                centerPosition.x += xOffset * Time.deltaTime;
                currentRotation += rotationSpeed * Time.deltaTime;
                break;

            case FormationMovementType.Pendulum:
                pendulumTimer += Time.deltaTime * pendulumSpeed;
                // 擺動運動：左右擺動
                float swingAngle = Mathf.Sin(pendulumTimer) * pendulumAngle;
                // Assigned, not added, so the formation swings back and forth between plus and
                // minus pendulumAngle degrees instead of spinning.
                currentRotation = swingAngle;
                // 整體上下浮動
                centerPosition.y = initialCenterPosition.y + Mathf.Sin(pendulumTimer) * sineAmplitude * 0.5f;
                break;
        }

        // 更新路徑記錄（用於蛇形跟隨）
        if (useTrail && trailPositions.Count > 0)
        {
            // A new trail point is added only after the center has moved more than 0.01 from the
            // last point, so the spacing follows distance travelled rather than frame time.
            float distMoved = Vector3.Distance(centerPosition, trailPositions[trailPositions.Count - 1]);
            if (distMoved > 0.01f)
            {
                trailPositions.Add(centerPosition);
                trailDistances.Add(trailDistances[trailDistances.Count - 1] + distMoved);

                // 保留足夠的路徑歷史
                float maxNeeded = 0f;
                for (int i = 0; i < enemyTrailOffsets.Count; i++)
                {
                    if (enemyTrailOffsets[i] > maxNeeded) maxNeeded = enemyTrailOffsets[i];
                }
                // Keeps some slack past the farthest follower: with offsets up to 4.5 the keep
                // length is 6.5, and pruning starts only once the kept path is longer than 13.
                float keepLength = maxNeeded + 2f;
                float totalDist = trailDistances[trailDistances.Count - 1] - trailDistances[0];
                // Drops the oldest points first and always leaves at least two, so interpolation
                // still has a segment.
                while (trailPositions.Count > 2 && totalDist > keepLength * 2f)
                {
                    trailPositions.RemoveAt(0);
                    trailDistances.RemoveAt(0);
                    totalDist = trailDistances[trailDistances.Count - 1] - trailDistances[0];
                }
            }
        }

        // 更新敵人位置
        UpdateEnemyPositions();

        // 檢查是否離開畫面
        if (GameBoundary.Instance != null && centerPosition.x < GameBoundary.Instance.LeftBound - 2)
        {
            // The center has to be 2 units beyond the left bound before the formation goes;
            // enemies are held at LeftBound + 1 until then.
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// 更新所有敵人位置
    /// </summary>
    private void UpdateEnemyPositions()
    {
        for (int i = 0; i < formationEnemies.Count; i++)
        {
            // Enemies in the Death state are skipped so the formation no longer moves them, though
            // they stay in the list until they become inactive.
            if (formationEnemies[i] != null && formationEnemies[i].gameObject.activeInHierarchy
                && formationEnemies[i].GetState() != Enemy.EnemyState.Death)  // 排除死亡敵人
            {
                if (arrangement == FormationArrangement.Circle)
                {
                    // 圓形/橢圓排列
                    if (i < enemyAngles.Count)
                    {
                        // Adds the shared rotation to each enemy's fixed start angle, so the whole
                        // ring turns together.
                        float angle = (enemyAngles[i] + currentRotation) * Mathf.Deg2Rad;
                        float currentRadius = movementType == FormationMovementType.Pulse ? currentPulseRadius : radius;
                        
                        Vector3 offset;
                        // The ellipse stretches x by 1.5 times the radius, so a radius of 1.5
                        // gives a 2.25 by 1.5 half-size.
                        if (movementType == FormationMovementType.RotatingEllipse)
                        {
                            // 橢圓軌跡
                            offset = new Vector3(
                                Mathf.Cos(angle) * currentRadius * 1.5f,
                                Mathf.Sin(angle) * currentRadius,
                                0
                            );
                        }
                        else
                        {
                            // 圓形軌跡
                            offset = new Vector3(
                                Mathf.Cos(angle) * currentRadius,
                                Mathf.Sin(angle) * currentRadius,
                                0
                            );
                        }

                        Vector3 pos = centerPosition + offset;
                        if (GameBoundary.Instance != null)
                        {
                            // Keeps enemies from crossing LeftBound + 1 while the center keeps
                            // moving left.
                            pos.x = Mathf.Max(pos.x, GameBoundary.Instance.LeftBound + 1f);
                        }
                        formationEnemies[i].transform.position = pos;
                    }
                }
                else if (useTrail && arrangement == FormationArrangement.Snake)
                {
                    // 路徑跟隨排列（蛇形）- 基於走過的路徑，不受dt影響
                    if (i < enemyTrailOffsets.Count)
                    {
                        // Snake members take positions from the recorded path, not from offsets,
                        // so each one retraces where the center went.
                        Vector3 pos = GetTrailPositionAtDistance(enemyTrailOffsets[i]);
                        if (GameBoundary.Instance != null)
                        {
                            pos.x = Mathf.Max(pos.x, GameBoundary.Instance.LeftBound + 1f);
                        }
                        formationEnemies[i].transform.position = pos;
                    }
                }
                else // 直線或V字形排列
                {
                    if (i < enemyOffsets.Count)
                    {
                        Vector3 offset = enemyOffsets[i];
                        
                        // 擺動運動時旋轉偏移向量
                        if (movementType == FormationMovementType.Pendulum)
                        {
                            // Turns the V offset by the swing angle with the standard 2D rotation
                            // matrix, pivoting around the center.
                            float angle = currentRotation * Mathf.Deg2Rad;
                            float newX = offset.x * Mathf.Cos(angle) - offset.y * Mathf.Sin(angle);
                            float newY = offset.x * Mathf.Sin(angle) + offset.y * Mathf.Cos(angle);
                            offset = new Vector3(newX, newY, 0);
                        }
                        
                        Vector3 pos = centerPosition + offset;
                        if (GameBoundary.Instance != null)
                        {
                            pos.x = Mathf.Max(pos.x, GameBoundary.Instance.LeftBound + 1f);
                        }
                        formationEnemies[i].transform.position = pos;
                    }
                }
            }
        }
    }

    /// <summary>
    /// 從路徑中獲取指定距離前的位置（用於蛇形跟隨）
    /// </summary>
    private Vector3 GetTrailPositionAtDistance(float distanceBehind)
    {
        if (trailPositions.Count == 0) return centerPosition;
        // With one point there is no segment to interpolate, so that point is returned.
        if (trailPositions.Count == 1) return trailPositions[0];

        // 找到目標距離
        float targetDist = trailDistances[trailDistances.Count - 1] - distanceBehind;

        // 如果目標在開頭之前，返回開頭位置
        if (targetDist <= trailDistances[0])
            return trailPositions[0];

        // 二分搜索找到對應的路徑段
        int lo = 0;
        int hi = trailDistances.Count - 1;

        // Keeps trailDistances[lo] <= target < trailDistances[hi] and ends with hi = lo + 1, which
        // brackets the segment in logarithmic time.
        while (lo < hi - 1)
        {
            int mid = (lo + hi) / 2;
            if (trailDistances[mid] <= targetDist)
                lo = mid;
            else
                hi = mid;
        }

        // 在路徑段中插值
        float segLen = trailDistances[hi] - trailDistances[lo];
        // Guards against dividing by a near-zero segment length.
        if (segLen < 0.001f) return trailPositions[lo];

        // Fraction along the segment: a target of 3.02 between distances 3.00 and 3.05 gives t =
        // 0.4.
        float t = (targetDist - trailDistances[lo]) / segLen;
        return Vector3.Lerp(trailPositions[lo], trailPositions[hi], t);
    }

    /// <summary>
    /// 移除敵人
    /// </summary>
    public void RemoveEnemy(Enemy enemy)
    {
        // Removes the enemy's entries from every parallel list at the same index, so the remaining
        // enemies keep their own angles, offsets and trail distances.
        int index = formationEnemies.IndexOf(enemy);
        if (index >= 0)
        {
            formationEnemies.RemoveAt(index);
            if (index < enemyAngles.Count) enemyAngles.RemoveAt(index);
            if (index < enemyOffsets.Count) enemyOffsets.RemoveAt(index);
            if (index < enemyTrailOffsets.Count) enemyTrailOffsets.RemoveAt(index);
        }
    }

    /// <summary>
    /// 獲取剩餘敵人數量
    /// </summary>
    public int GetEnemyCount()
    {
        return formationEnemies.Count;
    }

    void OnDestroy()
    {
        // 恢復所有敵人的移動速度
        for (int i = 0; i < formationEnemies.Count; i++)
        {
            // Only enemies still present and active get their speed back; destroyed or deactivated
            // ones are skipped.
            if (formationEnemies[i] != null && formationEnemies[i].gameObject.activeInHierarchy)
            {
                formationEnemies[i].RestoreMoveSpeed();
            }
        }
    }
}
