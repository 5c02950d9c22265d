/*
 * Drives one combat unit. It picks targets, turns and pushes its Rigidbody toward them, shoots or
 * strikes on randomised timers, and tracks health until it dies. DetectEnemies runs every half
 * second and writes objetive, objetiveToShot and enemyInCombat. Update reads those values to aim
 * and to count down the fire and melee timers, and FixedUpdate uses the distance that Update
 * computed to apply force. Shots either hurt the target at once or launch a Rigidbody on an arc
 * from CalculateVelocity, and bullets that hit the unit can be caught and thrown back. The death
 * and stun flags stop most of this behaviour.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class IA : MonoBehaviour
{
    public bool recuted;
    public Transform objetive;
    [HideInInspector] public Rigidbody rb;
    public Transform moveDirection;
    public float maxVelocity;
    /// <summary>
    /// Copy of maxVelocity taken in Start; Recovery restores it after fire or smoke has slowed the
    /// unit to 2.
    /// </summary>
    private float maxVelocitySaved;
    public Vector3 randomFinalPos;
    public float distance;
    public float maxDistance;
    /// <summary>
    /// Copy of maxDistance from Start. DetectEnemies puts it back when enemies appear, after
    /// dropping maxDistance to 1 while the unit follows its formation.
    /// </summary>
    private float maxDistanceSaved;
    /// <summary>
    /// Force added on each physics step while the unit is farther than maxDistance. Fire or smoke
    /// cuts it to 30 for three seconds.
    /// </summary>
    private float forceMovement = 100;

    //GroundParameters
    [Header ("Ground Parameters")]
    public LayerMask groundMask;
    public float rayGroundLenght;
    /// <summary>
    /// Set on every FixedUpdate by a downward raycast, even while the unit is stunned or dead.
    /// ComprobateAirStuntFinish waits on it.
    /// </summary>
    public bool inGround;


    //DISTANCE atack
    [Header ("Shot Parameters")]
    public bool canShoot;
    /// <summary>
    /// Chooses DirectFire, which damages the target at once, over FireProyectile, which launches a
    /// bullet Rigidbody.
    /// </summary>
    public bool directBullet;
    public bool canReturnBullets;

    public ParticleSystem shotParticles;
    public Transform objetiveToShot;
    public Transform moveDirectionShot;
    public float distanceEnemyShot;
    private float distanceToShot;
    private Vector3 finalVel;
    public Rigidbody bullet;
    public float cadencyMin;
    public float cadencyMax;
    public Transform weaponCannon;
    /// <summary>
    /// Seconds between shots, re-rolled between cadencyMin and cadencyMax after each shot. It also
    /// sets how long a caught bullet is held before it is thrown.
    /// </summary>
    public float cadency;
    /// <summary>
    /// Shot timer. Update counts it up only while the target is within distanceEnemyShot, and each
    /// shot resets it.
    /// </summary>
    private float timeCadency;
    /// <summary>
    /// True while a caught bullet is held, so OnCollisionEnter ignores further bullets until it is
    /// thrown.
    /// </summary>
    public bool bulletGrabed = false;
    public AudioSource shotSound;
    private Rigidbody bulletPickup;

    //Melee
    [Header("Melee Parameters")]
    public bool canMelee;
    private float timeCadencyMelee;
    public float cadencyMeleeMin;
    public float cadencyMeleeMax;
    private float cadencyMelee;
    /// <summary>
    /// Set by DetectEnemies when something is inside DetectionRange. It makes Update face objetive
    /// and drives the melee timer.
    /// </summary>
    bool enemyInCombat;


    //Health
    [Header("Health Parameters")]
    public float health;
    public bool death;

    //Detection range
    [Header("Enemies Detection Parameters")]
    public float DetectionRange;
    public LayerMask mask;
    /// <summary>
    /// Scratch result shared by both overlap tests in DetectEnemies and by FireProyectilePicked;
    /// each call overwrites it.
    /// </summary>
    public Collider[] detectedEnemiesInRange;

    //Direction Control
    [Header("Direction Control")]
    public Transform directionReference;

    //Animations
    [Header("Animations Parameters")]
    public Animator anim;
    public int maxMeleeAnimations;
    public AudioClip[] meleeClips;

    //Formations
    [Header("Formation Parameters")]
    public FormationsManager formationScript;
    public int formationNumber;

    /// <summary>
    /// Where the unit goes when no enemy is in DetectionRange; DetectEnemies makes it objetive in
    /// that case.
    /// </summary>
    public Transform formationObjetive;

    //IA Commander
    [Header("IA Commander")]
    public IACommander iaCommanderScript;

    //Unit Value
    [Header("Unit Value")]
    public int creditValue;

    private void Start()
    {
        maxVelocitySaved = maxVelocity;
        maxDistanceSaved = maxDistance;
        rb = GetComponent<Rigidbody>();

        // The target search runs 0.1 s after start and then every 0.5 s, not every frame.
        InvokeRepeating("DetectEnemies", 0.1f, 0.5f);

        // Starting the fire timer at 1 and the smoke timer at 10 means the first frame in fire or
        // smoke already passes its threshold and deals damage.
        fireTimer = 1;
        smokeTimer = 10;

        cadency = Random.Range(cadencyMin, cadencyMax);

        if (formationObjetive)
        {
            // Detaches the unit from its parent so it moves by its own physics rather than with
            // the parent's transform.
            transform.SetParent(null);
        }

        if (canMelee)
        {
            cadencyMelee = Random.Range(cadencyMeleeMin, cadencyMeleeMax);
        }

        if (!canMelee)
        {
            // Units without melee get a zero DetectionRange, so the chase search in DetectEnemies
            // uses a zero radius. Such units stay with formationObjetive unless an enemy overlaps
            // their exact position.
            DetectionRange = 0;
        }
    }

    private void Update()
    {
        // Dead or stunned units neither shoot, turn nor fight, but DetectEnemies still runs on its
        // own timer.
        if (death || stunned) return;

        if (objetiveToShot)
        {
            distanceToShot = Vector3.Distance(transform.position, objetiveToShot.position);

            if (distanceToShot <= distanceEnemyShot && canShoot && objetiveToShot)
            {
                // The timer only advances while the target is in range, so time spent out of range
                // doesn't build up a ready shot.
                timeCadency += Time.deltaTime;

                if (timeCadency >= cadency)
                {
                    if (directBullet) DirectFire();
                    else FireProyectile();
                }
            }
        }

        if (objetive != null)
        {
            distance = Vector3.Distance(transform.position, objetive.position);

            if (!enemyInCombat)
            {
                // Outside combat and closer than 2.5 to its objective, the unit faces its shot
                // target if it has one. Otherwise it lines up with the rotation of
                // directionReference.
                if (distance < 2.5f && directionReference)
                {
                    if (objetiveToShot)
                    {
                        moveDirectionShot.LookAt(objetiveToShot);
                        float yRotatioN = moveDirectionShot.eulerAngles.y;
                        // Only the yaw of the look helper is used, which keeps the unit upright.
                        // Slerp at 5 × deltaTime eases the body toward that yaw instead of
                        // snapping to it.
                        transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(0.0f, yRotatioN, 0.0f), Time.deltaTime * 5);
                    }
                    else
                    {
                        transform.rotation = Quaternion.Slerp(transform.rotation, directionReference.rotation, Time.deltaTime * 5);
                    }
                }
                else if (objetiveToShot)
                {
                    moveDirectionShot.LookAt(objetiveToShot);
                    float yRotatioN = moveDirectionShot.eulerAngles.y;
                    transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(0.0f, yRotatioN, 0.0f), Time.deltaTime * 5);
                }
                else
                {
                    moveDirection.LookAt(objetive);
                    float yRotatioN = moveDirection.eulerAngles.y;
                    transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(0.0f, yRotatioN, 0.0f), Time.deltaTime * 5);
                }
            }
            else if (enemyInCombat)
            {
                // In melee the unit faces the enemy it is walking to, even when a different shot
                // target is set.
                moveDirection.LookAt(objetive);
                float yRotatioN = moveDirection.eulerAngles.y;
                transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(0.0f, yRotatioN, 0.0f), Time.deltaTime * 5);
            }
        }
        else if (objetiveToShot)
        {
            moveDirectionShot.LookAt(objetiveToShot);
            float yRotatioN = moveDirectionShot.eulerAngles.y;
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(0.0f, yRotatioN, 0.0f), Time.deltaTime * 5);
        }

        //Melee
        if (enemyInCombat && canMelee)
        {
            // The melee timer counts only while enemyInCombat is true. MeleeAttack only starts an
            // animation; the damage comes from FinalMeleeAttack, which re-rolls cadencyMelee.
            timeCadencyMelee += Time.deltaTime;

            if (timeCadencyMelee >= cadencyMelee)
            {
                MeleeAttack();
                timeCadencyMelee = 0;
            }
        }
    }

    void FixedUpdate()
    {
        // The ground check runs before the death/stun return, so inGround stays current while the
        // unit is stunned. That value is what ends the air stun.
        if (Physics.Raycast(transform.position, -Vector3.up, rayGroundLenght, groundMask)) inGround = true;
        else inGround = false;

        if (death || stunned) return;

        //Animations
        if (anim != null)
        {
            // Speed is divided by 10 for the animator; for example, 5 units/s gives 0.5.
            anim.SetFloat("Speed", rb.velocity.magnitude / 10);
        }

        if (objetive != null)
        {
            // distance comes from the last Update. Force is added only while the unit is at least
            // maxDistance away, so a unit following its formation stops pushing once within 1.
            if (distance >= maxDistance)
            {
                randomFinalPos = objetive.position;

                moveDirection.LookAt(randomFinalPos);

                rb.AddForce(moveDirection.forward * forceMovement);
            }

            if (rb.velocity.magnitude >= maxVelocity)
            {
                // Over the cap, velocity is cut by 20% per physics step rather than clamped, so it
                // can stay above maxVelocity for a few steps.
                rb.velocity = rb.velocity * 0.8f;
            }
        }
    }

    /// <summary>
    /// Throws a bullet caught in OnCollisionEnter, called by Invoke after cadency seconds. It
    /// searches a 30-unit radius for anything on mask. If nothing is found, the bullet is released
    /// and destroyed; otherwise it gets a two-second arc at a random hit. Both branches clear
    /// bulletPickup and bulletGrabed, so another bullet can be caught.
    /// </summary>
    void FireProyectilePicked()
    {
        // The bullet is handed back to physics and unparented from weaponCannon before its
        // velocity is set; otherwise it would stay fixed to the cannon.
        bulletPickup.isKinematic = false;
        bulletPickup.transform.SetParent(null);

        if (anim != null)
        {
            anim.SetTrigger("ThrowObject");
        }

        detectedEnemiesInRange = Physics.OverlapSphere(transform.position, 30, mask);

        if (detectedEnemiesInRange.Length == 0)
        {
            bulletPickup.GetComponent<Bullet>().grabed = false;
            bulletPickup.GetComponent<Bullet>().destroyBullet();
            bulletPickup = null;
            bulletGrabed = false;
            enemyInCombat = false;
        }
        else
        {
            Transform enemyToShot = detectedEnemiesInRange[Random.Range(0, detectedEnemiesInRange.Length)].transform;

            bulletPickup.velocity = CalculateVelocity(enemyToShot.position, weaponCannon.position, 2);
            bulletPickup.GetComponent<Bullet>().grabed = false;
            bulletPickup = null;
            bulletGrabed = false;
            enemyInCombat = true;
        }
    }

    void FireProyectile()
    {
        if (anim != null)
        {
            anim.SetTrigger("ThrowObject");
        }

        if (shotParticles)
        {
            shotParticles.Play();
        }

        // The animation and particles play even without a target, but then there is no sound and
        // no bullet.
        if (!objetiveToShot) return;

        shotSound.Play();

        Rigidbody bulletInstance = Instantiate(bullet, weaponCannon.position, weaponCannon.rotation);

        // Flight time depends on the target. A moving IA or Player target gets 0.8 s, a shorter
        // and flatter arc; still targets, Vehicle and Barricade get 2 s. A later matching check
        // overrides an earlier one.
        if (objetiveToShot.GetComponent<IA>())
        {
            if (objetiveToShot.GetComponent<IA>().rb.velocity.magnitude > 0)
            {
                finalVel = CalculateVelocity(objetiveToShot.position, weaponCannon.position, 0.8f);
            }
            else
            {
                finalVel = CalculateVelocity(objetiveToShot.position, weaponCannon.position, 2);
            }

        }
        if (objetiveToShot.GetComponent<Vehicle>())
        {
            finalVel = CalculateVelocity(objetiveToShot.position, weaponCannon.position, 2);
        }

        if (objetiveToShot.GetComponent<Barricade>())
        {
            finalVel = CalculateVelocity(objetiveToShot.position, weaponCannon.position, 2);
        }

        if (objetiveToShot.GetComponent<Player>())
        {
            if (objetiveToShot.GetComponent<Player>().rb.velocity.magnitude > 0)
            {
                finalVel = CalculateVelocity(objetiveToShot.position, weaponCannon.position, 0.8f);
            }
            else
            {
                finalVel = CalculateVelocity(objetiveToShot.position, weaponCannon.position, 2);
            }
        }


        bulletInstance.velocity = finalVel;

        // A new random cadency and a zeroed timer start the wait for the next shot.
        cadency = Random.Range(cadencyMin, cadencyMax);
        timeCadency = 0;
    }
    /// <summary>
    /// Instant shot: plays effects with a pitch varied between 0.8 and 1.2, then calls Damage on
    /// every matching component of objetiveToShot. It relies on Update having checked that a target
    /// exists.
    /// </summary>
    void DirectFire()
    {
        if (anim != null)
        {
            anim.SetTrigger("Shoot");
        }

        if (shotParticles)
        {
            shotParticles.Play();
        }

        shotSound.pitch = Random.Range(0.8f, 1.2f);
        shotSound.Play();

        if (objetiveToShot.GetComponent<IA>())
        {
            objetiveToShot.GetComponent<IA>().Damage();
        }
        if (objetiveToShot.GetComponent<Vehicle>())
        {
            objetiveToShot.GetComponent<Vehicle>().Damage();
        }

        if (objetiveToShot.GetComponent<Barricade>())
        {
            objetiveToShot.GetComponent<Barricade>().Damage();
        }

        if (objetiveToShot.GetComponent<Player>())
        {
            objetiveToShot.GetComponent<Player>().Damage();
        }        

        cadency = Random.Range(cadencyMin, cadencyMax);
        timeCadency = 0;
    }

    /// <summary>
    /// Returns the launch velocity that lands a projectile from origin on target after time seconds
    /// under Physics.gravity. Horizontal speed is distance divided by time. Vertical speed is the
    /// rise divided by time plus half of gravity times time. With gravity at -9.81, a target 10
    /// units away on level ground and a time of 2 give 5 horizontal and 0 + 0.5·9.81·2 = 9.81
    /// upward. time must be nonzero.
    /// </summary>
    Vector3 CalculateVelocity(Vector3 target, Vector3 origin, float time)
    {
        //Distance

        Vector3 direction = target - origin;


        Vector3 directionXZ = direction;
        directionXZ.y = 0;

        //Yposition

        float Sy = direction.y;

        //Xz distance

        float Sxz = directionXZ.magnitude;

        //XZ velocity

        float Vxz = Sxz / time;

        //Y velocity

        float Vy = Sy / time + 0.5f * Mathf.Abs(Physics.gravity.y) * time;

        // Normalizing a zero vector gives zero, so a target straight above or below gets a purely
        // vertical velocity.
        Vector3 finalCalculation = directionXZ.normalized;

        finalCalculation *= Vxz;

        finalCalculation.y = Vy;

        return finalCalculation;
    }

    /// <summary>
    /// Picks targets at random from colliders on mask, so a unit may switch targets every half
    /// second. The shot pick keeps the old objetiveToShot when nothing is within distanceEnemyShot.
    /// The chase pick falls back to formationObjetive with maxDistance 1, so units close in on
    /// their slot.
    /// </summary>
    void DetectEnemies()
    {
        //Detect Enemies in range

        if (canShoot)
        {
            detectedEnemiesInRange = Physics.OverlapSphere(transform.position, distanceEnemyShot, mask);

            if (detectedEnemiesInRange.Length > 0)
            {
                objetiveToShot = detectedEnemiesInRange[Random.Range(0, detectedEnemiesInRange.Length)].transform;
            }
        }

        detectedEnemiesInRange = Physics.OverlapSphere(transform.position, DetectionRange, mask);

        if (detectedEnemiesInRange.Length > 0)
        {
            //If enemies in range, go to them
            maxDistance = maxDistanceSaved;

            objetive = detectedEnemiesInRange[Random.Range(0, detectedEnemiesInRange.Length)].transform;
            enemyInCombat = true;
        }
        else
        {
            //Else return to convoy
            maxDistance = 1;
            objetive = formationObjetive;
            enemyInCombat = false;
        }
    }

    void MeleeAttack()
    {
        if (anim != null)
        {
            int randomAttack = Random.Range(0, maxMeleeAnimations);

            anim.SetTrigger("Attack" + randomAttack);
        }
    }

    /// <summary>
    /// Deals the melee hit on objetive if the unit is still in combat, plays a random clip from
    /// meleeClips and re-rolls the wait. Nothing in this class calls it.
    /// </summary>
    public void FinalMeleeAttack()
    {
        if (objetive != null && enemyInCombat)
        {
            shotSound.PlayOneShot(meleeClips[Random.Range(0, meleeClips.Length)]);

            if (objetive.GetComponent<IA>())
            {
                objetive.GetComponent<IA>().Damage();
            }
            if (objetive.GetComponent<Vehicle>())
            {
                objetive.GetComponent<Vehicle>().Damage();
            }

            if (objetive.GetComponent<Barricade>())
            {
                objetive.GetComponent<Barricade>().Damage();
            }

            if (objetive.GetComponent<Player>())
            {
                objetive.GetComponent<Player>().Damage();
            }

            cadencyMelee = Random.Range(cadencyMeleeMin, cadencyMeleeMax);
        }
    }

    /// <summary>
    /// Catches a free bullet that hits the unit, unless the unit is dead, stunned, not allowed to
    /// return bullets or already holding one. Any object tagged Bullet must carry a Bullet
    /// component. The bullet is marked grabed, made kinematic and pinned at weaponCannon, then
    /// thrown by FireProyectilePicked after cadency seconds.
    /// </summary>
    void OnCollisionEnter(Collision col)
    {
        //If IA hit against a bullet return it
        if (death || !canReturnBullets || stunned) return;

        if (col.gameObject.tag == "Bullet" && !col.gameObject.GetComponent<Bullet>().grabed && !bulletGrabed)
        {
            if (anim != null)
            {
                anim.SetTrigger("GrabGround");
            }

            Invoke("FireProyectilePicked", cadency);

            col.gameObject.GetComponent<Bullet>().grabed = true;
            bulletPickup = col.gameObject.GetComponent<Rigidbody>();
            bulletPickup.isKinematic = true;
            bulletPickup.transform.SetParent(weaponCannon);
            bulletPickup.transform.position = weaponCannon.position;
            bulletGrabed = true;
        }
    }

    #region FireRecuperationVariables
    float fireTimer;
    float smokeTimer;
    #endregion
    /// <summary>
    /// Fire hurts only units tagged Enemy, once per second of accumulated contact; smoke hurts only
    /// units tagged Allied, once per 5 seconds. Each hit also slows the unit and starts Recovery.
    /// Leaving does not reset the timers, so partial contact time carries over to the next visit.
    /// </summary>
    void OnTriggerStay(Collider col)
    {
        if (col.gameObject.tag == "Fire" && gameObject.tag == "Enemy")
        {
            fireTimer += Time.deltaTime;
            if (fireTimer >= 1)
            {
                Damage();
                maxVelocity = 2;
                forceMovement = 30;
                StartCoroutine("Recovery");
                fireTimer = 0;
            }
        }

        if (col.gameObject.tag == "Smoke" && gameObject.tag == "Allied")
        {
            smokeTimer += Time.deltaTime;
            if (smokeTimer >= 5)
            {
                Damage();
                maxVelocity = 2;
                forceMovement = 30;
                StartCoroutine("Recovery");
                smokeTimer = 0;
            }
        }
    }

    /// <summary>
    /// Restores speed and force after 3 s. Each hit starts its own coroutine, so the earliest one
    /// to finish restores speed even if a later hit happened.
    /// </summary>
    IEnumerator Recovery()
    {
        yield return new WaitForSeconds(3);
        maxVelocity = maxVelocitySaved;
        forceMovement = 100;
    }

    /// <summary>
    /// Removes one health point. The !death guard makes the death sequence run only once, even if
    /// hits keep coming during the two seconds before Destroy.
    /// </summary>
    public void Damage()
    {
        health--;
        if (anim != null) anim.SetTrigger("Damage");

        if (health <= 0 && !death)
        {
            death = true;

            if (formationScript)
            {
                formationScript.CategoryComprobator0[formationNumber] = false;
            }

            if (iaCommanderScript)
            {
                iaCommanderScript.LossEntity();
            }

            if (creditValue > 0)
            {
                GameController.gameController.IncreaseScore(creditValue);
            }

            if (anim != null) anim.SetTrigger("Death1");
            // The object is destroyed after two seconds, which leaves time for Death1 to play;
            // death has already stopped Update and movement.
            Destroy(gameObject, 2);
        }
    }
    /// <summary>
    /// Works like Damage but removes two health points.
    /// </summary>
    public void PlayerGiveDamage()
    {
        health = health - 2;
        if (anim != null) anim.SetTrigger("Damage");

        if (health <= 0 && !death)
        {
            death = true;

            if (formationScript)
            {
                formationScript.CategoryComprobator0[formationNumber] = false;
            }

            if (iaCommanderScript)
            {
                iaCommanderScript.LossEntity();
            }

            if (creditValue > 0)
            {
                GameController.gameController.IncreaseScore(creditValue);
            }

            if (anim != null) anim.SetTrigger("Death1");
            Destroy(gameObject, 2);
        }
    }

    bool stunned; 
    /// <summary>
    /// Knocks the unit along the forward and up directions of forceDirection, stuns it and removes
    /// two health points. The stun ends 1.5 s after the unit is first seen on the ground, which
    /// ComprobateAirStuntFinish checks every 0.1 s.
    /// </summary>
    public void PlayerGiveHeavyDamage(Transform forceDirection)
    {
        if (anim != null) anim.SetTrigger("StunnedAir");

        rb.AddForce(forceDirection.forward * 350f);
        rb.AddForce(forceDirection.up * 300f);
        // The first check waits 0.1 s, so the upward force can lift the unit before inGround is
        // read.
        StartCoroutine("ComprobateAirStuntFinish");

        stunned = true;
        health = health - 2;
        if (anim != null) anim.SetTrigger("Damage");

        if (health <= 0 && !death)
        {
            death = true;

            if (formationScript)
            {
                formationScript.CategoryComprobator0[formationNumber] = false;
            }

            if (iaCommanderScript)
            {
                iaCommanderScript.LossEntity();
            }

            if (creditValue > 0)
            {
                GameController.gameController.IncreaseScore(creditValue);
            }

            if (anim != null) anim.SetTrigger("Death1");
            Destroy(gameObject, 2);
        }
    }

    IEnumerator ComprobateAirStuntFinish()
    {
        yield return new WaitForSeconds(0.1f);

        if (inGround)
        {
            StartCoroutine("ReturnStunt");
            if (anim != null) anim.SetTrigger("RecoveryAir");
        }
        else
        {
            // Keeps polling by starting a new coroutine every 0.1 s until inGround is true.
            StartCoroutine("ComprobateAirStuntFinish");
        }
    }

    IEnumerator ReturnStunt()
    {
        yield return new WaitForSeconds(1.5f);
        stunned = false;
    }

}
