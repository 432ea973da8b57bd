/*
 * Warrior player controller. It sets the WARRIOR class after base setup. Serialization is left
 * entirely to PlayerController.
 */
using Unite;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class WarriorController : PlayerController
{
    private void Awake()
    {
        
    }

    // Use this for initialization
    protected override void Start()
    {
        base.Start();
        // playerClass is assigned after base.Start, so the deck lambda below reads WARRIOR.
        playerClass = PlayerController.Class.WARRIOR;
        if (isLocalPlayer)
        {
            // The deck is generated only on the local player, once GameManager.isReady is true.
            DynamicListener.Await(() => GameManager.isReady, 
                () => { deck.GenerateDeck(playerClass); }, null, true);
        }
    }

    private void UNetVersion()
    {

    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool dirty = false;

        // The return value reports only whether the base wrote changes.
        dirty |= base.OnSerialize(writer, forceAll);

        return dirty;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
    }
}
