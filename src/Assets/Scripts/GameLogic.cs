/*
 * Runs a two-player match: it keeps scores and a countdown clock, respawns ships and ball after
 * each goal, pulls every Gravitable-tagged body toward the others, and drives the pause, menu and
 * game-over screens. Start caches scene objects by name and leaves the game paused at a menu that
 * cannot resume; StartMatch resets clock and scores, spawns a round and resumes. Goal triggers
 * reach OnGoal through the static instance, and Update ends the match when the clock hits zero.
 * Running state lives only in Time.timeScale, so pausing also stops the clock.
 */
using UnityEngine;
using UnityEngine.UI;

namespace bla.LanteTor.Grav
{
    public class GameLogic : MonoBehaviour
    {
        /// <summary>
        /// Set by the first Awake; goal triggers reach the game through it.
        /// </summary>
        public static GameLogic instance;

        public float gamma = 1.0f;

        /// <summary>
        /// Indices 0 and 1 match the playerId values passed to OnGoal; UpdateScores shows them in
        /// ScoreA and ScoreB.
        /// </summary>
        public int[] scores = new int[2];
        public float matchLengthSec = 300.0f;
        private float matchTime;

        public float maxForce = 1.0f;

        private GameObject ball;
        private GameObject[] ballSpawns;
        private GameObject shipA, shipB;
        private ShipControllerNew shipControlA, shipControlB;
        private GameObject spawnA, spawnB;

        private GameObject darkener;
        private GameObject mainMenu;
        private GameObject resumeButton;
        private GameObject gameOver;
        private GameObject[] gameOverTabs;

        private Text scoreAText;
        private Text scoreBText;
        private Text timeText;

        private GameObject[] gravitables;

        private GameObject goalEffectA;
        private GameObject goalEffectB;

        void UpdateScores()
        {
            scoreAText.text = "" + scores[0];
            scoreBText.text = "" + scores[1];
        }

        void UpdateTime()
        {
            // Shows minutes and zero-padded seconds: for matchTime 125.7, 125.7/60 floors to 2 and
            // 125 % 60 is 5, giving "2:05".
            timeText.text = Mathf.FloorToInt(matchTime / 60.0f).ToString("0") + ":" + (Mathf.FloorToInt(matchTime) % 60).ToString("00");
        }

        /// <summary>
        /// Resets velocity, spin, position and rotation so a respawned body starts at rest; objects
        /// without a Rigidbody2D are left unchanged.
        /// </summary>
        void SpawnObject(GameObject obj, Vector2 position)
        {
            Rigidbody2D body = obj.GetComponent<Rigidbody2D>();
            if (body)
            {
                body.velocity = new Vector2(0.0f, 0.0f);
                body.angularVelocity = 0.0f;
                obj.transform.position = position;
                obj.transform.rotation = Quaternion.identity;
            }
        }

        void SpawnShip(GameObject ship, GameObject spawn, float rotation)
        {
            // Picks a uniform random point inside the spawn box's world bounds, then sets the
            // facing after SpawnObject has reset rotation to identity.
            BoxCollider2D box = spawn.GetComponent<BoxCollider2D>();
            SpawnObject(ship, new Vector2(Random.Range(box.bounds.min.x, box.bounds.max.x), Random.Range(box.bounds.min.y, box.bounds.max.y)));
            ship.transform.rotation = Quaternion.Euler(0.0f, 0.0f, rotation);
        }

        public void StartMatch()
        {
            // Clock and scores are reset and shown before the round spawns, and Resume comes last
            // so nothing moves until the field is set.
            matchTime = matchLengthSec;
            UpdateTime();

            scores[0] = 0;
            scores[1] = 0;
            UpdateScores();

            this.StartRound();

            Resume();
        }

        public void StartRound()
        {
            // The ships start facing opposite ways, 90 and 270 degrees about z; the ball goes to
            // one randomly chosen BallSpawn point, and the integer Random.Range excludes the upper
            // bound so every index is valid.
            SpawnShip(shipA, spawnA, 90.0f);
            SpawnShip(shipB, spawnB, 270.0f);
            SpawnObject(ball, ballSpawns[Random.Range(0, ballSpawns.Length)].transform.position);
        }

        public void OnGoal(int playerId)
        {
            // Both ships drop any grabbed ball before the respawn, so no joint drags the ball
            // across the field.
            shipControlA.OnGoal();
            shipControlB.OnGoal();
            this.ShowGoalEffect(playerId);

            // The goal's owner concedes: a goal with playerId 0 adds a point to scores[1], and
            // playerId 1 adds one to scores[0].
            scores[1 - playerId]++;
            UpdateScores();

            this.StartRound();
        }

        private void ShowGoalEffect(int playerId)
        {
            GameObject goalEffect = (playerId == 0) ? goalEffectA : goalEffectB;
            // The effect template was hidden in Start, so each clone is switched on and removed
            // after five seconds.
            GameObject effect = Instantiate(goalEffect);
            effect.SetActive(true);
            Destroy(effect, 5.0f);
        }

        public void ShowMenu(bool resumable)
        {
            // The resume button is clickable only when a match is still in progress.
            resumeButton.GetComponent<Button>().interactable = resumable;
            mainMenu.SetActive(true);
        }

