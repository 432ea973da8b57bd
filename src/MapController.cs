using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handles everything related to the grid/maps.
/// </summary>
public partial class MapController : MonoBehaviour
{

    #region VARIABLES
    /// <summary>
    /// Where the player will start. The maps is divided on 4 parts, called zones
    /// </summary>
    public enum SpawnZone
    {
        ICE,
        DESERT,
        GRASS,
        SWAMP
    }

    /// <summary>
    /// Tile types enum.
    /// </summary>
    public enum TileType
    {
        MOVEMENT,
        RANGE,
        ABILITY
    }

    public enum Directions { NORTH, EAST, SOUTH, WEST }

    public partial class VisibilityVector
    {
        public Vector2 upVector;
        public Vector2 botVector;
        public float upperSlope;
        public float lowerSlope;

        public void SetVisibilySlope(Vector2 upperDir, Vector2 lowerDir)
        {
            this.upVector = upperDir;
            this.botVector = lowerDir;
            // Slopes are y over x, so both direction vectors need a non-zero x; a zero x gives an
            // infinite or NaN slope and the visibility test becomes meaningless.
            this.upperSlope = upperDir.y / upperDir.x;
            this.lowerSlope = lowerDir.y / lowerDir.x;
        }

        /// <summary>
        /// Coordinates are octant-local: x is the distance out from the viewer and y the offset
        /// across, so a tile is visible when its y/x lies between the lower and upper slopes.
        /// </summary>
        public bool TileInsideVisibility(int x, int y)
        {
            //? Retocaillo xq no me lea bien las pendientes
            if (upperSlope == 1)
                return y <= x * upperSlope && y >= x * lowerSlope;
            // Any upper slope other than exactly 1 is narrowed by 0.1 before the test, so a tile
            // lying right on a non-diagonal upper bound counts as outside the cone; the 45-degree
            // bound of 1 keeps its edge tiles.
            return y <= x * (upperSlope - 0.1f) && y >= x * lowerSlope;
        }
    }

    public class FieldOfView
    {
        public List<VisibilityVector> vVectors = new List<VisibilityVector>();

        public void Clear()
        {
            vVectors.Clear();
        }

        public void SetVisibilityVec(Vector2 upperDir, Vector2 lowerDir)
        {
            VisibilityVector newVV = new VisibilityVector();
            newVV.SetVisibilySlope(upperDir, lowerDir);
            vVectors.Add(newVV);
        }

        /// <summary>
        /// A tile is visible if any one stored cone contains it; with no cones stored every tile
        /// reads as not visible.
        /// </summary>
        public bool GetTileVisibility(int x, int y)
        {
            bool isVisible = false;
            foreach (var v in vVectors)
            {
                if (v.TileInsideVisibility(x, y))
                {
                    isVisible = true;
                    return isVisible;
                }
            }
            return isVisible;
        }
    }

    [System.Serializable]
    public partial class MapZone
    {
        public Vector2 startTile;
        public Vector2 endTile;
    }

    /// <summary>
    /// Tile size, aka length between tile
    /// </summary>
    public int tileSize = 3;
    /// <summary>
    /// Rows and tiles per row of the Map object
    /// </summary>
    public Vector2 mapSize;
    /// <summary>
    /// Parent gameobject that contains every tiledata component
    /// </summary>
    GameObject mapGO;
    /// <summary>
    /// Matrix that mirrors the map comps
    /// </summary>
    [System.NonSerialized]
    public Tile[][] map;
    /// <summary>
    /// BFS related queue components to DIJKSTRA
    /// </summary>
    [System.NonSerialized]
    public Queue<Vector2Int> rangeAreafrontier;
    /// <summary>
    /// BFS related visited node list, Origin RangeArea visited
    /// </summary>
    [System.NonSerialized]
    public List<Vector2Int> rangeAreaVisited;
    /// <summary>
    /// Path calc nodes
    /// </summary>
    [System.NonSerialized]
    Stack<Tile> path;

    /// <summary>
    /// BFS related frontier, Origin RangeArea frontier
    /// </summary>
    [Header("Ability Area")]
    public Queue<Vector2Int> abilityAreaFrontier;
    /// <summary>
    /// BFS related visited node list, Origin RangeArea visited
    /// </summary>
    public List<Vector2Int> abilityAreaVisited;

    [Header("Map Props")]
    public List<Tile> chestTiles;
    public GameObject coverPrefab;
    public List<Tile> coverTiles;
    
    [Header("Death Zone")]
    public Material deathZoneMaterial;
    public int minDistance = 4;
    public float dzDamage = 10f;
    public float dzIncrementalDamage = 5f;
    public int dzPropagationRate = 1;

    int dzIndex = 1;
    Vector2Int dzInitPoint;
    Vector2Int dzFinalPoint;

    [Header("Spawn Zones")]
    //Por ahora se dedicarÃ¡ de forma explicita, no se dedica un vector
    //Puesto que el map no es simÃ©trico y el nÃºmero de posiciones de spwan por
    //zona debe ser igual
    public MapZone[] mapZonesStruct = new MapZone[4];
    FieldOfView fieldOfView;

    #endregion

    #region CONSTRUCTOR

