/*
 * Enemy vehicle that chases the Player-tagged object until within maxDistance and, while grounded
 * and alive, is pushed by forces held near maxVelocity. Every 0.3 seconds it picks a random
 * collider on mask within DetectionRange as its shooting target. After a random cadency it fires a
 * burst of projectiles on arcs computed to reach that target, and Damage removes it when health
 * runs out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Vehicle : MonoBehaviour {

	[Header("Movement Parameters")]
	public Transform objetive;
	[HideInInspector]
	public Rigidbody rb;
	public Transform moveDirection;
	public float maxVelocity;
	private float maxVelocitySaved;
	public Vector3 randomFinalPos;
	public float distance;
	public float maxDistance;
	private float maxDistanceSaved;
	public Transform moveDirectionShot;
	public float rotationSpeed;
    public float forceMovement = 2000;

    [Header("Ground Parameters")]
	public LayerMask groundMask;
	public float rayGroundLenght;

	[Header("Shot Parameters")]
	public Rigidbody bullet;
	public Transform objetiveToShot;
	public ParticleSystem shotParticles;
	private Vector3 finalVel;
	public int numberBurtsFire;
	public float cadencyMin;
	public float cadencyMax;
	public Transform weaponCannon;
	public float cadency;
	private float timeCadency;
	public AudioSource shotSound;
	int firedBullet;

	[Header("Turret Parameters")]
	public Transform turretTrans;
	public Transform turreDirectionShot;
	public float rotationTurretSpeed;

	[Header("Enemies Detection Parameters")]
	public float DetectionRange;
	public LayerMask mask;
	public Collider[] detectedEnemiesInRange;

	[Header("Health Parameters")]
	public float health;
	public bool death;

	private bool stunned;

	public bool inGround;
	public bool moving;

	void Start () 
	{
		InvokeRepeating ("DetectEnemies", 0.1f, 0.3f);

		rb = GetComponent<Rigidbody> ();
		// Delay before the next burst, rerolled after every shot.
		cadency = Random.Range (cadencyMin, cadencyMax);
		objetive = GameObject.FindGameObjectWithTag ("Player").transform;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (objetive) {

			timeCadency += Time.deltaTime;

			if (timeCadency >= cadency) {
				// Shots come 0.3 seconds apart: with numberBurtsFire 3 they fire at 0.3, 0.6 and
				// 0.9 seconds, and the fourth pass at 1.2 seconds resets the counter without
				// firing.
				StartCoroutine ("BurtsFire");
				timeCadency = 0;
			}

			if (turretTrans) {

				// Only the yaw of the look direction is used, so the turret turns flat toward the
				// target.
				turreDirectionShot.LookAt (objetiveToShot);
				float wantedRotation = turreDirectionShot.eulerAngles.y;
				turretTrans.rotation = Quaternion.Slerp (turretTrans.rotation, Quaternion.Euler (0,wantedRotation,0),Time.deltaTime *rotationTurretSpeed);
			}

		}

		if (objetive != null) {
			
			// distance is refreshed here and read by FixedUpdate to decide whether to keep
			// chasing.
			distance = Vector3.Distance (transform.position, objetive.position);

			if(moving)
			{
				float wantedRotation = moveDirection.eulerAngles.y;
	
	
				transform.rotation = Quaternion.Slerp (transform.rotation, Quaternion.Euler (0, wantedRotation, 0), Time.deltaTime * rotationSpeed);
			}
		}


	}

	void FixedUpdate ()
	{
		
		if (Physics.Raycast (transform.position, -Vector3.up, rayGroundLenght, groundMask)) {
			inGround = true;
            print("00");
		}else
		{
            inGround = false;
		}
				
		// Dead, stunned or airborne vehicles get no force and no braking.
		if (death || stunned||!inGround) {
            return;            
		}
	
		if (objetive != null) {			
                                         
				if (distance >= maxDistance) {
					
						// Chases the player's current position; inside maxDistance it brakes to
						// 80% speed each step and stops turning.
						randomFinalPos = objetive.position;
						moveDirection.LookAt (randomFinalPos);

					rb.AddForce(moveDirection.forward * forceMovement);
                    moving = true;
				}else {
					rb.velocity = rb.velocity*.8f;
                    moving = false;
				}



				// Speed cap: each step at or above maxVelocity keeps only 80% of the velocity.
				if (rb.velocity.magnitude >= maxVelocity) {
					rb.velocity = rb.velocity * .8f;
				}

               
		}


	}

	public void Damage ()
	{
		// When health runs out the vehicle is destroyed and removed from the live enemy formation
		// count, and the round is checked as for a formation. death keeps a second hit in the same
		// frame from counting it again.
		health--;
		if (health <= 0 && !death) {
			death = true;
			Destroy (gameObject);
			GameController.gameController.enemyFormationsGenerated--;
			GameController.gameController.ComprobateRound();
		}
	}


	IEnumerator BurtsFire ()
	{
		

		yield return new WaitForSeconds (.3f);

		if (firedBullet < numberBurtsFire) {
			firedBullet++;
			FireProyectile ();
			StartCoroutine ("BurtsFire");
		} else {
			firedBullet = 0;
		}

	}


	//Disparar proyectil en curva hacia el objetivo
	void FireProyectile ()
	{

		// Muzzle particles play even when there is no target to shoot.
		if (shotParticles) {
			shotParticles.Play ();
		}
		if (!objetiveToShot)
			return;

		shotSound.Play ();
		Rigidbody proyectile = Instantiate (bullet, weaponCannon.position, weaponCannon.rotation);

		#region finalPos
		// Flight time depends on the target: an IA unit or player moving faster than 2 gets 1.5 or
		// 0.8 seconds, shorter meaning a faster, flatter shot, and other matched targets get 2
		// seconds. A target matching none keeps the previous shot's velocity, and later checks
		// overwrite earlier ones.
		if (objetiveToShot.GetComponent<IA> ()) {

			if (objetiveToShot.GetComponent<IA> ().rb.velocity.magnitude > 2)
				finalVel = CalculateVelocity (objetiveToShot.position, weaponCannon.position, 1.5f);
			else
				finalVel = CalculateVelocity (objetiveToShot.position, weaponCannon.position, 2f);


		}

		if (objetiveToShot.GetComponent<Vehicle> ()) {
			finalVel = CalculateVelocity (objetiveToShot.position, weaponCannon.position, 2f);
		}

        if (objetiveToShot.GetComponent<Barricade>())
        {
            finalVel = CalculateVelocity(objetiveToShot.position, weaponCannon.position, 2f);
        }

        if (objetiveToShot.GetComponent<Player> ()) {

			if (objetiveToShot.GetComponent<Player> ().rb.velocity.magnitude > 2)
				finalVel = CalculateVelocity (objetiveToShot.position, weaponCannon.position, .8f);
			else
				finalVel = CalculateVelocity (objetiveToShot.position, weaponCannon.position, 2f);
		}

		#endregion


		proyectile.velocity = finalVel;
		cadency = Random.Range (cadencyMin, cadencyMax);
		timeCadency = 0;
	}

	Vector3 CalculateVelocity (Vector3 target, Vector3 origin, float time)
	{
		Vector3 distance = target - origin;
		Vector3 distanceXZ = distance;
		distanceXZ.y = 0;

		float sY = distance.y;
		float sXZ = distanceXZ.magnitude;

		float Vxz = sXZ / time;
		// Worked example: 10 units away on the ground plane, same height, time 2 and gravity 9.81
		// give 5 horizontally and 0 + 0.5 × 9.81 × 2 = 9.81 upward.
		float Vy = (sY / time) + (0.5f * Mathf.Abs (Physics.gravity.y) * time);

		Vector3 result = distanceXZ.normalized;
		result *= Vxz;
		result.y = Vy;

		return result;
	}

	void DetectEnemies ()
	{

		detectedEnemiesInRange = Physics.OverlapSphere (transform.position, DetectionRange, mask);




		// With nothing in range the previous target is kept, even if it has left the range.
		if(detectedEnemiesInRange.Length > 0)
				objetiveToShot = detectedEnemiesInRange [Random.Range (0, detectedEnemiesInRange.Length)].transform;

	}

}
