/*
 * Reuses ChromeFormat's CSV import and overrides only the display name and export instructions.
 */
using TallaTec.Database.Xml;

namespace TallaTec.Imports
{
	public class EdgeFormat : ChromeFormat
	{
		private const string NAME = "Microsoft Edge";

		private const string EXPORT_INSTRUCTION =
			"- Start Microsoft Edge browser on your computer\r\n" +
			"- Select 'Settings' in the menu\r\n" +
			"- Select 'Profiles' in the side menu\r\n" +
			"- Open 'Passwords'\r\n" +
			"- Open the menu (3 dots) next to 'Saved passwords' title\r\n" +
			"- Select 'Export passwords' in the menu\r\n" +
			"- Save the resulting CSV file";

		/// <summary>
		/// DefaultExt and the conversion come unchanged from ChromeFormat.
		/// </summary>
		public override string Name => NAME;
		public override string ExportInstruction => EXPORT_INSTRUCTION;
	}
}
