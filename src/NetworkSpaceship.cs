using UnityEngine;

/// <summary>
/// The owner of a NetworkSpaceshipBullet.
/// </summary>
public class NetworkSpaceship : MonoBehaviour
{
}
