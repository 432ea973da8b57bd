/*
 * Moves this object 0.02 units along its local up axis each frame and destroys it after a 0.7
 * delay.
 */
using UnityEngine;
using Unite;

public class Popup : MonoBehaviour
{
    private Transform popupPrefab;

    void Start()
    {
        DynamicListener.CallDelayed(0.7f, true, () =>
        {
            Destroy(gameObject);
        });
    }

    void Update()
    {
        transform.Translate(0, 0.02f, 0);
    }

}
