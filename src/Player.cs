/*
 * Controls the player character: each frame it reads the CnInputManager axes, turns toward the
 * input direction and, depending on the control flags, decides whether to head for the point under
 * the pointer, while FixedUpdate turns that into forces held near maxVelocity. Fire1 drives a
 * melee combo timed by timeCadencyMelee and numberCombo, and the FinalMelee methods, given an
 * attack's hits, play particles and damage up to three targets. Every 0.3 seconds DetectCapsules
 * recruits one IA unit in range into the first free melee or ranged formation slot. Damage lowers
 * health and handles death once.
 */
using UnityEngine;
using CnControls;

public class Player : MonoBehaviour {

                public Transform position;
                public bool move;
	public float maxVelocity;
                public Rigidbody rb;

	public bool raycastControls;

	public Transform moveDirection;
	private Ray ray;
	public LayerMask mask;
	private RaycastHit impact;
	public LayerMask capsuleMask;
	public float range;
	public Collider[] colliders;
	private float angularSpeed = 5f;

	public bool joyControl;
	public bool pcControl;

	public float horizontal;
	public float vertical;

	public int capsules;

	[Header("Direction Control")]
	float angleDirection;
	public Transform directionReference;

	public Animator anim;

	private float cadencyMelee = .3f;

	[Header("Melee Parameters")]
	public bool canMelee;
	public float timeCadencyMelee;
	private bool inCombo;
	public int numberCombo;
	public int comboMax;
	/// <summary>
	/// A hit at index i uses entry i, so the array needs at least three entries for the three hits
	/// the FinalMelee methods handle.
	/// </summary>
	public ParticleSystem[] hitParticles = new ParticleSystem [3];

	[Header("Health Parameters")]
	public float health;
	public float maxHealth;
	public bool death;

	public FormationsManager formationMeleeScript;
	public FormationsManager formationShotDistanceScript;

	void Start () {
		rb = GetComponent<Rigidbody>();

		InvokeRepeating ("DetectCapsules", 0.1f, 0.3f);

		for (int i = 0; i < hitParticles.Length; i++) {
			// Detached so the effects stay in the world and are not destroyed with the player.
			hitParticles [i].transform.SetParent (null);
		}
	}
	
	// Update is called once per frame
	void Update () {

		horizontal = CnInputManager.GetAxis ("Horizontal");
		vertical = CnInputManager.GetAxis ("Vertical");



		if (horizontal != 0||vertical != 0) {
			// Atan2(horizontal, vertical) measures the angle from +Z toward +X: stick straight up
			// gives 0 degrees and straight right gives 90, so the character faces the stick
			// direction on the ground plane.
			angleDirection = Mathf.Atan2 (horizontal,vertical) * Mathf.Rad2Deg;
			directionReference.rotation = Quaternion.Euler (0,angleDirection,0);

			transform.rotation = Quaternion.Slerp (transform.rotation, directionReference.rotation, Time.deltaTime * angularSpeed);
		}



		if (horizontal != 0||vertical != 0) {
			angleDirection = Mathf.Atan2 (horizontal,vertical) * Mathf.Rad2Deg;
			directionReference.rotation = Quaternion.Euler (0,angleDirection,0);

			transform.rotation = Quaternion.Slerp (transform.rotation, directionReference.rotation, Time.deltaTime * angularSpeed);
		}

		if (Input.GetButtonDown ("Fire1")&& canMelee) {
			MeleeAttack ();
		}

		// A combo ends 0.6 seconds after its last swing, since MeleeAttack resets the timer on
		// each swing.
		if (inCombo) {
			timeCadencyMelee += Time.deltaTime;
			if (timeCadencyMelee >= 0.6f) {
				CancelInvoke ("RestartMelee");
				inCombo = false;
				canMelee = false;
				float t = 0.5f;
				// Longer lockout after a long combo: three or more swings give a 1.1 second wait
				// before RestartMelee resets the count, one or two swings give 0.5 seconds.
				if (numberCombo > 2)
					t = 1.1f;
				
				Invoke ("RestartMelee", t);
				timeCadencyMelee = 0;
			}
		}




		// Without pcControl, Fire1 alone moves the hero toward the pointer even when raycastControls
		// is off; touches only count when it is on. With pcControl the axes move him and Fire1 only
		// attacks.
		if (!pcControl && (Input.GetButton("Fire1")||Input.touchCount >0&&raycastControls)) {
			ray = Camera.main.ScreenPointToRay (Input.mousePosition);


				// If the ray hits nothing on mask within 500 units, move and moveDirection keep
				// their previous values.
				if (Physics.Raycast (ray, out impact, 500, mask)) {
					moveDirection.LookAt (impact.point);
					move = true;
				}

			
				
		} else {
			move = false;
		}
	}

	void RestartMelee ()
	{
		numberCombo = 0;
		canMelee = true;
	}


	void FixedUpdate ()
	{
		if (anim != null) {
			// The animator gets a tenth of the speed, so 5 units per second becomes 0.5.
			anim.SetFloat ("Speed", rb.velocity.magnitude / 10);
		}


		if (inCombo) {
			angularSpeed = 2;
			rb.velocity = rb.velocity * .9f;
		} else {
			angularSpeed = 5;
		}

		if (move) {
			if (raycastControls) {
				// At or above maxVelocity the force is skipped and speed is scaled down instead,
				// so speed hovers around the cap.
				if (rb.velocity.magnitude >= maxVelocity) {
					rb.velocity = rb.velocity * .95f;
				} else {

					rb.AddForce (moveDirection.forward * 100);
				}
			} else if (joyControl) {
				if (rb.velocity.magnitude >= maxVelocity) {
					rb.velocity = rb.velocity * .9f;
				} else {

					rb.AddForce (new Vector3(horizontal*100,0,vertical * 100));
				}
			}
		}else if(pcControl && (horizontal != 0||vertical != 0)) {
			if (rb.velocity.magnitude >= maxVelocity) {
				rb.velocity = rb.velocity * .9f;
			} else {
				
				rb.AddForce (new Vector3(horizontal*100,0,vertical * 100));
			}
		}else {
			// No input: half the velocity is removed every physics step, stopping the body within
			// a few steps.
			rb.velocity = rb.velocity * .5f;
		}






	}






