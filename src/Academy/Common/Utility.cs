/*
 * Static helpers for text layout, number parsing and NGUI label and sprite setup; they share no
 * state and do not call each other. AvaterIdSplit cuts fixed digit slices out of a numeric ID.
 * SevenCharsThreeLines and ConvFriendMessage strip newlines and re-wrap text at fixed widths.
 * ToRoundDown truncates toward zero, and StringToFloat falls back to hand parsing when
 * float.TryParse fails. SetTextAndColor picks between plain colouring and NGUI's own colour-tag
 * encoding, and GetSpriteUVRect maps a sprite's inner area to texture coordinates.
 */
using System;
using System.Text.RegularExpressions;

namespace Academy.Common {
	public static class Utility {
		/// <summary>
		/// アバターIDを分割する.
		/// </summary>
		/// <returns>分割したアバターIDの配列</returns>
		/// <param name="in_avater_id"> アバターID</param>
		public static int[] AvaterIdSplit (int in_avater_id)
		{
			int[] temp = new int[2];
			int avater_id = in_avater_id;
			// Substring(3, 3) takes the 4th to 6th decimal characters, and the Substring(6, 2)
			// below takes the 7th and 8th. For example, 12345678 gives [456, 78]. The ID needs at
			// least 8 characters as text, or Substring throws.
			temp [0] = int.Parse (avater_id.ToString ().Substring (3, 3));
			avater_id = in_avater_id;
			temp [1] = int.Parse (avater_id.ToString ().Substring (6, 2));
			return temp;
		}

		/// <summary>
		/// 七文字三行で返す
		/// </summary>
		/// <returns>The chars three lines.</returns>
		/// <param name="in_message">In message.</param>
		public static string SevenCharsThreeLines(string in_message) {
			string ret = string.Empty;
			// Newlines are removed first, so each 7-character row counts only visible characters.
			// A 10-character message gives characters 0–6 plus "\n", then 7–9 plus "\n", because
			// the length is under 14 and so 10 - 7 = 3 are taken.
			in_message = in_message.Replace ("\n", string.Empty);
			if (in_message.Length > 0) {
				ret += in_message.Substring (0, in_message.Length < 7 ? in_message.Length : 7) + "\n";
			}
			if (in_message.Length > 7) {
				ret += in_message.Substring (7, in_message.Length < 14 ? in_message.Length - 7 : 7) + "\n";
			}
			if (in_message.Length > 14) {
				// The third row has no trailing newline, and anything past 21 characters is
				// dropped.
				ret += in_message.Substring (14, in_message.Length < 21 ? in_message.Length - 14 : 7);
			} 
			return ret;
		}	

