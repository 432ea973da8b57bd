/*
 * Each frame, the label turns to face the same way as the main camera.
 */
using UnityEngine;

public class LabelController : MonoBehaviour {

	void Start () {
		
	}
	
	void Update () {
        transform.LookAt(transform.position + Camera.main.transform.rotation * Vector3.forward,
            Camera.main.transform.rotation * Vector3.up);

    }
}
