/*
 * Text alignment flags: one horizontal bit and one vertical bit are OR-ed together, and the named
 * combinations below cover all nine pairs.
 */
using System;

namespace FantasyLand.BoilerPlate
{
	[Flags]
	public enum TextAnchor
	{
		/// <summary>
		/// Each value is a distinct bit, so the horizontal and vertical parts can be tested
		/// independently with a bitwise AND.
		/// </summary>
		Left = 0x1,
		HorizontalCenter = 0x2,
		Right = 0x4,
		Top = 0x8,
		VerticalCenter = 0x10,
		Bottom = 0x20,

		TopLeft = Top | Left,
		TopCenter = Top | HorizontalCenter,
		TopRight = Top | Right,

		CenterLeft = VerticalCenter | Left,
		Center = VerticalCenter | HorizontalCenter,
		CenterRight = VerticalCenter | Right,

		BottomLeft = Bottom | Left,
		BottomCenter = Bottom | HorizontalCenter,
		BottomRight = Bottom | Right,
	}
}