		/// <summary>
		/// おともだちリストの「伝言」表示用
		/// </summary>
		/// <returns>The friend message.</returns>
		/// <param name="in_message">In message.</param>
		public static string ConvFriendMessage(string in_message) {
			string result = string.Empty;
			// A null or empty message returns an empty string with no brackets.
			if (!string.IsNullOrEmpty (in_message)) {
				in_message = in_message.Replace ("\n", string.Empty);
				if (in_message.Length > 0) {
					// The first line holds up to 11 characters and the rest goes unlimited onto a
					// second line. A 15-character message gives 11 + "\n" + 4, wrapped in 「」.
					result += in_message.Substring (0, in_message.Length < 11 ? in_message.Length : 11);
				}
				if (in_message.Length > 11) {
					result += "\n" + in_message.Substring (11);
				}
				return "「" + result + "」";
			} else {
				return string.Empty;
			}
		}
		/// <summary>
		/// 小数点ｎ位で切り捨て
		/// 2.39999を1桁→2.3
		/// 3.59999を0桁→3.0
		/// -1.05直を1桁→-1.0
		/// </summary>
		/// <returns>The floor.</returns>
		/// <param name="in_value">In value.</param>
		/// <param name="idigits">指定桁.</param>
		public static double ToRoundDown(double in_value ,int idigits)
		{
			var pow = System.Math.Pow(10, idigits);
			// Floor is used for positives and Ceiling for zero and negatives, so digits are cut
			// toward zero. With 1 digit, -1.05 becomes -10.5, then ceil gives -10, then -1.0.
			return (in_value > 0) ? System.Math.Floor(in_value * pow) / pow : System.Math.Ceiling(in_value * pow) / pow;
		}
		/// <summary>
		/// Parse時Float型が「1.00e-005」で落ちてしまう不具合.
		/// iPhone5での報告だが、Float.Parseをバイパスし
		/// 強制的にFloat型へ変換する
		/// </summary>
		public static float StringToFloat(string in_float_string) {
			float ret = 0;
			if (!float.TryParse (in_float_string, out ret)) {
				try {
					// Fallback handles only plain "int.frac" text. Exponent forms still fail
					// int.Parse and end as NaN. A leading minus also applies to the fraction:
					// "-1.5" gives -1 - 0.5 = -1.5.
					if (in_float_string.Contains (".")) {
						var strs = in_float_string.Split (new char[] { '.' });
						if (strs.Length == 2) {
							int length = strs [1].Length;
							// The fraction digits are read as an integer and divided by 10^length.
							// For "3.25", 25 / 100 = 0.25, so the result is 3.25. "-0.5" also
							// works because the sign check uses the text: 0 - 0.5.
							float val_pow = int.Parse (strs [1]);
							val_pow = val_pow / UnityEngine.Mathf.Pow (10, length);
							ret = strs [0].StartsWith ("-", StringComparison.Ordinal) ? int.Parse (strs [0]) - val_pow : int.Parse (strs [0]) + val_pow;
						} else {
							// More than one dot throws here, and the catch below turns that into
							// NaN.
							throw new System.FormatException ("Invalid argument passed. : " + in_float_string);
						}
					} else {
						ret = int.Parse (in_float_string);
					}
				} catch (System.Exception e) {
					UnityEngine.Debug.LogError (e);
					// Every fallback failure is logged and returns NaN instead of throwing, so
					// callers must test with float.IsNaN.
					ret = float.NaN;
				}
			}
			return ret;
		}

			
		/// <summary>
		/// Matches a six-hex-digit colour tag, then captured text, then the closing "[-]". Because
		/// ".*" is greedy, with several tagged spans the capture runs to the last "[-]".
		/// </summary>
		private const string kBBCodeColor = @"\[[0-9a-f]{6}\](.*)\[-\]";

		public static void SetTextAndColor(UILabel label, string text, UnityEngine.Color color, bool ignore_bbcode = false)
		{
			// A null label or null text leaves the label untouched.
			if((null == label) || (null == text)) return;

			// With no tag, or with tags ignored, the tags are stripped to their inner text and the
			// given colour applies. Otherwise the tagged text is kept, the label is set to white
			// so it does not tint the tag colours, and encoding is enabled so NGUI reads the tags.
			if(ignore_bbcode || !Regex.IsMatch(text, kBBCodeColor, RegexOptions.IgnoreCase))
			{
				label.text = Regex.Replace(text, kBBCodeColor, "$1", RegexOptions.IgnoreCase);
				label.color = color;
			}
			else
			{
				label.text = text;
				label.color = UnityEngine.Color.white;
				label.supportEncoding = true;
			}
		}


		/// <summary>
		/// 画像内でのUVRectを求める
		/// </summary>
		public static UnityEngine.Rect GetSpriteUVRect(UISprite in_sprite)
		{
			UISpriteData sd = in_sprite.atlas.GetSprite(in_sprite.spriteName);
			// The rect excludes the sprite's borders: left and top shift the origin, and each pair
			// of borders is subtracted from the size.
			UnityEngine.Rect coord = new UnityEngine.Rect(
				sd.x + sd.borderLeft,
				sd.y + sd.borderTop,
				sd.width - sd.borderLeft - sd.borderRight,
				sd.height - sd.borderBottom - sd.borderTop);
			// Converts the pixel rect into 0–1 coordinates using the sprite's main texture size.
			return NGUIMath.ConvertToTexCoords(coord, 
				in_sprite.mainTexture.width, in_sprite.mainTexture.height);
		}

		public static void setGeneralPasteboard(string in_str)
		{
		}
	}
}
