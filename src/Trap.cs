/*
 * Wears out a trap while enemies stand in its trigger; each accumulated second lowers trapHealth,
 * and at zero the effects and damage area switch off.
 */
using UnityEngine;

public class Trap : MonoBehaviour {

	public int trapHealth;       
	float time;

	public ParticleSystem activeParticles;
	public GameObject damageRange;
	public GameObject dragIndicator;

	void Start () 
	{
		
	}

	void OnTriggerStay (Collider col)
	{
		if (col.gameObject.tag == "Enemy") {
			// Time accumulates per enemy collider each step, so two enemies wear it twice as fast.
			time += Time.deltaTime;
			if (time >= 1) {
				trapHealth--;
				if (trapHealth <= 0) {
					activeParticles.Stop ();
					damageRange.SetActive (false);
				}
				time = 0;
			}
		}
	}

	public void DissableDragIndicator()
	{
		dragIndicator.SetActive (false);
	}

	public void ActivateDragIndicator()
	{
		dragIndicator.SetActive (true);
	}
}
