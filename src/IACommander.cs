/*
 * Moves a formation anchor toward the object tagged Player and keeps count of its surviving units.
 * Update slides and turns the anchor while it is at least maxDistance away. IA units call
 * LossEntity when they die, and an enemy formation that reaches zero tells GameController to
 * re-check the round.
 */
using UnityEngine;

public class IACommander : MonoBehaviour
{
    public Transform objetive;

    public float speed;

    public float distance;
    public float maxDistance;

    public Transform moveDirection;

    [Header("Entiti Control")]
    public bool thisFormationIsEnemy;
    public int enemies;

    void Start()
    {
        objetive = GameObject.FindGameObjectWithTag("Player").transform;
    }

    void Update()
    {
        if (objetive)
        {
            // distance is measured after the move, so this test uses last frame's value.
            if (distance >= maxDistance)
            {
                transform.position = Vector3.MoveTowards(transform.position, objetive.position, Time.deltaTime * speed);
            }

            distance = Vector3.Distance(transform.position, objetive.position);

            moveDirection.LookAt(objetive);
            float yRotatioN = moveDirection.eulerAngles.y;
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(0.0f, yRotatioN, 0.0f), Time.deltaTime * 5);
        }
    }

    public void LossEntity()
    {
        enemies--;

        if (thisFormationIsEnemy && enemies <= 0)
        {
            GameController.gameController.enemyFormationsGenerated--;
            GameController.gameController.ComprobateRound();
        }
    }
}
