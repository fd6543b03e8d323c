// The game's jobs, run through the example's scene and frame step as the engine would run them.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Grav.Example;
using bla.LanteTor.Grav;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Scene, Input and Time are static and shared by every test, so the assembly attribute above turns
/// off parallel test runs.
/// </summary>
public class MatchTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test starts from a freshly built scene
    /// with cleared input. Scene.Clear does not reset Time.time or Time.timeScale, so both carry
    /// over from the previous test.
    /// </summary>
    private readonly GameLogic game = Host.BuildScene();

    private static string Text(string name) => Host.Get(name).GetComponent<Text>().text;
    private static Rigidbody2D Body(string name) => Host.Get(name).GetComponent<Rigidbody2D>();
    private static AudioSource Sound(string obj, string clip) => Host.Get(obj).GetComponents<AudioSource>().First(s => s.clip.name == clip);

    private static void AssertBallOnSpawnAtRest()
    {
        // The ball must sit exactly on one of the three BallSpawn markers, at (0, -3), (0, 0) or
        // (0, 3), since Vector3.Equals compares the coordinates with no tolerance.
        Assert.Contains(GameObject.FindGameObjectsWithTag("BallSpawn"), s => s.transform.position.Equals(Host.Get("Ball").transform.position));
        Assert.Equal(0.0f, Body("Ball").velocity.magnitude);
    }

    // Starts a match without gravity; with toBall the ball is put in ship A's grabber; then grab is pressed.
    private void StartAndGrab(bool toBall = true)
    {
        game.gamma = 0.0f;
        game.StartMatch();
        if (toBall)
        {
            // Host.Get returns the first match in creation order, and ship A is built before ship
            // B, so this is ship A's grabber.
            Host.Get("Ball").transform.position = Host.Get("Grabber").transform.position;
        }
        Input.axes["Grab A"] = 1.0f;
        Host.Frame();
    }

    [Fact]
    public void OpeningShowsPausedMenu()
    {
        // BuildScene has already sent Awake and Start, so after this one frame the scene is in the
        // state a player first sees.
        Host.Frame();

        Assert.Equal(0.0f, Time.timeScale);
        Assert.True(Host.Get("MainMenu").activeSelf);
        Assert.False(Host.Get("ResumeButton").GetComponent<Button>().interactable);
        Assert.False(Host.Get("GameOver").activeSelf || Host.Get("Explosion FX A").activeSelf || Host.Get("Explosion FX B").activeSelf);
        Assert.True(Host.Get("Darkener").activeSelf);
        Assert.True(Cursor.visible && Cursor.lockState == CursorLockMode.None);
    }

    [Fact]
    public void StartMatchSetsClockScoresAndSpawnsAtRest()
    {
        Host.Frame();
        game.StartMatch();

        Assert.Equal(new[] { "5:00", "0", "0" }, new[] { Text("Time"), Text("ScoreA"), Text("ScoreB") });
        foreach (var (ship, spawn, angle) in new[] { ("ShipA", "SpawnA", 90.0f), ("ShipB", "SpawnB", 270.0f) })
        {
            // SpawnA is a 2 by 4 box about (8, 0), so ship A must land within x 7 to 9 and y -2 to
            // 2. SpawnB is the same box about (-8, 0).
            Bounds area = Host.Get(spawn).GetComponent<BoxCollider2D>().bounds;
            Vector3 position = Body(ship).transform.position;
            Assert.InRange(position.x, area.min.x, area.max.x);
            Assert.InRange(position.y, area.min.y, area.max.y);
            Assert.Equal(angle, Body(ship).rotation);
            Assert.Equal(0.0f, Body(ship).velocity.magnitude);
        }
        AssertBallOnSpawnAtRest();
        Assert.Equal(1.0f, Time.timeScale);
        Assert.True(!Cursor.visible && Cursor.lockState == CursorLockMode.Locked);
    }

    [Theory]
    [InlineData(2, 1, "Blue")]
    [InlineData(1, 2, "Yellow")]
    [InlineData(1, 1, "Draw")]
    public void ClockCountsDownToTimeUpShowingWinnersTab(int scoreA, int scoreB, string winner)
    {
        // After one frame of 0.02 s, 60.98 s remain and the clock must read 1:00. After 50 more
        // frames, 1.02 s have passed and it must read 0:59.
        game.matchLengthSec = 61.0f;
        game.StartMatch();
        game.scores[0] = scoreA;
        game.scores[1] = scoreB;
        Host.Frame();
        Assert.Equal("1:00", Text("Time"));
        Host.Frame(50);
        Assert.Equal("0:59", Text("Time"));

        // 3000 frames are 60 s of game time, more than the 59.98 s left, so the match ends within
        // this call and the remaining frames run at time scale 0.
        Host.Frame(3000);

        Assert.Equal("0:00", Text("Time"));
        Assert.Equal(0.0f, Time.timeScale);
        Assert.True(Host.Get("GameOver").activeSelf);
        Assert.Equal(new[] { winner }, new[] { "Draw", "Blue", "Yellow" }.Where(t => Host.Get(t).activeSelf));
        // Pressing Escape after game over must not make the resume button usable.
        Input.keysDown.Add(KeyCode.Escape);
        Host.Frame();
        Assert.False(Host.Get("ResumeButton").GetComponent<Button>().interactable);
    }

    [Fact]
    public void PauseStopsClockAndResumeGoesOnUntilExit()
    {
        game.StartMatch();
        Host.Frame();
        Input.keysDown.Add(KeyCode.Escape);
        // Escape is seen only in the first of these frames, because EndFrame clears keysDown. At
        // time scale 0 the stub's deltaTime is 0, so the other frames add no game time and the
        // clock stays on 4:59.
        Host.Frame(100);
        Assert.Equal("4:59", Text("Time"));
        Assert.True(Host.Get("MainMenu").activeSelf && Host.Get("Darkener").activeSelf && Host.Get("ResumeButton").GetComponent<Button>().interactable);

        game.Resume();
        // At time scale 1 these 100 frames add 2 s, taking the clock from 4:59 to 4:57.
        Host.Frame(100);
        Assert.Equal("4:57", Text("Time"));
        Assert.False(Host.Get("Darkener").activeSelf);
        game.ToggleRunning();
        Assert.Equal(0.0f, Time.timeScale);
        game.ToggleRunning();
        Assert.Equal(1.0f, Time.timeScale);

        game.Exit();
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void GoalScoresForOtherPlayerAndStartsNewRound()
    {
        StartAndGrab();
        Assert.True(Sound("ShipA", "grab").isPlaying);

        // The ball entering goal 0, the goal ship A guards, counts for player B. The held ball
        // must be let go and put back on a spawn at rest.
        Host.Trigger(Host.Get("Goal0"), Host.Get("Ball"));

        Assert.True(Sound("Goal0", "goal").isPlaying);
        Assert.True(GameObject.Find("Explosion FX A(Clone)"));
        Assert.Equal(new[] { "0", "1" }, new[] { Text("ScoreA"), Text("ScoreB") });
        Assert.False(Sound("ShipA", "grab").isPlaying);
        Assert.Null(Host.Get("ShipA").GetComponent<Joint2D>());
        AssertBallOnSpawnAtRest();
    }

    [Fact]
    public void SomethingElseInGoalScoresNothing()
    {
        game.StartMatch();

        // The grabber has a collider but is not the ball, so the goal must ignore it.
        Host.Trigger(Host.Get("Goal0"), Host.Get("Grabber"));

        Assert.False(Sound("Goal0", "goal").isPlaying);
        Assert.Null(GameObject.Find("Explosion FX A(Clone)"));
        Assert.Equal(new[] { "0", "0" }, new[] { Text("ScoreA"), Text("ScoreB") });
    }

    // Ship A, of mass 2, at (x, y) from the ball: the force is 2 / r^2, capped at 1.
    [Theory]
    [InlineData(1.2f, 1.6f, 0.006f, 0.008f)]
    [InlineData(0.3f, 0.4f, 0.012f, 0.016f)]
    public void GravityPullsPairsTogetherCappedAtMaxForce(float x, float y, float ballVelocityX, float ballVelocityY)
    {
        game.StartMatch();
        Host.Get("Ball").transform.position = new Vector2(0.0f, 0.0f);
        Host.Get("ShipA").transform.position = new Vector2(x, y);
        Host.Get("ShipB").transform.position = new Vector2(1000.0f, 1000.0f);
        Body("ShipA").mass = 2.0f;

        // For (1.2, 1.6): r = 2, so the force is 2 / 4 = 0.5 along (0.6, 0.8), and the stub's
        // AddForce turns it into 0.5 × 0.02 / 1 = 0.01 of ball velocity, giving (0.006, 0.008).
        // For (0.3, 0.4): r = 0.5, and 2 / 0.25 = 8 is capped at 1, giving (0.012, 0.016). Ship B,
        // far off at (1000, 1000), adds too little to show at 4 places.
        Host.Frame();

        Assert.Equal(ballVelocityX, Body("Ball").velocity.x, 4);
        Assert.Equal(ballVelocityY, Body("Ball").velocity.y, 4);
        // Ship A takes the opposite force with twice the mass, so its x change is half the ball's
        // with the sign flipped.
        Assert.Equal(-ballVelocityX / 2.0f, Body("ShipA").velocity.x, 4);
    }

    [Fact]
    public void AxesPushAndTurnShip()
    {
        game.gamma = 0.0f;
        game.StartMatch();
        Host.Get("ShipA").GetComponent<ShipControllerNew>().throttleAxis.sensitivity = 2.0f;
        Input.axes["Throttle A"] = 1.0f;
        Input.axes["Strafe A"] = 0.5f;
        Input.axes["Rotate A"] = 0.25f;

        Host.Frame();

        // Ship A faces 90 degrees, yet the pushes land on world axes. Throttle 1 at sensitivity 2
        // over the 0.02 s step gives 0.04 along y, and strafe 0.5 at sensitivity 1 gives 0.01
        // along x.
        Assert.Equal(0.01f, Body("ShipA").velocity.x, 5);
        Assert.Equal(0.04f, Body("ShipA").velocity.y, 5);
        // The expected -0.25 is the rotate axis 0.25 at sensitivity 1 with the sign flipped.
        Assert.Equal(-0.25f, Body("ShipA").angularVelocity);
        // Only ship A's axes are set, so ship B must not move.
        Assert.Equal(0.0f, Body("ShipB").velocity.magnitude);
    }

    [Fact]
    public void GrabJoinsBallUntilGrabIsLetGo()
    {
        StartAndGrab();
        Host.Frame();

        SpringJoint2D joint = Host.Get("ShipA").GetComponent<SpringJoint2D>();
        Assert.Equal(Body("Ball"), joint.connectedBody);
        Assert.True(Sound("ShipA", "grab").isPlaying && Sound("ShipA", "grab").loop);
        Assert.True(Host.Get("Grabber effekt (L)").activeSelf && Host.Get("Grabber effekt (R)").activeSelf);
        Assert.Equal(0.04f, Host.Get("GrabSlider A").GetComponent<Slider>().value, 4);

        Input.axes["Grab A"] = 0.0f;
        Host.Frame();

        Assert.Null(Host.Get("ShipA").GetComponent<Joint2D>());
        Assert.False(Sound("ShipA", "grab").isPlaying || Host.Get("Grabber effekt (L)").activeSelf);
    }

    [Fact]
    public void HeldBallIsLetGoAfterGrabTime()
    {
        StartAndGrab();
        // StartAndGrab's frame plus these 20 make 21 frames, or 0.42 s, and the ball must still be
        // held. After 10 more frames, 0.62 s in all, it must be let go, so the grab time lies
        // between the two.
        Host.Frame(20);
        Assert.NotNull(Host.Get("ShipA").GetComponent<Joint2D>());

        Host.Frame(10);

        Assert.Null(Host.Get("ShipA").GetComponent<Joint2D>());
    }

    [Fact]
    public void ShotGivesHeldBallImpulseAndStartsCooldown()
    {
        StartAndGrab();
        Input.axes["Shot A"] = 1.0f;
        Host.Frame();

        // Ship A faces left at 90 degrees, so the shot must send the resting ball off at (-10, 0).
        Assert.Equal(-10.0f, Body("Ball").velocity.x, 4);
        Assert.Equal(0.0f, Body("Ball").velocity.y, 4);
        Assert.Null(Host.Get("ShipA").GetComponent<Joint2D>());
        GameObject effect = GameObject.Find("Shoot FX A(Clone)");
        Assert.Equal(Host.Get("ShipA").transform.position, effect.transform.position);
        Assert.True(Sound("ShipA", "shot").isPlaying);
        // The shot slider reads 1 just after a shot.
        Assert.Equal(1.0f, Host.Get("ShotSlider A").GetComponent<Slider>().value);
    }

    [Fact]
    public void GrabAndShotAwayFromBallOrShotInCooldownDoNothing()
    {
        // The ball is left on its spawn, away from the grabber, so neither grab nor shot may act.
        StartAndGrab(false);
        Assert.Null(Host.Get("ShipA").GetComponent<Joint2D>());
        Input.axes["Shot A"] = 1.0f;
        Host.Frame();
        Assert.Null(GameObject.Find("Shoot FX A(Clone)"));
        Assert.Equal(0.0f, Body("Ball").velocity.magnitude);

        Host.Get("Ball").transform.position = Host.Get("Grabber").transform.position;
        for (int press = 0; press < 2; press++)
        {
            // Both axes are let go for one frame before each press.
            Input.axes["Grab A"] = Input.axes["Shot A"] = 0.0f;
            Host.Frame();
            Input.axes["Grab A"] = Input.axes["Shot A"] = 1.0f;
            Host.Frame();
            // The first press grabs and shoots in the same frame. The second press grabs, but its
            // shot falls within the cooldown, so nothing changes the velocity from the first
            // shot's -10.
            Assert.Equal(-10.0f, Body("Ball").velocity.x, 4);
        }
        // The joint from the second grab remains, because no shot released it.
        Assert.NotNull(Host.Get("ShipA").GetComponent<Joint2D>());
    }

    [Fact]
    public void OlderControllerThrustsAlongFacingAndTurnsByTorque()
    {
        // The constructor adds this object to the scene, but it missed BuildScene's Awake, so
        // Awake is sent here by hand. Frame then sends it FixedUpdate like any other object.
        GameObject ship = new GameObject("Old ship");
        Rigidbody2D body = ship.AddComponent<Rigidbody2D>();
        ship.AddComponent<ShipController>();
        ship.transform.rotation = Quaternion.Euler(0.0f, 0.0f, 90.0f);
        ship.SendMessage("Awake");
        game.StartMatch();
        Input.axes["Throttle"] = 1.0f;
        Input.axes["Rotator"] = 0.5f;

        Host.Frame();

        // Facing 90 degrees turns local up (0, 1) into (-1, 0), so throttle 1 over the 0.02 s step
        // on mass 1 gives (-0.02, 0).
        Assert.Equal(-0.02f, body.velocity.x, 5);
        Assert.Equal(0.0f, body.velocity.y, 5);
        // Rotator 0.5 through the stub's AddTorque, which divides by mass 1 and multiplies by
        // 0.02, gives 0.01 with the sign flipped.
        Assert.Equal(-0.01f, body.angularVelocity, 5);
    }

    // The hole is at (0, 5): volume 1 / distance^2, capped at 0.5.
    [Theory]
    [InlineData(3.0f, 0.25f)]
    [InlineData(4.5f, 0.5f)]
    public void HumGrowsNearBallUpToMaxVolume(float ballY, float volume)
    {
        game.StartMatch();
        Host.Get("Ball").transform.position = new Vector2(0.0f, ballY);

        // A ball at y 3 is 2 from the hole, so the volume is 1 / 4 = 0.25. At y 4.5 it is 0.5
        // away, and 1 / 0.25 = 4 is capped at 0.5.
        Host.Frame();

        Assert.Equal(volume, Host.Get("Hole").GetComponent<AudioSource>().volume, 4);
    }

    // Effect above 5, sound above 2 at 0.05 per unit of speed, at most 1.
    [Theory]
    [InlineData(1.0f, false, 0.0f)]
    [InlineData(3.0f, false, 0.15f)]
    [InlineData(8.0f, true, 0.4f)]
    [InlineData(30.0f, true, 1.0f)]
    public void HitsShowEffectAndPlaySoundBySpeed(float speed, bool effect, float volume)
    {
        // The contacts (0, 0) and (2, 2) average to (1, 1), where the effect must appear. Both the
        // ball and ship A receive the collision.
        Host.Collide(Host.Get("Ball"), Host.Get("ShipA"), new Vector2(0.0f, speed), new Vector2(0.0f, 0.0f), new Vector2(2.0f, 2.0f));

        GameObject shown = GameObject.Find("Hit FX(Clone)");
        Assert.Equal(effect, (bool)shown);
        if (effect)
        {
            Assert.Equal(new Vector3(1.0f, 1.0f, 0.0f), shown.transform.position);
        }
        // Speed 1 is below 2 and plays nothing, which counts as volume 0. Speed 3 gives 0.15 and
        // speed 8 gives 0.4, while speed 30 would give 1.5 and is capped at 1.
        Assert.Equal(volume, Sound("Ball", "hit").isPlaying ? Sound("Ball", "hit").volume : 0.0f, 4);
    }
}
