/*
 * Shows the turn panel: one name label per GameManager player, a green highlight on the active
 * player, and a fading turn-started or turn-ended notice. Setup must run before the other methods,
 * since it builds the label list and finds the notice text. Labels are matched to players only by
 * their text. Two players with the same name would therefore both turn green, and only the first
 * label would be removed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UITurnController : MonoBehaviour
{
    public GameObject namePrefab;
    public List<Text> playersNames;

    Text turnNotification;

    void Start()
    {

    }

    void Update()
    {

    }

    public void Setup()
    {
        playersNames = new List<Text>();

        turnNotification = GameManager.UIController.generalCanvas.transform.Find("TurnNotifier").GetComponent<Text>();
        // The notice starts invisible, and NotifyTurn shows it and then fades it out.
        turnNotification.GetComponent<CanvasRenderer>().SetAlpha(0);

        for (int i = 0; i < GameManager.Instance.players.Count; i++)
        {
            GameObject nameInstance = Instantiate(namePrefab, transform.Find("PlayersNames"));
            nameInstance.GetComponent<Text>().text = GameManager.Instance.players[i].playerName;
            playersNames.Add(nameInstance.GetComponent<Text>());
            // Index i is the label just added, because the list is emptied at the start of Setup.
            playersNames[i].color = Color.white;
        }
    }

    public void UpdateUITurn(string activePlayer)
    {
        for (int i = 0; i < playersNames.Count; i++)
        {
            // Unity's == null is true for destroyed objects, so those labels are skipped.
            if (playersNames[i] == null)
            {
                continue;
            }
            if (playersNames[i].text == activePlayer)
            {
                playersNames[i].color = Color.green;
            }
            else
            {
                playersNames[i].color = Color.white;
            }
        }
    }

    public void RemovePlayer(string deadPlayer)
    {
        Text playerTextToRemove = null;

        for (int i = 0; i < playersNames.Count; i++)
        {
            if (playersNames[i].text == deadPlayer)
            {
                playerTextToRemove = playersNames[i];
                // Breaking right after Remove stops the loop from running on with shifted indices,
                // so at most one label goes.
                playersNames.Remove(playersNames[i]);
                break;
            }
        }

        if (playerTextToRemove != null)
        {
            Destroy(playerTextToRemove.gameObject);
        }
    }

    public void NotifyTurn(bool turnStart)
    {
        if (turnStart)
        {
            turnNotification.text = "TURN STARTED";
        }
        else
        {
            turnNotification.text = "TURN ENDED";
        }

        // Alpha is reset to 1 first, so each call fades the notice from fully visible to 0 over
        // one second in scaled time.
        turnNotification.GetComponent<CanvasRenderer>().SetAlpha(1);
        turnNotification.CrossFadeAlpha(0, 1, false);
    }
}
