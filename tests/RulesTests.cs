// The rules the jobs rest on: the bursts' missile types, and the AI's bookings on the grid and gates.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class MissileBurstTests
{
    /// <summary>
    /// Runs twenty bursts at one difficulty, seeding Unity's Random with 0 to 19, and pools their
    /// missile types. The seeds make the pool the same on every run, so a Contains or
    /// DoesNotContain check over it is repeatable.
    /// </summary>
    static List<MissileType> Types(int difficulty, bool needLaser = false, bool suddenDeath = false)
    {
        var types = new List<MissileType>();
        for (int seed = 0; seed < 20; seed++)
        {
            Random.InitState(seed);
            var burst = new MissileBurst(difficulty, needLaser, suddenDeath);
            // A burst keeps its launch times and missiles in two parallel lists, so the counts
            // must match. Comparing the times with a sorted copy catches any launch scheduled
            // before an earlier one.
            Assert.Equal(burst.launchTime.Count, burst.launchMissile.Count);
            Assert.True(burst.launchTime.SequenceEqual(burst.launchTime.OrderBy(t => t)));
            types.AddRange(burst.launchMissile);
        }
        return types;
    }

    [Fact]
    public void TypesJoinTheBurstsAsTheDifficultyRises()
    {
        // The checks only bound where each type first joins the twenty-seed sample: 50 is past the
        // point where fast missiles join but short of medium's, and 300 is past medium's.
        Assert.All(Types(10), t => Assert.Equal(MissileType.Slow, t));
        var at50 = Types(50);
        Assert.Contains(MissileType.Fast, at50);
        Assert.DoesNotContain(MissileType.Medium, at50);
        Assert.Contains(MissileType.Medium, Types(300));
    }

    [Fact]
    public void NeedLaserMakesTheFirstMissileALaserAndSuddenDeathLaunchesOnlyLasers()
    {
        // A fixed seed makes the single-burst check repeatable.
        Random.InitState(3);
        Assert.Equal(MissileType.Laser, new MissileBurst(15, true, false).launchMissile[0]);
        // Sudden death outranks the difficulty: at 60, where fast missiles already appear in
        // normal bursts, all twenty seeds launch lasers only.
        Assert.All(Types(60, false, true), t => Assert.Equal(MissileType.Laser, t));
    }
}

