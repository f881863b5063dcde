/*
 * Renames a file so that kana written as a base letter plus a combining voiced mark (U+3099) or
 * semi-voiced mark (U+309A) become the single precomposed letter. NormalizeFileName first builds
 * two parallel lists of decomposed pairs and composed letters through the PopulateMap helpers. It
 * then replaces each pair in the file name and moves the file only when the name changed.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ZenneNix.Helper
{
	public class EncodingUtil
	{
		/// <summary>
		/// Macでファイルをダウンロードを行うと、濁点、半濁点付きの文字が濁点、半濁点と本文字の2文字に分解される。
		/// これを補正するメソッド
		/// </summary>
		/// <param name="fullPath">補正するファイルのフルパス</param>
		public static void NormalizeFileName(string fullPath)
		{

			var srcList = new List<string>();
			var destList = new List<string>();
			PopulateMap3099("かきくけこ", "がぎぐげご", srcList, destList);
			PopulateMap3099("さしすせそ", "ざじずぜぞ", srcList, destList);
			PopulateMap3099("たちつてと", "だぢづでど", srcList, destList);
			PopulateMap3099("はひふへほ", "ばびぶべぼ", srcList, destList);
			PopulateMap309A("はひふへほ", "ぱぴぷぺぽ", srcList, destList);
			PopulateMap3099("カキクケコ", "ガギグゲゴ", srcList, destList);
			PopulateMap3099("サシスセソ", "ザジズゼゾ", srcList, destList);
			PopulateMap3099("タチツテト", "ダヂヅデド", srcList, destList);
			PopulateMap3099("ハヒフヘホ", "バビブベボ", srcList, destList);
			PopulateMap309A("ハヒフヘホ", "パピプペポ", srcList, destList);

			// Only the file name is composed; the folder stays as it is on disk.
			string destName = Path.GetFileName(fullPath);
			// The lists share indexes, so srcList[i] is always replaced by destList[i].
			for (int i = 0; i < srcList.Count; i++)
			{
				var srcChar = srcList[i];
				var destChar = destList[i];
				destName = destName.Replace(srcChar, destChar);
			}
			string destPath = Path.Combine(Path.GetDirectoryName(fullPath), destName);
			// When nothing was replaced the file is left alone; if another file already has the
			// composed name, File.Move throws.
			if (Path.GetFileName(fullPath) != destName)
			{
				File.Move(fullPath, destPath);
			}

		}
		private static void PopulateMap3099(string srcChar, string destChar, List<string> srcList, List<string> destList)
		{
			PopulateMap(srcChar, destChar, srcList, destList, Convert.ToChar(0x3099));
		}

		private static void PopulateMap309A(string srcChar, string destChar, List<string> srcList, List<string> destList)
		{
			PopulateMap(srcChar, destChar, srcList, destList, Convert.ToChar(0x309A));
		}
		private static void PopulateMap(string srcChar, string destChar, List<string> srcList, List<string> destList, char opt)
		{
			// Both strings are read by index in step, so they must be the same length; otherwise
			// an exception is thrown before any entry is added.
			if (srcChar.Length != destChar.Length)
			{
				throw new ArgumentNullException();
			}
			for (int i = 0; i < srcChar.Length; i++)
			{
				var src = srcChar[i];
				var dest = destChar[i];

				// Example: 'か' followed by U+3099 becomes the key whose replacement is 'が'.
				var srcString = src.ToString() + opt.ToString();
				srcList.Add(srcString);
				destList.Add(dest.ToString());
			}
		}
	}
}
