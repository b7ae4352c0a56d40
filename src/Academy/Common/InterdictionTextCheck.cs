/*
 * Strips NGUI markup tags from text and rewraps text to a width limit. Width counts one-byte UTF-8
 * characters as one unit and three-byte ones as two, skips bracketed tags, and avoids breaks that
 * would split certain brackets and punctuation. The two static methods share no state.
 */
using System.Text.RegularExpressions;
using System.IO;
using System.Text;
using UnityEngine;

namespace Academy.Common
{
	/// <summary>
	/// Interdiction text check.
	/// </summary>
	public class InterdictionTextCheck {

		// 正規表現のオプション
		private const RegexOptions OPTIONS = RegexOptions.Singleline;
		
		/// <summary>
		/// BBコード除去
		/// </summary>
		/// <returns>The BB code.</returns>
		/// <param name="text">Text.</param>
		public static string RemoveBBCode(string text)
		{
			//NGUI独自制御文字削除
			
			Regex regex = new Regex("\\[b\\]", OPTIONS);
			// Patterns run once each, in this order, so a tag formed by an earlier removal
			// survives unless a later pattern matches it.
			text = regex.Replace(text, string.Empty);
			
			regex = new Regex("\\[i\\]", OPTIONS);
			text = regex.Replace(text, string.Empty);
			
			regex = new Regex("\\[u\\]", OPTIONS);
			text = regex.Replace(text, string.Empty);
			
			regex = new Regex("\\[s\\]", OPTIONS);
			text = regex.Replace(text, string.Empty);
			
			regex = new Regex("\\[sub\\]", OPTIONS);
			text = regex.Replace(text, string.Empty);
			
			regex = new Regex("\\[sup\\]", OPTIONS);
			text = regex.Replace(text, string.Empty);
			
			// The lazy .*? stops at the first ']' after 'url=', and Singleline lets the match
			// cross line breaks.
			regex = new Regex("\\[url=.*?\\]", OPTIONS);
			text = regex.Replace(text, string.Empty);
			
			regex = new Regex("\\[[0-9a-fA-F]{6}\\]", OPTIONS);
			text = regex.Replace(text, string.Empty);
			
			regex = new Regex("\\[\\/b\\]", OPTIONS);
			text = regex.Replace(text, string.Empty);
			
			regex = new Regex("\\[\\/i\\]", OPTIONS);
			text = regex.Replace(text, string.Empty);
			
			regex = new Regex("\\[\\/u\\]", OPTIONS);
			text = regex.Replace(text, string.Empty);
			
			regex = new Regex("\\[\\/s\\]", OPTIONS);
			text = regex.Replace(text, string.Empty);
			
			regex = new Regex("\\[\\/sub\\]", OPTIONS);
			text = regex.Replace(text, string.Empty);
			
			regex = new Regex("\\[\\/sup\\]", OPTIONS);
			text = regex.Replace(text, string.Empty);
			
			regex = new Regex("\\[\\/url\\]", OPTIONS);
			text = regex.Replace(text, string.Empty);
			
			regex = new Regex("\\[\\-\\]", OPTIONS);
			text = regex.Replace(text, string.Empty);
			
			return	text;
		}

		/// <summary>
		/// 指定した文字以下になるように改行.
		/// </summary>
		/// <returns>改行処理後の文字列</returns>
		/// <param name="text">処理対象の文字列.</param>
		/// <param name="line_break_num">改行する文字数.</param>
		public static string InterdictionCheckReturn (string text,int line_break_num) 
		{
			string final_message = string.Empty;

			StringReader reader = new StringReader(text);	//ここで改行区切りする

			char[] mess;	//文字列を入力してif文で確認そのあとにendlineするか決める

			// counta is the current output line's width in half-width units; ienc_counta always
			// equals i.
			int counta = 0;

			int ienc_counta = 0;

			Encoding enc = Encoding.GetEncoding("utf-8");

			bool skip_flag = false;

			bool is_set_skip = false;

			char[] no_continuous_from_exception = { '、', '。', '」', '』', '）', ')', '＞', '】', '〕', '》', '〉', '｝', '〟', '≫', '”' };
			
			char[] no_continuous_last_exception = { '「', '『', '（', '(', '＜', '【', '〔', '《', '〈', '｛', '"', '≪', '“' };

			while(reader.Peek() > -1)
			{	//計測
				string line = reader.ReadLine();	//区切りを読む（改行挟まれてる）

				mess = line.ToCharArray();	//文字列を含める

				counta = 0;

				ienc_counta = 0;

				for(int i = 0; i < mess.Length; i++)
				{
					final_message += mess[i].ToString();	//読みながら文章を入れる

					#region //BBコード判別用
					// A '[' stops width counting until the next ']'; the flag is not reset between
					// input lines, so it carries across them.
					if(mess[i] == '[')
					{
						is_set_skip = true;
					}
					else if(mess[i] == ']')
					{
						if(is_set_skip)
						{
							is_set_skip = false;
							// The decrement cancels the +1 that the ASCII ']' gets below, so a
							// whole tag adds zero width.
							counta--;
						}
					}
					#endregion
					if(!is_set_skip)
					{
						// The UTF-8 byte count picks the width: 1 byte adds 1, 3 bytes (most
						// Japanese characters) add 2, and any other length adds nothing.
						if(enc.GetByteCount(mess, ienc_counta, 1) == 1)
							counta++;

						else if(enc.GetByteCount(mess,ienc_counta,1) == 3)
							counta+=2;

						// The second test makes the effective limit line_break_num*2-1. For
						// example, with line_break_num 3 and the input abcdef, the break goes
						// after e (width 5), giving abcde, a newline, then f.
						if(counta >= (line_break_num*2) || counta >= (line_break_num*2) -1)
						{
							if(i != mess.Length-1)
							{
								skip_flag = false;
								// No break is added when the current character opens a bracket or
								// the next one is closing punctuation; counta is kept, so the
								// break is retried after the following character.
								for(int j = 0 ; j < no_continuous_last_exception.Length ; j++)
								{
									if(mess[i].Equals(no_continuous_last_exception[j]))
									{
										skip_flag = true;
										break;
									}
								}
								for(int j = 0 ; j < no_continuous_from_exception.Length ; j++)
								{
									if(mess[i+1].Equals(no_continuous_from_exception[j]))
									{
										skip_flag = true;
										break;
									}
								}
								if(!skip_flag)
								{
									final_message += "\n";	//＜添えつき改行文字

									counta = 0;	
								}
							}
							else
							{
								counta=0;
							}
						}
					}
					ienc_counta++;
				}
				// Each input line, including the last, ends with a newline, which is why the
				// last-character branch only resets counta instead of adding a break.
				final_message += "\n";	//＜添えつき改行文字
			}

			return final_message;
		}
	}
}
