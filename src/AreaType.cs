/*
 * Names seven kinds of area shape, from NORMAL to CUSTOM.
 */
using UnityEngine;

public enum AreaType { NORMAL, NORMAL_TP, SINGLE, CROSS, SQUARE, CONE, CUSTOM }
