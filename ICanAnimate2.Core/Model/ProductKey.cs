using System;
using System.Linq;
using System.Security.Cryptography;

namespace ICanAnimate2.Model
{
	/// <summary>
	/// A product key: 24 base-32 digits (dashes and spaces ignored) holding a 7-byte serial and an
	/// 8-byte check. The check is the start of SHA-256 over the product GUID and the serial, so a
	/// key is valid only for the product GUID it was made for.
	/// </summary>
	public class ProductKey
	{
		const string Digits = "0123456789ABCDEFGHJKMNPQRSTVWXYZ";
		const int SerialLength = 7;
		const int CheckLength = 8;

		readonly byte[] serial;
		readonly byte[] check;

		ProductKey(byte[] serial, byte[] check)
		{
			this.serial = serial;
			this.check = check;
		}

		public static bool TryParse(string text, out ProductKey key)
		{
			key = null;
			if (text == null)
				return false;
			var symbols = text.ToUpperInvariant().Where(c => c != '-' && !char.IsWhiteSpace(c)).ToArray();
			if (symbols.Length * 5 != (SerialLength + CheckLength) * 8)
				return false;

			var bytes = new byte[SerialLength + CheckLength];
			int bitCount = 0, bits = 0, index = 0;
			foreach (char c in symbols)
			{
				int digit = Digits.IndexOf(c);
				if (digit < 0)
					return false;
				bits = (bits << 5) | digit;
				bitCount += 5;
				if (bitCount >= 8)
				{
					bitCount -= 8;
					bytes[index++] = (byte)(bits >> bitCount);
					bits &= (1 << bitCount) - 1;
				}
			}
			key = new ProductKey(bytes.Take(SerialLength).ToArray(), bytes.Skip(SerialLength).ToArray());
			return true;
		}

		public bool IsValid(Guid productGuid)
		{
			using (var sha = SHA256.Create())
			{
				var expected = sha.ComputeHash(productGuid.ToByteArray().Concat(serial).ToArray());
				return expected.Take(CheckLength).SequenceEqual(check);
			}
		}
	}
}
