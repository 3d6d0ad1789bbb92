/*
 * Routes each incoming missile through the grid to the centre cell (gameWidth / 2, gameHeight / 2)
 * by booking reflector gates to deflect it, then drives the gates along that plan. Each fixed
 * step, ProcessInput queues newly launching missiles keyed by EvaluatePriority and drops dead
 * ones, and Act reads currentState to move and turn the gates. Schedule takes one queued missile
 * and runs a best-first search over cloned BookingStates, where each step either passes straight
 * on or turns at a gate. The winning state replaces currentState, and any missiles it displaced
 * are queued again. Scheduling runs once per Update or on a background thread, and stateLock
 * guards currentState and the queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Vectrosity;
using Vector2 = UnityEngine.Vector2;
using PriorityQueue;

public class AIController : MonoBehaviour {
    public int gameWidth;
    public int gameHeight;

    /// <summary>
    /// Seconds a gate needs per grid step; copied into the static GateNode.MoveTime in Start.
    /// </summary>
    public float moveTime = 0.1f;
    /// <summary>
    /// Seconds a gate needs to flip orientation; copied into GateNode.TurnTime in Start and also
    /// used by Act to time the flip.
    /// </summary>
    public float turnTime = 0.2f;
    /// <summary>
    /// A cell is held from this long before the missile's arrival. It is also the base search cost
    /// of a straight step, and a deflection costs twice this.
    /// </summary>
    public float minBookTime = 0.2f;
    /// <summary>
    /// Extra seconds each booking is held after the missile's arrival time.
    /// </summary>
    public float afterTime = 0.1f;
    /// <summary>
    /// Weight on a gate's travel time when a deflection is costed in the search.
    /// </summary>
    public float gateCostFactor = 4f;
    /// <summary>
    /// When false, Act does not drive the gates, and gate node cells are resynced from the
    /// reflectors instead.
    /// </summary>
    public bool assumesControl = true;

    /// <summary>
    /// True while the background thread is running ScheduleAll's endless loop.
    /// </summary>
    private bool multithread;

    public Transform gatesParent;
    public Transform launchSitesParent;
    /// <summary>
    /// Missiles waiting to be planned, keyed by the value EvaluatePriority gave them when they were
    /// queued.
    /// </summary>
    private SimplePriorityQueue<Missile> missiles = new SimplePriorityQueue<Missile>();
    /// <summary>
    /// Reflector children already seen, so each new child triggers at most one rebuild.
    /// </summary>
    private HashSet<Transform> managedReflectors = new HashSet<Transform>();
    private HashSet<Missile> managedMissiles = new HashSet<Missile>();
    private LaunchSite[] launchSites;

    /// <summary>
    /// The plan in force; a successful search replaces it with the winning node's state.
    /// </summary>
    private BookingState currentState;
    /// <summary>
    /// Highest missile id queued so far; it keeps a launching missile from being queued again on
    /// later steps.
    /// </summary>
    private int lastMissileId = 0;

    private Thread computations;
    private readonly object stateLock = new object();
    /// <summary>
    /// Time.time captured on the main thread in ProcessInput, so the search thread works from that
    /// value.
    /// </summary>
    private float time;

    /// <summary>
    /// GateNode timing fields are static, so every GateNode shares the values set here.
    /// </summary>
    void Start() {
        currentState = new BookingState(gameWidth, gameHeight);

        GateNode.MoveTime = moveTime;
        GateNode.TurnTime = turnTime;
        launchSites = launchSitesParent.GetComponentsInChildren<LaunchSite>(true);
    }

    /// <summary>
    /// Starts one thread running ScheduleAll's loop; a call while it is already running does
    /// nothing.
    /// </summary>
    private void StartMultithreading() {
        if (multithread) return;
        multithread = true;
        computations = new Thread(ScheduleAll);
        computations.Start();
    }

    private void StopMultithreading() {
        if (!multithread) return;
        multithread = false;
        computations.Abort();
        computations = null;
    }

    void Update() {
        // The background thread is used only when the accurate_ai preference is 0 and this
        // controller drives the gates; otherwise one queued missile is scheduled per frame.
        if (PlayerPrefs.GetInt("accurate_ai") == 0 && assumesControl) {
            StartMultithreading();
        } else {
            StopMultithreading();
        }
        if (!multithread) ScheduleAll();
        // ErrorCorrection takes the lock because the search thread may replace currentState at any
        // time.
        lock (stateLock) ErrorCorrection();
    }

    void FixedUpdate() {
        // Input handling and acting share the lock, so a search cannot swap the plan halfway
        // through a step.
        lock (stateLock) {
            ProcessInput();
            if (assumesControl) Act();
        }
    }

    void OnDestroy() {
        StopMultithreading();
    }

    private void ProcessInput() {
        time = Time.time;
        // The running maximum stays apart from lastMissileId until the loop ends, so every missile
        // above the old maximum is queued whatever order the sites come in. Example: last 4, sites
        // launching 7 then 5, both are queued and last becomes 7.
        int tmpLastMissileId = 0;
        foreach (LaunchSite ls in launchSites) {
            if (ls.isLaunching) {
                // The id is the missile object's name parsed as an integer.
                int missileId = int.Parse(ls.launchingMissile.name);
                if (missileId > lastMissileId) {
                    Missile m = ls.launchingMissile;
                    missiles.Enqueue(m, currentState.EvaluatePriority(m, m.timeUntilLaunch, time));
                    managedMissiles.Add(m);
                    tmpLastMissileId = Mathf.Max(missileId, tmpLastMissileId);
                }
            }
        }
        lastMissileId = Mathf.Max(tmpLastMissileId, lastMissileId);

        // With Act not moving gates, each node's cell follows its reflector's target position.
        if (!assumesControl)
            foreach (GateNode n in currentState.gateNodes)
                currentState.WorldToIndex(n.gate.targetPosition, out n.x, out n.y);

        // Any new child that carries a Reflector rebuilds the whole plan; children without one are
        // recorded and ignored.
        bool recalc = false;
        for (int i = 0; i < gatesParent.childCount; ++i) {
            Transform subChild = gatesParent.GetChild(i);
            if (!managedReflectors.Contains(subChild)) {
                managedReflectors.Add(subChild);
                if (subChild.GetComponent<Reflector>() != null) { recalc = true; }
            }
        }
        if (recalc) RecalculateAll();

        // Dead missiles are collected first because a HashSet cannot be changed while it is being
        // enumerated. They are then cleared from every booking.
        HashSet<Missile> cache = new HashSet<Missile>();
        foreach (Missile m in managedMissiles) {
            if (m.isDead) cache.Add(m);
        }
        foreach (Missile m in cache) managedMissiles.Remove(m);
        currentState.RemoveMissile(cache);
    }

    /// <summary>
    /// Drops every booking and gate node, then adds a node for each recorded reflector that still
    /// exists. Every managed missile is queued again, so all are replanned against the new gate
    /// set.
    /// </summary>
    public void RecalculateAll() {
        lock (stateLock) {
            currentState.Reset();
            foreach (Transform subChild in managedReflectors) {
                // Destroyed Unity objects compare equal to null and are skipped here.
                if (subChild == null) continue;
                Reflector r = subChild.GetComponent<Reflector>();
                if (r != null) { currentState.AddGate(r); }
            }
            foreach (Missile m in managedMissiles) {
                missiles.Enqueue(m, currentState.EvaluatePriority(m, m.timeUntilLaunch, time));
            }
        }
    }

    /// <summary>
    /// On the background thread this loops forever, planning at most one missile every 50 ms and
    /// holding the lock only for that one search. On the main thread it plans at most one missile
    /// per call.
    /// </summary>
    private void ScheduleAll() {
        if (multithread) {
            while (true) {
                lock (stateLock) if (missiles.Count > 0) Schedule(missiles.Dequeue());
                Thread.Sleep(50);
            }
        } else {
            if (missiles.Count > 0) Schedule(missiles.Dequeue());
        }
    }

    /// <summary>
    /// Drains the whole queue in one go while holding the lock.
    /// </summary>
    public void ForceScheduleAll() {
        lock (stateLock) while (missiles.Count > 0) Schedule(missiles.Dequeue());
    }

    /// <summary>
    /// Runs an A*-style search from the missile's next whole cell to the centre cell. Every child
    /// node books into its own cloned BookingState, so branches never see each other's bookings. g
    /// sums the step costs, the displaced-missile weights and the gate travel costs.
    /// </summary>
    private void Schedule(Missile m) {
        FastPriorityQueue<PathNode> searchQueue = new FastPriorityQueue<PathNode>(5000);
        PathNode initialNode = new PathNode();

        // A missile still waiting to launch uses its launch velocity; a missile in flight uses its
        // cached velocity.
        Vector2 direction = m.timeUntilLaunch > 0 ? m.initialVelocity : m.cachedVelocity;
        Vector2 initialPosition = m.position;
        float priority = currentState.EvaluatePriority(m, m.timeUntilLaunch, time);
        // Snaps the start to the next whole coordinate along the heading. Example: at (2.3, -1)
        // heading +x, the start becomes (3, -1).
        if (direction.x > 0.01f) {
            initialPosition.x = Mathf.Ceil(m.position.x);
        } else if (direction.x < -0.01f) {
            initialPosition.x = Mathf.Floor(m.position.x);
        } else if (direction.y > 0.01f) {
            initialPosition.y = Mathf.Ceil(m.position.y);
        } else if (direction.y < -0.01f) {
            initialPosition.y = Mathf.Floor(m.position.y);
        }
        currentState.WorldToIndex(initialPosition, out initialNode.x, out initialNode.y);
        // A non-laser missile reaches that point after the snapped distance over its speed plus
        // any launch delay, so 0.7 units at speed 2 adds 0.35 s. A laser only waits for launch.
        if (m.MissileType != MissileType.Laser) {
            initialNode.t = time + (initialPosition - m.position).magnitude / m.initialSpeed + m.timeUntilLaunch;
        } else {
            initialNode.t = time + m.timeUntilLaunch;
        }

        initialNode.g = 0;
        initialNode.h = H(m.MissileType, initialNode.x, initialNode.y, m.initialSpeed);
        initialNode.state = currentState;
        initialNode.direction = direction.normalized;
        searchQueue.Enqueue(initialNode, initialNode.g + initialNode.h);

        // Set by the first goal node generated; later candidates costing at least that much are
        // not queued.
        float maxCost = float.PositiveInfinity;
        while (searchQueue.Count > 0) {
            PathNode curr = searchQueue.Dequeue();
            // The goal is tested on dequeue, so the cheapest goal in the queue wins. Its state
            // becomes the plan and its displaced missiles are queued again. If the queue empties
            // first, the plan is unchanged and this missile is not queued again.
            if (curr.x == gameWidth / 2 && curr.y == gameHeight / 2) {
                currentState = curr.state;
                foreach (Missile disrupted in curr.disruptedMissiles) {
                    missiles.Enqueue(disrupted, currentState.EvaluatePriority(disrupted, disrupted.timeUntilLaunch, time));
                }
                return;
            }
            PathNode straight = GenerateStraight(curr, m, priority);
            if (straight != null && straight.g + straight.h < maxCost) {
                if (straight.x == gameWidth / 2 && straight.y == gameHeight / 2) {
                    maxCost = straight.g + straight.h;
                }
                searchQueue.Enqueue(straight, straight.g + straight.h);
            }

            foreach (PathNode node in GenerateGates(curr, m, priority)) {
                if (node.g + node.h < maxCost) {
                    if (node.x == gameWidth / 2 && node.y == gameHeight / 2) {
                        maxCost = node.g + node.h;
                    }
                    searchQueue.Enqueue(node, node.g + node.h);
                }
            }
        }
    }

    /// <summary>
    /// Builds the child where the missile keeps its heading by booking the current cell for it.
    /// Returns null if the next cell is off the grid or the displaced weight is too high.
    /// </summary>
    private PathNode GenerateStraight(PathNode curr, Missile m, float priority) {
        float straightG = curr.g + minBookTime;

        int nextX = Mathf.RoundToInt(curr.x + curr.direction.x);
        int nextY = Mathf.RoundToInt(curr.y + curr.direction.y);
        if (nextX < 0 || nextX >= gameWidth || nextY < 0 || nextY >= gameHeight) {
            return null;
        }

        float straightH = H(m.MissileType, nextX, nextY, m.initialSpeed);
        float straightT = curr.t;

        if (m.MissileType != MissileType.Laser) {
            // A non-laser missile takes 1 / speed per cell; a laser crosses cells without time
            // passing.
            straightT += (1.0f / m.initialSpeed);
        }

        BookingState newState = curr.state.Clone() as BookingState;

        // The cell is held from minBookTime before the arrival time t: with t = 5, minBookTime 0.2
        // and afterTime 0.1, start is 4.8 and duration 0.3.
        GridReservation r = new GridReservation(m, null, curr.t - minBookTime, minBookTime + afterTime);
        HashSet<Missile> disruptedCurr = newState.gridNodes[curr.x, curr.y].Book(r);
        newState.RemoveMissile(disruptedCurr);

        // Each displaced missile weighs 1 / its priority, and the total along the path must stay
        // below 1 / the planned missile's priority, less 0.01. Example: priority 2 allows 0.5; one
        // priority-4 missile (0.25) passes, and a second brings the total to 0.51, so the node is
        // rejected.
        float disruptedSum = 0;
        foreach (Missile disrupted in disruptedCurr) {
            float disruptedPriority = newState.EvaluatePriority(disrupted, disrupted.timeUntilLaunch, time);
            disruptedSum += 1.0f / disruptedPriority;
        }
        if (curr.disrupted + disruptedSum + 0.01f >= 1.0f / priority) { return null; }

        straightG += disruptedSum;
        PathNode straight = new PathNode(straightG, straightH, newState, curr.direction, nextX, nextY, straightT) {
            disrupted = curr.disrupted + disruptedSum
        };
        straight.disruptedMissiles.UnionWith(disruptedCurr);
        straight.disruptedMissiles.UnionWith(curr.disruptedMissiles);
        return straight;
    }

    /// <summary>
    /// Builds the children where a gate deflects the missile at the current cell, one per turn side
    /// (i) and gate. Each candidate books into a fresh clone, so a rejected booking leaves
    /// curr.state unchanged.
    /// </summary>
    private List<PathNode> GenerateGates(PathNode curr, Missile m, float priority) {
        List<PathNode> nodes = new List<PathNode>();
        for (int i = 0; i < 2; ++i) {
            for (int j = 0; j < curr.state.gateNodes.Count; ++j) {
                BookingState newState = curr.state.Clone() as BookingState;
                GateNode g = newState.gateNodes[j];
                int nextX = curr.x;
                int nextY = curr.y;
                Vector2 newDirection;
                // The new heading is the old one turned 90 degrees. Heading (0, 1) gives (-1, 0)
                // for i = 0 and (1, 0) for i = 1, and i = 0 books the gate in its NW orientation.
                int dirFactor = i == 0 ? -1 : 1;
                if (Mathf.Abs(curr.direction.y) > 0.01f) {
                    nextX += dirFactor * (int)curr.direction.y;
                    newDirection = new Vector2(dirFactor * curr.direction.y, 0).normalized;
                } else {
                    nextY += dirFactor * (int)curr.direction.x;
                    newDirection = new Vector2(0, dirFactor * curr.direction.x).normalized;
                }

                if (nextX >= 0 && nextX < gameWidth && nextY >= 0 && nextY < gameHeight) {
                    // The cell and the gate are held for the same window as a straight step, with
                    // the gate booked to stand on the current cell.
                    GridReservation r = new GridReservation(m, g, curr.t - minBookTime, minBookTime + afterTime);
                    GateReservation r2 = new GateReservation(m, curr.x, curr.y, curr.x, curr.y,
                        curr.t - minBookTime, minBookTime + afterTime, i == 0);
                    HashSet<Missile> disruptedCurr = newState.gridNodes[curr.x, curr.y].Book(r);
                    HashSet<Missile> disruptedMe = g.Book(r2, out float gateReturn, time);

                    // Null means the gate cannot serve this missile: either the booking displaced
                    // the missile itself, or the gate's move would have to start before now.
                    if (disruptedMe == null) continue;
                    disruptedCurr.UnionWith(disruptedMe);
                    newState.RemoveMissile(disruptedCurr);

                    float disruptedSum = 0;
                    foreach (Missile disrupted in disruptedCurr) {
                        float disruptedPriority = newState.EvaluatePriority(disrupted, disrupted.timeUntilLaunch, time);
                        disruptedSum += 1.0f / disruptedPriority;
                    }
                    if (disruptedSum + curr.disrupted + 0.01f >= 1.0f / priority) continue;

                    // A turn costs two minBookTime steps plus the displaced weight plus the gate's
                    // travel time to the cell scaled by gateCostFactor.
                    float gateG = curr.g + 2 * minBookTime + disruptedSum + gateCostFactor * gateReturn;
                    float gateH = H(m.MissileType, nextX, nextY, m.initialSpeed);
                    float gateT = curr.t;

                    if (m.MissileType != MissileType.Laser) {
                        gateT += (1.0f / m.initialSpeed);
                    } else {
                        // A laser still advances 0.05 s per turn, so that later bookings on its
                        // path sit after this one.
                        gateT += 0.05f;
                    }

                    PathNode gateN = new PathNode(gateG, gateH, newState, newDirection, nextX, nextY, gateT);
                    gateN.disrupted = curr.disrupted + disruptedSum;
                    gateN.disruptedMissiles.UnionWith(disruptedCurr);
                    gateN.disruptedMissiles.UnionWith(curr.disruptedMissiles);

                    // If another gate is planned to stand on this cell at booking time, the turn
                    // only counts once that gate is also booked onto one of the in-bounds
                    // neighbouring cells. This gives up to eight children, and each must pass the
                    // same displacement limit.
                    bool hitGate = false;
                    foreach (GateNode otherGate in newState.gateNodes) {
                        if (otherGate == g) { continue; }
                        float otherT = curr.t - minBookTime;
                        bool isNW = otherGate.OrientationAt(otherT);
                        otherGate.PositionAt(otherT, out int otherX, out int otherY);
                        if (otherX == curr.x && otherY == curr.y) {
                            hitGate = true;
                            for (int nx = -1; nx < 2; ++nx) {
                                for (int ny = -1; ny < 2; ++ny) {
                                    if (nx == 0 && ny == 0) { continue; }
                                    int hitX = curr.x + nx;
                                    int hitY = curr.y + ny;
                                    if (hitX >= 0 && hitX < gameWidth && hitY >= 0 && hitY < gameHeight) {
                                        BookingState finalState = newState.Clone() as BookingState;
                                        GridReservation r3 = new GridReservation(m, g, otherT, minBookTime);
                                        GateReservation r4 = new GateReservation(m, hitX, hitY, hitX, hitY,
                                            otherT, minBookTime, isNW);
                                        HashSet<Missile> disruptedCurr2 = finalState.gridNodes[hitX, hitY].Book(r3);
                                        // The other gate is looked up by index because finalState
                                        // holds clones, not newState's nodes.
                                        HashSet<Missile> disruptedMe2 = finalState.gateNodes[newState.gateNodes.IndexOf(otherGate)].Book(r4, out float otherGateReturn, time);

                                        if (disruptedMe2 == null) continue;
                                        disruptedCurr2.UnionWith(disruptedMe2);
                                        finalState.RemoveMissile(disruptedCurr2);

                                        float disruptedSum2 = 0;
                                        foreach (Missile disrupted in disruptedCurr2) {
                                            float disruptedPriority = finalState.EvaluatePriority(disrupted,
                                                disrupted.timeUntilLaunch, time);
                                            disruptedSum2 += 1.0f / disruptedPriority;
                                        }
                                        if (disruptedSum2 + gateN.disrupted + 0.01f >= 1.0f / priority) continue;

                                        PathNode finalPath = new PathNode(gateN.g + 2 * minBookTime + disruptedSum2 + gateCostFactor * otherGateReturn,
                                            gateH, finalState, newDirection, nextX, nextY, gateT);
                                        finalPath.disrupted = gateN.disrupted + disruptedSum2;
                                        finalPath.disruptedMissiles.UnionWith(disruptedCurr2);
                                        finalPath.disruptedMissiles.UnionWith(gateN.disruptedMissiles);
                                        nodes.Add(finalPath);
                                    }
                                }
                            }
                        }
                    }
                    // gateN itself is offered only when no other gate occupies the cell.
                    if (!hitGate) nodes.Add(gateN);
                }
            }
        }
        return nodes;
    }

    /// <summary>
    /// Heuristic for the search: Manhattan distance to the centre over speed. On an 11 by 11 grid,
    /// (3, 7) gives (2 + 2) / speed; lasers get 0.
    /// </summary>
    private float H(MissileType t, int x, int y, float speed) {
        if (t != MissileType.Laser) {
            return (Mathf.Abs(x - gameWidth / 2) + Mathf.Abs(y - gameHeight / 2)) / speed;
        } else {
            return 0f;
        }
    }

    /// <summary>
    /// For each gate, returns its first reservation if that is a positioning move still in progress
    /// whose target cell no other gate holds. Otherwise it returns an empty reservation with no
    /// missile.
    /// </summary>
    public Dictionary<Gate, GateReservation> GetPlan() {
        Dictionary<Gate, GateReservation> plan = new Dictionary<Gate, GateReservation>();
        foreach (GateNode n in currentState.gateNodes) {
            GateReservation first = n.First();
            bool held = currentState.gateNodes.Exists(o => o != n && o.x == first.targetX && o.y == first.targetY);
            if (first.missile != null && first.isPositioning && time < first.start + first.duration && !held)
                plan[n.gate] = first;
            else
                plan[n.gate] = new GateReservation();
        }
        return plan;
    }

    /// <summary>
    /// Any missile a reflector currently affects without an active booking on that gate is cleared
    /// from all bookings and queued for replanning.
    /// </summary>
    private void ErrorCorrection() {
        foreach (GateNode gate in currentState.gateNodes) {
            List<GateReservation> rs = gate.FindAll(time);
            foreach (Collider2D col in gate.gate.affected) {
                Missile m = col.GetComponent<Missile>();
                if (m == null) { continue; }
                bool contains = false;
                foreach (GateReservation r in rs) {
                    contains |= r.missile == m;
                }
                if (!contains) {
                    currentState.RemoveMissile(new Missile[] { m });
                    missiles.Enqueue(m, currentState.EvaluatePriority(m, m.timeUntilLaunch, time));
                }
            }
        }
    }

    /// <summary>
    /// Drives each gate from the reservation covering the current time. It then briefly marks gates
    /// as repositioning when a missile is about to pass straight through their cell.
    /// </summary>
    private void Act() {
        BookingState currentFinal = currentState;
        foreach (GateNode n in currentFinal.gateNodes) {
            GateReservation r = n.Find(Time.time);
            if (r.missile == null) { continue; }
            if (r.isPositioning) {
                bool moveAndTurn = (r.turned || n.gate.orientationNW != r.isOrientationNW);
                float turnTimeTech = moveAndTurn ? turnTime : 0;
                // Progress runs 0.2 ahead and leaves the turn time at the end. Example: duration
                // 0.6 with a 0.2 s turn, 0.2 s in, gives 0.2 + 0.2 / 0.4 = 0.7; Lerp clamps
                // anything past 1.
                float reached = 0.2f + (Time.time - r.start) / (r.duration - turnTimeTech);
                Vector2 target = currentFinal.IndexToWorld(r.targetX, r.targetY);
                Vector2 pos = Vector2.Lerp(currentFinal.IndexToWorld(r.fromX, r.fromY), target, reached);
                n.gate.targetPosition = new Vector2(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.y));
                n.gate.isRepositioning = true;
                // The flip happens once, when less than turnTime + 0.2 s of the move remain.
                // MarkTurned records it, so later steps still reserve the turn time.
                if (!r.turned && turnTimeTech > 0 && r.start + r.duration - Time.time < turnTimeTech + 0.2f) {
                    n.gate.ChangeOrientation();
                    n.MarkTurned(Time.time);
                }
                // The node is placed at the target at once, so planning treats the gate as already
                // there.
                n.x = r.targetX;
                n.y = r.targetY;
            } else {
                n.gate.targetPosition = currentFinal.IndexToWorld(r.targetX, r.targetY);
                // The gate counts as repositioning while the reflector is at least 0.3 units from
                // its cell.
                n.gate.isRepositioning = ((Vector2)n.gate.transform.position - n.gate.targetPosition).magnitude >= 0.3f;
                if (n.gate.orientationNW != r.isOrientationNW) {
                    n.gate.ChangeOrientation();
                }
            }
        }
        for (int x = 0; x < gameWidth; ++x) {
            for (int y = 0; y < gameHeight; ++ y) {
                // Looks 0.05 s ahead for a booking without a gate, meaning a missile passing
                // straight through the cell.
                GridReservation r = currentFinal.gridNodes[x, y].Find(Time.time + 0.05f);
                if (r.missile != null && r.gate == null) {
                    foreach (GateNode n in currentFinal.gateNodes) {
                        if (n.x == x && n.y == y) {
                            n.gate.isRepositioning = true;
                            // Restarting the coroutine makes the flag clear minBookTime after the
                            // latest such pass.
                            if (n.reenableCoroutine != null) StopCoroutine(n.reenableCoroutine);
                            n.reenableCoroutine = StartCoroutine(Reenable(n.gate, minBookTime));
                        }
                    }
                }
            }
        }
    }

    private IEnumerator Reenable(Gate g, float t) {
        yield return new WaitForSeconds(t);
        g.isRepositioning = false;
    }
}
