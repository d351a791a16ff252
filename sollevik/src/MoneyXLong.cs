using System;

namespace sollevik {

	/// <summary>
	/// The 64-bit form of MoneyX: a number scaled by MoneyX.Decimals (x 100 or x 10000).
	/// </summary>
	public struct MoneyXLong {

		internal long RawValue;

		/// <summary>
		/// The number value x the MoneyX scaling
		/// </summary>
		public static MoneyXLong FromRawValue(long RawValue) {
			return new MoneyXLong { RawValue = RawValue };
		}

		/// <summary>
		/// Rounds half away from zero, as the MoneyX constructor does.
		/// </summary>
		public static explicit operator MoneyXLong(decimal val) {
			decimal scaled = (val > 0 ? val + MoneyX._Rounding : val - MoneyX._Rounding) * MoneyX._Scaling;
			return new MoneyXLong { RawValue = checked((long)scaled) };
		}

		public static implicit operator decimal(MoneyXLong val) =>
			val.RawValue / MoneyX._ScalingAsDecimal;

		public override string ToString() => ((decimal)this).ToString(MoneyX._DefaultToStringFormat);
	}
}
