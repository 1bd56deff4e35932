/*
 * Marker placed over a free stack base. Its two setters switch between cannon and machine-gun
 * child objects, so exactly one of them is active after either call. MoveFeedback chooses the mode
 * from the name of the building being moved.
 */
using UnityEngine;

public class WeaponStackIndicator : MonoBehaviour
{
    public GameObject CannonObject;
    public GameObject MachineGunObject;

    public WeaponStackIndicator()
    {

    }

    public void SetCannonMode()
    {
        CannonObject.SetActive(true);
        MachineGunObject.SetActive(false);
    }

    public void SetMachineGunMode()
    {
        CannonObject.SetActive(false);
        MachineGunObject.SetActive(true);
    }
}