public class BookingTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so Engine.Reset runs before every test.
    /// </summary>
    public BookingTests()
    {
        Engine.Reset();
    }

    /// <summary>
    /// Builds a missile with the body, sprite and trail components beside it, and sets its position
    /// and cached velocity directly. The bookings and priorities then read a known state without
    /// running a frame.
    /// </summary>
    static Missile NewMissile(MissileType type, Vector2 position, Vector2 velocity)
    {
        var go = new GameObject("1");
        go.AddComponent<Rigidbody2D>();
        go.AddComponent<SpriteRenderer>();
        go.AddComponent<TrailRenderer>();
        var missile = go.AddComponent<Missile>();
        missile.MissileType = type;
        missile.position = position;
        missile.cachedVelocity = velocity;
        return missile;
    }

    /// <summary>
    /// Flags for the AI's private instance members. Through them the tests replace and read
    /// currentState, read the missiles queue and call Schedule.
    /// </summary>
    const System.Reflection.BindingFlags Hidden = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;

    // An AI that plans from the given booking state.
    static AIController NewAI(BookingState state)
    {
        var ai = new GameObject("AI").AddComponent<AIController>();
        // Replacing currentState lets GetPlan and Schedule work on bookings the test built by
        // hand.
        typeof(AIController).GetField("currentState", Hidden).SetValue(ai, state);
        return ai;
    }

    /// <summary>
    /// The node's x and y, not the reflector's transform, hold the cell the AI plans from.
    /// </summary>
    static GateNode NewGate(int x, int y)
    {
        var reflector = new GameObject("Reflector").AddComponent<Reflector>();
        return new GateNode { gate = reflector, x = x, y = y };
    }

    [Fact]
    public void AGridCellGivesWayOnlyToAnotherGateAtTheSameTime()
    {
        var a = NewMissile(MissileType.Slow, Vector2.zero, Vector2.right);
        var b = NewMissile(MissileType.Slow, Vector2.zero, Vector2.right);
        var node = new GridNode();
        // Book returns the missiles whose plans it displaced. Here the first missile holds the
        // cell at time 1 without a gate.
        node.Book(new GridReservation(a, null, 1, 1));
        Assert.Empty(node.Book(new GridReservation(b, null, 1.5f, 1)));
        Assert.Empty(node.Book(new GridReservation(b, NewGate(0, 0), 5, 1)));
        // Only the gated reservation at 1.2, close to the first booking's time, displaces
        // anything. It returns both missiles, ordered here with b last.
        Assert.Equal(new[] { a, b }, node.Book(new GridReservation(b, NewGate(1, 1), 1.2f, 1)).OrderBy(m => m == b));
        // Once b is displaced, its booking at time 5 is no longer found either.
        Assert.Null(node.Find(5.5f).missile);
    }

    [Fact]
    public void AGateBookingDisruptsTheOneItCannotReachInTime()
    {
        // Both times are static and shared by every gate node, so each test sets the ones it
        // relies on.
        GateNode.MoveTime = 0.1f;
        GateNode.TurnTime = 0.2f;
        var a = NewMissile(MissileType.Slow, Vector2.zero, Vector2.right);
        var b = NewMissile(MissileType.Slow, Vector2.zero, Vector2.right);
        var gate = NewGate(0, 0);

        Assert.Empty(gate.Book(new GateReservation(a, 0, 0, 3, 0, 2, 0.3f, false), out float travel, 0));
        // Three cells from (0,0) to (3,0) at MoveTime 0.1 each give 0.3 of travel.
        Assert.Equal(0.3f, travel, 3);
        Assert.True(gate.First().isPositioning);
        gate.PositionAt(2.1f, out int x, out int y);
        Assert.Equal((3, 0), (x, y));

        Assert.Equal(new[] { a }, gate.Book(new GateReservation(b, 0, 0, 8, 4, 2.4f, 0.3f, true), out travel, 0));
        // A null result, unlike an empty list, means the booking is refused. From time 0.1, a
        // one-cell move of 0.1 cannot land by 0.05.
        Assert.Null(gate.Book(new GateReservation(a, 0, 0, 1, 0, 0.05f, 0.1f, false), out travel, 0.1f));
    }

    [Fact]
    public void ThePlanHoldsBackAMoveIntoACellThatAnotherGateHolds()
    {
        GateNode.MoveTime = 0.1f;
        // The 9 by 5 grid is centred on the origin: index (0,0) is world (-4,-2) and (8,4) is
        // world (4,2), as the end of the priority test shows.
        var state = new BookingState(9, 5);
        GateNode mover = NewGate(0, 0), holder = NewGate(3, 0);
        state.gateNodes.AddRange(new[] { mover, holder });
        var missile = NewMissile(MissileType.Slow, Vector2.zero, Vector2.right);
        mover.Book(new GateReservation(missile, 0, 0, 3, 0, 2, 0.3f, false), out _, 0);
        var ai = NewAI(state);
        // The holder still sits in (3,0), the mover's target, so the plan gives the mover no
        // missile.
        Assert.Null(ai.GetPlan()[mover.gate].missile);
        // Moving the holder one cell along frees (3,0), and the same booking is planned.
        holder.x = 4;
        Assert.Equal(missile, ai.GetPlan()[mover.gate].missile);
    }

    // A missile that turns in a cell another gate sits in books that gate out of the way as well; the
    // missile that gate was held for is planned again.
    [Fact]
    public void AGateSittingInTheTurningCellIsBookedAway()
    {
        GateNode.MoveTime = 0.1f;
        GateNode.TurnTime = 1f;
        var state = new BookingState(9, 5);
        GateNode mover = NewGate(3, 1), sitter = NewGate(4, 0);
        sitter.gate.orientationNW = true;
        var held = NewMissile(MissileType.Slow, new Vector2(-4, 0), Vector2.right);
        sitter.Book(new GateReservation(held, 4, 0, 4, 0, .4f, .3f, true), out _, 0);
        state.gateNodes.AddRange(new[] { mover, sitter });
        var ai = NewAI(state);
        (ai.gameWidth, ai.gameHeight) = (9, 5);
        // World (-1,-2) is index (3,0). Moving right, the missile enters index (4,0), where the
        // sitter is, one cell later.
        var missile = NewMissile(MissileType.Slow, new Vector2(-1, -2), Vector2.right);
        // Schedule is private and is invoked by reflection. The state is read back from the field
        // afterwards rather than kept from before.
        typeof(AIController).GetMethod("Schedule", Hidden).Invoke(ai, new object[] { missile });
        var booked = (BookingState)typeof(AIController).GetField("currentState", Hidden).GetValue(ai);
        // By time 5 the mover has reached the turning cell (4,0), and the sitter has been booked
        // elsewhere.
        booked.gateNodes[0].PositionAt(5, out int x, out int y);
        booked.gateNodes[1].PositionAt(5, out int sx, out int sy);
        Assert.Equal((4, 0), (x, y));
        Assert.NotEqual((4, 0), (sx, sy));
        Assert.Equal(missile, booked.gridNodes[sx, sy].Find(.5f).missile);
        // The missile the sitter was held for is back in the AI's private priority queue to be
        // planned again.
        Assert.True(((Priority_Queue.SimplePriorityQueue<Missile>)typeof(AIController).GetField("missiles", Hidden).GetValue(ai)).Contains(held));
    }

    [Fact]
    public void PriorityIsHighestForAMissileBoundForTheCentre()
    {
        var state = new BookingState(9, 5);
        var home = NewMissile(MissileType.Slow, new Vector2(-4, 0), Vector2.right);
        var wall = NewMissile(MissileType.Slow, new Vector2(-4, 1), Vector2.left);
        Assert.Equal(10f, state.EvaluatePriority(home, 0, 0));
        Assert.Equal(1.125f, state.EvaluatePriority(wall, 0, 0), 3);
        // A laser turned off the grid by a gate is gone a step later.
        var laser = NewMissile(MissileType.Laser, new Vector2(-4, 2), Vector2.right);
        // The laser starts at index (0,4), the top row. The gated reservation at (2,4) lies two
        // cells along its path.
        state.gridNodes[2, 4].Book(new GridReservation(wall, NewGate(2, 4), 0, 1));
        Assert.Equal(0.05f, state.EvaluatePriority(laser, 0, 0), 3);

        state.WorldToIndex(new Vector2(-4, -2), out int x, out int y);
        Assert.Equal((0, 0), (x, y));
        Assert.Equal(new Vector2(4, 2), state.IndexToWorld(8, 4));
    }
}
