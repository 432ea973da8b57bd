/*
 * Drives one spawned ability effect: SetUp records the caster and a target point, then Update
 * moves or tracks the object according to its Type and destroys it when the effect ends.
 * Projectiles fly forward until they have covered travelDistance from origin. MELEE waits for its
 * child particle system to empty, BUFF follows the caster until thornmail turns run out, and BASIC
 * is removed on the first Update. Every type except NONE sets AbilityController.reachedDest:
 * projectiles set it on arrival, and the others set it during SetUp.
 */
using UnityEngine;
using Unite;

public class Ability : MonoBehaviour
{
    public float speed = 20f;
    public float height;
    public enum Type
    {
        NONE = 0,
        FROM_PLAYER = 1,
        FROM_ABOVE = 2,
        MELEE = 3,
        BUFF = 4,
        BASIC = 5
    }

    public Type type;

    Vector3 origin = Vector3.zero;
    Vector3 destination = Vector3.zero;

    float currDistance = 0f;
    float travelDistance = 0f;

    ParticleSystem pSystem = null;

    PlayerController player = null;

    /// <summary>
    /// Stays false until SetUp finishes, so Update does nothing for an object that was never set
    /// up.
    /// </summary>
    bool setup = false;
    /// <summary>
    /// Set only by the callback given to DynamicListener.Await, so a buff is not removed before
    /// thornmail turns have been seen above zero.
    /// </summary>
    bool checkBuff = false;

    void OnDestroy()
    {
    }

    void Awake()
    {
        if (transform.childCount > 0)
        {
            // Only the first child is read, and MELEE uses this particle system to decide when to
            // destroy the object.
            pSystem = transform.GetChild(0).GetComponent<ParticleSystem>();
        }
    }

    void Update()
    {
        if (!setup)
        {
            return;
        }

        if (type == Type.FROM_PLAYER || type == Type.FROM_ABOVE)
        {
            transform.position += transform.forward * speed * Time.deltaTime;

            currDistance = Vector3.Distance(origin, transform.position);

            // Distance is measured from origin rather than summed per frame, so an overshoot on
            // the last frame still ends the flight.
            if (currDistance >= travelDistance)
            {
                AbilityController.reachedDest = true;
                
                Destroy(gameObject);
                
            }
        }
        else if (type == Type.MELEE)
        {

            if (pSystem.particleCount == 0)
            {
                Destroy(gameObject);
            }

        }
        else if (type == Type.BUFF)
        {

            transform.position = player.transform.position;

            if (player.thornmailTurns <= 0 && checkBuff)
            {
                checkBuff = false;
                Destroy(gameObject);
            }

        }

        else if (type == Type.BASIC)
        {
            Destroy(gameObject);
        }
    }

    public void SetUp(string ability, Vector3 finalPos, PlayerController caster)
    {
        player = caster;

        switch (type)
        {
            case Type.NONE:
                break;
            case Type.FROM_PLAYER:
                // Example: a caster at (0,0,0) and finalPos (3,0,4) give origin (0,2,0),
                // destination (3,2,4) and travelDistance 5, which is covered in 0.25 s at speed
                // 20.
                height = 2f;
                origin = new Vector3(transform.position.x, transform.position.y + height, transform.position.z);
                destination = finalPos;
                destination.y += height;
                transform.position = origin;
                transform.LookAt(destination);
                currDistance = 0f;
                travelDistance = Vector3.Distance(transform.position, destination);
                break;
            case Type.FROM_ABOVE:
                height = 20f;
                // Starts 20 units straight above the target, so travelDistance is 20 and the
                // projectile falls vertically.
                origin = new Vector3(finalPos.x, finalPos.y + height, finalPos.z);
                destination = finalPos;
                transform.position = origin;
                transform.LookAt(destination);
                currDistance = 0f;
                travelDistance = Vector3.Distance(transform.position, destination);
                break;
            case Type.MELEE:
                height = 1f;
                origin = new Vector3(transform.position.x, transform.position.y + height, transform.position.z);
                transform.position = origin;
                AbilityController.reachedDest = true;
                break;
            case Type.BUFF:
                DynamicListener.Await(() => player.thornmailTurns > 0, () => checkBuff = true, null, true);
                AbilityController.reachedDest = true;
                break;
            case Type.BASIC:
                AbilityController.reachedDest = true;
                break;
            default:
                break;
        }

        setup = true;
    }
}
