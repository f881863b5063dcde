/*
 * Reversibly disguises a string: CasualCrypt writes each UTF-16 unit as four uppercase hex digits,
 * swaps every adjacent pair of digits and Base64-encodes the result as UTF-8, and CasualDecrypt
 * undoes those steps in reverse order.
 */
using System;
using System.Linq;
using System.Text;

namespace ZenneNix.Helper
{
	public class CryptHelper
	{
		public static string CasualCrypt(string src)
		{
			StringBuilder builder = new StringBuilder();
			foreach (var c in src)
			{
				builder.Append(((int)c).ToString("X04"));
			}
			var element = new StringBuilder();
			// Example: 'A' gives "0041", which becomes "0014" after the pair swap.
			for (int i = 0; i < builder.Length; i += 2)
			{
				element.Append(builder[i + 1]);
				element.Append(builder[i]);
			}
			return Base64Encode(element.ToString());
		}
		public static string CasualDecrypt(string src)
		{
			var hext = Base64Decode(src);
			var element = new StringBuilder();
			for (int i = 0; i < hext.Length; i += 2)
			{
				element.Append(hext[i + 1]);
				element.Append(hext[i]);
			}
			var element2 = new StringBuilder();
			// Once the pairs are swapped back, every four digits form one code unit, e.g. "0041"
			// back to 'A'.
			for (int i = 0; i < element.Length; i += 4)
			{
				var c = Convert.ToChar(Convert.ToInt32(element.ToString().Substring(i, 4), 16));
				element2.Append(c);
			}
			return element2.ToString();
		}
		static string Base64Encode(string str)
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(str));
		}

		static string Base64Decode(string str)
		{
			return Encoding.UTF8.GetString(Convert.FromBase64String(str));
		}
	}
}
