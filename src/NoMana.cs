/*
 * Shows this object, then hides it again through DynamicListener.CallDelayed after a delay of 1.
 */
using UnityEngine;
using Unite;

public class NoMana : MonoBehaviour
{
    public void ActiveNotification()
    {
        gameObject.SetActive(true);

        DynamicListener.CallDelayed(1, true, () => { gameObject.SetActive(false); });
    }
}
