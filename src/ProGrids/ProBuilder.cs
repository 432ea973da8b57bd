/*
 * Defines grid axes as power-of-two values, so they can be combined as bit flags, and the units a
 * snap value can use.
 */
using UnityEngine;

namespace ProGrids
{
	public enum Axis
	{
		None	= 0,
		X 		= 1,
		Y		= 2,
		Z		= 4,
		NegX	= 8,
		NegY    = 16,
		NegZ	= 32
	}

	public enum SnapUnit
	{
		Meter,
		Centimeter,
		Millimeter,
		Inch,
		Foot,
		Yard,
		Parsec
	}
}
