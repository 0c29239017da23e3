using TallaTec.Database.Xml;

namespace TallaTec.Imports
{
	public class OperaFormat : ChromeFormat
	{
		private const string NAME = "Opera";

		private const string EXPORT_INSTRUCTION =
			"- Start Opera browser on your computer\r\n" +
			"- Select 'Settings' in the menu\r\n" +
			"- Select 'Advanced' > 'Privacy & security' in the side menu\r\n" +
			"- Open 'Passwords' under 'Autofill' (if you cannot find it, press Ctrl+F and type 'passwords')\r\n" +
			"- Open the menu (3 dots) next to 'Saved passwords' title\r\n" +
			"- Select 'Export passwords...' in the menu\r\n" +
			"- Save the resulting CSV file";

		public override string Name => NAME;
		public override string ExportInstruction => EXPORT_INSTRUCTION;
	}
}
