/*
 * Relays an animation damage event to the parent IA's melee attack.
 */
using UnityEngine;

public class AnimationDamage : MonoBehaviour
{
    private IA iaScript;

    public void ApplyDamage()
    {
        if (!iaScript) { iaScript = GetComponentInParent<IA>(); }
        iaScript.FinalMeleeAttack();
    }
}
