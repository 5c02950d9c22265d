/*
 * Holds ten formation slot transforms beside ten parallel flags.
 */
using UnityEngine;

public class FormationsManager : MonoBehaviour
{
    public Transform[] CategoryFormation0 = new Transform[10];
    public bool[] CategoryComprobator0 = new bool[10];
}
