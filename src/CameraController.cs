/*
 * Places the camera at offset_x, height and offset_z from a target. In POINT2POINT mode,
 * MoveCamera computes actualTarget and LateUpdate eases toward it until within 0.01 units, then
 * snaps and clears moving. In FOLLOWING mode, LateUpdate copies the player's position plus the
 * offsets every frame. ElevateCamera reuses actualTarget to pull the camera back along its view
 * direction by elevation, or push it forward again, toggling isElevated on arrival. TeleportCamera
 * jumps straight to the offset position.
 */
using UnityEngine;

public partial class CameraController : MonoBehaviour
{

    public Transform player;

    public float height = 10.0f;

    public float elevation = 10.0f;

    public float offset_x = -20.0f;

    public float offset_z = -20.0f;

    public float targetPosX = 0.0f;

    public float targetPosZ = 0.0f;

    public float movSpeed = 1.0f;

    public float elevSpeed = 1.0f;

    [HideInInspector]
    public bool moving = false;

    [HideInInspector]
    public bool elevating = false;

    [HideInInspector]
    public bool isElevated = false;

    public float rayDistance = 100.0f;

    /// <summary>
    /// Shared by the move and elevation branches of LateUpdate, so a call to MoveCamera or
    /// ElevateCamera replaces the goal set by the other.
    /// </summary>
    private Vector3 actualTarget;

    public enum CamType
    {
        POINT2POINT = 0,
        FOLLOWING = 1
    }

    public CamType type = CamType.POINT2POINT;

    // Use this for initialization
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
    }

    void LateUpdate()
    {	  		
        if( elevating )
        {
            if( Vector3.Distance(transform.position, actualTarget) >= 0.01f )
            {
                // Lerp by elevSpeed * deltaTime covers a fraction of the remaining gap each frame,
                // for example about 1.7% at 60 fps with speed 1, so motion slows near the target
                // and the 0.01 threshold ends it.
                transform.position = Vector3.Lerp(transform.position, actualTarget, elevSpeed * Time.deltaTime);
            }
            else
            {
                transform.position = new Vector3(actualTarget.x, actualTarget.y, actualTarget.z);
                // Toggled rather than set, because the same path both raises and lowers the
                // camera.
                isElevated = !isElevated;
              
                elevating = false;
            }
        }

        if ( type == CamType.POINT2POINT && moving )
        {
            if (Vector3.Distance(transform.position, actualTarget) >= 0.01f)
            {
                transform.position = Vector3.Lerp(transform.position, actualTarget, movSpeed * Time.deltaTime);
            }
            else
            {
                transform.position = new Vector3( actualTarget.x, actualTarget.y, actualTarget.z );
              
                moving = false;
            }
        }
        else if( type == CamType.FOLLOWING )
        {
            // The camera keeps the offsets from the player, as MoveCamera and TeleportCamera place it.
            transform.position = new Vector3( player.position.x + offset_x, player.position.y + height, player.position.z + offset_z );
        }
    }

    public void MoveCamera( Transform target )
    {
        if( !moving && type == CamType.POINT2POINT )
        {
            moving = true;
            // The computed target ignores elevation, so the camera arrives unelevated.
            isElevated = false;

            targetPosX = target.position.x + offset_x;
            targetPosZ = target.position.z + offset_z;

            actualTarget = new Vector3(targetPosX, target.position.y + height, targetPosZ);
        }
    }

    public void TeleportCamera(Transform target)
    {
        targetPosX = target.position.x + offset_x;
        targetPosZ = target.position.z + offset_z;

        transform.position = new Vector3(targetPosX, target.position.y + height, targetPosZ);
    }

    public void ElevateCamera()
    {
        if (!elevating)
        {
            elevating = true;

            if (isElevated)
            {
                // Example: with elevation 10, an unelevated camera backs off 10 units opposite its
                // forward vector, and the next call moves it 10 units forward again.
                actualTarget = transform.position + transform.forward * elevation;
            }
            else
            {
                actualTarget = transform.position - transform.forward * elevation;
            }
        }
    }
}
