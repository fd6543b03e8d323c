// Does the Unity engine's part for the Grav scripts, and no more: builds the scene that they look up,
// sends the engine's messages (Awake, Start, FixedUpdate, Update, triggers, collisions), and plays one
// short match on set input, printing after each step what the screen would show.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using bla;
using bla.LanteTor.Grav;

namespace Grav.Example
{
    public static class Host
    {
        // Builds a new scene, then sends Awake and then Start to every object, as the engine does on loading it.
        public static GameLogic BuildScene()
        {
            // Clearing first lets each test build its own scene; the clock and time scale in Time
            // are not reset here.
            Scene.Clear();
            GameLogic logic = Make("GameLogic").AddComponent<GameLogic>();
            GameObject ball = Body("Ball", 0.0f);
            ball.AddComponent<BoxCollider2D>();
            ball.AddComponent<HitHandler>().hitAudioClip = Clip("hit");
            Ship("A", 8.0f);
            Ship("B", -8.0f);
            foreach (float y in new[] { -3.0f, 0.0f, 3.0f })
            {
                Make("BallSpawn", 0.0f, y).tag = "BallSpawn";
            }
            // The menu and the game-over panel show on the darkener, which shows while the game is paused.
            GameObject darkener = Make("Darkener");
            Make("ResumeButton", 0.0f, 0.0f, Make("MainMenu", 0.0f, 0.0f, darkener)).AddComponent<Button>();
            GameObject gameOver = Make("GameOver", 0.0f, 0.0f, darkener);
            foreach (string tab in new[] { "Draw", "Blue", "Yellow" })
            {
                Make(tab, 0.0f, 0.0f, gameOver);
            }
            foreach (string text in new[] { "ScoreA", "ScoreB", "Time" })
            {
                Make(text).AddComponent<Text>();
            }
            foreach (string effect in new[] { "Explosion FX A", "Explosion FX B", "Hit FX" })
            {
                Make(effect);
            }
            Goal(0, 10.0f);
            Goal(1, -10.0f);
            GameObject hole = Make("Hole", 0.0f, 5.0f);
            hole.AddComponent<Attractor>();
            AudioSource hum = hole.AddComponent<AudioSource>();
            hum.clip = Clip("hum");
            hum.loop = true;
            hum.Play();

            // This is a copy, because objects made during Awake or Start join Scene.objects; such
            // objects get neither message from these loops.
            GameObject[] objects = Scene.objects.ToArray();
            Array.ForEach(objects, o => o.SendMessage("Awake"));
            // Every object has had Awake before any object gets Start.
            Array.ForEach(objects, o => o.SendMessage("Start"));
            return logic;
        }

        // Runs frames: each sends FixedUpdate while the time scale is above 0, then Update, to every active object.
        public static void Frame(int frames = 1)
        {
            for (int f = 0; f < frames; f++)
            {
                // The list is taken once per frame. An object turned off during the frame still
                // gets its Update, and one made during it waits for the next frame.
                GameObject[] objects = Scene.objects.Where(o => o.activeInHierarchy).ToArray();
                // At time scale 0 the physics step stops, but Update still runs, so input is still
                // read. The clock does not move, since deltaTime is then 0.
                if (Time.timeScale > 0.0f)
                {
                    Array.ForEach(objects, o => o.SendMessage("FixedUpdate"));
                }
                Array.ForEach(objects, o => o.SendMessage("Update"));
                // This clears the keys pressed, so a key added before Frame(n) counts in its first
                // frame only.
                Scene.EndFrame();
            }
        }

        // What the engine sends when other's collider enters the trigger of target (a goal).
        public static void Trigger(GameObject target, GameObject other) => target.SendMessage("OnTriggerEnter2D", other.GetComponent<Collider2D>());

        // What the engine sends to both bodies when they collide.
        public static void Collide(GameObject a, GameObject b, Vector2 relativeVelocity, params Vector2[] points)
        {
            Collision2D collision = new Collision2D { relativeVelocity = relativeVelocity, contacts = points.Select(p => new ContactPoint2D { point = p }).ToArray() };
            a.SendMessage("OnCollisionEnter2D", collision);
            b.SendMessage("OnCollisionEnter2D", collision);
        }

        // Any object of the scene by name, inactive ones too.
        public static GameObject Get(string name) => Scene.objects.First(o => o.name == name);

        private static GameObject Make(string name, float x = 0.0f, float y = 0.0f, GameObject parent = null)
        {
            GameObject obj = new GameObject(name);
            // A null or destroyed parent leaves the object at the top of the scene.
            if (parent)
            {
                // The parent is set before the position, so x and y end up as world coordinates.
                // Set the other way round, they would be taken relative to the parent.
                obj.transform.parent = parent.transform;
            }
            obj.transform.position = new Vector2(x, y);
            return obj;
        }

        private static AudioClip Clip(string name) => new AudioClip { name = name };

        private static GameObject Body(string name, float x)
        {
            GameObject obj = Make(name, x);
            obj.tag = "Gravitable";
            obj.AddComponent<Rigidbody2D>();
            return obj;
        }

