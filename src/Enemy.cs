/*
 * Drives one enemy unit. Every half second it looks for a random masked collider nearby to target.
 * It keeps a standoff distance from that target, fires arcing projectiles at it on a randomized
 * cadence, starts melee animations, and takes damage from callers and from standing in fire.
 * Update runs the shot and melee timers. FixedUpdate steers and pushes the Rigidbody using the
 * distance Update last measured. The melee hit itself lands only when FinalMeleeAttack is called
 * from outside. Once death is set, both loops stop and the object is destroyed two seconds later.
 */
using UnityEngine;

public class Enemy : MonoBehaviour
{
    public Transform objetive;
    [Header("Movement Parameters")]
    private Rigidbody rb;
    public Transform moveDirection;
    public float maxVelocity;
    public float rotationSpeed;
    private float xOffset;
    private float zOffset;
    public Vector3 randomFinalPos;
    public float distance;
    public float maxDistance;
    private float maxDistanceSaved;

    [Header("Shot Parameters")]
    public bool canShoot;
    public float aimDist;
    public Rigidbody bullet;
    public Transform weaponCannon;
    public float distanceToShot;
    public float cadencyMin;
    public float cadencyMax;
    private float cadency;
    private float timeCadency;
    public AudioSource shotSound;
    [Header("Health Parameters")]
    public float health;
    public bool death;

    [Header("Melee Parameters")]
    public bool canMelee;
    private float timeCadencyMelee;
    public float cadencyMeleeMin;
    public float cadencyMeleeMax;
    private float cadencyMelee;

    private bool enemyInCombat;

    [Header("Enemies Detection Parameters")]
    public float DetectionRange;
    public LayerMask mask;
    private Collider[] detectedEnemiesInRange;

    [Header("Animations Parameters")]
    public Animator anim;
    public int maxMeleeAnimations;
    public AudioClip[] meleeClips;
    private float fireTimer;

    // Start is called before the first frame update
    void Start()
    {
        maxDistanceSaved = maxDistance;
        rb = GetComponent<Rigidbody>();
        // DetectEnemies searches only while there is no target, so after a pick the repeating call
        // does nothing until that target's object is destroyed.
        InvokeRepeating("DetectEnemies", 0.1f, 0.5f);
        cadency = Random.Range(cadencyMin, cadencyMax);
        cadencyMelee = Random.Range(cadencyMeleeMin, cadencyMeleeMax);
    }

    // Update is called once per frame
    void Update()
    {
        if (death)
        {
            return;
        }
        if (objetive != null)
        {
            // This distance is also what FixedUpdate reads to choose between turning and backing
            // off.
            distance = Vector3.Distance(transform.position, objetive.position);
            if (distance <= distanceToShot && canShoot)
            {
                timeCadency += Time.deltaTime;
                if (timeCadency >= cadency)
                {
                    FireProyectile();
                    timeCadency = 0;
                }
            }
        }
        if (enemyInCombat && canMelee)
        {
            timeCadencyMelee += Time.deltaTime;
            if (timeCadencyMelee >= cadencyMelee)
            {
                MeleeAttack();
                timeCadencyMelee = 0;
            }
        }
    }

