/*
 * Sets up the main menu: it clears game-wide flags, records the chosen character and player name
 * in PlayerInfo, and loads the lobby scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MainMenuController : MonoBehaviour {

	public Button mageButton;
	public Button rogueButton;
	public Button warriorButton;
	public InputField playerNameInput;

	void Awake ()
	{
		GameManager.isReady = false;
		GameManager.mapSetupDone = false;
		// Any LobbyManager object already in the scene is destroyed when this menu loads.
		var duplicate = GameObject.Find("LobbyManager");

		if(duplicate != null)
		{
			Destroy(duplicate);
		}
		PlayerInfo.playerName = "Player 1";
		PlayerInfo.selectedCharacterIndex = 0;
		GameObject.Find ("CloseButton").GetComponent<Button>().onClick.AddListener(()=> {
			Debug.Log("Quitting the game");
			Application.Quit();
		});
	}

	public void ChangeCharacter(int index){
		PlayerInfo.selectedCharacterIndex = index;
	}

	public void Play(){
		// An empty name field falls back to the default "Player 1".
		if (playerNameInput.text == string.Empty) {
			PlayerInfo.playerName = "Player 1";
		} else {
			PlayerInfo.playerName = playerNameInput.text;
		}
		SceneManager.LoadScene ("LobbyScene");
	}
}
