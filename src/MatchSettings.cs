/*
 * Holds the player count shared across the match setup code.
 */
using UnityEngine;

public static class MatchSettings {
    public static int maxPlayers = 2;
}
