/*
 * Counts down health on each hit and hides the barricade when it runs out; a separate drag
 * indicator is shown or hidden on request.
 */
using UnityEngine;

public class Barricade : MonoBehaviour
{
    public int health;
    public GameObject dragIndicator;

    public void Damage()
    {
        health--;

        // Because the check uses <=, a barricade that starts at zero or less is hidden on its
        // first hit.
        if (health <= 0)
        {
            gameObject.SetActive(false);
        }
    }

    public void DissableDragIndicator()
    {
        dragIndicator.SetActive(false);
    }

    public void ActivateDragIndicator()
    {
        dragIndicator.SetActive(true);
    }
}
