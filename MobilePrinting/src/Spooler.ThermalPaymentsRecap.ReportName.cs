/*
 * Defines the payments recap report's name as a private constant available throughout this partial
 * class.
 */
using System.Windows.Forms;
using Zebra.PrinterLabelTemplate;
using PrinterCECF;
using sollevik.MobileDatabase;
using sollevik.PricingLogic;
using sollevik.SpoolerFileParser;
using sollevik.SupportingClasses;

namespace MobilePrinting
{
	public static partial class Spooler
	{
		private static partial class ThermalPaymentsRecap
		{
			const string ReportName = "Payments Recap";
		}
	}
}