        // Ship A spawns on the right, facing left, and guards goal 0 there; ship B the other way round.
        private static void Ship(string id, float x)
        {
            GameObject ship = Body("Ship" + id, x);
            // Both ships get a child named Grabber. Ship A's is made first, so Get("Grabber")
            // finds it.
            Make("Grabber", x, 1.0f, ship).AddComponent<BoxCollider2D>();
            Make("Grabber effekt (L)", x, 0.0f, ship);
            Make("Grabber effekt (R)", x, 0.0f, ship);
            // Ships spawn in this 2 by 4 box about (x, 0), that is from x - 1 to x + 1 and from y
            // -2 to 2.
            Make("Spawn" + id, x).AddComponent<BoxCollider2D>().size = new Vector2(2.0f, 4.0f);
            Make("GrabSlider " + id).AddComponent<Slider>();
            Make("ShotSlider " + id).AddComponent<Slider>();
            Make("Shoot FX " + id);

            ShipControllerNew control = ship.AddComponent<ShipControllerNew>();
            control.throttleAxis = new ShipControllerNew.Axis("Throttle " + id, 1.0f);
            control.strafeAxis = new ShipControllerNew.Axis("Strafe " + id, 1.0f);
            control.rotateAxis = new ShipControllerNew.Axis("Rotate " + id, 1.0f);
            control.grabAxisClick = new AxisClick { axisName = "Grab " + id };
            control.shotAxisClick = new AxisClick { axisName = "Shot " + id };
            control.grabSliderName = "GrabSlider " + id;
            control.shotSliderName = "ShotSlider " + id;
            control.shotEffectName = "Shoot FX " + id;
            control.grabAudioClip = Clip("grab");
            control.shotAudioClip = Clip("shot");
            ship.AddComponent<HitHandler>().hitAudioClip = Clip("hit");
        }

        private static void Goal(int playerId, float x)
        {
            GoalLogic goal = Make("Goal" + playerId, x).AddComponent<GoalLogic>();
            goal.playerId = playerId;
            goal.goalClip = Clip("goal");
        }

        private static string Texts(params string[] names) => string.Join(" ", names.Select(n => n + " " + Get(n).GetComponent<Text>().text));

        // Runs the frames, then prints what the screen shows and which sounds play.
        private static void Step(string step, int frames = 1)
        {
            Frame(frames);
            // First throws if the panel shows with none of its tabs active.
            string tab = Get("GameOver").activeInHierarchy ? new[] { "Draw", "Blue", "Yellow" }.First(t => Get(t).activeSelf) : "hidden";
            Console.WriteLine($"{step}: {Texts("Time", "ScoreA", "ScoreB")}, menu {(Get("MainMenu").activeInHierarchy ? "shown" : "hidden")}, game over {tab}");
            Console.WriteLine("  velocities: " + string.Join(", ", new[] { "ShipA", "ShipB", "Ball" }.Select(n => n + " " + Get(n).GetComponent<Rigidbody2D>().velocity)));
            Console.WriteLine("  sliders: " + string.Join(", ", Scene.objects.Where(o => o.GetComponent<Slider>()).Select(o => o.name + " " + o.GetComponent<Slider>().value.ToString("0.00"))));
            // Clips have no length here, so a sound counts as playing from Play until Stop, in
            // every step after.
            Console.WriteLine("  sounds: " + string.Join(", ", Scene.objects.SelectMany(o => o.GetComponents<AudioSource>().Where(s => s.isPlaying).Select(s => s.clip.name + " (" + o.name + ")"))));
        }

        public static void Main()
        {
            GameLogic game = BuildScene();
            Step("Open");
            game.StartMatch();
            Step("Start");
            // Axes keep their value over all 25 frames until they are cleared.
            Input.axes["Throttle A"] = 1.0f;
            Input.axes["Rotate A"] = 0.5f;
            Step("Fly ship A up for half a second", 25);
            Input.axes.Clear();

            // The engine would have flown ship A to the ball: the ball is put in its grabber.
            GameObject shipA = Get("ShipA");
            // transform.Find looks only among ship A's children, so this is its grabber and not
            // ship B's.
            Get("Ball").transform.position = shipA.transform.Find("Grabber").position;
            Input.axes["Grab A"] = 1.0f;
            Step("Grab");
            Input.axes["Shot A"] = 1.0f;
            Step("Shoot");
            Input.axes.Clear();

            Trigger(Get("Goal1"), Get("Ball"));
            Step("Goal in goal 1");
            Collide(shipA, Get("ShipB"), new Vector2(8.0f, 0.0f), new Vector2(0.0f, 0.0f));
            Step("Ships collide at 8");
            // Key presses last one frame, because EndFrame clears them after this step.
            Input.keysDown.Add(KeyCode.Escape);
            Step("Escape");
            game.Resume();
            Step("Resume");
            // At 0.02 s a frame, a five-minute clock runs out after about 15000 frames. The loop
            // never ends if the match does not.
            while (game.IsMatch())
            {
                Frame();
            }
            Step("Time up");
            game.Exit();
            Console.WriteLine(Application.quitRequested ? "Exit: the application quits" : "Exit: still running");
        }
    }
}
