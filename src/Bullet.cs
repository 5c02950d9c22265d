/*
 * Drives a projectile that spins its model until impact, then plays effects on collision,
 * optionally damages a hit IA or Vehicle, and enables a damage sphere sized by range. Start turns
 * that sphere off and makes the collider solid after half a second. destroyBullet schedules
 * removal, but keeps putting it off in five-second steps while grabed is true.
 */
using UnityEngine;

public class Bullet : MonoBehaviour
{
    public float duration;
    public bool grabed;

    [Header("Damage Settings")]
    public SphereCollider damageRange;
    public float range;
    public bool damageInImpact;
    public float damageValue;

    [Header("Rotator Settings")]
    public bool dissableRotatorInImpact;
    public Transform rotator;
    public float rotationSpeed;
    private float randomX, randomY, randomZ;

    [Header("Particles Settings")]
    public bool oneShotSound;
    public ParticleSystem partciles;
    public ParticleSystem trailPartciles;

    [Header("Model Settings")]
    public bool randomModel;
    public Mesh[] meshs;
    public Material[] materials;

    [Header("Sound Settings")]
    public bool randomSound;
    public AudioClip[] clips;
    AudioSource impactSound;

    [Header("Effects Settings")]
    public Animator lightEffect;

    void Start()
    {
        impactSound = GetComponent<AudioSource>();

        damageRange.radius = range;
        damageRange.enabled = false;
        // ActivateCol makes the collider non-trigger after 0.5 s, so solid collisions only begin
        // then.
        Invoke("ActivateCol", 0.5f);

        randomX = Random.Range(-1f, 1f);
        randomY = Random.Range(-1f, 1f);
        randomZ = Random.Range(-1f, 1f);

        if (randomModel)
        {
            // One index picks both the mesh and the material, so meshs and materials must have the
            // same length and be paired by position.
            int random = Random.Range(0, meshs.Length);

            rotator.GetComponent<MeshFilter>().mesh = meshs[random];
            rotator.GetComponent<Renderer>().material = materials[random];
        }

        if (lightEffect)
        {
            lightEffect.gameObject.SetActive(false);
        }
    }

    void Update()
    {
        if (rotator.gameObject.activeSelf)
        {
            // Each frame's turn per axis is factor × deltaTime × speed; for example, 0.5 × 0.02 ×
            // 100 gives 1 degree about X. An impact sets rotationSpeed to 0, which stops the spin.
            rotator.Rotate(
                randomX * Time.deltaTime * rotationSpeed,
                randomY * Time.deltaTime * rotationSpeed,
                randomZ * Time.deltaTime * rotationSpeed);
        }
    }

    void ActivateCol()
    {
        GetComponent<SphereCollider>().isTrigger = false;
    }

    public void destroyBullet()
    {
        if (lightEffect)
        {
            lightEffect.SetTrigger("OffLight");
        }

        if (!grabed)
        {
            partciles.Stop();
            damageRange.enabled = false;
            Destroy(gameObject, 3);
        }
        else
        {
            // While grabed stays true, this retries every 5 seconds, so the bullet is not
            // destroyed while it is held.
            Invoke("destroyBullet", 5);
        }
    }

    void OnCollisionEnter(Collision col)
    {
        rotationSpeed = 0;

        if (trailPartciles)
        {
            trailPartciles.Stop();
        }

        if (lightEffect)
        {
            lightEffect.gameObject.SetActive(true);
        }

        if (randomSound)
        {
            impactSound.clip = clips[Random.Range(0, clips.Length)];
        }

        if (oneShotSound)
        {
            // The isPlaying check stops repeated collisions from restarting the effect and
            // scheduling destroyBullet again.
            if (!partciles.isPlaying)
            {
                partciles.Play();
                Invoke("destroyBullet", duration);
                impactSound.Play();
            }
        }

        if (dissableRotatorInImpact)
        {
            rotator.gameObject.SetActive(false);
        }

        if (damageInImpact)
        {
            // Freezing the body and turning the collider into a trigger stops later collision
            // callbacks, so this damage path runs once.
            GetComponent<Rigidbody>().isKinematic = true;
            GetComponent<SphereCollider>().isTrigger = true;

            if (col.gameObject.GetComponent<IA>())
            {
                col.gameObject.GetComponent<IA>().Damage();
            }

            if (col.gameObject.GetComponent<Vehicle>())
            {
                col.gameObject.GetComponent<Vehicle>().Damage();
            }

            impactSound.Play();
            partciles.Play();
        }

        // The damage sphere is enabled after every collision, whatever the settings above.
        damageRange.enabled = true;
        impactSound.pitch = Random.Range(0.8f, 1.2f);
    }
}
