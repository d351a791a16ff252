/*
 * Builds configuration command strings. The set and do forms quote both name and value and end
 * with CR LF. The get form ends with a trailing space and no line break.
 */
namespace Zebra.Configuration
{
	internal static class PrinterConfigurationCommand
	{
		internal static string FormatSetCommand(string name, string val)
		{
            string result = "! U1 setvar \"" + name + "\" \"" + val + "\"\r\n";
			return result;
		}
		internal static string FormatGetCommand(string name)
		{
            string result = "! U1 getvar \"" + name + "\" ";
			return result;
		}
		internal static string FormatDoCommand(string name, string val)
		{
            string result = "! U1 do \"" + name + "\" \"" + val + "\"\r\n";
			return result;
		}
	}
}
