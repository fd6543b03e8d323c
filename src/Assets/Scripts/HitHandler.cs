/*
 * On a collision above set relative speeds, spawns a hit effect at the contact point and plays a
 * hit sound that grows louder with impact speed.
 */
using UnityEngine;

public class HitHandler : MonoBehaviour
{
    /// <summary>
    /// Static, so one template is shared by every HitHandler; the first Start finds it by name
    /// while it is active and hides it.
    /// </summary>
    private static GameObject hitEffectPrefab;
    public float hitEffectThreshold = 5.0f;
    public string hitEffectName = "Hit FX";

    public AudioClip hitAudioClip;
    private AudioSource hitAudioSource;

    public float hitEffectDestroyDelay = 5.0f;

    public float hitSoundThreshold = 2.0f;
    public float hitSoundVolumeFactor = 0.05f;

    void Start()
    {
        hitAudioSource = gameObject.AddComponent<AudioSource>();
        hitAudioSource.clip = hitAudioClip;
        hitAudioSource.loop = false;

        if (hitEffectPrefab == null)
        {
            hitEffectPrefab = GameObject.Find(hitEffectName);
            hitEffectPrefab.SetActive(false);
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.relativeVelocity.magnitude > hitEffectThreshold && collision.contacts.Length > 0)
        {
            // The effect is placed at the mean of all contact points.
            Vector2 avgPoint = new Vector2();
            foreach (var contact in collision.contacts)
            {
                avgPoint += contact.point;
            }
            avgPoint /= collision.contacts.Length;

            GameObject effect = Instantiate(hitEffectPrefab, avgPoint, Quaternion.identity);
            effect.SetActive(true);
            Destroy(effect, hitEffectDestroyDelay);
        }

        if (collision.relativeVelocity.magnitude > hitSoundThreshold)
        {
            // Volume grows with impact speed: with factor 0.05 a relative speed of 10 plays at
            // 0.5, and 20 or more at full volume.
            hitAudioSource.volume = Mathf.Clamp(hitSoundVolumeFactor * collision.relativeVelocity.magnitude, 0.0f, 1.0f);
            hitAudioSource.Play();
        }
    }
}
