/*
 * Plays a goal sound and reports a goal to GameLogic with this goal's playerId whenever an object
 * named Ball enters its trigger.
 */
using UnityEngine;

namespace bla.LanteTor.Grav
{
    public class GoalLogic : MonoBehaviour
    {
        public int playerId = -1;

        public AudioClip goalClip;
        private AudioSource goalAudio;

        void Start()
        {
            goalAudio = gameObject.AddComponent<AudioSource>();
            goalAudio.loop = false;
            goalAudio.clip = goalClip;
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            if (other.gameObject.name == "Ball")
            {
                GameLogic.instance.OnGoal(playerId);
                goalAudio.Play();
            }
        }
    }
}
