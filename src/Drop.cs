/*
 * A networked pickup that the server destroys as soon as an object tagged Player enters its
 * trigger collider.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Drop : NetworkBehaviour {

    /////////////////////////////////////// NETWORK VARIABLES
    private readonly SyncListString cards = new SyncListString();

    /////////////////////////////////////// OVERRIDES
    void Start () {
		
	}
	
	void Update () {
		
	}

    [ServerCallback]
    private void OnTriggerEnter(Collider other)
    {
        if (!NetworkServer.active)
            return;
        
        if(other.gameObject.tag == "Player")
        {
            // Destroying through NetworkServer removes the drop on every client as well.
            NetworkServer.Destroy(this.gameObject);
        }
    }
}
