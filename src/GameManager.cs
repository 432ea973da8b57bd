/*
 * Runs one networked turn-based match and gives other code static access to its controllers
 * through a lazily found singleton. Players join, each reports a spawn position, and once the
 * server has counted every player as ready it sends one player order to all clients and moves to
 * MATCH_START. State changes are set on the server and broadcast by RPC, and each client then runs
 * StartMatch or FinishMatch locally. During the match the server rotates the active player, keeps
 * a match clock that ticks once per second, and ends the match when only one player is left alive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Prototype.NetworkLobby;
using Unite;

public class GameManager : NetworkBehaviour
{
	//#region Instantiate <Singleton>
	[NonSerialized]
	public static bool isReady;
	[NonSerialized]
	public static bool mapSetupDone;
	private static GameManager instance;
	private MapController mapController;
	private UIController uiController;
	private AbilityController abilitesController;
	private EventManager eventManager;
	//#region GameManager
	[Header("Players Management")]
	public List<PlayerController> players = new List<PlayerController>();
	private PlayerController activePlayer;
	public PlayerController localPlayer;

	[Header("Network SyncVars")]
	[SyncVar]
	public int activePlayerIndex;
	/// <summary>
	/// With a hook set, the client-side value is written by OnPlayerReady.
	/// </summary>
	[SyncVar(hook = "OnPlayerReady")]
	public int playersReady;
	[SyncVar]
	public GameState gameState;

	private Card[] warriorCards;
	private Card[] mageCards;
	private Card[] rogueCards;
	private Card[] basicCards;

	[NonSerialized][Header("Network SyncVars")]
	public List<Chest> chests = new List<Chest>();
	private float matchTime;
	public GameMode gameMode = GameMode.SURVIVAL;
	public int defaultLayer = 0;
	//#endregion


	public static GameManager Instance 
	{
		get 
		{
			// Every static accessor goes through Assure, so it works even if called before this
			// object's own Awake.
			Assure ();
			return instance;
		}
	}
	public static MapController MapController
	{
		get
		{
			Assure ();
			return instance.mapController;
		}
	}
	public static EventManager EventManager
	{
		get
		{
			Assure ();
			return instance.eventManager;
		}
	}
	public static UIController UIController
	{
		get
		{
			Assure ();
			return instance.uiController;
		}
	}
    public static AbilityController AbilitiesController
    {
        get
        {
            Assure();
            return instance.abilitesController;
        }
    }
	//#endregion

	void Awake () 
	{
		DynamicDebug.DebugMode = DynamicDebug.Mode.RELEASE;
		instance = this;
		playersReady = 0;
		players = new List<PlayerController> ();
		// The controllers are taken from this same GameObject, so they must sit beside
		// GameManager.
		eventManager = GetComponent<EventManager>();
		mapController = GetComponent<MapController>();
		uiController = GetComponent<UIController>();
		abilitesController = GetComponent<AbilityController>();
		// Each class has its own card pool loaded from a Resources subfolder; GenerateCard draws
		// from these arrays.
		warriorCards = Resources.LoadAll<Card> ("Cards/Warrior");
		mageCards = Resources.LoadAll<Card> ("Cards/Mage");
		rogueCards = Resources.LoadAll<Card> ("Cards/Rogue");
		basicCards = Resources.LoadAll<Card> ("Cards/Basic");
		GameManager.isReady = true;
	}

	void Start()
	{
		if(isServer)
		{
			SpawnChests(); // This function should only run in the server
		}
		// Covers are not network-spawned, so every peer builds its own copy.
		SpawnCovers();
		GameManager.mapSetupDone = true;
	}

	void Update()
	{
	}

	void OnEnable()
	{
	}

	void OnDisable()
	{
	}

	public IEnumerator MatchTimeCoroutine()
	{
		this.matchTime = 0f;
		int floorTime = Mathf.FloorToInt(this.matchTime);
		while(gameState < GameState.MATCH_FINISHED)
		{
			yield return null;
			this.matchTime += Time.deltaTime;
			int newFloorTime = Mathf.FloorToInt(this.matchTime);
			if(newFloorTime != floorTime)
			{
				floorTime = newFloorTime;
				RpcUpdateMatchTime(floorTime);
			}
		}
	}


	public static void Assure()
	{
		// If no instance has been set yet, finds the scene's GameManager and runs its Awake
		// directly, which sets instance.
		if (instance == null) 
		{
			FindObjectOfType<GameManager>().Awake ();
		}
	}

	public bool PlayerAbove(Vector2Int pos){
		bool isAbove = false;
		foreach (PlayerController player in players) {
			if (player.currentMapPos == pos) {
				isAbove = true;
				break;
			}
		}
		return isAbove;
	}

	public void SpawnReady()
	{
		// On a client the position goes to the server by command; the host counts itself directly.
		// When the count equals the number of players, the server's name order is broadcast so
		// every client lists players the same way, and then the match starts.
		Vector2 pos = mapController.GetSpawnPos (uiController.spawnZone);

		if(!isServer)
		{
			localPlayer.CmdPlayerReady(pos);
		}
		else
		{
			playersReady +=1;
			localPlayer.currentMapPos = pos;
			if (playersReady == players.Count) 
			{
				string[] _playerNamesCache = GetPlayersList();
				RpcReorderPlayers(_playerNamesCache);
				ServerEnterGameState(GameState.MATCH_START, "Match Starting");
			}
		}
	}

	public string[] GetPlayersList()
	{
		string[] _playerNamesCache = new string[players.Count];
		for(int i = 0; i < players.Count; i++)
		{
			_playerNamesCache[i] = players[i].playerName;
		}
		return _playerNamesCache;
	}

	public GameState GetState()
	{
		return gameState;
	}

	public void SetState(GameState newState)
	{
		gameState = newState;
	}

	public void AddPlayer(PlayerController player){
		players.Add (player);
	}

	/// <summary>
	/// Runs on every client after MATCH_START arrives. Only the server starts the clock and the
	/// first turn, and ServerSetActivePlayer(true) always begins with the player at index 0.
	/// </summary>
	public void StartMatch()
	{
		uiController.spawnMapCanvas.SetActive (false);
		uiController.uiTurns.Setup ();

		foreach(PlayerController player in players)
		{
			player.SetInitialPos ();
		}
		if(isServer)
		{
			StartCoroutine (MatchTimeCoroutine ());
			ServerSetActivePlayer (true);
		}
		SetState (GameState.MATCH_IN_PROGRESS);
	}

	public void FinishMatch()
	{

		// A local player who still has health points when the match ends is reported as alive. On
		// the server the exit option appears after a one-second delay.
		if (localPlayer.healthPoints > 0) 
		{
			localPlayer.PlayerAlive ();
		}

		if(isServer)
		{
			DynamicListener.CallDelayed(1f, true, () =>
			{
				uiController.ToggleExit (true);
			});
		}
	}

	public void RemovePlayer(PlayerController toRemove)
	{
		// Null or unknown players are ignored, so calling this twice for the same player does
		// nothing more.
		if(toRemove != null && players.Contains (toRemove))
		{
			players.Remove (toRemove);
			uiController.uiTurns.RemovePlayer (toRemove.playerName);
		}
	}

	public Card GenerateCard(PlayerController.Class? pClass)
	{
		if (pClass == null)
			return null;
		Card toReturn = null;
		int randomCard = 0;
		float p = UnityEngine.Random.value;
		if (p < 0.6f) {
			switch (pClass) {
			case PlayerController.Class.WARRIOR:
				randomCard = Mathf.FloorToInt (UnityEngine.Random.Range (0, warriorCards.Length)); // Select the cardIndex Random
				toReturn = warriorCards [randomCard];
				break;
			case PlayerController.Class.MAGE:
				randomCard = Mathf.FloorToInt (UnityEngine.Random.Range (0, mageCards.Length)); // Select the cardIndex Random
				toReturn = mageCards [randomCard];
				break;
			case PlayerController.Class.ROGUE:
				randomCard = Mathf.FloorToInt (UnityEngine.Random.Range (0, rogueCards.Length)); // Select the cardIndex Random
				toReturn = rogueCards [randomCard];
				break;
			}
		} else {
			
			randomCard = Mathf.FloorToInt (UnityEngine.Random.Range (0, basicCards.Length)); // Select the cardIndex Random
			toReturn = basicCards [randomCard];
		}
		return toReturn;
	}

	public void SpawnCovers()
	{
		for(int i = 0; i < mapController.coverTiles.Count; i++)
		{
			GameObject cover = Instantiate(mapController.coverPrefab);
			mapController.coverTiles [i].obstacleAbove = cover;
			// Each cover is offset by -1.5 on x and z from its tile and recorded on the tile as
			// obstacleAbove.
			cover.transform.position = new Vector3 (mapController.coverTiles [i].transform.position.x - 1.5f,
				mapController.coverTiles [i].transform.position.y,
				mapController.coverTiles [i].transform.position.z -1.5f);
			cover.transform.SetParent (GameObject.Find ("Covers").transform);
		}
	}

	public void onTurnEnd()
	{
		// Advances the index and wraps it, so with 3 players index 2 moves to 0.
		activePlayerIndex = activePlayerIndex + 1;
		if(activePlayerIndex >= players.Count)
		{
			activePlayerIndex = 0;
		}
		eventManager.StartTurn();
	}

    public void onTurnStart()
    {
		
    }

	public void onMatchEnd()
	{
		Debug.Log ("Match Ended");
	}

	public void OnPlayerReady(int ready)
	{
		// Writes the received value into the field.
		playersReady= ready;
	}

	//#region SERVER FUNCTIONS

	[Server]
	public void SpawnChests()
	{    
		for(int i = 0; i < mapController.chestTiles.Count; i++)
		{
			// Uses the lobby manager's registered spawn prefab at index 4 and spawns it on the
			// network so clients receive it.
			GameObject chest = GameObject.Instantiate(LobbyManager.s_Singleton.spawnPrefabs[4]);
			chest.GetComponent<Chest>().position = MapController.chestTiles[i].position;
			NetworkServer.Spawn (chest);
		}
	}

	[Server]
	public void ServerEnterGameState(GameState newState, string message, float delay = 0f)
	{
		// After the delay, the synced state is set on the server and the same state is sent to
		// clients, where ClientHandleState acts on it.
		DynamicListener.CallDelayed(delay, false, () =>
		{
			gameState = newState;
			RpcGameState(newState, message);
		});
	}

	[Server]
	public void ServerNextGameState(string method)
	{
		// Calls a method of this behaviour by name, with no delay.
		base.Invoke (method, 0f);
	}

	[Server]
	public void ServerSetActivePlayer(bool start)
	{
		if(gameState == GameState.MATCH_FINISHED)
			return;
		// This local shadows the synced field. When this is not the first turn,
		// ServerGetActivePlayerIndex advances the field and the local takes the returned value.
		int activePlayerIndex = 0;
		if(!start){ //Setting the current player to inactive
			activePlayerIndex = ServerGetActivePlayerIndex();
			RpcEndturn (activePlayer.gameObject.GetComponent<NetworkIdentity> ());
		}
		//Setting the activePlayer to active
		activePlayer = players[activePlayerIndex];
		activePlayer.inTurn = true;
		RpcStartTurn (activePlayer.gameObject.GetComponent<NetworkIdentity> ());

		// This checks the field, not the local. Each time the turn order wraps back to index 0,
		// the death zone spreads on all clients, so it moves once per round.
		if(this.activePlayerIndex == 0)
		{
			RpcPropagateDeathZone();
		}
	}

	[Server]
	public int ServerUpdateActivePlayerIndex()
	{
		// Steps the index back one, wrapping to the last player.
		if(activePlayerIndex - 1 < 0)
		{
			activePlayerIndex = players.Count - 1;
		} 
		else 
		{
			activePlayerIndex = activePlayerIndex - 1;
		}
		return this.activePlayerIndex;
	}

	[Server]
	public int ServerGetActivePlayerIndex()
	{
		if(activePlayerIndex + 1 < players.Count)
		{
			activePlayerIndex = activePlayerIndex + 1;
		} 
		else 
		{
			activePlayerIndex = 0;
		}
		DynamicDebug.Log ("Active Player Index: " + this.activePlayerIndex, Color.black);
		return this.activePlayerIndex;
	}
	//#endregion

	//#region CLIENT FUNCTIONS

	[Client]
	private void ClientHandleState(GameState newState, string message)
	{
		gameState = newState;
		switch(gameState)
		{
		case GameState.MATCH_INIT:
			break;
		case GameState.MATCH_SPAWN:				
			break;
		case GameState.MATCH_START:
			StartMatch ();
			break;
		case GameState.MATCH_IN_PROGRESS:
			break;
		case GameState.MATCH_FINISHED:
			FinishMatch ();
			break;
		default:
			break;
		}
	}
	//#endregion

	//#region COMMAND

	[Command]
	public void CmdCheckGameState()
	{
		int playersDead = 0;
		foreach(PlayerController player in players)
		{
			if(player.healthPoints <= 0)
			{
				playersDead++;
			}
		}
		// The match ends only when the number of dead players is exactly one less than the player
		// count. For example, with 4 players, 3 dead ends it.
		if (playersDead == players.Count - 1) 
		{
			ServerEnterGameState (GameState.MATCH_FINISHED, "Match Over");
		}
	}

	//#endregion

	//#region RPC

	[ClientRpc]
	public void RpcReorderPlayers(string[] pNamesStr)    
	{
		PlayerController _playerCacher = null;
		// For each name in the server's order, finds the matching player and swaps it into slot i.
		// Names ["B","A"] with local list [A,B] swap A and B, giving [B,A]. Matching is by name.
		for(int i = 0; i < pNamesStr.Length; i++)    
		{
			for(int j = 0; j < players.Count; j++)   
			{
				if(players[j].playerName == pNamesStr[i] && i != j)  
				{
					_playerCacher = players[i];    
					players[i]    = players[j];    
					players[j]    = _playerCacher; 
					_playerCacher = null;          
					break;
				}
			}
		}
	}

	[ClientRpc]
	void RpcPropagateDeathZone()
	{
		MapController.PropagateDeathZone();
	}

	[ClientRpc]
	void RpcUpdateMatchTime(int seconds)
	{
		uiController.matchTimer.UpdateMatchTime(seconds);
	}
	[ClientRpc]
	void RpcStartTurn(NetworkIdentity target)
	{
		uiController.uiTurns.UpdateUITurn (target.gameObject.GetComponent<PlayerController> ().playerName);
		if (target.GetComponent<PlayerController> ().nameLabel != null)
			target.GetComponent<PlayerController> ().nameLabel.color = Color.green;
	}

	[ClientRpc]
	void RpcEndturn(NetworkIdentity target)
	{
		if (target.GetComponent<PlayerController> ().nameLabel != null)
			target.GetComponent<PlayerController> ().nameLabel.color = Color.black;
	}

	[ClientRpc]
	void RpcGameState(GameState newState, string message)
	{
		ClientHandleState(newState, message);
	}
	//#endregion

	public enum GameMode
	{
		NORMAL = 0,
		SURVIVAL = 1,
		TEST = 2
	}

	public enum GameState
	{
		MATCH_INIT = 0,
		MATCH_SPAWN = 1,
		MATCH_START = 2,
		MATCH_IN_PROGRESS = 3,
		MATCH_FINISHED = 4
	}
}
