/*
 * Moves a camera rig toward a target each physics step and, while the game is in its stay state,
 * lets the player drag traps with the mouse or the first touch. Update chooses the input path from
 * pcControls. Both paths raycast from the main camera: they grab an object on the draggable layer
 * if none is held, then move the held one onto the point hit on the placement layer. The grab
 * persists across frames in selectedTrap until the press ends.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    public Transform objetive;
    public Transform cameraTrans;
    private Vector3 position;
    public float speed;

    private Vector3 reference = Vector3.zero;
    [Header("Grab an place Traps Settings")]
    public LayerMask objetiveDraggableLayer;
    public LayerMask objetivePosLayer;
    private RaycastHit hit;
    public Transform selectedTrap;

    public GameObject endGameMenu;
    [Header("Controls")]
    public bool pcControls;


    void Start()
    {
        
    }

    private void Update()
    {
        if (pcControls)
        {
            PCcontrols();
        }
        else
        {
            Androidcontrols();
        }

    }

    void PCcontrols()
    {
        if (Input.GetButton("Fire1") && GameController.gameController.stayState)
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out hit, 100, objetiveDraggableLayer) && !selectedTrap)
            {
                selectedTrap = hit.transform;

            }
            if (Physics.Raycast(ray, out hit, 100, objetivePosLayer) && selectedTrap)
            {
                // Lifts the trap 0.8 units above the surface point, so a hit at y = 0 places it at
                // y = 0.8.
                Vector3 pos = new Vector3(hit.point.x, hit.point.y + 0.8f, hit.point.z);
                selectedTrap.position = pos;
            }
        }
        else if (Input.GetButtonUp("Fire1"))
        {
            selectedTrap = null;            
        }
    }

    void Androidcontrols()
    {
        if (Input.touchCount > 0 && GameController.gameController.stayState)
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.touches[0].position);
            if (Physics.Raycast(ray, out hit, 100, objetiveDraggableLayer) && !selectedTrap)
            {
                selectedTrap = hit.transform;

            }
            if (Physics.Raycast(ray, out hit, 100, objetivePosLayer) && selectedTrap)
            {
                Vector3 pos = new Vector3(hit.point.x, hit.point.y + 0.8f, hit.point.z);
                selectedTrap.position = pos;

            }
        }
        else
        {
            // Unlike the PC path, any frame with no touch, or outside the stay state, drops the
            // held trap at once.
            selectedTrap = null;
        }
    }

    private void FixedUpdate()
    {
        if (objetive)
        {
            position = objetive.TransformPoint(0, 0, 0);
            // Smoothing time is deltaTime plus smoothDeltaTime times speed, so a larger speed
            // follows more slowly; at 0.02 s frames and speed 5 it is 0.02 + 0.1 = 0.12 s.
            transform.position = Vector3.SmoothDamp(transform.position, position, ref reference, Time.deltaTime + Time.smoothDeltaTime * speed);
        }
    }
}
