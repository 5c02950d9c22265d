/*
 * Turns player attack moments into hit detection: Attack and HeavyAttack sweep a sphere forward
 * from this object, pass every masked hit to the parent Player's matching melee method, and play
 * the hit sound when anything was struck. Start must run first so the Player and AudioSource are
 * cached before either attack is called.
 */
using UnityEngine;

public class AnimationDamagePlayer : MonoBehaviour
{
    public RaycastHit[] detectedEnemiesInRange;
    public LayerMask mask;

    public float detectionRange;
    public float detectionLenght;

    private Player playerScript;
    private AudioSource hitSound;

    /// <summary>
    /// Never assigned here, so it keeps its default, UseGlobal, and trigger hits follow the
    /// project's physics setting.
    /// </summary>
    private QueryTriggerInteraction queryTriggerInteraction;

    // Start is called before the first frame update
    void Start()
    {
        playerScript = GetComponentInParent<Player>();
        hitSound = GetComponent<AudioSource>();
    }

    void Attack()
    {
        detectedEnemiesInRange = Physics.SphereCastAll(transform.position, detectionRange, transform.forward, detectionLenght, mask, queryTriggerInteraction);
        playerScript.FinalMeleeAttack(detectedEnemiesInRange);
        if (detectedEnemiesInRange.Length > 0)
        {
            hitSound.Play();
        }
    }

    void HeavyAttack()
    {
        detectedEnemiesInRange = Physics.SphereCastAll(transform.position, detectionRange, transform.forward, detectionLenght, mask, queryTriggerInteraction);
        playerScript.FinalMeleeHeavyAttack(detectedEnemiesInRange);
        if (detectedEnemiesInRange.Length > 0)
        {
            hitSound.Play();
        }
    }
}
