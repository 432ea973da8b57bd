/*
 * A networked chest that occupies one map tile as an obstacle and marks its four neighbouring
 * tiles as being near it. The synced position's hook resolves the tile, then PlaceChest links the
 * neighbours and moves the chest under the Chests object. Opening the chest shows the card picker
 * for a player class, unlinks the tiles and asks the local player to destroy the chest over the
 * network.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Chest : NetworkBehaviour {

    /////////////////////////////////////// NETWORK VARIABLES
    [SyncVar(hook = "OnMapPosChanged")]
    public Vector2 position;

    /////////////////////////////////////// GAMEPLAY VARIABLES
    public Tile currentTile;
    /// <summary>
    /// Neighbours in the order x-1, y+1, x+1, y-1; any entry may be null, and both loops that use
    /// the array skip null entries.
    /// </summary>
    public Tile[] adjacentTiles = new Tile[4];

    /////////////////////////////////////// OVERRIDES
    void Start () {
		
	}
	
	void Update () {
		
	}

    public override void OnStartClient()
    {
        // The synced position is handed to MapController first; PlaceChest then does nothing
        // unless the hook has already set currentTile.
        GameManager.MapController.SetChestPosition(this, position);
        PlaceChest();
    }

    public override void OnNetworkDestroy()
    {
        Destroy(gameObject);
    }

    /////////////////////////////////////// UI METHODS
    public void UIOpenChest(bool active)
    {
        transform.Find("3DLabel").gameObject.SetActive(active);
    }

    /////////////////////////////////////// CHEST ACTION METHODS
    public void PlaceChest()
    {
        // Without a tile from OnMapPosChanged there is nothing to link, so the chest is left
        // unplaced.
        if (currentTile == null)
            return;

        adjacentTiles[0] = GameManager.MapController.GetTileAt(new Vector2(position.x - 1, position.y));
        adjacentTiles[1] = GameManager.MapController.GetTileAt(new Vector2(position.x, position.y + 1));
        adjacentTiles[2] = GameManager.MapController.GetTileAt(new Vector2(position.x + 1, position.y));
        adjacentTiles[3] = GameManager.MapController.GetTileAt(new Vector2(position.x, position.y - 1));

        for (int k = 0; k < 4; k++)
        {
            if (adjacentTiles[k] == null)
                continue;

            adjacentTiles[k].nearChest = this;
        }

        transform.SetParent(GameObject.Find("Chests").transform);
    }

    public void OpenChest(PlayerController.Class playerClass)
    {
        GameManager.UIController.ToggleCardPicker(playerClass);

        // The tile and the neighbour links are cleared locally before the network destroy is
        // requested.
        currentTile.obstacleAbove = null;
        for (int k = 0; k < 4; k++)
        {
            if (adjacentTiles[k] == null)
                continue;

            adjacentTiles[k].nearChest = null;
        }

        GameManager.Instance.localPlayer.DestroyChest(GetComponent<NetworkIdentity>());
    }

    private void OnMapPosChanged(Vector2 mapPos)
    {
        // With a UNET hook the field is not assigned automatically, so position must be set here
        // or it would keep its old value.
        position = mapPos;
        currentTile = GameManager.MapController.GetTileAt(mapPos);
        currentTile.obstacleAbove = this.gameObject;
        PlaceChest();
    }
}
