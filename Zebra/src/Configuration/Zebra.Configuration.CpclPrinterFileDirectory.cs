/*
 * Holds a printer's file listing: a count of free bytes and a list of name and size entries, which
 * code in this assembly fills with one AddFile call per file.
 */
using System.Collections.Generic;
namespace Zebra.Configuration
{
	public class PrinterFileInfo
	{
		public string Name = "";
		public int size;
	}
	public class CpclPrinterFileDirectory
	{
		public int BytesFree;
		public List<Zebra.Configuration.PrinterFileInfo> Files = new List<Zebra.Configuration.PrinterFileInfo>();
		/// <summary>
		/// Appends without looking for an existing name, so the same name added twice gives two
		/// entries.
		/// </summary>
		internal void AddFile(string name, int size)
		{
			Zebra.Configuration.PrinterFileInfo printerFileInfo = new Zebra.Configuration.PrinterFileInfo();
			printerFileInfo.Name = name;
			printerFileInfo.size = size;
			this.Files.Add(printerFileInfo);
		}
	}
}
