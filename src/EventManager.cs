/*
 * Turn and match events: each method raises its event, and at least one handler must be subscribed
 * before it is called.
 */
using UnityEngine;
using UnityEngine.Networking;

public class EventManager : MonoBehaviour
{
    public delegate void StartOfTurn();
    public event StartOfTurn OnTurnStart;
    public delegate void EndOfTurn();
    public event EndOfTurn OnTurnEnd;
    public delegate void EndOfMatch();
    public event EndOfMatch OnMatchEnd;

    public void EndTurn()
    {
        OnTurnEnd();
    }

    public void StartTurn()
    {
        OnTurnStart();
    }
    
    public void EndMatch()
    {
        OnMatchEnd();
    }
}
