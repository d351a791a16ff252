/*
 * Holds an invoice logo as optional JPEG bytes plus either PCX file bytes or raw thermal pixel
 * rows with their stride and height. The scanner constructor decodes both images from two text
 * fields through LoadImages, while the other constructor takes the bytes directly.
 */
using System;
using sollevik;
using System.Text;

namespace MobileDatabase.Download
{
	public class InvoiceLogo : PlusOptionRecord
	{
		public bool HasJpeg { get { return JpgFileBytes != null && JpgFileBytes.Length > 0; } }
		public bool HasPcx { get { return PcxFileBytes != null && PcxFileBytes.Length > 0; } }
		public bool HasGrf { get { return GrfPixelBytes != null && GrfPixelBytes.Length > 0; } }
		public byte[] GrfPixelBytes { get; private set; }
		public byte[] PcxFileBytes { get; private set; }
		public byte[] JpgFileBytes { get; private set; }
		public int Stride { get; private set; }
		public int Height { get; private set; }

		public InvoiceLogo()
		{ }

		internal InvoiceLogo(FieldScanner rr)
			: base(rr)
		{
			LoadImages(rr.FetchField(new StringBuilder()), rr.FetchField(new StringBuilder()));
		}

		public InvoiceLogo(int recNid, Key99 recKey, string recName, byte[] logoJpeg, byte[] logoThermal)
			: base(recNid, (string)recKey, recName)
		{
			JpgFileBytes = logoJpeg;
			GrfPixelBytes = logoThermal;
			if (logoThermal != null)
			{
				// The first four bytes, read in machine byte order, pack the stride into the high
				// 16 bits and the height into the low 16 bits. For example, 0x00280050 gives
				// stride 40 and height 80. Both halves are sign-extended.
				int x = BitConverter.ToInt32(logoThermal, 0);
				Stride = x >> 16;
				Height = ((x << 16) >> 16);
			}
		}

		internal InvoiceLogo LoadImages(string jpg, string pcxOrGrf)
		{
			try
			{
				JpgFileBytes = string.IsNullOrEmpty(jpg) ? null : Convert.FromBase64String(jpg);
				// A "*z" prefix marks thermal data laid out as "prefix,stride,height,base64", and
				// any other part count leaves no thermal image. Otherwise the whole text is base64
				// PCX. Errors are swallowed, so fields decoded earlier stay set.
				if (pcxOrGrf.StartsWith("*z"))
				try
				{
					var xx = pcxOrGrf.Split(',');
					if (xx.Length != 4)
						return this;
					Stride = int.Parse(xx[1]);
					Height = int.Parse(xx[2]);
					GrfPixelBytes = Convert.FromBase64String(xx[3]);
				}
				catch { }
				else try
				{
					PcxFileBytes = string.IsNullOrEmpty(pcxOrGrf) ? null : Convert.FromBase64String(pcxOrGrf);
				}
				catch { }
			}
			catch { }
			return this;
		}

	}
}