	void DetectCapsules ()
	{

		colliders = Physics.OverlapSphere (transform.position, range, capsuleMask);
		// Every hit must have an IA component.
		for (int i = 0; i < colliders.Length; i++) {
				// A unit that can melee but finds every melee slot taken falls through to the
				// ranged check; one that can do both goes to melee while a melee slot is free.
				if (colliders [i].GetComponent<IA> ().canMelee) {

						for (int y = 0; y < formationMeleeScript.CategoryFormation0.Length; y++) {
								if (!formationMeleeScript.CategoryComprobator0[y]) {
									Transform pos = formationMeleeScript.CategoryFormation0 [y];
											colliders [i].GetComponent<IA> ().objetive = pos;
                                			colliders [i].GetComponent<IA> ().formationObjetive = pos;
											colliders [i].GetComponent<IA> ().recuted = true;
											colliders [i].GetComponent<IA> ().directionReference = directionReference;
											colliders [i].GetComponent<IA> ().formationScript = formationMeleeScript;
											colliders [i].GetComponent<IA> ().formationNumber = y;
											// Layer 0 takes the unit off capsuleMask's layers
											// unless that mask includes layer 0, so a recruited
											// unit is not picked again.
											colliders [i].gameObject.layer = 0;
											capsules++;
											formationMeleeScript.CategoryComprobator0 [y] = true;
											// At most one unit is recruited per scan.
											colliders = new Collider[0];
									return;
								}
						}
				}
				if (colliders [i].GetComponent<IA> ().canShoot) {
					

					for (int y = 0; y < formationShotDistanceScript.CategoryFormation0.Length; y++) {
						if (!formationShotDistanceScript.CategoryComprobator0[y]) {
							Transform pos = formationShotDistanceScript.CategoryFormation0 [y];
							colliders [i].GetComponent<IA> ().objetive = pos;
							colliders [i].GetComponent<IA> ().formationObjetive = pos;
							colliders [i].GetComponent<IA> ().recuted = true;
							colliders [i].GetComponent<IA> ().directionReference = directionReference;
							colliders [i].GetComponent<IA> ().formationScript = formationShotDistanceScript;
							colliders [i].GetComponent<IA> ().formationNumber = y;
							colliders [i].gameObject.layer = 0;
							capsules++;
							formationShotDistanceScript.CategoryComprobator0 [y] = true;
							colliders = new Collider[0];
							return;
						}
					}
				}
			
		}
	}

	void AddToMeleeFormation ()
	{

	}

	public void MeleeAttack ()
	{

		if (!inCombo) {
			anim.SetTrigger ("Attack4Combo");
			inCombo = true;
			timeCadencyMelee = 0;
			numberCombo++;
		}else if (inCombo&&timeCadencyMelee >= cadencyMelee && numberCombo < comboMax) {
			anim.SetTrigger ("Attack4Combo");
			timeCadencyMelee = 0;
			numberCombo++;
		}






	}
	public void FinalMeleeAttack (RaycastHit[]cols)
	{

		for (int i = 0; i < cols.Length; i++) {
            if (i > 2)
                return;
			// If any coordinate of the hit point is exactly zero, the effect goes to the hit
			// object's position instead of the point.
			if (cols[i].point.x == 0f || cols[i].point.y == 0f || cols[i].point.z == 0f)
			{
				hitParticles[i].transform.position = cols[i].transform.position;
			}else
			{
				hitParticles[i].transform.position = cols[i].point;
			}
			
			hitParticles [i].Play ();
            if (cols[i].transform.GetComponent<IA>())
            {
                cols[i].transform.GetComponent<IA>().PlayerGiveDamage();
            }

            if (cols[i].transform.GetComponent<Vehicle>())
            {
                cols[i].transform.GetComponent<Vehicle>().Damage();
            }

        }



	}

    public void FinalMeleeHeavyAttack(RaycastHit[] cols)
    {

        for (int i = 0; i < cols.Length; i++)
        {
            if (i > 2)
                return;
            if (cols[i].point.x == 0f || cols[i].point.y == 0f || cols[i].point.z == 0f)
            {
                hitParticles[i].transform.position = cols[i].transform.position;
            }
            else
            {
                hitParticles[i].transform.position = cols[i].point;
            }

            hitParticles[i].Play();
            if (cols[i].transform.GetComponent<IA>())
            {
                // Same as FinalMeleeAttack except IA targets take heavy damage and receive
                // directionReference.
                cols[i].transform.GetComponent<IA>().PlayerGiveHeavyDamage(directionReference);
            }

            if (cols[i].transform.GetComponent<Vehicle>())
            {
                cols[i].transform.GetComponent<Vehicle>().Damage();
            }

        }



    }

    public void Damage ()
	{
		// Health keeps falling on hits after death, but the death flag makes the death trigger,
		// PlayerDead and Destroy run only once; the object is removed two seconds later.
		health--;
		GameController.gameController.RefreshHealth ();
		anim.SetTrigger ("Damage");

		if (health <= 0&&!death) {
			death = true;
			anim.SetTrigger ("Death1");
			GameController.gameController.PlayerDead();
			Destroy (gameObject,2);

		}
	}
}
