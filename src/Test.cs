/*
 * Each Fire1 press spawns the bullet at pos with a velocity that reaches objetive in two seconds
 * under gravity.
 */
using UnityEngine;

public class Test : MonoBehaviour {

	public Transform pos;
	public Transform objetive;
	public Rigidbody bullet;

	void Start () 
	{
		
	}

	void Update () 
	{
		if (Input.GetButtonDown ("Fire1")) {
			bullet = Instantiate(bullet,pos.position,Quaternion.identity);
			Vector3 finalVel = CalculateVelocity (objetive.position, pos.position, 2);
			bullet.velocity = finalVel;

		}

	}

	Vector3 CalculateVelocity(Vector3 target, Vector3 origin, float time)
	{
		Vector3 distance = target - origin;
		Vector3 distanceXZ = distance;
		distanceXZ.y = 0;

		float sY = distance.y;
		float sXZ = distanceXZ.magnitude;

		float Vxz = sXZ / time;
		// Adding half g times t cancels the height gravity takes away, so the arc is at height sY
		// when time runs out.
		float Vy = (sY / time) + (0.5f * Mathf.Abs(Physics.gravity.y) * time);

		Vector3 result = distanceXZ.normalized;
		result *= Vxz;
		result.y = Vy;

		return result;
	}

}
