/*
 * Wraps LitJson for converting objects to and from JSON, reading and writing UTF-8 files, and
 * loading data bundled as Resources text assets that can be overridden by JSON saved in
 * PlayerPrefs. The Load methods read a PlayerPrefs string under file_name and fall back to the
 * asset text. The Save methods write to that same key, so after a save the saved data is what
 * later loads return.
 */
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using LitJson;

namespace Academy.Common
{
	public class JsonControl 
	{
		public static void Init(){
			// Registers converters so JSON numbers read as double fill float members, strings fill
			// decimal members, and floats are written as doubles; call before mapping types with
			// such members.
			JsonMapper.RegisterImporter<double,float>(delegate(double input) {
				return System.Convert.ToSingle(input);
			});
			JsonMapper.RegisterImporter<string,decimal>(delegate(string input) {
				return System.Convert.ToDecimal(input);
			});
			JsonMapper.RegisterExporter<float>((o, writer) => writer.Write(System.Convert.ToDouble(o)));
		}

		//	シリアライズしたい場合の型
		public static T ToObject<T>(string str)
		{
			return JsonMapper.ToObject<T>(str);
		}

		//	Jsonとして扱いたい場合の型
		public static string ToJson(object obj)
		{
			return JsonMapper.ToJson(obj);
		}

		//	Jsonを扱う場合の例
		//  ファイル読み込み
		public static T LoadObject<T>(string path)
		{
			return ToObject<T>(LoadText(path));
		}
		
		public static void WriteJson(object obj,string path)
		{
			WriteText(ToJson(obj),path);
		}


		//	プレハブから読み込み
		public static List<JsonData> LoadJsonData(string path, string file_name)
		{
			List<JsonData> data = new List<JsonData>();

			Object assets = Resources.Load(path);
			
			TextAsset data_json = assets as TextAsset;
			
			// The asset is loaded and its text read even when PlayerPrefs holds a value, since the
			// default argument is evaluated first.
			var text = PlayerPrefs.GetString(file_name, data_json.text);

			// Expects one JSON value per line with the array brackets on their own lines; Windows
			// line endings are normalized first and blank lines are skipped.
			string[] d = text.Replace("\r\n","\n").Split(new char[] {'\n'});

			for (int i = 0; i < d.Length; i++)
			{
				if(!string.IsNullOrEmpty(d[i])){
					if(d[i] != "[" && d[i] != "]"){
						JsonData jsondata = JsonMapper.ToObject(d[i]);
						data.Add(jsondata);
						}
					}
				}
			return	data;
		}

		/// <summary>
		/// パッケージファイルを修正した場合には、プレハブから読み込み
		/// </summary>
		public static List<T> LoadJsonData<T>(string path, string file_name)
		{
			Object assets = Resources.Load(path);
		
			TextAsset	data_json = assets as TextAsset;
		
			string text = PlayerPrefs.GetString(file_name, data_json.text);

			// Here the whole text is parsed as a single JSON array, unlike the line-based overload
			// above.
			T[] jsondata = JsonMapper.ToObject<T[]>(text);

			List<T> data = new List<T>();

			data.AddRange(jsondata);

			return	data;
		}

		/// <summary>
		/// パッケージファイルを修正した場合には、プレハブから読み込み
		/// </summary>
		public static T LoadJsonDataObject<T>(string path, string file_name)
		{
			Object assets = Resources.Load(path);
			
			TextAsset data_json = assets as TextAsset;
			
			string text = PlayerPrefs.GetString(file_name, data_json.text);
			
			T jsondata = JsonMapper.ToObject<T>(text);
			
			return	jsondata;
		}

		/// <summary>
		/// jsonファイルをPlayerPrefs.SetStringで保存
		/// </summary>
		/// <param name="list_data">List data.</param>
		/// <param name="file_name">File name.</param>
		/// <typeparam name="T">ジェネリック型の制約.</typeparam>
		public static void SaveJsonData<T>(List<T> list_data, string file_name)
		{
			string text = JsonMapper.ToJson(list_data.ToArray());
			
			PlayerPrefs.SetString(file_name, text);

			// Save flushes the new value to storage right away.
			PlayerPrefs.Save();
		}
		
		/// <summary>
		/// jsonファイルをPlayerPrefs.SetStringで保存
		/// </summary>
		/// <param name="list_data">List data.</param>
		/// <param name="file_name">File name.</param>
		/// <typeparam name="T">ジェネリック型の制約.</typeparam>
		public static void SaveJsonDataObject<T>(T list_data, string file_name)
		{
			string text = JsonMapper.ToJson(list_data);
				
			PlayerPrefs.SetString(file_name, text);
				
			PlayerPrefs.Save();
		}

		//	ファイルから値を読み込み
		public static string LoadText(string path)
		{
			// 大丈夫だとは思うけど、文字コードなどを指定することもできる
			Encoding enc = Encoding.GetEncoding("UTF-8");
			
			StreamReader rd = new StreamReader(path, enc);;
			
			string text = rd.ReadToEnd();
			
			rd.Close();
			
			return text;
		}

		/// <summary>
		/// tetファイルに書き込む場合、プレハブ経由だと出来ないので
		/// </summary>
		/// <param name="text">Text.</param>
		/// <param name="path">Path.</param>
		public static void WriteText(string text, string path)
		{
			// デフォルトならUTF8N
			Encoding enc = Encoding.GetEncoding("UTF-8");

			// false overwrites any existing file at path rather than appending.
			StreamWriter sw = new StreamWriter(path, false, enc);
			
			// 文字列の書き込み
			sw.Write(text);
			
			// ファイルを閉じる
			sw.Close();
		}
	}
}
