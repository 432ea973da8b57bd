/*
 * Holds the chosen character index and player name as static values for the whole app.
 */
using UnityEngine;

public static class PlayerInfo{

	public static int selectedCharacterIndex;
    public static string playerName = "Player";

}
