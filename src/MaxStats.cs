/*
 * Shared game-wide limits for health, shield, action points, hand size and turn time.
 */
using UnityEngine;

public static class MaxStats
{
    public static float maxHP = 100f;
    public static float maxShield = 100f;
    public static int maxAP = 3;
    public static int maxHand = 3;
    public static float turnTime = 60f;
}