    private void FixedUpdate()
    {
        if (death)
        {
            return;
        }
        if (objetive != null)
        {
            // At or beyond maxDistance the enemy only turns toward a point level with the target
            // at y = -1; no force is applied in this branch.
            if (distance >= maxDistance)
            {
                randomFinalPos = new Vector3(objetive.position.x + xOffset, -1f, objetive.position.z + zOffset);
                moveDirection.LookAt(randomFinalPos);
                float finalRotation = moveDirection.eulerAngles.y;
                transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(0, finalRotation, 0), Time.deltaTime * rotationSpeed);
            }
            else if (distance <= maxDistance - 1f)
            {
                moveDirection.LookAt(objetive);
                // Pushes along the negative of the direction to the target, so the enemy backs
                // away until it is outside the inner band.
                rb.AddForce(-moveDirection.forward * 50);
                float finalRotation = moveDirection.eulerAngles.y;
                transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(0, finalRotation, 0), Time.deltaTime * rotationSpeed);
            }
            if (rb.velocity.magnitude >= maxVelocity)
            {
                rb.velocity = rb.velocity * 0.8f;
            }
        }
    }

    void FireProyectile()
    {
        if (anim != null)
        {
            anim.SetTrigger("Shoot");
        }
        shotSound.Play();
        aimDist = Vector3.Distance(transform.position, objetive.position);
        Rigidbody bulletTemp = Instantiate(bullet, weaponCannon.position, weaponCannon.rotation);
        // The projectile is aimed to reach the target's current position after a 2 second flight.
        bulletTemp.velocity = CalculateVelocity(objetive.position, weaponCannon.position, 2);
        cadency = Random.Range(cadencyMin, cadencyMax);
    }

    /// <summary>
    /// Finds a launch velocity that lands on target after time seconds under gravity. Horizontal
    /// speed is horizontal distance over time. Vertical speed adds half of gravity times time, to
    /// cancel the drop. Example: a target 10 units ahead at equal height, time 2, gravity 9.81
    /// gives Vxz = 5 and Vy = 0.5 * 9.81 * 2 = 9.81.
    /// </summary>
    Vector3 CalculateVelocity(Vector3 target, Vector3 origin, float time)
    {
        Vector3 distance = target - origin;
        Vector3 distanceXz = distance;
        distanceXz.y = 0f;

        float Sy = distance.y;
        float Sxz = distanceXz.magnitude;

        float Vxz = Sxz / time;
        float Vy = Sy / time + 0.5f * Mathf.Abs(Physics.gravity.y) * time;

        Vector3 result = distanceXz.normalized;
        result *= Vxz;
        result.y = Vy;

        return result;
    }

    void MeleeAttack()
    {
        if (anim != null)
        {
            // The integer Random.Range excludes its maximum, so triggers Attack0 through
            // Attack(maxMeleeAnimations - 1).
            int randomAttack = Random.Range(0, maxMeleeAnimations);
            anim.SetTrigger("Attack" + randomAttack);
        }
    }
    public void FinalMeleeAttack()
    {
        if (objetive != null && enemyInCombat)
        {
            // A random pitch between 0.8 and 1.2 varies repeated hits; the sound plays whatever
            // the target's layer.
            shotSound.pitch = Random.Range(0.8f, 1.2f);
            shotSound.PlayOneShot(meleeClips[Random.Range(0, meleeClips.Length)]);
            // A target on layer 0 is damaged through IA and one on layer 11 through Player. Any
            // other layer takes no damage, but the melee cadence is still re-rolled.
            if (objetive.gameObject.layer == 0)
            {
                objetive.GetComponent<IA>().Damage();
            }
            else if(objetive.gameObject.layer == 11)
            {
                objetive.GetComponent<Player>().Damage();
            }
            cadencyMelee = Random.Range(cadencyMeleeMin, cadencyMeleeMax);
        }
    }

    void DetectEnemies()
    {
        if (!objetive)
        {
            detectedEnemiesInRange = Physics.OverlapSphere(transform.position, DetectionRange, mask);
            if (detectedEnemiesInRange.Length > 0)
            {
                // One of the colliders found is chosen at random, not the nearest.
                objetive = detectedEnemiesInRange[Random.Range(0, detectedEnemiesInRange.Length)].transform;
                enemyInCombat = true;
            }
            else
            {
                // enemyInCombat is cleared only when the unit has no target and finds none, so
                // melee stays enabled while any target is held.
                enemyInCombat = false;
            }
        }
    }
    private void OnTriggerStay(Collider col)
    {
        if (col.gameObject.tag == "Fire")
        {
            // Time spent inside a Fire trigger accumulates, and every full second of it costs one
            // health point.
            fireTimer += Time.deltaTime;
            if (fireTimer >= 1)
            {
                Damage();
                fireTimer = 0;
            }
        }
    }

    public void Damage()
    {
        health--;
        if (anim != null) anim.SetTrigger("Damage");
        // The death guard means the death trigger and Destroy run once; the Damage trigger still
        // fires on every later hit.
        if (health <= 0 && !death)
        {
            death = true;
            if (anim != null) anim.SetTrigger("Death1");
            Destroy(gameObject, 2f);
        }
    }
}