    private void Awake()
    {
        dzInitPoint = new Vector2Int(0, 0);
        // (-1,-1) is a sentinel telling PropagateDeathZone that the map size has not yet been
        // applied.
        dzFinalPoint = new Vector2Int(-1, -1);

        rangeAreafrontier = new Queue<Vector2Int>();
        rangeAreaVisited = new List<Vector2Int>();

        abilityAreaFrontier = new Queue<Vector2Int>();
        abilityAreaVisited = new List<Vector2Int>();

        path = new Stack<Tile>();

        fieldOfView = new FieldOfView();

        //? Filling map matrix with each tile data
        map = new Tile[(int)mapSize.x][];
        mapGO = GameObject.Find("Map");
        for (int i = 0; i < mapSize.x; i++)
        {
            // Expects the "Map" object to hold mapSize.x row children with mapSize.y tile children
            // each, in grid order; the child index becomes the grid coordinate.
            Transform row = mapGO.transform.GetChild(i);
            map[i] = new Tile[(int)mapSize.y];
            for (int j = 0; j < mapSize.y; j++)
            {
                // Renames each tile to "(i)(j)" so its grid coordinate can be read in the
                // hierarchy.
                row.GetChild(j).gameObject.name = "("+i+")"+"("+j+")";
                map[i][j] = row.GetChild(j).gameObject.GetComponent<Tile>();
                map[i][j].position = new Vector2Int(i, j);
            }
        }
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    private void OnEnable()
    {
    }

    private void OnDisable()
    {
    }

    #endregion

    #region PUBLIC METHODS
    public Vector2 GetSpawnPos(SpawnZone zone)
    {
        List<Vector2> spawnTiles = new List<Vector2>();
        //? rows
        for (int i = (int)mapZonesStruct[(int)zone].startTile.x; i <= (int)mapZonesStruct[(int)zone].endTile.x; i++)
        {
            //? Cols
            for (int j = (int)mapZonesStruct[(int)zone].startTile.y; j <= (int)mapZonesStruct[(int)zone].endTile.y; j++)
            {
                // Occupied tiles are skipped so that two spawns never share a tile.
                if (IsWalkable(new Vector2Int(i, j)) && !GameManager.Instance.PlayerAbove(new Vector2Int(i, j)))
                {
                    spawnTiles.Add(new Vector2Int(i, j));
                }
            }
        }
        // The int overload of Random.Range excludes the maximum, so pos is a valid index; a zone
        // with no free walkable tile leaves the list empty and the indexing throws.
        int pos = Mathf.FloorToInt(Random.Range(0, spawnTiles.Count));
        return spawnTiles[pos];
    }

    public void PropagateDeathZone()
    {
        //? Lazy initial asignation
        if (dzFinalPoint.x == -1 && dzFinalPoint.y == -1)
        {
            dzFinalPoint.Set((int)this.mapSize.x, (int)this.mapSize.y);
            return;
        }
        //? Final case
        if (dzFinalPoint.y - dzInitPoint.y <= minDistance)
        {
            return;
        }
        dzIndex++;
        //? Propagation rate for Death Zone, however it may be weird
        //? level-design-wise (Warped maze) a low number is suggested
        if (dzIndex % dzPropagationRate != 0)
            return;

        //? Increase the darmage each time
        dzDamage += dzIncrementalDamage;

        //? Let's start
        Vector2 pos = Vector2.zero;
        // Paints the outline of the rectangle from init up to (but not including) final: full
        // columns on the left and right edges, and just the top and bottom cells on the columns in
        // between.
        for (int i = dzInitPoint.x; i < dzFinalPoint.x; i++)
        {
            if (i == dzInitPoint.x || i == dzFinalPoint.x - 1)
            {
                //? Left and right corners
                for (int j = dzInitPoint.y; j < dzFinalPoint.y; j++)
                {
                    pos.Set(i, j);
                    SetDeathZone(pos);
                }
            }
            else
            {
                //? Bot and upper corners
                pos.Set(i, dzInitPoint.y);
                SetDeathZone(pos);

                pos.Set(i, dzFinalPoint.y - 1);
                SetDeathZone(pos);
            }
        }
        // Each ring moves both corners inward by one, so every step shrinks the open area by 2 on
        // each axis.
        dzInitPoint.Set(dzInitPoint.x + 1, dzInitPoint.y + 1);
        dzFinalPoint.Set(dzFinalPoint.x - 1, dzFinalPoint.y - 1);
    }

    /// <summary>
    /// Applies damage to everyone inside the ability area, enemy or not
    /// </summary>
    /// <param name="damage"></param>
    public void ApplyDamage(float damage, PlayerController attacker)
    {
        foreach (Vector2Int v in abilityAreaVisited)
        {
            // Skips the attacker itself; every other occupant, allies included, takes the damage.
            if (GetTileAt(v).playerAbove != null && GetTileAt(v).playerAbove != attacker)
            {
                attacker.ApplyDamage(damage, GetTileAt(v).playerAbove);
            }

        }
    }

    /// <summary>
    /// Heals everyone inside the ability area, enemy or not
    /// </summary>
    /// <param name="healing"></param>
    public void RecoverHP(float healing, PlayerController caster)
    {
        foreach (Vector2Int v in abilityAreaVisited)
        {
            if (GetTileAt(v).playerAbove != null)
            {
                caster.RecoverHP(healing, GetTileAt(v).playerAbove);
            }
        }
    }

    /// <summary>
    /// Gives a shield to the player.
    /// </summary>
    /// <param name="shield"></param>
    public void GainShield(float shield, PlayerController caster)
    {
        foreach (Vector2Int v in abilityAreaVisited)
        {
            if (GetTileAt(v).playerAbove != null)
            {
                caster.GainShield(shield, GetTileAt(v).playerAbove);
            }
        }
    }
    /// <summary>
    /// Gives the thornmail effect to the player, or players, that don't have it yet.
    /// </summary>
    /// <param name="effectTurns"></param>
    public void Thornmail(int effectTurns, PlayerController caster)
    {
        foreach (Vector2Int v in abilityAreaVisited)
        {
            // Only targets whose thornmail counter is 0 are affected, so an effect already running
            // is not refreshed or stacked.
            if (GetTileAt(v).playerAbove != null && GetTileAt(v).playerAbove.thornmailTurns == 0)
            {
                caster.Thornmail(effectTurns, GetTileAt(v).playerAbove);
            }
        }
    }

    /// <summary>
    /// Shows movement/range/false area, depending on player config
    /// </summary>
    /// <param name="position"></param>
    /// <param name="areaType"></param>
    /// <param name="tilesColor"></param>
    /// <param name="range"></param>
    /// <param name="avoidObstacles"></param>
    public void ShowRangeArea(Vector2Int position, AreaType areaType, int range, Color tilesColor, bool avoidObstacles)
    {
        switch (areaType)
        {
            case AreaType.NORMAL:
                StartRangeBFS(position);
                PropagateRangeBFS(range, tilesColor, avoidObstacles);
                break;
            case AreaType.NORMAL_TP:
                StartRangeBFS(position);
                PropagateRangeBFS_TP(range, tilesColor);
                break;
            case AreaType.SINGLE:
                ShowSingleRangeTile(position, tilesColor, avoidObstacles);
                break;
            case AreaType.CROSS:
                StartRangeBFS(position);
                PropagateRangeCross(range, tilesColor, avoidObstacles);
                break;
            case AreaType.SQUARE:
                StartRangeBFS(position);
                PropagateRangeSquare(range, tilesColor, avoidObstacles);
                break;
            case AreaType.CUSTOM:
                break;
                
            default:
                break;
        }
    }

    /// <summary>
    /// Shows effect/afectted area, depending on player config
    /// </summary>
    /// <param name="position"></param>
    /// <param name="areaType"></param>
    /// <param name="tilesColor"></param>
    public void ShowAbilityArea(Vector2Int position, AreaType areaType, int range, Color tilesColor)
    {
        switch (areaType)
        {
            case AreaType.NORMAL:
                StartAbilityBFS(position);
                PropagateAbilityBFS(range, tilesColor);
                break;
            case AreaType.SINGLE:
                CleanTiles(TileType.ABILITY);
                ShowSingleAbilityTile(position, tilesColor);
                break;
            case AreaType.CROSS:
                StartAbilityBFS(position);
                PropagateAbilityCross(range, tilesColor);
                break;
            case AreaType.SQUARE:
                StartAbilityBFS(position);
                PropagateAbilitySquare(range, tilesColor);
                break;
            case AreaType.CONE:
                StartAbilityBFS(position);
                PropagateAbilityCone(range, tilesColor);
                break;
            case AreaType.CUSTOM:
                break;
                
            default:
                break;
        }
    }
    /// <summary>
    /// Calculate and draws the path the character's going to make
    /// </summary>
    /// <param name="player"></param>
    public void ShowPlayerMovement(PlayerController player)
    {
        StartMovementBFS(player.currentTile.position);
        PropagateMovementBFS(player.movementRange);
    }

    /// <summary>
    /// Given a coordinate in local player space, place the player in that specific coords
    /// </summary>
    /// <param name="player"></param>
    /// <param name="position"></param>
    public void SetPlayerPosition(PlayerController player, Vector2 position)
    {
        int x = (int)position.x;
        int z = (int)position.y;

        // The position is truncated to ints with no bounds check, so out-of-map coordinates throw.
        player.currentTile = map[x][z];
        player.currentTile.playerAbove = player;

        // The -1.5 offset is half of the default tileSize 3, used to place the model in the tile's
        // centre; it does not change if tileSize does.
        player.transform.position = new Vector3(
            player.currentTile.transform.position.x - 1.5f,
            (.5f),
            player.currentTile.transform.position.z - 1.5f
        );
    }

    /// <summary>
    /// Given a coordinate in local chest space, place the chest in that specific coords
    /// </summary>
    /// <param name="chest"></param>
    /// <param name="position"></param>
    public void SetChestPosition(Chest chest, Vector2 position)
    {
        int x = (int)position.x;
        int z = (int)position.y;

        chest.currentTile = map[x][z];
        chest.currentTile.obstacleAbove = chest.gameObject;

        chest.transform.position = new Vector3(
            chest.currentTile.transform.position.x - 1.5f,
            (0f),
            chest.currentTile.transform.position.z - 1.5f
        );
    }

    /// <summary>
    /// Get tile in specific x, z position
    /// </summary>
    /// <param name="point"></param>
    /// <returns></returns>
    public Tile GetTileAt(Vector2 point)
    {
        if (point.x >= 0 && point.x < mapSize.x && point.y >= 0 && point.y < mapSize.y)
            return map[(int)point.x][(int)point.y];

        return null;
    }

    /// <summary>
    /// Teleports on a tile position
    /// </summary>
    public void Teleport(PlayerController player, Vector2 tilePos)
    {
        // The old tile is released before the new one is claimed, so the player is never recorded
        // on two tiles.
        player.currentTile.playerAbove = null;
        player.currentTile = null;

        player.SetMapPosition(tilePos);
        SetPlayerPosition(player, tilePos);
        player.cam.MoveCamera(player.transform);
    }

    /// <summary>
    /// Just calculate and paint the path through the map and the destination the character just selected
    /// </summary>
    /// <param name="tile">Destination tile</param>
    /// <param name="player">Character</param>
    public void MovePlayerTo(Tile tile, PlayerController player)
    {
        // The tile is released before the path is built; CreatePath still compares against the
        // local player's tile, so this method expects the local player.
        player.currentTile.playerAbove = null;
        player.currentTile = null;

        player.path = CreatePath(tile);
        DrawPath();

        player.SetState(PlayerController.State.WALKING);
    }

    /// <summary>
    /// Set BFS components
    /// </summary>
    /// <param name="initialPos"></param>
    public void StartMovementBFS(Vector2Int initialPos)
    {
        CleanTiles(TileType.MOVEMENT);
        rangeAreafrontier.Enqueue(initialPos);
        rangeAreaVisited.Add(initialPos);
        // Seeding distance 0 is what the propagate loops compare range against, so a Start*BFS
        // call must come before the matching Propagate*.
        GetTileAt(initialPos).distance = 0;
    }

    /// <summary>
    /// Set BFS components
    /// </summary>
    /// <param name="initialPos"></param>
    public void StartRangeBFS(Vector2Int initialPos)
    {
        CleanTiles(TileType.RANGE);
        rangeAreafrontier.Enqueue(initialPos);
        rangeAreaVisited.Add(initialPos);
        GetTileAt(initialPos).distance = 0;
    }

    /// <summary>
    /// Set BFS components, different values indicated the select range/area
    /// </summary>
    /// <param name="initialPos"></param>
    public void StartAbilityBFS(Vector2Int initialPos)
    {
        CleanTiles(TileType.ABILITY);
        abilityAreaFrontier.Enqueue(initialPos);
        abilityAreaVisited.Add(initialPos);
        GetTileAt(initialPos).distance = 0;
    }

    /// <summary>
    /// Show a range area of one tile exclusively.
    /// Used by Mysterious range.
    /// </summary>
    /// <param name="initialPos"></param>
    /// <param name="avoidObstacles"></param>
    public void ShowSingleRangeTile(Vector2Int initialPos, Color tileColor, bool avoidObstacles)
    {
        CleanTiles(TileType.RANGE);
        Tile tile = GetTileAt(initialPos);
        tile.isSelectable = true;
        // Layer 10 is the layer every selectable tile is moved onto in this class; ResetTile is
        // expected to undo it.
        tile.gameObject.layer = 10;
        rangeAreaVisited.Add(initialPos);
        DrawTiles(TileType.RANGE, tileColor);
    }

    /// <summary>
    /// Show a effect area of one tile exclusively.
    /// Used by Wandering Soul range.
    /// </summary>
    /// <param name="initialPos"></param>
    /// <param name="tileColor"></param>
    public void ShowSingleAbilityTile(Vector2Int initialPos, Color tileColor)
    {
        CleanTiles(TileType.ABILITY);
        abilityAreaVisited.Add(initialPos);
        DrawTiles(TileType.ABILITY, tileColor);
    }

    /// <summary>
    /// This function returns every tile to its initial state, without those variables
    /// </summary>
    /// <param name="type"></param>
    public void CleanTiles(TileType type)
    {
        switch (type)
        {
            case TileType.MOVEMENT:
            // Movement and range share one visited list, so clearing either also clears the
            // other's painting.
            case TileType.RANGE:
                rangeAreafrontier.Clear();
                Tile haveCrashedMachine;
                foreach (Vector2Int v in rangeAreaVisited)
                {
                    haveCrashedMachine = GetTileAt(v);
                    haveCrashedMachine.ResetTile();
                }
                rangeAreaVisited.Clear();
                break;
            case TileType.ABILITY:
                abilityAreaFrontier.Clear();
                foreach (Vector2Int v in abilityAreaVisited)
                {
                    haveCrashedMachine = GetTileAt(v);
                    haveCrashedMachine.CleanAbilityTile();
                }
                abilityAreaVisited.Clear();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// This function returns every tile to its initial state, without those variables
    /// </summary>
    /// <param name="type"></param>
    public void CleanColorTile(TileType type)
    {
        // Always works on the ability list whatever the type, and then empties it, so tiles in the
        // range list are never recoloured here.
        abilityAreaFrontier.Clear();
        Tile haveCrashedMachine;
        foreach (Vector2Int v in abilityAreaVisited)
        {
            haveCrashedMachine = GetTileAt(v);
            switch (type)
            {
                case TileType.MOVEMENT:
                    haveCrashedMachine.ResetMovementTileColor();
                    break;
                case TileType.RANGE:
                    haveCrashedMachine.ResetRangeTileColor();
                    break;
                case TileType.ABILITY:
                    break;
                default:
                    break;
            }
        }
        abilityAreaVisited.Clear();
    }
    #endregion

    #region BFS
    /// <summary>
    /// Calculates the rangeArea in square form, from a central point and a given range, considering the field of view
    /// </summary>
    /// <param name="range"></param>
    public void PropagateRangeSquare(int range, Color tilesColor, bool avoidObstacles)
    {
        //? Origin point
        Vector2Int start = Vector2Int.zero;
        Vector2Int nextTile = Vector2Int.zero;

        // Only the origin is used; the square is the box of side 2*range+1 around it, e.g. range 2
        // gives 5x5 = 25 candidates, with non-walkable tags left out.
        start = rangeAreafrontier.Dequeue();
        start.Set(
            start.x - range,
            start.y - range
        );
        for (int i = 0; i <= range * 2; i++)
        {
            for (int j = 0; j <= range * 2; j++)
            {
                nextTile.Set(start.x + i, start.y + j);
                if (!rangeAreaVisited.Contains(nextTile) && IsAccessible(nextTile))
                {
                    rangeAreaVisited.Add(nextTile);
                }
            }
        }

        //? Shadow Casting algorithm
        Vector2Int start2 = GameManager.Instance.localPlayer.currentTile.position;
        //? Lets compute the Field of View for every octane (circunference section)
        for (int o = 0; o < 8; o++)
            ComputeFOV(range, start2, o);

        DrawTiles(TileType.RANGE, tilesColor);
    }

    /// <summary>
    /// Calculates the abilityArea in square form, from a central point and a given range
    /// </summary>
    /// <param name="range">Aka the width of the square</param>
    public void PropagateAbilitySquare(int range, Color tilesColor)
    {
        //? Origin point
        Vector2Int start = Vector2Int.zero;
        Vector2Int nextTile = Vector2Int.zero;
        Tile tile;

        //? Lazy initialization
        start = abilityAreaFrontier.Dequeue();
        start.Set(
            start.x - range,
            start.y - range
        );

        for (int i = 0; i <= range * 2; i++)
        {
            for (int j = 0; j <= range * 2; j++)
            {
                nextTile.Set(start.x + i, start.y + j);
                if (!abilityAreaVisited.Contains(nextTile) && IsAccessible(nextTile))
                {
                    abilityAreaVisited.Add(nextTile);
                    tile = GetTileAt(nextTile);
                    tile.isSelectable = true;
                }
            }
        }
        DrawTiles(TileType.ABILITY, tilesColor);
    }

    /// <summary>
    /// Calculates the abilityArea in cone form, from a central point and a given range
    /// </summary>
    /// <param name="range"></param>
    public void PropagateAbilityCone(int range, Color tilesColor)
    {
        //? Origin point
        Vector2Int start = Vector2Int.zero;
        Vector2Int nextTile = Vector2Int.zero;

        Vector2Int playerTile = GameManager.Instance.localPlayer.currentTile.position;

        Tile tile;

        //? Lazy initialization
        start = abilityAreaFrontier.Dequeue();
        // The cone opens away from the player along whichever axis differs, with x checked first;
        // a cone centred on the player's own tile adds nothing. Ring i has width 2i+1, e.g. range
        // 2 covers 3 + 5 = 8 tiles.
        if (start.x > playerTile.x)
        {
            for (int i = 1; i <= range; i++)
            {
                for (int j = start.y + i; j >= start.y - i; j--)
                {
                    nextTile.Set(start.x + i, j);
                    if (!abilityAreaVisited.Contains(nextTile) && IsAccessible(nextTile))
                    {
                        abilityAreaVisited.Add(nextTile);
                        tile = GetTileAt(nextTile);
                        tile.distance = i;
                    }
                }
            }
        }
        else if (start.x < playerTile.x)
        {
            for (int i = 1; i <= range; i++)
            {
                for (int j = start.y + i; j >= start.y - i; j--)
                {
                    nextTile.Set(start.x - i, j);
                    if (!abilityAreaVisited.Contains(nextTile) && IsAccessible(nextTile))
                    {
                        abilityAreaVisited.Add(nextTile);
                        tile = GetTileAt(nextTile);
                        tile.distance = i;
                    }
                }
            }
        }
        else if (start.y > playerTile.y)
        {
            for (int i = 1; i <= range; i++)
            {
                for (int j = start.x - i; j <= start.x + i; j++)
                {
                    nextTile.Set(j, start.y + i);
                    if (!abilityAreaVisited.Contains(nextTile) && IsAccessible(nextTile))
                    {
                        abilityAreaVisited.Add(nextTile);
                        tile = GetTileAt(nextTile);
                        tile.distance = i;
                    }
                }
            }
        }
        else if (start.y < playerTile.y)
        {
            for (int i = 1; i <= range; i++)
            {
                for (int j = start.x - i; j <= start.x + i; j++)
                {
                    nextTile.Set(j, start.y - i);
                    if (!abilityAreaVisited.Contains(nextTile) && IsAccessible(nextTile))
                    {
                        abilityAreaVisited.Add(nextTile);
                        tile = GetTileAt(nextTile);
                        tile.distance = i;
                    }
                }
            }
        }

        DrawTiles(TileType.ABILITY, tilesColor);
    }

    /// <summary>
    /// Calculates the rangeArea in cross form, from a central point and a given range
    /// </summary>
    /// <param name="range"></param>
    public void PropagateRangeCross(int range, Color tilesColor, bool avoidObstacles)
    {
        //? Origin point
        Vector2Int start = Vector2Int.zero;
        Vector2Int nextTile = Vector2Int.zero;

        Tile tile;

        //? Lazy initialization
        start = rangeAreafrontier.Dequeue();
        //? Bot
        for (int i = 1; i <= range; i++)
        {
            nextTile.Set(start.x, start.y - i);
            //? If there is no obstacle => The bot
            if (!rangeAreaVisited.Contains(nextTile) && IsAccessible(nextTile))
            {
                rangeAreaVisited.Add(nextTile);
                tile = GetTileAt(nextTile);
                tile.distance = i;
                tile.isSelectable = true;
                // The parent is the previous step along the arm even when that step was skipped.
                tile.parent = GetTileAt(new Vector2Int(nextTile.x, nextTile.y + 1));
                tile.gameObject.layer = 10;
                //? If obstacle => stop loop
                if (tile.obstacleAbove != null || tile.playerAbove != null)
                {
                    if (!avoidObstacles)
                    {
                        break;
                    }
                }
            }
            else if (!avoidObstacles)
                break;
        }

        //? Upper
        for (int i = 1; i <= range; i++)
        {
            nextTile.Set(start.x, start.y + i);
            //? If there is no obstacle => The bot
            if (!rangeAreaVisited.Contains(nextTile) && IsAccessible(nextTile))
            {
                rangeAreaVisited.Add(nextTile);
                tile = GetTileAt(nextTile);
                tile.distance = i;
                tile.isSelectable = true;
                tile.parent = GetTileAt(new Vector2Int(nextTile.x, nextTile.y - 1));
                tile.gameObject.layer = 10;
                //? If obstacle => stop loop
                if (tile.obstacleAbove != null || tile.playerAbove != null)
                {
                    if (!avoidObstacles)
                    {
                        break;
                    }
                }
            }
            else if (!avoidObstacles)
                break;
        }

        //? Right
        for (int i = 1; i <= range; i++)
        {
            nextTile.Set(start.x + i, start.y);
            //? If there is no obstacle => The bot
            if (!rangeAreaVisited.Contains(nextTile) && IsAccessible(nextTile))
            {
                rangeAreaVisited.Add(nextTile);
                tile = GetTileAt(nextTile);
                tile.distance = i;
                tile.isSelectable = true;
                tile.parent = GetTileAt(new Vector2Int(nextTile.x - 1, nextTile.y));
                tile.gameObject.layer = 10;
                //? If obstacle => stop loop
                if (tile.obstacleAbove != null || tile.playerAbove != null)
                {
                    if (!avoidObstacles)
                    {
                        break;
                    }
                }
            }
            else if (!avoidObstacles)
                break;
        }

        //? Left
        for (int i = 1; i <= range; i++)
        {
            nextTile.Set(start.x - i, start.y);
            //? If there is no obstacle => The bot
            if (!rangeAreaVisited.Contains(nextTile) && IsAccessible(nextTile))
            {
                rangeAreaVisited.Add(nextTile);
                tile = GetTileAt(nextTile);
                tile.distance = i;
                tile.isSelectable = true;
                tile.parent = GetTileAt(new Vector2Int(nextTile.x + 1, nextTile.y));
                tile.gameObject.layer = 10;
                //? If obstacle => stop loop
                if (tile.obstacleAbove != null || tile.playerAbove != null)
                {
                    if (!avoidObstacles)
                    {
                        break;
                    }
                }
            }
            else if (!avoidObstacles)
                break;
        }
        DrawTiles(TileType.RANGE, tilesColor);
    }

    /// <summary>
    /// Calculates the abilityArea in cross form, from a central point and a given range
    /// </summary>
    /// <param name="range"></param>
    public void PropagateAbilityCross(int range, Color tilesColor)
    {
        //? Origin point
        Vector2Int start = abilityAreaFrontier.Dequeue();
        Vector2Int[] nextTiles;

        Tile tile;
        //?Cross propagation [Const time]
        for (int i = 1; i <= range; i++)
        {
            // No line of sight here: every walkable tile up to range along the four axes is
            // included, e.g. range 3 gives at most 12 tiles.
            nextTiles = new Vector2Int[4];
            nextTiles[(int)Directions.NORTH].Set(start.x, start.y + i);
            nextTiles[(int)Directions.EAST].Set(start.x + i, start.y);
            nextTiles[(int)Directions.SOUTH].Set(start.x, start.y - i);
            nextTiles[(int)Directions.WEST].Set(start.x - i, start.y);

            for (int d = 0; d < 4; d++)
            {
                if (!abilityAreaVisited.Contains(nextTiles[d]) && IsAccessible(nextTiles[d]))
                {
                    abilityAreaVisited.Add(nextTiles[d]);
                    tile = GetTileAt(nextTiles[d]);
                    tile.distance = i;
                }
            }
        }
        DrawTiles(TileType.ABILITY, tilesColor);
    }

    /// <summary>
    /// Calculates the shortest path possible from source node to destination
    /// </summary>
    /// <param name="range">Movement range</param>
    public void PropagateMovementBFS(int range)
    {
        Tile tempTile;

        //? BFS algorithm
        while (rangeAreafrontier.Count > 0)
        {
            Vector2Int node = rangeAreafrontier.Dequeue();

            if (!rangeAreaVisited.Contains(node))
                rangeAreaVisited.Add(node);

            // Only tiles nearer than range expand, so reached tiles have distance of at most
            // range; neighbours must be free (IsWalkable), so occupied tiles block movement.
            if (GetTileAt(node).distance < range)
            {
                Vector2Int[] nextTiles = new Vector2Int[4];
                nextTiles[(int)Directions.NORTH].Set(node.x, node.y + 1);
                nextTiles[(int)Directions.EAST].Set(node.x + 1, node.y);
                nextTiles[(int)Directions.SOUTH].Set(node.x, node.y - 1);
                nextTiles[(int)Directions.WEST].Set(node.x - 1, node.y);
                for (int i = 0; i < 4; i++)
                {
                    if (!rangeAreaVisited.Contains(nextTiles[i]) && IsWalkable(nextTiles[i]))
                    {
                        rangeAreaVisited.Add(nextTiles[i]);
                        rangeAreafrontier.Enqueue(nextTiles[i]);

                        tempTile = GetTileAt(nextTiles[i]);
                        tempTile.distance = 1 + GetTileAt(node).distance;
                        tempTile.isSelectable = true;
                        tempTile.parent = GetTileAt(node);
                        tempTile.gameObject.layer = 10;
                    }
                }
            }
        }
        DrawTiles(TileType.MOVEMENT, Color.black);
    }

    /// <summary>
    /// Calculates the shortest path possible from source node to destination
    /// </summary>
    /// <param name="range">Range</param>
    public void PropagateRangeBFS_TP(int range, Color tilesColor)
    {
        Vector2Int node;
        Tile tile;

        //? BFS algorithm
        while (rangeAreafrontier.Count > 0)
        {
            node = rangeAreafrontier.Dequeue();
            if (!rangeAreaVisited.Contains(node))
                rangeAreaVisited.Add(node);


            if (GetTileAt(node).distance < range)
            {
                Vector2Int[] nextTiles = new Vector2Int[4];
                nextTiles[(int)Directions.NORTH].Set(node.x, node.y + 1);
                nextTiles[(int)Directions.EAST].Set(node.x + 1, node.y);
                nextTiles[(int)Directions.SOUTH].Set(node.x, node.y - 1);
                nextTiles[(int)Directions.WEST].Set(node.x - 1, node.y);
                for (int i = 0; i < 4; i++)
                {
                    // Expands through any in-map tile, walls included, so teleport range ignores
                    // terrain; tiles that are not walkable are made unselectable and leave layer 10 afterwards.
                    if (!rangeAreaVisited.Contains(nextTiles[i]) && InsideMap(nextTiles[i]))
                    {
                        rangeAreaVisited.Add(nextTiles[i]);
                        rangeAreafrontier.Enqueue(nextTiles[i]);
                        tile = GetTileAt(nextTiles[i]);
                        tile.distance = 1 + GetTileAt(node).distance;
                        tile.parent = GetTileAt(node);
                        tile.isSelectable = true;
                        tile.gameObject.layer = 10;
                    }
                }
            }
        }

        foreach (var t in rangeAreaVisited)
        {
            tile = GetTileAt(t);
            if (!IsWalkable(t))
            {
                tile.isSelectable = false;
                tile.gameObject.layer = (int)GameManager.Instance.defaultLayer;
            }
        }
        DrawTiles(TileType.RANGE, tilesColor);
    }

    /// <summary>
    /// Calculates the reachable area from a central point end a given range, considering obstacles
    /// </summary>
    /// <param name="range"></param>
    public void PropagateRangeBFS(int range, Color tilesColor, bool avoidObstacles)
    {
        Tile tempTile;

        //? BFS algorithm
        while (rangeAreafrontier.Count > 0)
        {
            Vector2Int node = rangeAreafrontier.Dequeue();
            // The node is already in the visited list from when it was enqueued, so this check
            // never adds anything; every in-map tile reached stays in the list.
            if (!rangeAreaVisited.Contains(node) && IsAccessible(node))
                rangeAreaVisited.Add(node);

            if (GetTileAt(node).distance < range)
            {
                Vector2Int[] nextTiles = new Vector2Int[4];
                nextTiles[(int)Directions.NORTH].Set(node.x, node.y + 1);
                nextTiles[(int)Directions.EAST].Set(node.x + 1, node.y);
                nextTiles[(int)Directions.SOUTH].Set(node.x, node.y - 1);
                nextTiles[(int)Directions.WEST].Set(node.x - 1, node.y);

                for (int i = 0; i < 4; i++)
                {
                    // Neighbours are not marked selectable here; only ComputeFOV sets
                    // isSelectable, so a tile shows only if it is in view.
                    if (!rangeAreaVisited.Contains(nextTiles[i]) && InsideMap(nextTiles[i]))
                    {
                        rangeAreafrontier.Enqueue(nextTiles[i]);
                        tempTile = GetTileAt(nextTiles[i]);
                        tempTile.distance = 1 + GetTileAt(node).distance;
                        tempTile.parent = GetTileAt(node);
                        rangeAreaVisited.Add(nextTiles[i]);

                    }
                }
            }
        }

        //? Shadow Casting algorithm
        Vector2Int start2 = GameManager.Instance.localPlayer.currentTile.position;

        //? Lets compute the Field of View for every octane (circunference section)
        for (int o = 0; o < 8; o++)
            ComputeFOV(range, start2, o);

        DrawTiles(TileType.RANGE, tilesColor);
    }

    /// <summary>
    /// Computes the field of vision with a start point and an octane dir
    /// </summary>
    /// <param name="range"></param>
    /// <param name="playerPos"></param>
    /// <param name="octane"></param>
    void ComputeFOV(int range, Vector2Int playerPos, int octane)
    {
        //? Tiles detectados con una pendiente 
        Tile currentTile;
        bool newVVisibilityVector = false;
        //?Tile dims
        float TILE_HEIGHT = 1;

        Vector2Int checkPos = Vector2Int.zero;
        Stack<Vector2> tileUpperHeights = new Stack<Vector2>();
        Stack<Vector2> tileLowerHeights = new Stack<Vector2>();

        Vector2 upSlope = new Vector2(1, 1);
        Vector2 botSlope = new Vector2(1, 0);

        // The cone list is shared across calls, so it is reset here, which means each octant
        // starts again from the full 0-to-45-degree cone.
        fieldOfView.Clear();
        fieldOfView.SetVisibilityVec(new Vector2(1, 1), new Vector2(1, 0));

        //? Initial state FOV

        foreach (var v in fieldOfView.vVectors)
        {
            tileUpperHeights.Push(v.upVector);
            tileLowerHeights.Push(v.botVector);
        }

        for (int i = 1; i <= range; i++)
        {
            bool? prevTileVisibility;
            prevTileVisibility = null;
            //? FOV for octanes based in the vertical height tiles [1*2] = 2
            //? [2*2] = 4 [3*2] = 6... So the circunference will be updated by 
            //? the Area of the actual tile (1x1) and his initial and final tiles
            //? aka left and right deltas in X axis
            for (int j = 0; j <= TILE_HEIGHT * i; j++)
            {
                //? Visibility Vector calc

                switch (octane)
                {
                    case 0:
                        checkPos.Set(playerPos.x + i, playerPos.y + j);
                        break;
                    case 1:
                        checkPos.Set(playerPos.x + j, playerPos.y + i);
                        break;
                    case 2:
                        checkPos.Set(playerPos.x - j, playerPos.y + i);
                        break;
                    case 3:
                        checkPos.Set(playerPos.x - i, playerPos.y + j);
                        break;
                    case 4:
                        checkPos.Set(playerPos.x - i, playerPos.y - j);
                        break;
                    case 5:
                        checkPos.Set(playerPos.x - j, playerPos.y - i);
                        break;
                    case 6:
                        checkPos.Set(playerPos.x + j, playerPos.y - i);
                        break;
                    case 7:
                        checkPos.Set(playerPos.x + i, playerPos.y - j);
                        break;
                    default:
                        break;
                }

                // Only tiles the BFS already reached and that fall inside the current cones are
                // marked selectable and moved to layer 10; shadowed tiles stay in rangeAreaVisited
                // but are not drawn.
                if (rangeAreaVisited.Contains(checkPos) && fieldOfView.GetTileVisibility(i, j))
                {
                    currentTile = GetTileAt(checkPos);
                    currentTile.isSelectable = true;
                    currentTile.gameObject.layer = 10;

                    // IsOpaque returning true marks a blocker (a player, or any obstacle that is
                    // not a chest); the variable name's "visibility" actually means "casts a
                    // shadow".
                    bool currTileVisibility = IsOpaque(checkPos);
                    if (prevTileVisibility != null)
                    {
                        //? The BPV criterion
                        if (currTileVisibility) /*Tile has Shadow */
                        {
                            //? Generate new visibility vector
                            if (!(bool)prevTileVisibility)
                            {
                                //? Visibility Vector upper bound
                                Vector2 upVector = new Vector2(i * 2 + 1, j * 2 - 1);
                                tileUpperHeights.Push(upVector);
                                newVVisibilityVector = true;
                            }

                        }
                        else /*Tile does NOT have shadow*/ if ((bool)prevTileVisibility)
                        {
                            //? anti-BPV criterion 

                            //? Visibility Vector bot bound
                            Vector2 botVector = new Vector2(i * 2 - 1, j * 2 - 1);

                            // A lower bound that lands exactly on the diagonal also goes onto the
                            // upper stack, so the two stacks stay paired when they are rebuilt
                            // below.
                            if (botVector.y / botVector.x == 1)
                                tileUpperHeights.Push(botVector);

                            tileLowerHeights.Push(botVector);

                            newVVisibilityVector = true;
                        }
                    }
                    prevTileVisibility = currTileVisibility;
                }

            }
            if (newVVisibilityVector)
            {
                //Clear all visibiliy vectors -> cause they are not needed
                //& replace for the new ones
                fieldOfView.Clear();
                // Bounds are popped in pairs from the top of each stack; popping stops at the
                // untouched initial (1,1)/(1,0) cone so it is not added back once the view has
                // been split.
                while (tileUpperHeights.Count > 0 && tileLowerHeights.Count > 0)
                {
                    upSlope = tileUpperHeights.Peek();
                    botSlope = tileLowerHeights.Peek();
                    if (upSlope.y / upSlope.x == 1 && botSlope.y / botSlope.x == 0)
                        break;

                    fieldOfView.SetVisibilityVec(tileUpperHeights.Pop(), tileLowerHeights.Pop());
                }

                // The stacks are refilled from the cones now in force, so the next column's
                // transitions stack on top of the current cones rather than the old ones.
                tileUpperHeights.Clear();
                tileLowerHeights.Clear();

                foreach (var v in fieldOfView.vVectors)
                {
                    tileUpperHeights.Push(v.upVector);
                    tileLowerHeights.Push(v.botVector);
                }

                newVVisibilityVector = false;
            }
            else if (prevTileVisibility != null) if ((bool)prevTileVisibility)
                    break;
        }
    }

    /// <summary>
    /// Calculates the shortest path possible from source node to destination
    /// </summary>
    /// <param name="range"></param>
    public void PropagateAbilityBFS(int range, Color tilesColor)
    {
        Tile tempTile;

        //? BFS algorithm
        while (abilityAreaFrontier.Count > 0)
        {
            Vector2Int node = abilityAreaFrontier.Dequeue();

            if (!abilityAreaVisited.Contains(node))
                abilityAreaVisited.Add(node);

            if (GetTileAt(node).distance < range)
            {
                Vector2Int[] nextTiles = new Vector2Int[4];
                nextTiles[(int)Directions.NORTH].Set(node.x, node.y + 1);
                nextTiles[(int)Directions.EAST].Set(node.x + 1, node.y);
                nextTiles[(int)Directions.SOUTH].Set(node.x, node.y - 1);
                nextTiles[(int)Directions.WEST].Set(node.x - 1, node.y);
                for (int i = 0; i < 4; i++)
                {
                    // Walkable tags only; occupied tiles are included and also expand, so effects
                    // reach through units.
                    if (!abilityAreaVisited.Contains(nextTiles[i]) && IsAccessible(nextTiles[i]))
                    {
                        abilityAreaVisited.Add(nextTiles[i]);
                        abilityAreaFrontier.Enqueue(nextTiles[i]);

                        //? adding extra info asociated with each visited tile
                        tempTile = GetTileAt(nextTiles[i]);
                        tempTile.distance = 1 + GetTileAt(node).distance;
                        tempTile.parent = GetTileAt(node);
                    }
                }
            }
        }
        DrawTiles(TileType.ABILITY, tilesColor);
    }

    /// <summary>
    /// Sets DZ related components in a tile
    /// </summary>
    /// <param name="point"></param>
    void SetDeathZone(Vector2 point)
    {
        Tile tile = GetTileAt(point);
        // Ring cells outside the map return null and are skipped.
        if (tile != null)
        {
            tile.deathZone = true;
            tile.GetComponent<Renderer>().material = deathZoneMaterial;
        }
    }
    #endregion

    #region UTILS
    /// <summary>
    /// Starts the backwards sanning from destination to the source to find the shortest path possible
    /// </summary>
    /// <param name="destination"></param>
    /// <returns></returns>
    Stack<Tile> CreatePath(Tile destination)
    {
        // The same stack instance is reused and handed to the player, so later calls overwrite the
        // path that was handed out before.
        path.Clear();
        path.Push(destination);
        Tile prev = destination.parent;
        // The walk stops once a tile's parent is the local player's tile, so the start tile is not
        // pushed and neither is the first step next to it. This needs parent links set by a BFS
        // from that tile; a destination right next to the start, whose parent is the start itself,
        // follows a null parent.
        while (prev.parent != GameManager.Instance.localPlayer.currentTile)
        {
            path.Push(prev);
            prev = prev.parent;
        }
        return path;
    }

    /// <summary>
    /// Paints the recent calc path
    /// </summary>
    void DrawPath()
    {
        foreach (Tile t in path)
        {
            t.material.color = Color.blue;
        }
    }
    /// <summary>
    /// Draws tile based on a given type and color
    /// </summary>
    /// <param name="type"></param>
    /// <param name="color"></param>
    void DrawTiles(TileType type, Color color)
    {
        switch (type)
        {
            case TileType.MOVEMENT:
                Tile tile;
                foreach (Vector2Int v in rangeAreaVisited)
                {
                    tile = GetTileAt(v);
                    // Uses each tile's own movementColor, not the color argument, and only for
                    // tiles marked selectable.
                    if (tile != null && tile.isSelectable)
                    {
                        tile.currColor = tile.movementColor;
                        tile.material.color = tile.movementColor;
                    }

                }
                break;
            case TileType.RANGE:
                foreach (Vector2Int v in rangeAreaVisited)
                {
                    tile = GetTileAt(v);
                    if (tile != null && tile.isSelectable)
                    {
                        tile.currColor = color;
                        tile.rangeAreaColor = color;
                        tile.material.color = color;
                    }

                }
                break;
            case TileType.ABILITY:
                foreach (Vector2Int v in abilityAreaVisited)
                {
                    tile = GetTileAt(v);
                    // Ability tiles are painted whether or not they are selectable.
                    if (tile != null)
                    {
                        tile.abilityAreaColor = color;
                        tile.material.color = color;
                    }
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Utils. is certain posiiont inside level limits
    /// </summary>
    /// <param name="point"></param>
    /// <returns>True | False</returns>
    bool InsideMap(Vector2Int point)
    {
        bool pass = false;

        if (point.x >= 0 && point.x < mapSize.x && point.y >= 0 && point.y < mapSize.y)
        {
            pass = true;
        }

        return pass;
    }

    /// <summary>
    /// Utils. is tile "a valid tile" aka walkable
    /// </summary>
    /// <param name="point"></param>
    /// <returns>True | False</returns>
    bool IsAccessible(Vector2Int point)
    {
        bool pass = false;
        // Checks only the tag, unlike IsWalkable, so occupied tiles still pass.
        if (point.x >= 0 && point.x < mapSize.x && point.y >= 0 && point.y < mapSize.y &&
            map[((int)point.x)][((int)point.y)].tag == "Walkable")
        {
            pass = true;
        }
        return pass;
    }

    /// <summary>
    /// Utils. is tile "a valid tile" aka detectable and used by the bfs algorithm
    /// </summary>
    /// <param name="point"></param>
    /// <returns>True | False</returns>
    bool IsWalkable(Vector2Int point)
    {
        bool pass = false;
        if (point.x >= 0 && point.x < mapSize.x && point.y >= 0 && point.y < mapSize.y &&
            map[((int)point.x)][((int)point.y)].tag == "Walkable" &&
            map[((int)point.x)][((int)point.y)].playerAbove == null &&
            map[((int)point.x)][((int)point.y)].obstacleAbove == null)
        {
            pass = true;
        }
        return pass;
    }

    /// <summary>
    /// Utils. is tile "a valid tile" aka this tiles blocks the player view
    /// </summary>
    /// <param name="point"></param>
    /// <returns>True | False</returns>
    bool IsOpaque(Vector2Int point)
    {
        bool pass = false;
        // Out-of-map positions count as see-through.
        if (point.x >= 0 && point.x < mapSize.x && point.y >= 0 && point.y < mapSize.y)
        {
            if (map[((int)point.x)][((int)point.y)].playerAbove != null ||
                (map[((int)point.x)][((int)point.y)].obstacleAbove != null &&
                 map[((int)point.x)][((int)point.y)].obstacleAbove.tag != "Chest"))
                {
                    pass = true;
                }
        }
        return pass;
    }

    /// <summary>
    /// Clearing RANGE also clears movement painting, because the two share the visited list.
    /// </summary>
    public void onTurnEnd()
    {
        //? Reset paintings between end turn and new turn
        CleanTiles(TileType.ABILITY);
        CleanTiles(TileType.RANGE);
    }
    #endregion
}