        public void ShowGameOver(int winner)
        {
            gameOver.SetActive(true);

            // Exactly one tab is shown: index 0 is the draw tab, 1 and 2 the two winners' tabs.
            for (int t = 0; t < gameOverTabs.Length; t++)
            {
                gameOverTabs[t].SetActive(t == winner);
            }
        }

        public void OnTimesUp()
        {
            // Pausing first keeps Update from calling this again, since it fires only while
            // running. A lead by scores[0] shows tab 1, a lead by scores[1] tab 2, and a tie tab
            // 0.
            this.Pause();
            if (scores[0] > scores[1])
            {
                ShowGameOver(1);
            }
            else if (scores[0] < scores[1])
            {
                ShowGameOver(2);
            }
            else
            {
                ShowGameOver(0);
            }
        }

        private void Awake()
        {
            // Keeps a single GameLogic across scene loads: a later copy destroys its own object
            // while the first stays as instance.
            if (instance)
            {
                Destroy(gameObject);
            }
            else
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
            }
        }

        void Start()
        {
            ball = GameObject.Find("Ball");
            ballSpawns = GameObject.FindGameObjectsWithTag("BallSpawn");
            shipA = GameObject.Find("ShipA");
            shipB = GameObject.Find("ShipB");
            shipControlA = shipA.GetComponent<ShipControllerNew>();
            shipControlB = shipB.GetComponent<ShipControllerNew>();
            spawnA = GameObject.Find("SpawnA");
            spawnB = GameObject.Find("SpawnB");
            gravitables = GameObject.FindGameObjectsWithTag("Gravitable");
            darkener = GameObject.Find("Darkener");
            mainMenu = GameObject.Find("MainMenu");
            resumeButton = GameObject.Find("ResumeButton");
            gameOver = GameObject.Find("GameOver");
            gameOverTabs = new GameObject[3];
            gameOverTabs[0] = gameOver.transform.Find("Draw").gameObject;
            gameOverTabs[1] = gameOver.transform.Find("Blue").gameObject;
            gameOverTabs[2] = gameOver.transform.Find("Yellow").gameObject;

            scoreAText = GameObject.Find("ScoreA").GetComponent<Text>();
            scoreBText = GameObject.Find("ScoreB").GetComponent<Text>();
            timeText = GameObject.Find("Time").GetComponent<Text>();

            // GameObject.Find only returns active objects, so the explosion templates are looked
            // up before being hidden; ShowGoalEffect later clones them.
            goalEffectA = GameObject.Find("Explosion FX A");
            goalEffectA.SetActive(false);
            goalEffectB = GameObject.Find("Explosion FX B");
            goalEffectB.SetActive(false);

            gameOver.SetActive(false);

            // matchTime is still zero here, so the menu offers no resume until StartMatch runs.
            this.Pause();
            ShowMenu(false);
        }

        public bool IsRunning()
        {
            // Running and paused are told apart only by the time scale, which SetRunning switches
            // between 1 and 0.
            return Time.timeScale > 0.0f;
        }

        public void SetRunning(bool running)
        {
            Time.timeScale = running ? 1.0f : 0.0f;
            // While running the cursor is locked and hidden; when paused it is freed and shown for
            // the menus.
            Cursor.lockState = running ? CursorLockMode.Locked : CursorLockMode.None;
            Cursor.visible = !running;
        }

        public void ToggleRunning()
        {
            this.SetRunning(!this.IsRunning());
        }

        public void Pause()
        {
            this.SetRunning(false);
        }

        public void Resume()
        {
            this.SetRunning(true);
        }

        public void Exit()
        {
            Application.Quit();
        }

        void FixedUpdate()
        {
            // Each unordered pair is visited once because b starts after a, and the two bodies get
            // equal and opposite forces.
            for (int a = 0; a < gravitables.Length; a++)
            {
                for (int b = a + 1; b < gravitables.Length; b++)
                {
                    Rigidbody2D aBody = gravitables[a].GetComponent<Rigidbody2D>();
                    Rigidbody2D bBody = gravitables[b].GetComponent<Rigidbody2D>();
                    Vector2 r = bBody.worldCenterOfMass - aBody.worldCenterOfMass;
                    // Inverse-square pull: gamma times both masses over the squared distance,
                    // along the line between the centers of mass.
                    Vector2 force = gamma * (aBody.mass * bBody.mass / r.SqrMagnitude()) * r.normalized;
                    // Caps the pull at maxForce: with gamma 1, masses 2 and 3 and distance 2, the
                    // raw force is 6/4 = 1.5, scaled to 1 for the default maxForce.
                    if (force.magnitude > maxForce)
                    {
                        force *= maxForce / force.magnitude;
                    }
                    aBody.AddForce(force);
                    bBody.AddForce(-force);
                }
            }
        }

        void Update()
        {
            // Time.deltaTime is zero while timeScale is zero, so the clock only runs during play;
            // it stops at zero instead of going negative.
            matchTime = Mathf.Max(0.0f, matchTime - Time.deltaTime);
            UpdateTime();

            // The match ends on the first running frame with no time left.
            if (IsRunning() && !IsMatch())
            {
                this.OnTimesUp();
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                this.Pause();
                // Escape always pauses; the menu can resume only if time remains.
                ShowMenu(IsMatch());
            }

            // The darkening overlay shows whenever the game is paused, under both menu and game
            // over.
            darkener.SetActive(!IsRunning());
        }

        public bool IsMatch()
        {
            return matchTime > 0.0f;
        }
    }
}
