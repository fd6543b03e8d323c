/*
 * Sets this object's audio volume each physics step to volumeFactor over the squared distance to
 * the Ball, clamped to [0, maxVolume]; for example, volumeFactor 1 at distance 2 gives 0.25.
 */
using UnityEngine;

namespace bla.LanteTor.Grav
{
    public class Attractor : MonoBehaviour
    {
        private GameObject ball;
        private AudioSource holeAudio;
        public float volumeFactor = 1.0f;
        public float maxVolume = 0.5f;

        void Start()
        {
            ball = GameObject.Find("Ball");
            holeAudio = GetComponent<AudioSource>();
        }

        void FixedUpdate()
        {
            holeAudio.volume = Mathf.Clamp(volumeFactor / Mathf.Pow((ball.transform.position - transform.position).magnitude, 2), 0.0f, maxVolume);
        }
    }
}
