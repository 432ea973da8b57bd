/*
 * Drives one networked player on a tile map: setup, per-frame input and movement, stats, turn
 * timing and relaying actions to the server. Start waits for the GameManager, then PlayerSetup
 * registers the player and binds its camera, label and hand of cards. Update runs a state machine
 * on State that takes hover-and-click input for moving or casting cards. Client-side changes reach
 * the server through Cmd methods, which either set SyncVars or fan out to every client through Rpc
 * methods. Those in turn call GetDamage, GetHeal or GetShield on each client's copy of the player.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using Prototype.NetworkLobby;
using UnityEngine.UI;
using Unite;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class PlayerController : NetworkBehaviour {

	private bool setUpDone;
	[SyncVar]
	public int playerId;
	public enum Class { WARRIOR, MAGE, ROGUE };
	public Class playerClass;

	/// <summary>
	/// Update only accepts clicks while in IDLE or one of the PREPARE states, and a turn only times
	/// out in those states.
	/// </summary>
	public enum State { IDLE, PREPARE_MOVE, PREPARE_ATTACK, WALKING, ATTACKING, DEAD, SPAWNING, SHUFFLING_DECK, PICKING_CARDS };
	public enum Status { NORMAL, STUNED, BURNED, BLEEDING, POISONED };
	[Header("Name Label")]
	public Transform nameLabelPosition;
	public Transform nameLabelPrefab;
	public TextMesh nameLabel;
	/// <summary>
	/// Because this SyncVar has a hook, clients do not store the value themselves; OnNameChanged
	/// assigns it.
	/// </summary>
	[SyncVar(hook = "OnNameChanged")]
	public string playerName = "Player";

	[Header("Popups")]
	public Transform popupPrefab;

	[System.NonSerialized]
	public Deck deck;

	[Header("Turn Management")]
	[SyncVar(hook = "OnTurnChanged")]
	public bool inTurn;
	/// <summary>
	/// Seconds left in the current turn; Update counts it down and ResetTurn refills it.
	/// </summary>
	public float actualTime;

	[Header("Stats")]
	public float healthPoints = 100;
	public float shieldPoints;
	public int actionPoints = 3;
	[SyncVar]
	public State state = State.SPAWNING;
	[SyncVar]
	public Status status;
	[SyncVar]
	public int thornmailTurns;
	public int kills;

	[Header("Movement")]
	public int movementRange = 3;
	public int movementCost = 1;
	[System.NonSerialized]
	public Vector2Int initialPos;
	[System.NonSerialized]
	public Tile currentTile;
	[System.NonSerialized]
	public Stack<Tile> path;
	[SyncVar(hook = "OnMapPosChanged")]
	public Vector2 currentMapPos = Vector2.zero;
	private Tile nextTile = null;
	[System.NonSerialized]
	public float height;
	/// <summary>
	/// Set by DoMovement when the path empties; the next WALKING frame calls FinishMovement, which
	/// clears it again.
	/// </summary>
	private bool reachedDest;
	public float movSpeed = 5f;
	public Vector3 myForward = Vector3.zero;
	public Vector3 velocity = Vector3.zero;

	private Ray mouseRay;
	private RaycastHit hit;
	/// <summary>
	/// Tile under the mouse found by the last raycast, or null when the mouse is over no selectable
	/// tile.
	/// </summary>
	private Tile targetTile = null;
	[System.NonSerialized]
	public CameraController cam;

	// ******************************** PLAYER FUNCTIONS

	void Awake(){
		if(!isLocalPlayer){
			return;
		}
	}

	/// <summary>
	/// Setup is deferred until GameManager.isReady holds, because PlayerSetup uses the manager's
	/// players list, controllers and the scene's camera.
	/// </summary>
	protected virtual void Start () {
		nameLabel = Instantiate(nameLabelPrefab).GetComponent<TextMesh>();
		DynamicListener.Await(()=> GameManager.isReady, ()=>{
			PlayerSetup();
		});
	}

	/// <summary>
	/// Registers every copy with the GameManager, but the local-only part after the isLocalPlayer
	/// check binds the local player, its name and its hand.
	/// </summary>
	protected void PlayerSetup(){
		SetState(State.SPAWNING);
		nameLabel.transform.Rotate(nameLabel.transform.right, 50);
		nameLabel.text = playerName;

		ResetStats();
		height = transform.localScale.y;
		movSpeed = 5f;

		cam = Camera.main.GetComponent<CameraController>();
		GameManager.Instance.players.Add(this);
		transform.parent = GameObject.Find("Players").transform;
		setUpDone = true;

		if(!isLocalPlayer) return;
		GameManager.Instance.localPlayer = this;
		// The name comes from local PlayerInfo; a server-hosted player already owns the SyncVar,
		// while a pure client must ask the server to set it.
		playerName = PlayerInfo.playerName;
		if(!isServer)
			CmdChangeName(playerName);

		deck = GameObject.Find("Canvas").transform.Find("PlayerHUD/Hand").GetComponent<Deck>();
	}

	// ******************************** FRAME

	protected virtual void Update () {
		// Frames before PlayerSetup finishes are skipped, since cam, deck and the label state are
		// not ready yet.
		if(!setUpDone)
			return;
		if(nameLabel != null){
			nameLabel.transform.position = nameLabelPosition.position;
			// Looking at the point mirrored away from the camera turns the label's back toward the
			// camera, so the TextMesh reads the right way round.
			nameLabel.transform.LookAt(2 * nameLabel.transform.position - Camera.main.transform.position);
		}
		if(!isLocalPlayer || GameManager.Instance.GetState() != GameManager.GameState.MATCH_IN_PROGRESS)
			return;

		if(inTurn){
			// Example: with 0.3 seconds left the countdown shows (int)0.3 = 0, and the turn ends
			// on the frame actualTime reaches zero.
			actualTime -= Time.deltaTime;

			GameManager.UIController.UpdateTurnCountdown((int)actualTime);
			if(actualTime <= 0 || actionPoints == 0){
				// Ending is deferred while WALKING or ATTACKING, so a move or card in progress
				// finishes before the turn passes.
				if(state == State.IDLE || state == State.PREPARE_MOVE || state == State.PREPARE_ATTACK){
					EndTurn();
					return;
				}
			}
		}

		if(GameManager.UIController.GetState() == UIController.UIState.PAUSE)
			return;

		switch(state){
		case State.SPAWNING: break;
		case State.IDLE:
			break;

		case State.PREPARE_MOVE:
			CheckMovementMouseCollision();
			// A click moves only when it lands on a highlighted tile other than the current one
			// during this player's turn; the AP cost is spent before the map controller starts the
			// walk.
			if(Input.GetMouseButtonDown(0) && targetTile != null && targetTile != currentTile && inTurn){
				if(EnoughAP(movementCost)){
					SpendAP(movementCost);
					GameManager.MapController.MovePlayerTo(targetTile, this);
				}else{
					GameManager.UIController.manaNotification.ActiveNotification();
				}
			}
			break;

		case State.WALKING:
			if(!reachedDest)
				DoMovement();
			else FinishMovement();
			break;

		case State.PREPARE_ATTACK:
			CheckAbilityMouseCollision();
			// The pointer check keeps clicks on HUD elements such as cards from also casting onto
			// a tile behind them.
			if(!EventSystem.current.IsPointerOverGameObject() && 
				Input.GetMouseButtonDown(0) && 
				targetTile != null &&
				inTurn){
				if(EnoughAP(deck.selectedCard.card.cost)){
					AbilityController.reachedDest = false;
					SpendAP(deck.selectedCard.card.cost);
					// The cast target uses the tile position shifted by the same offset DoMovement
					// applies to tile centres, at the caster's height.
					Vector3 target = new Vector3(targetTile.transform.position.x - 1.5f,
						transform.position.y, targetTile.transform.position.z - 1.5f);
					// The cast is sent through the server so every client, including this one,
					// plays it via RpcCastAbility.
					CmdCastAbility(deck.selectedCard.card.name, transform.position, target, GetComponent<NetworkIdentity>());
					deck.selectedCard.DoEffect();
					SetState(State.ATTACKING);
				}else{
					GameManager.UIController.manaNotification.ActiveNotification();
					GameManager.UIController.SetIdleMode();
				}
			}
			break;

		case State.ATTACKING:
			// Waits until the card's effect reports done before discarding it, then cycles the UI
			// through idle back to attack mode.
			if (deck.selectedCard.effectDone) {
				deck.DiscardPlayedCard();
				GameManager.UIController.SetIdleMode();
				GameManager.UIController.SetAttackMode();
			}
			break;

		case State.SHUFFLING_DECK:
			GameManager.UIController.SetIdleMode();
			break;

		case State.DEAD: break;

		}
	}

	void OnDestroy(){
		if(nameLabel != null){
			Destroy(nameLabel.gameObject);
		}
	}

	/// <summary>
	/// Raycasts only against the SelectedTile layer up to the camera's ray distance, so only
	/// highlighted tiles can become targets.
	/// </summary>
	void CheckMovementMouseCollision(){
		mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
		Debug.DrawRay(mouseRay.origin, mouseRay.direction * cam.rayDistance);
		if (Physics.Raycast(mouseRay, out hit, cam.rayDistance, LayerMask.GetMask("SelectedTile"))) {
			// Work runs only when the hovered tile changes; the previous tile's chest prompt is
			// closed before the new tile's is opened.
			if(targetTile != hit.transform.GetComponent<Tile>()){
				if(targetTile != null && targetTile.nearChest != null){
					targetTile.nearChest.UIOpenChest(false);
				}
				targetTile = hit.transform.GetComponent<Tile>();
				GameManager.MapController.CleanColorTile(MapController.TileType.MOVEMENT);
				GameManager.MapController.ShowSingleAbilityTile(targetTile.position, Color.yellow);
				if(targetTile.nearChest != null){
					targetTile.nearChest.UIOpenChest(true);
				}
			}
		}else {
			// Leaving every tile closes any open chest prompt and clears both movement and ability
			// highlights.
			if(targetTile != null && targetTile.nearChest != null){
				targetTile.nearChest.UIOpenChest(false);
			}
			targetTile = null;
			GameManager.MapController.CleanColorTile(MapController.TileType.MOVEMENT);
			GameManager.MapController.CleanTiles(MapController.TileType.ABILITY);
		}
	}

	void CheckAbilityMouseCollision(){
		mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
		Debug.DrawRay(mouseRay.origin, mouseRay.direction * cam.rayDistance);
		if (Physics.Raycast(mouseRay, out hit, cam.rayDistance, LayerMask.GetMask("SelectedTile"))) {
			// The ability area is redrawn only when the hovered tile changes, centred on that
			// tile.
			if(targetTile != hit.transform.GetComponent<Tile>()){
				targetTile = hit.transform.GetComponent<Tile>();
				deck.selectedCard.card.ShowAbilityArea(targetTile.position);
			}
		}else {
			targetTile = null;
			GameManager.MapController.CleanTiles(MapController.TileType.ABILITY);
		}
	}

	// ******************************** PUBLIC FUNCTIONS

	public void CleanTiles(){
		targetTile = null;
		GameManager.MapController.CleanTiles(MapController.TileType.ABILITY);
		GameManager.MapController.CleanTiles(MapController.TileType.RANGE);
		GameManager.MapController.CleanTiles(MapController.TileType.MOVEMENT);
	}

	public void SetIdle(){
		CleanTiles();
		SetState(State.IDLE);
	}

	public void PrepareAttack(){
		CleanTiles();
		// The range is drawn around the player's current tile, so currentTile and a selected card
		// must both be set.
		deck.selectedCard.card.ShowRangeArea (currentTile.position);
		SetState(State.PREPARE_ATTACK);
	}

	public void PrepareMovement(){
		CleanTiles();
		GameManager.MapController.ShowPlayerMovement(this);
		SetState(State.PREPARE_MOVE);
	}

	public void SetInitialPos(){
		Debug.Log("SetInitialPos - "+playerName+" InitialPos: "+currentMapPos);
		GameManager.MapController.SetPlayerPosition(this, currentMapPos);
		GameManager.UIController.SetIdleMode();
		if(isLocalPlayer){
			cam.TeleportCamera(transform);
		}
	}

	/// <summary>
	/// The server writes the SyncVar directly; a client sets its local value at once and asks the
	/// server to store it.
	/// </summary>
	public void SetMapPosition(Vector2 newPos){
		currentMapPos = newPos;
		if(!isServer){
			CmdSetPlayerPos(newPos);
		}
	}

	// Attack functions
	public void ApplyDamage(float damage, PlayerController target){
		CmdDealDamage(damage, target.GetComponent<NetworkIdentity>(), GetComponent<NetworkIdentity>());
	}

	public void RecoverHP(float heal, PlayerController target){
		CmdHeal(heal, target.GetComponent<NetworkIdentity>());
	}

	public void GainShield(float shield, PlayerController target){
		CmdShield(shield, target.GetComponent<NetworkIdentity>());
	}

	public void Thornmail(int turnsActive, PlayerController target){
		CmdThornmail(turnsActive, target.GetComponent<NetworkIdentity>());
	}

	public enum PopupType {DAMAGE, DAMAGE_SHIELD, HEALING, SHIELD, THORNMAIL};
	/// <summary>
	/// deviation shifts the popup sideways so shield and health popups from one hit don't overlap.
	/// </summary>
	public void ShowPopup(float value, PopupType ppType, float deviation = 0){
		TextMesh padding = Instantiate(popupPrefab).GetComponent<TextMesh>();
		padding.transform.position = new Vector3(nameLabelPosition.position.x, 
			nameLabelPosition.position.y + 1, nameLabelPosition.position.z);
		padding.transform.Translate(deviation,0,0);
		switch (ppType) {
			case PopupType.DAMAGE:
				padding.text = "- " + value;
				padding.color = Color.yellow;
				break;

			case PopupType.DAMAGE_SHIELD:
				padding.text = "- " + value;
				padding.color = Color.white;
				break;

			case PopupType.HEALING:
				padding.text = "+ " + value;
				padding.color = Color.green;
				break;

			case PopupType.SHIELD:
				padding.text = "+ " + value;
				padding.color = Color.blue;
				break;

			case PopupType.THORNMAIL:
				padding.text = "DAMAGE BLOCKED";
				padding.color = Color.white;
				break;

			default:
				break;
		}	
	}

	public void ApplyThornmail(bool active){
		transform.Find("Character/Thornmail").gameObject.SetActive(active);
	}

	/// <summary>
	/// Gains are capped at MaxStats.maxShield; for example, with 30 shield and a cap of 50, a gain
	/// of 40 is cut to 20, and the popup shows the amount actually added.
	/// </summary>
	public void GetShield(float shield){
		if(shieldPoints + shield > MaxStats.maxShield){
			shield = MaxStats.maxShield - shieldPoints;
		}
		shieldPoints = shieldPoints += shield;
		if(isLocalPlayer)
			GameManager.UIController.UpdateShield(shieldPoints);
		ShowPopup(shield, PopupType.SHIELD);
	}

	/// <summary>
	/// Same capping as GetShield against MaxStats.maxHP, so the popup shows only the healing
	/// applied.
	/// </summary>
	public void GetHeal(float healing){
		if(healthPoints + healing > MaxStats.maxHP){
			healing = MaxStats.maxHP - healthPoints;
		}
		healthPoints = healthPoints += healing;
		if(isLocalPlayer)
			GameManager.UIController.UpdateHealth(healthPoints);
		ShowPopup(healing, PopupType.HEALING);
	}

	/// <summary>
	/// Damage is ignored outside a match in progress, and shield absorbs damage before health.
	/// </summary>
	public void GetDamage(float totalDmg, PlayerController attacker){
		if(GameManager.Instance.gameState != GameManager.GameState.MATCH_IN_PROGRESS)
			return;

		float shieldDmg = totalDmg;
		float healthDmg = totalDmg;
		float shieldDeviation = 0;
		float healthDeviation = 0;

		// Example: 10 shield and 25 damage leaves shield at -15, so 15 goes to health and 10 to
		// shield, with popups pushed apart; with 30 shield, shield drops to 5 and health is
		// untouched.
		if(shieldPoints > 0){
			shieldPoints = shieldPoints - totalDmg;
			if(shieldPoints < 0){
				healthDmg = Mathf.Abs((shieldPoints));
				shieldDmg = totalDmg - healthDmg;
				shieldDeviation = -0.7f;
				healthDeviation = 0.7f;
				shieldPoints = 0;
			}else healthDmg = 0;
			ShowPopup(shieldDmg, PopupType.DAMAGE_SHIELD, shieldDeviation);
		}
		if(healthDmg > 0){
			healthPoints = healthPoints - healthDmg;
			ShowPopup(healthDmg, PopupType.DAMAGE, healthDeviation);
		}

		if(isLocalPlayer){
			GameManager.UIController.UpdateHealth(healthPoints);
			GameManager.UIController.UpdateShield(shieldPoints);
		}

		// A null attacker marks damage with no caster, such as the death-zone damage from
		// StartTurn; entering DEAD runs PlayerDead through SetState.
		if(healthPoints <= 0){
			if(attacker != null){
				GameManager.UIController.SetKiller(attacker.playerName);
			}else GameManager.UIController.SetKiller("The Death Zone");
			SetState(State.DEAD);
		}
	}

	/// <summary>
	/// Shown to the remaining player: clears highlights, hides the card picker and shows the
	/// victory screen.
	/// </summary>
	public void PlayerAlive(){
		targetTile = null;
		GameManager.MapController.CleanTiles(MapController.TileType.ABILITY);
		GameManager.MapController.CleanTiles(MapController.TileType.RANGE);
		if(isLocalPlayer){
			if(GameManager.UIController.cardPickerCanvas.activeSelf){
				GameManager.UIController.cardPickerCanvas.SetActive(false);
			}
			GameManager.UIController.SetIdleMode();
			GameManager.UIController.SetVictoryScreen();
		}
	}

	/// <summary>
	/// Frees the occupied tile, removes every child object and the label, and unregisters from the
	/// GameManager.
	/// </summary>
	public void PlayerDead(){
		targetTile = null;
		currentTile.playerAbove = null;
		currentTile = null;
		GameManager.MapController.CleanTiles(MapController.TileType.ABILITY);
		GameManager.MapController.CleanTiles(MapController.TileType.RANGE);
		for(int i = 0; i < transform.childCount; i++)
			Destroy(transform.GetChild(i).gameObject);
		Destroy(nameLabel.gameObject);
		GameManager.Instance.RemovePlayer(this);
		if(isLocalPlayer){
			GameManager.UIController.SetDefeatScreen();
			// A player who dies during their own turn must still pass it on: the active index is
			// updated now and the next player is chosen after one second.
			if(inTurn){
				CmdUpdateActivePlayerIndex();
				DynamicListener.CallDelayed(1, true, ()=>{
					if(isServer){
						GameManager.Instance.ServerSetActivePlayer(false);
					}else CmdNextTurn(false);
				});
			}
		}
		GameManager.Instance.CmdCheckGameState();
	}

	/// <summary>
	/// The local value is set at once; a client also sends it to the server, because a SyncVar
	/// changed only on a client would be overwritten by the server's value.
	/// </summary>
	public void SetState(State newState){
		state = newState;
		if(!isServer){
			CmdSetState(newState);
		}

		// preparing next state
		switch (state) {
		case State.IDLE:
			if(isLocalPlayer)
				deck.DeselectCard();
			break;
		case State.PREPARE_MOVE:
			if(isLocalPlayer)
				deck.DeselectCard();
			break;
		case State.WALKING: break;
		case State.PREPARE_ATTACK: break;
		case State.ATTACKING: break;
		// Entering DEAD triggers the whole death cleanup, so it runs on every copy that receives
		// this state locally.
		case State.DEAD: PlayerDead(); break;
		case State.SPAWNING: break;
		case State.SHUFFLING_DECK:
			if(isLocalPlayer)
				deck.ShuffleDeck();
			break;
		case State.PICKING_CARDS: break;
		}
	}

	public void StartTurn(){
		// Standing on a death-zone tile deals damage with a null caster; thornmail loses one
		// remaining turn at each turn start.
		if(currentTile.deathZone){
			CmdDealDamage(GameManager.MapController.dzDamage, GetComponent<NetworkIdentity>(), null);
		}
		if(thornmailTurns > 0)
			CmdThornmail(-1, GetComponent<NetworkIdentity>());
		if(isLocalPlayer){
			deck.DrawCards();
			GameManager.UIController.TurnStarted();
		}
	}

	/// <summary>
	/// inTurn is cleared locally, and after one second the server picks the next active player,
	/// either directly or through CmdNextTurn.
	/// </summary>
	public void EndTurn(){
		inTurn = false;
		if(isLocalPlayer){
			GameManager.UIController.SetIdleMode();
			GameManager.UIController.TurnEnded();
		}
		DynamicListener.CallDelayed(1, true, ()=>{
			if(isServer){
				GameManager.Instance.ServerSetActivePlayer(false);
			}else CmdNextTurn(false);
		});
	}

	/// <summary>
	/// Reshuffling costs 2 AP and is only allowed from the attack UI while idle.
	/// </summary>
	public void ShuffleLibrary(){
		if(GameManager.UIController.state != UIController.UIState.ATTACK ||
			state != State.IDLE)
			return;
		if(EnoughAP(2)){
			SpendAP(2);
			SetState(State.SHUFFLING_DECK);
		}else GameManager.UIController.manaNotification.ActiveNotification();
	}

	/// <summary>
	/// Example: 3 AP with a cost of 3 leaves 0, which is enough; a cost of 4 is not.
	/// </summary>
	public bool EnoughAP(int cost){
		bool enough = (actionPoints - cost) >= 0 ? true : false;
		return enough;
	}

	public void SpendAP(int cost){
		actionPoints -= cost;
		GameManager.UIController.UpdateActionPoints(actionPoints);
	}

	public void DestroyChest(NetworkIdentity chest){
		CmdDestroyChest(chest);
	}

	// ******************************** PRIVATE FUNCTIONS

	void DoMovement(){
		// Example: at movSpeed 5 and a 0.02 s frame the player advances 0.1 units; within 0.1 of
		// the next tile it snaps there and pops it.
		if(path.Count > 0){
			nextTile = path.Peek();
			Vector3 nextPos = new Vector3(nextTile.transform.position.x - 1.5f, 0,
				nextTile.transform.position.z - 1.5f);
			// Target height is half the player's height above the top of the tile's collider.
			nextPos.y += (height * 0.5f) + (nextTile.GetComponent<Collider>().bounds.extents.y);
			if(Vector3.Distance(transform.position, nextPos) >= 0.1f){
				CalculateForward(nextPos);
				SetHorizontalVelocity();
				transform.forward = myForward;
				transform.position += velocity * Time.deltaTime;
			}else{
				// After the last pop nextTile still holds the final tile, which FinishMovement
				// uses as the new currentTile.
				nextTile = path.Pop();
				transform.position = nextPos;
			}
		}else reachedDest = true;
	}

	/// <summary>
	/// Registers the player on the destination tile, syncs the map position and, if a chest is
	/// adjacent, opens it for the local player's class.
	/// </summary>
	void FinishMovement(){
		reachedDest = false;
		currentTile = nextTile;
		currentTile.playerAbove = this;
		SetMapPosition(currentTile.position);
		GameManager.MapController.CleanTiles(MapController.TileType.MOVEMENT);
		cam.MoveCamera(transform);
		GameManager.UIController.SetIdleMode();

		if(currentTile.nearChest != null){
			currentTile.nearChest.OpenChest(GameManager.Instance.localPlayer.playerClass);
		}
	}

	void CalculateForward(Vector3 target){
		myForward = (target - transform.position);
		myForward.Normalize();
	}

	void SetHorizontalVelocity(){
		velocity = myForward * movSpeed;
	}

	/// <summary>
	/// Refills HP, AP and turn time from MaxStats and pushes them to the HUD.
	/// </summary>
	void ResetStats(){
		healthPoints = MaxStats.maxHP;
		actionPoints = MaxStats.maxAP;
		actualTime = MaxStats.turnTime;
		GameManager.UIController.UpdateActionPoints(actionPoints);
		GameManager.UIController.UpdateHealth(healthPoints);
		GameManager.UIController.UpdateTurnCountdown((int)actualTime);
	}

	/// <summary>
	/// Runs on every copy when inTurn changes, but only the local player refills AP and time, draws
	/// cards and shows the turn start; losing the turn zeroes the countdown.
	/// </summary>
	void ResetTurn(bool turn){
		inTurn = turn;
		if (isLocalPlayer) {
			if(turn) {
				actionPoints = MaxStats.maxAP;
				actualTime = MaxStats.turnTime;
				GameManager.UIController.UpdateActionPoints(actionPoints);
				StartTurn ();
				GameManager.UIController.PlayFX("StartTurn");
				GameManager.UIController.uiTurns.NotifyTurn(true);
			}
			else {
				actualTime = 0;
			}
			GameManager.UIController.UpdateTurnCountdown((int)actualTime);
		}
	}

	/// <summary>
	/// With a hook set, the hook must store the new value, which ResetTurn does.
	/// </summary>
	void OnTurnChanged(bool turn){
		ResetTurn(turn);
	}

	void OnNameChanged(string name){
		playerName = name;
		nameLabel.text = name;
		transform.name = name;
	}

	/// <summary>
	/// The local player already moved its own occupancy in FinishMovement; other copies move theirs
	/// from the old tile to the one at the new coordinates.
	/// </summary>
	void OnMapPosChanged(Vector2 newPos){
		currentMapPos = newPos;
		if(isLocalPlayer) // the player has been updated in its own client when moving
			return;
		if(currentTile != null){
			currentTile.playerAbove = null;
			currentTile = null;
			Tile padding = GameManager.MapController.GetTileAt(currentMapPos);
			currentTile = padding;
			currentTile.playerAbove = this;
		}
	}

	// ********************************* UNET

	// ********** CMD
	[Command]
	public void CmdCastAbility(string ability, Vector3 startPos, Vector3 target, NetworkIdentity caster) {
		RpcCastAbility(ability, startPos, target, caster);
	}

	[Command]
	public void CmdDealDamage(float damage, NetworkIdentity target, NetworkIdentity caster){
		RpcDealDamage(damage, target, caster);
	}

	[Command]
	public void CmdHeal(float heal, NetworkIdentity target){
		RpcHeal(heal, target);
	}

	[Command]
	public void CmdShield(float shield, NetworkIdentity target){
		RpcShield(shield, target);
	}

	[Command]
	public void CmdThornmail(int turnsActive, NetworkIdentity target){
		thornmailTurns = thornmailTurns + turnsActive;
	}

	[Command]
	public void CmdDestroyChest(NetworkIdentity chest){
		chest.GetComponent<Chest>().currentTile.obstacleAbove = null;
		for(int i = 0; i < 4; i++){
			if(chest.GetComponent<Chest>().adjacentTiles[i] != null)
				chest.GetComponent<Chest>().adjacentTiles[i].nearChest = null;
		}
		NetworkServer.Destroy(chest.gameObject);
	}

	[Command]
	public void CmdSetState(State newState){
		state = newState;
	}

	[Command]
	public void CmdChangeName(string name){
		playerName = name;
	}

	[Command]
	public void CmdSetPlayerPos(Vector2 newPos){
		currentMapPos = newPos;
	}

	[Command]
	public void CmdPlayerReady(Vector2 spawnPos) {
		GameManager.Instance.playersReady++;
		currentMapPos = spawnPos;
		if(GameManager.Instance.playersReady == GameManager.Instance.players.Count){
			string[] orderedPlayers = GameManager.Instance.GetPlayersList();
			GameManager.Instance.RpcReorderPlayers(orderedPlayers);
			GameManager.Instance.ServerEnterGameState(GameManager.GameState.MATCH_START, "match starting", 0);
		}
	}

	public enum Action {START_MOVEMENT, FINISH_MOVEMENT};

	[Command]
	public void CmdSetAction(Action action, float delay){
		DynamicListener.CallDelayed(delay, true, ()=>{
			ServerAction(action);
		}); 
	}

	[Command]
	public void CmdUpdateActivePlayerIndex(){
		GameManager.Instance.ServerUpdateActivePlayerIndex();
	}

	[Command]
	public void CmdNextTurn(bool turn){
		inTurn = turn;
		GameManager.Instance.ServerSetActivePlayer(false);
	}

	// ********** CLIENT ACTIONS

	[Client]
	void ClientHandleAction(Action action){
		switch (action) {
			case Action.START_MOVEMENT: Net_StartMovement(); break;
			case Action.FINISH_MOVEMENT: Net_FinishMovement(); break;
		}
	}

	// ********** SERVER ACTIONS

	[Server]
	public void DropLoot(){
		GameObject padding = Instantiate(Prototype.NetworkLobby.LobbyManager.s_Singleton.spawnPrefabs[3]);
		padding.transform.position = transform.position;
		NetworkServer.Spawn(padding);
	}

	[Server]
	public void ServerAction(Action action){
		RpcAction(action);
	}

	// ********** RPC

	[ClientRpc]
	void RpcAction(Action action){
		ClientHandleAction(action);
	}

	[ClientRpc]
	public void RpcCastAbility(string ability, Vector3 startPos, Vector3 target, NetworkIdentity caster) {
		GameManager.AbilitiesController.CastAbility (ability, startPos, target, caster);
	}

	[ClientRpc]
	void RpcDealDamage(float damage, NetworkIdentity target, NetworkIdentity caster){
		PlayerController attacked = target.gameObject.GetComponent<PlayerController>();
		PlayerController attacker = null;
		if(caster != null)
			attacker = caster.gameObject.GetComponent<PlayerController>();
		if(attacked.thornmailTurns > 0 && attacked != attacker && attacker != null){
			GetDamage(damage*0.5f, attacker);
			attacked.GetDamage(damage*0.5f, attacker);
		}else{
			attacked.GetDamage(damage, attacker);
			// Only the killer's own client opens the card picker and counts the kill.
			if(attacker != null && attacker == GameManager.Instance.localPlayer && 
				attacked.state == PlayerController.State.DEAD){
				GameManager.UIController.ToggleCardPicker(attacker.playerClass);
				attacker.kills ++;
				if(isLocalPlayer)
					GameManager.UIController.UpdateKillsCount(attacker.kills);
			}
		}
	}

	[ClientRpc]
	void RpcHeal(float heal, NetworkIdentity target){
		PlayerController healedPlayer = target.gameObject.GetComponent<PlayerController>();
		healedPlayer.GetHeal(heal);
	}

	[ClientRpc]
	void RpcShield(float shield, NetworkIdentity target){
		PlayerController shieldedPlayer = target.gameObject.GetComponent<PlayerController>();
		shieldedPlayer.GetShield(shield);
	}

	// ********** ACTION FUNCTIONS

	void Net_StartMovement(){
		if(isLocalPlayer)
			return;
		currentTile.playerAbove = null;
		currentTile = null;
	}

	/// <summary>
	/// Other clients re-register the player on the tile at the synchronized map position once
	/// movement finishes.
	/// </summary>
	void Net_FinishMovement(){
		if(isLocalPlayer)
			return;
		Tile padding = GameManager.MapController.GetTileAt(currentMapPos);
		currentTile = padding;
		currentTile.playerAbove = this;
	}

}
