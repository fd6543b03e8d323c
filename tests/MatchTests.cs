// The jobs of ../shared/jobs.md, run through the example's scene and frame step as the engine would run them.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Grav.Example;
using bla.LanteTor.Grav;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class MatchTests
{
    private readonly GameLogic game = Host.BuildScene();

    private static string Text(string name) => Host.Get(name).GetComponent<Text>().text;

    [Fact]
    public void StartMatchSetsClockScoresAndSpawnsAtRest()
    {
        Host.Frame();
        game.StartMatch();

        Assert.Equal(new[] { "5:00", "0", "0" }, new[] { Text("Time"), Text("ScoreA"), Text("ScoreB") });
        foreach (var (ship, spawn, angle) in new[] { ("ShipA", "SpawnA", 90.0f), ("ShipB", "SpawnB", 270.0f) })
        {
            Rigidbody2D body = Host.Get(ship).GetComponent<Rigidbody2D>();
            Bounds area = Host.Get(spawn).GetComponent<BoxCollider2D>().bounds;
            Vector3 position = body.transform.position;
            Assert.InRange(position.x, area.min.x, area.max.x);
            Assert.InRange(position.y, area.min.y, area.max.y);
            Assert.Equal(angle, body.rotation);
            Assert.Equal(0.0f, body.velocity.magnitude);
        }
        Vector3 ball = Host.Get("Ball").transform.position;
        Assert.Contains(GameObject.FindGameObjectsWithTag("BallSpawn"), s => s.transform.position.y == ball.y && s.transform.position.x == ball.x);
        Assert.Equal(1.0f, Time.timeScale);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(Cursor.visible);
    }
}
