using UnityEngine;

public partial class NetworkSpaceshipBullet : MonoBehaviour
{
    //A Bullet has an owner which is of the Type NetworkSpaceship.
    //Since we give a reference to it we are able to later access its variables.
    public NetworkSpaceship owner;
    public Vector3 originalDirection;

    //This method is called upon start of the managing object. It sets up the starting conditions by
    //first making sure that the bullet gets destroyed after 3 seconds.
    //Then it sets its velocity and forward direction for movement.
    void Start()
    {
        // Bullets that hit nothing are still removed after three seconds.
        Destroy(this.gameObject, 3);
        // Speed scales with the length of originalDirection, so a unit vector gives 200 units per
        // second.
        this.GetComponent<Rigidbody>().velocity = originalDirection * 200;
        this.transform.forward = originalDirection;
    }



    //OnCollisionEnter() Gets triggered when the object this script is attached to collides with another collider.
    //The bullet is then destroyed.
    void OnCollisionEnter()
    {
        Destroy(this.gameObject);
    }

}
