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
		/// <summary>
		/// NegY and NegZ are not single bits, so flag tests against them also match other members.
		/// </summary>
		NegY    = 22, // 2+4+16
		NegZ	= 50  // 2+16+32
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
