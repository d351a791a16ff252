/*
 * Holds crash text and round-trips it through a TokenBlob under token 't'. LoadFromBlob ignores
 * every other token and leaves Text null if no 't' token is found.
 */
namespace MobileDatabase
{
	public class MobileCrashDump
	{
		enum eToken
		{
			Text = 't',
		}

		public string Text { get; set; }

		public string ToBlob()
		{
			var tokenBlob = new Upload.TokenBlob();
			tokenBlob.AddString('t', Text);
			return tokenBlob.ToString();
		}

		public static MobileCrashDump LoadFromBlob(string blob)
		{
			var mcd = new MobileCrashDump();
			foreach (var f in Upload.TokenBlob.Tokens(blob))
			{
				switch ((eToken)f.Token)
				{
					case eToken.Text: mcd.Text = f.StringValue; break;
				}
			}
			return mcd;
		}
	}
}
