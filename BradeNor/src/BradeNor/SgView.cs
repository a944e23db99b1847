/*
 * Holds plain data for filter curves: event arguments pairing a type with an index, a table of
 * filter-type codes with frequency-range and sample-rate values, and an Eq band record that can
 * copy itself.
 */
namespace BradeNor
{
	public class CurveEventArgs : EventArgs {
		public int Type, Index;
		public CurveEventArgs(int tp, int idx) {
			Type = tp; Index = idx; 
		}
	}

	public class CurveHead
	{
		public const byte PEQ_TYPE_PEQ = 0;
		public const byte PEQ_TYPE_LOWSLV = 1;
		public const byte PEQ_TYPE_HOWSLV = 2;
		public const byte PEQ_TYPE_ALLPASS1 = 3;
		public const byte PEQ_TYPE_ALLPASS2 = 4;

		public const int HLP_TYPE_H = 0;
		public const int HLP_TYPE_L = 1;
		public const int BW_06 = 0;
		/// <summary>
		/// Together the BW_, BL_ and LK_ codes take each value from 0 to 23 exactly once, so
		/// numeric order does not follow the suffix; BW_30 is 16 while BW_36 is 10.
		/// </summary>
		public const int BW_12 = BW_06 + 2;
		public const int BW_18 = BW_06 + 5;
		public const int BW_24 = BW_06 + 7;
		public const int BW_30 = BW_06 + 16;
		public const int BW_36 = BW_06 + 10;
		public const int BW_42 = BW_06 + 17;
		public const int BW_48 = BW_06 + 13;

		public const int BL_06 = BW_06 + 1;
		public const int BL_12 = BW_06 + 3;
		public const int BL_18 = BW_06 + 6;
		public const int BL_24 = BW_06 + 8;
		public const int BL_30 = BW_06 + 18;
		public const int BL_36 = BW_06 + 11;
		public const int BL_42 = BW_06 + 19;
		public const int BL_48 = BW_06 + 14;

		public const int LK_06 = BW_06 + 23;
		public const int LK_12 = BW_06 + 4;
		public const int LK_18 = BW_06 + 20;
		public const int LK_24 = BW_06 + 9;
		public const int LK_30 = BW_06 + 21;
		public const int LK_36 = BW_06 + 12;
		public const int LK_42 = BW_06 + 22;
		public const int LK_48 = BW_06 + 15;

		/// <summary>
		/// These are Log10 of 20 and 22000, about 1.301 and 4.342; as static fields rather than
		/// constants, any code can reassign them.
		/// </summary>
		public static double CurveDotStart = Math.Log10(20);
		public static double CurveDotEnd = Math.Log10(22000);
		public static double Fs = 48000;
		public static double Pi = Math.PI;
	}

	public class Eq
	{
		public double Fc;
		public float Gain;
		public float Q;
		public byte Type;
		public byte Bypass;
		public byte Unused1;
		public byte Unused2;
		/// <summary>
		/// All fields are value types, so this field-by-field copy is fully independent of the
		/// source.
		/// </summary>
		public Eq Clone()
		{
			return new Eq
			{
				Gain = this.Gain,
				Bypass = this.Bypass,
				Fc = this.Fc,
				Q = this.Q,
				Type = this.Type,
				Unused1 = this.Unused1,
				Unused2 = this.Unused2
			};
		}
	}
}
