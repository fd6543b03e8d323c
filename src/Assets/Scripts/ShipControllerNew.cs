/*
 * Flies one ship from three input axes and lets it grab, carry and shoot the scene's ball. Each
 * physics step applies strafe and throttle force and sets spin directly, then HandleGrab polls two
 * AxisClick buttons, adds or removes a spring joint to the ball, runs the grab and shot timers and
 * mirrors them on two UI sliders. The joint field doubles as the grabbed state, so every path that
 * ends a grab goes through ReleaseBall. GameLogic calls OnGoal to drop the ball before respawning.
 */
using UnityEngine;
using UnityEngine.UI;

namespace bla.LanteTor.Grav
{
    public class ShipControllerNew : MonoBehaviour
    {
        private Rigidbody2D body;

        /// <summary>
        /// Scales one named input axis; GetInput returns sensitivity times the axis value, so a
        /// negative sensitivity inverts it.
        /// </summary>
        [System.Serializable]
        public struct Axis
        {
            public string name;
            public float sensitivity;

            public Axis(string name, float sensitivity)
            {
                this.name = name;
                this.sensitivity = sensitivity;
            }

            public float GetInput()
            {
                return this.sensitivity * Input.GetAxis(this.name);
            }
        }

        public Axis throttleAxis = new Axis("Throttle", 1.0f);
        public Axis strafeAxis = new Axis("Strafe", 1.0f);
        public Axis rotateAxis = new Axis("Rotate", 1.0f);

        public AxisClick grabAxisClick;
        public AxisClick shotAxisClick;

        private GameObject ball;
        private Rigidbody2D ballBody;
        private Collider2D ballCollider;
        private Joint2D ballJoint;

        public string grabSliderName = "GrabSlider";
        private float grabLock = 0.0f;
        public float grabTime = 0.5f;

        private BoxCollider2D grabber;

        public string shotSliderName = "ShotSlider";
        private float shotLock = 0.0f;
        public float shotTime = 15.0f;

        private Slider grabSlider;
        private Slider shotSlider;

        private GameObject grabberEffectL;
        private GameObject grabberEffectR;

        public string shotEffectName = "Shoot FX";
        private GameObject shotEffectPrefab;

        public AudioClip shotAudioClip;
        private AudioSource shotAudio;

        public AudioClip grabAudioClip;
        private AudioSource grabAudio;

        public float grabSpringHardness = 5.0f;
        public float grabSpringDampening = 100.0f;

        void Awake()
        {
            body = GetComponent<Rigidbody2D>();
        }

        void Start()
        {
            ball = GameObject.Find("Ball");
            ballBody = ball.GetComponent<Rigidbody2D>();
            ballCollider = ball.GetComponent<Collider2D>();
            // Takes the first BoxCollider2D found on this object or its children as the grab zone
            // that must touch the ball.
            grabber = GetComponentsInChildren<BoxCollider2D>()[0];
            grabSlider = GameObject.Find(grabSliderName).GetComponent<Slider>();
            shotSlider = GameObject.Find(shotSliderName).GetComponent<Slider>();

            grabberEffectL = transform.Find("Grabber effekt (L)").gameObject;
            grabberEffectR = transform.Find("Grabber effekt (R)").gameObject;
            grabberEffectL.SetActive(false);
            grabberEffectR.SetActive(false);

            // Find only returns active objects, so the shot effect is fetched before being hidden
            // as a template.
            shotEffectPrefab = GameObject.Find(shotEffectName);
            shotEffectPrefab.SetActive(false);

            shotAudio = gameObject.AddComponent<AudioSource>();
            shotAudio.loop = false;
            shotAudio.clip = shotAudioClip;

            grabAudio = gameObject.AddComponent<AudioSource>();
            // The grab sound loops while the ball is held and is stopped in ReleaseBall.
            grabAudio.loop = true;
            grabAudio.clip = grabAudioClip;
        }

