/*
 * Lets each connecting client choose which spawn prefab becomes its player. When the server adds a
 * player, it sends a PlayerPrefabMsg holding only the controller id. The client fills in its
 * locally chosen prefab index and sends the message back. The server checks that index, sets
 * playerPrefab and only then runs the base spawn. The choice is made in an on-screen grid, which
 * is shown only while networking is inactive.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.Networking.Match;

public class CustomNetworkManager : NetworkManager
{
    public string[] playerNames = {"Mage", "Rogue", "Warrior"};
    public short playerPrefabIndex;
    /// <summary>
    /// The starting value is copied from PlayerInfo.selectedCharacterIndex when the manager is
    /// created.
    /// </summary>
    public int selectedGridIndex = PlayerInfo.selectedCharacterIndex;
    
    

    /// <summary>
    /// The same message id is used for both the server's request and the client's reply.
    /// </summary>
    public class MsgTypes
    {
        public const short playerPrefabSelect = 48;
        public class PlayerPrefabMsg : MessageBase
        {
            public short controllerId;
            public short prefabIndex;

            public override void Serialize(NetworkWriter writer)
            {
                // Shorts go through uint and back. For example, -1 becomes 0xFFFFFFFF and
                // truncates back to -1, so values round-trip.
                writer.WritePackedUInt32((uint)controllerId);
                writer.WritePackedUInt32((uint)prefabIndex);
            }

            public override void Deserialize(NetworkReader reader)
            {
                controllerId = (short)reader.ReadPackedUInt32();
                prefabIndex = (short)reader.ReadPackedUInt32();
            }
        }
    }

    private void OnGUI()
    {
        if (!isNetworkActive)
        {
            // The grid is drawn only before hosting or joining, so the index is fixed once a
            // connection starts.
            selectedGridIndex = GUI.SelectionGrid(new Rect(Screen.width - 200, 10, 200, 50), selectedGridIndex, playerNames, 3);
            playerPrefabIndex = (short) selectedGridIndex;
        }
    }

    public override void OnStartServer()
    {
        NetworkServer.RegisterHandler(MsgTypes.playerPrefabSelect, OnPrefabResponse);
        base.OnStartServer();
    }

    public override void OnClientConnect(NetworkConnection conn)
    {
        client.RegisterHandler(MsgTypes.playerPrefabSelect, OnPrefabRequest);
        base.OnClientConnect(conn);
    }

    /// <summary>
    /// The base spawn is deferred: the player is created in OnPrefabResponse once the client
    /// answers.
    /// </summary>
    public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
    {
        var msg = new MsgTypes.PlayerPrefabMsg();
        msg.controllerId = playerControllerId;
        NetworkServer.SendToClient(conn.connectionId, MsgTypes.playerPrefabSelect, msg);
    }

    private void OnPrefabRequest(NetworkMessage netMsg)
    {
        var msg = netMsg.ReadMessage<MsgTypes.PlayerPrefabMsg>();

        // The server's controllerId is echoed back unchanged, so the reply identifies which player
        // controller to spawn.
        msg.prefabIndex = playerPrefabIndex;

        client.Send(MsgTypes.playerPrefabSelect, msg);
    }

    private void OnPrefabResponse(NetworkMessage netMsg)
    {
        var msg = netMsg.ReadMessage<MsgTypes.PlayerPrefabMsg>();
        // An index outside both playerNames and spawnPrefabs is dropped silently, so no player is
        // added for that request.
        if (msg.prefabIndex < 0 || msg.prefabIndex >= playerNames.Length || msg.prefabIndex >= spawnPrefabs.Count)
        {
            return;
        }
        // playerPrefab is shared across connections, so it is set immediately before the base call
        // that reads it.
        playerPrefab = spawnPrefabs[msg.prefabIndex];
        base.OnServerAddPlayer(netMsg.conn, msg.controllerId);
    }
    
}
