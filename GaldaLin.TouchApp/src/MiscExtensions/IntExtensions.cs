/*
 * Rotates the bits of 32-bit integers left. The int overload reinterprets its bytes as unsigned,
 * rotates them, and reinterprets the result back as signed.
 */
using System;

namespace GaldaLin.TouchApp.MiscExtensions
{
	public static class IntExtensions
	{
		public static int RotateBitsLeft(this int value, int positions)
		{
			return BitConverter.ToInt32(BitConverter.GetBytes(BitConverter.ToUInt32(BitConverter.GetBytes(value), 0).RotateBitsLeft(positions)), 0);
		}

		public static uint RotateBitsLeft(this uint value, int positions)
		{
			positions = positions & 31;

			var leftPart = value >> (32 - positions);

			return (value << positions) | leftPart;
		}
	}
}
