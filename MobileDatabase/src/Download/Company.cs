/*
 * Holds one company record read from a FieldScanner: its logo images, ten handheld invoice header
 * lines, and settings for invoice format, scansheet grouping, and whether credits and past-due
 * receivables are auto-included in a delivery stop. The scanner constructor fills everything in
 * one pass, after the base class has taken its own fields. The parameterless constructor leaves
 * every value at its default, including a null logo.
 */
using System.Text;
using sollevik;

namespace MobileDatabase.Download
{
	public class Company : PlusOptionRecord
	{
		public bool HasLogo
		{
			get
			{
				// False when the parameterless constructor was used, because only the scanner
				// constructor creates CompanyLogo.
				return CompanyLogo != null && CompanyLogo.HasGrf;
			}
		}
		public string Company_HandheldInvoiceHeaderLine1 { get; set; }
		public string Company_HandheldInvoiceHeaderLine2 { get; set; }
		public string Company_HandheldInvoiceHeaderLine3 { get; set; }
		public string Company_HandheldInvoiceHeaderLine4 { get; set; }
		public string Company_HandheldInvoiceHeaderLine5 { get; set; }
		public string Company_HandheldInvoiceHeaderLine6 { get; set; }
		public string Company_HandheldInvoiceHeaderLine7 { get; set; }
		public string Company_HandheldInvoiceHeaderLine8 { get; set; }
		public string Company_HandheldInvoiceHeaderLine9 { get; set; }
		public string Company_HandheldInvoiceHeaderLine10 { get; set; }
		public int HHInvoiceFormatOverride { get; set; } //Handheld Invoice Format Override
		public bool? GroupScansheetsByPackage { get; private set; }
		public string DEXCommID { get; private set; }
		public InvoiceLogo CompanyLogo { get; private set; }
		public string DistributorDUNSNumber { get; set; }
		public bool DoNotAutoIncludePastDueARInDeliverStop { get; private set; }
		public bool DoNotAutoIncludeCreditsInDeliverStop { get; private set; }
		public decimal? AutoIncludeCreditsMaxAmount { get; private set; }
		public readonly eReceivablesGroup ReceivablesGroup;

		public bool HasOverrideForAutoApplyLogic
		{
			// True when any of the three auto-include settings differs from its default; a max
			// amount of 0 still counts, because only null is treated as unset.
			get { return DoNotAutoIncludeCreditsInDeliverStop || DoNotAutoIncludePastDueARInDeliverStop || AutoIncludeCreditsMaxAmount != null; }
		}

		public Company()
		{
		}

		/// <summary>
		/// Each Fetch call takes the next field from rr, so these calls must stay in exactly this
		/// order to line up with the incoming record; inserting or moving one shifts every later
		/// field.
		/// </summary>
		internal Company(FieldScanner rr)
			: base(rr)
		{
			CompanyLogo = new InvoiceLogo();
			CompanyLogo.LoadImages(rr.FetchField(new StringBuilder()), rr.FetchField(new StringBuilder()));

			Company_HandheldInvoiceHeaderLine1 = rr.FetchField();
			Company_HandheldInvoiceHeaderLine2 = rr.FetchField();
			Company_HandheldInvoiceHeaderLine3 = rr.FetchField();
			Company_HandheldInvoiceHeaderLine4 = rr.FetchField();
			Company_HandheldInvoiceHeaderLine5 = rr.FetchField();
			Company_HandheldInvoiceHeaderLine6 = rr.FetchField();
			Company_HandheldInvoiceHeaderLine7 = rr.FetchField();
			Company_HandheldInvoiceHeaderLine8 = rr.FetchField();
			Company_HandheldInvoiceHeaderLine9 = rr.FetchField();
			Company_HandheldInvoiceHeaderLine10 = rr.FetchField();
			HHInvoiceFormatOverride = rr.FetchInt();
			GroupScansheetsByPackage = rr.FetchNullableBool();
			DEXCommID = rr.FetchNullableString();
			ReceivablesGroup = (eReceivablesGroup)rr.FetchInt();
			DistributorDUNSNumber = rr.FetchNullableString();
			DoNotAutoIncludePastDueARInDeliverStop = rr.FetchBool();
			DoNotAutoIncludeCreditsInDeliverStop = rr.FetchBool();
			AutoIncludeCreditsMaxAmount = rr.FetchNullableAmount2();
		}

		public string GetAbbreviatedName()
		{
			const int abbreviatedNameMaxLength = 10;
			// Keeps only the first 10 characters, so "Northside Beverage" (18 characters) becomes
			// "Northside ", while a name of 10 or fewer characters is returned unchanged.
			return (RecName.Length <= abbreviatedNameMaxLength) ? RecName : RecName.Substring(0, abbreviatedNameMaxLength);
		}
	}
}
