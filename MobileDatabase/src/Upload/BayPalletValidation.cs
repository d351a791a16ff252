/*
 * Round-trips PalletID and NewBay as text joined by a semicolon.
 */
using System;

namespace MobileDatabase.Upload
	{
	public class BayPalletValidation
		{
		#region Properties
		public string PalletID { get; set; }
		public string NewBay { get; set; }
		#endregion

		#region Methods
		public string ToBlob()
			{
			return string.Format("{0};{1}", this.PalletID, this.NewBay);
			}

		public static BayPalletValidation FromBlob(string blob)
			{
			// A blob without a semicolon throws at fieldSets[1]; null properties come back as
			// empty strings.
			string[] fieldSets = blob.Split(';');
			return new BayPalletValidation { PalletID = fieldSets[0], NewBay = fieldSets[1] };
			}
		#endregion
		}
	}
