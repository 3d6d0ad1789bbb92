/*
 * Shows a ghost for each gate that a plan gives a missile, marking where the gate should go and
 * whether it should turn. Ghosts come from a pool seeded with the child GateGhosts, and new ones
 * are instantiated when the pool runs dry. UpdateWithPlan tells the caller whether anything on
 * screen would change.
 */
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

public class DIYTutorialView : MonoBehaviour
{
    public GateGhost gateGhostPrefab;

    List<GateGhost> freeGhosts = new List<GateGhost>();
    Dictionary<Gate, GateGhost> activeGhosts = new Dictionary<Gate, GateGhost>();

    public Texture2D[] arrowTextures;

    void Awake()
    {
        // This runs in Awake so the "default" end cap exists before lines that use it are drawn.
        VectorLine.SetEndCap("default", EndCap.Front, -2, -2, arrowTextures);
    }

    void Start()
    {
        // Prepare pool
        for (int i=0; i<transform.childCount; ++i)
        {
            GateGhost child = transform.GetChild(i).GetComponent<GateGhost>();
            if (child != null)
            {
                freeGhosts.Add(child);
                child.gameObject.SetActive(false);
            }
        }
    }

    public bool UpdateWithPlan(Dictionary<Gate, GateReservation> plan)
    {
        bool isUpdated = false;

        // activeGhostsに表示されている各ゲートについて新しい幽霊位置を設定する
        // 新しくプランに含まれるゲートについてはactiveGhostsで管理する
        foreach (var gate in plan.Keys)
        {
            var targetPosition = IndexToWorld(plan[gate].targetX, plan[gate].targetY);
            GateGhost ghost;
            if (activeGhosts.ContainsKey(gate))
            {
                ghost = activeGhosts[gate];
            }
            else
            {
                if (freeGhosts.Count > 0)
                {
                    ghost = freeGhosts[0];
                    freeGhosts.RemoveAt(0);
                    activeGhosts[gate] = ghost;
                    // A new ghost starts at the gate's own target position before moving toward
                    // the planned cell.
                    ghost.transform.position = gate.targetPosition;
                    ghost.gameObject.SetActive(true);
                }
                else
                {
                    ghost = Instantiate(gateGhostPrefab, transform);
                    activeGhosts[gate] = ghost;
                    ghost.transform.position = gate.targetPosition;
                }
            }

            // ミサイルの割り当てがないゲートの幽霊は隠す
            if (plan[gate].missile == null)
            {
                // A gate without a missile gives its ghost back to the pool, even a ghost that was
                // just taken out.
                activeGhosts.Remove(gate);
                freeGhosts.Add(ghost);
                ghost.gameObject.SetActive(false);
                continue;
            }

            ghost.shouldTurn = !(plan[gate].isOrientationNW == ((Reflector)gate).orientationNW);
            // The comparison uses the gate position saved on the previous call, which is
            // overwritten below.
            isUpdated |= ((targetPosition - (Vector2)ghost.gatePosition).magnitude > 0.01f ||
                            ghost.shouldTurn ||
                            gate.isRepositioning);
            ghost.targetPosition = targetPosition;
            ghost.targetRotation = plan[gate].isOrientationNW ? 90 : 0;
            ghost.gatePosition = gate.transform.position;
        }

        return isUpdated;
    }

    /// <summary>
    /// Converts a grid cell to a world point by offsetting it by (-4, -2): cell (4, 2) maps to the
    /// origin and (0, 0) maps to (-4, -2).
    /// </summary>
    public static Vector2 IndexToWorld(int x, int y)
    {
        return new Vector2(x - 4, y - 2);
    }
}
