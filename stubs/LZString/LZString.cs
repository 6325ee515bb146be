// Replacement for the lz-string library's C# port (namespace and class LZString): decompressFromBase64 on
// lz-string's published format (LZ-based bit stream, 6 bits per Base64 character). As lz-string does, a null
// input gives "", an empty one null, and a stream that does not decode gives null or "".
using System.Collections.Generic;
using System.Text;

namespace LZString
{
	public static class LZString
	{
		private const string KeyStrBase64 = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/=";

		public static string decompressFromBase64(string input)
		{
			if (input == null) return "";
			if (input == "") return null;
			return Decompress(input.Length, 32, index => index < input.Length ? BaseValue(input[index]) : 0);
		}

		private static int BaseValue(char c)
		{
			int v = KeyStrBase64.IndexOf(c);
			return v < 0 ? 0 : v;
		}

		private sealed class BitReader
		{
			private readonly System.Func<int, int> next;
			private readonly int resetValue;
			private int val;
			private int position;
			internal int Index;

			internal BitReader(System.Func<int, int> next, int resetValue)
			{
				this.next = next;
				this.resetValue = resetValue;
				val = next(0);
				position = resetValue;
				Index = 1;
			}

			internal int Read(int count)
			{
				int bits = 0;
				int maxpower = 1 << count;
				int power = 1;
				while (power != maxpower)
				{
					int resb = val & position;
					position >>= 1;
					if (position == 0)
					{
						position = resetValue;
						val = next(Index++);
					}
					bits |= (resb > 0 ? 1 : 0) * power;
					power <<= 1;
				}
				return bits;
			}
		}

		private static string Decompress(int length, int resetValue, System.Func<int, int> getNextValue)
		{
			var dictionary = new List<string> { "0", "1", "2" };
			int enlargeIn = 4;
			int numBits = 3;
			var result = new StringBuilder();
			var data = new BitReader(getNextValue, resetValue);

			string c;
			switch (data.Read(2))
			{
				case 0:
					c = ((char)data.Read(8)).ToString();
					break;
				case 1:
					c = ((char)data.Read(16)).ToString();
					break;
				case 2:
					return "";
				default:
					return null;
			}
			dictionary.Add(c);
			string w = c;
			result.Append(c);

			while (true)
			{
				if (data.Index > length) return "";

				int code = data.Read(numBits);
				switch (code)
				{
					case 0:
						dictionary.Add(((char)data.Read(8)).ToString());
						code = dictionary.Count - 1;
						enlargeIn--;
						break;
					case 1:
						dictionary.Add(((char)data.Read(16)).ToString());
						code = dictionary.Count - 1;
						enlargeIn--;
						break;
					case 2:
						return result.ToString();
				}

				if (enlargeIn == 0)
				{
					enlargeIn = 1 << numBits;
					numBits++;
				}

				string entry;
				if (code < dictionary.Count)
				{
					entry = dictionary[code];
				}
				else if (code == dictionary.Count)
				{
					entry = w + w[0];
				}
				else
				{
					return null;
				}
				result.Append(entry);

				dictionary.Add(w + entry[0]);
				enlargeIn--;
				w = entry;

				if (enlargeIn == 0)
				{
					enlargeIn = 1 << numBits;
					numBits++;
				}
			}
		}
	}
}