        void FixedUpdate()
        {
            // Strafe and throttle push along world axes, not turned with the ship.
            body.AddForce(new Vector2(strafeAxis.GetInput(), throttleAxis.GetInput()));
            // Spin is set rather than accelerated, so it stops as soon as rotate input returns to
            // zero; positive input turns clockwise.
            body.angularVelocity = -this.rotateAxis.GetInput();
            this.HandleGrab();
        }

        public void OnGoal()
        {
            ReleaseBall();
        }

        private void HandleGrab()
        {
            // Each click must be updated exactly once per step before Press or Release is read, or
            // edges would be missed or seen twice.
            grabAxisClick.Update();
            shotAxisClick.Update();

            // grabLock fills while holding and drains otherwise, clamped to [0, grabTime];
            // reaching grabTime forces a release. With grabTime 0.5 and a 0.02 s step a hold lasts
            // at most 25 steps, and a new grab starts from whatever has not drained.
            if (IsBallGrabbed()) {
                this.grabLock += Time.fixedDeltaTime;
            }
            else {
                this.grabLock -= Time.fixedDeltaTime;
            }
            this.grabLock = Mathf.Clamp(this.grabLock, 0.0f, this.grabTime);

            if (IsBallGrabbed())
            {
                if (grabAxisClick.Release() || this.grabLock >= this.grabTime)
                {
                    ReleaseBall();
                }
            }
            else
            {
                // A grab needs a fresh press while the grab zone touches the ball.
                if (grabAxisClick.Press() && grabber.IsTouching(ballCollider))
                {
                    GrabBall();
                }
            }

            // shotLock counts down before the check, so a shot is allowed on the step it reaches
            // zero or below.
            if (shotLock > 0.0f)
            {
                shotLock -= Time.fixedDeltaTime;
            }
            if (IsBallGrabbed() && shotAxisClick.Press() && shotLock <= 0.0f)
            {
                ShotBall();
            }

            // Both sliders show fractions: grabRatio rises from 0 to 1 as a hold nears its limit,
            // shotRatio falls from 1 right after a shot to about 0.
            grabSlider.value = grabRatio;
            shotSlider.value = shotRatio;

            grabberEffectL.SetActive(IsBallGrabbed());
            grabberEffectR.SetActive(IsBallGrabbed());
        }

        private bool IsBallGrabbed()
        {
            return ballJoint != null;
        }

        private void GrabBall()
        {
            // A zero-length spring pulls the ball toward the point one unit along the ship's local
            // y axis; enableCollision keeps ship and ball colliding.
            SpringJoint2D joint = gameObject.AddComponent<SpringJoint2D>();
            joint.connectedBody = ballBody;
            joint.enableCollision = true;
            joint.frequency = grabSpringHardness;
            joint.dampingRatio = grabSpringDampening;
            joint.anchor = new Vector2(0.0f, 1.0f);
            joint.distance = 0.0f;
            ballJoint = joint;
            grabAudio.Play();
        }

        private void ReleaseBall()
        {
            // Does nothing when no ball is held, so OnGoal can call it unconditionally.
            if (ballJoint == null)
            {
                return;
            }

            // Destroy removes the component only later, so the field is cleared at once to make
            // IsBallGrabbed false immediately.
            Destroy(ballJoint);
            ballJoint = null;
            grabAudio.Stop();
        }

        private void ShotBall()
        {
            // An impulse of 10 along the ship's rotated up direction, applied before the joint is
            // removed.
            ballBody.AddForce(Quaternion.Euler(0.0f, 0.0f, body.rotation) * new Vector2(0.0f, 10.0f), ForceMode2D.Impulse);
            ReleaseBall();
            // Starts the cooldown; with shotTime 15 the next shot waits 15 seconds of physics
            // steps.
            shotLock = shotTime;

            GameObject effect = Instantiate(shotEffectPrefab);
            effect.SetActive(true);
            effect.transform.position = transform.position;
            effect.transform.rotation = transform.rotation;
            Destroy(effect, 2.0f);
            shotAudio.Play();
        }

        public float grabRatio
        {
            get
            {
                return grabLock / grabTime;
            }
        }

        public float shotRatio
        {
            get
            {
                return this.shotLock / this.shotTime;
            }
        }
    }
}
