/*
 * Sets up the mage player. After the base setup it marks the class as mage, and for the local
 * player only, it waits until GameManager.isReady before generating a deck for that class.
 */
using UnityEngine;
using UnityEngine.Networking;
using Unite;

public class MageController : PlayerController
{
    void Awake ()
    {

    }

    protected override void Start()
    {
        base.Start();

        // Set before the deferred GenerateDeck call reads it.
        playerClass = Class.MAGE;

        if (isLocalPlayer)
        {
            DynamicListener.Await(
                () => { return GameManager.isReady; },
                () =>
                {
                    deck.GenerateDeck(playerClass);
                }
            );
        }
    }

    void UNetVersion()
    {
    }

    /// <summary>
    /// Adds no data of its own; both serialization directions defer to the base class.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool result = false;
        result = base.OnSerialize(writer, forceAll);
        return result;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
    }
}
