/*
 * Holds the story's resumable playback state. Data records chapter, part, read position, sound
 * state, battle and choice lists, and can carry one backup copy of itself. Two singletons persist
 * this state through ResumeBase under different file names. StoryExternalData can first import a
 * temporary binary file before falling back to its own saved file. The shared base checks for
 * saved state, saves, clears, and backs up, restores or swaps the current data. Each of those
 * backup operations clears the backup's own backup link, so backups never nest deeper than one
 * level.
 */
using Academy.Common.ExternalData;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

//一時データ
namespace Academy
{
	namespace Story
	{
		// データ記録用項目
		[Serializable]
		public class SoundData
		{
			public int fadeTime;			// フェード時間
			public string name = string.Empty;				// サウンド名
			public int volume = 100;			// 再生ボリューム
		}

		[Serializable]
		public class Data : ParamBase
		{
			/// <summary>
			/// -1 means no playback is recorded; IsExistTemporaryData and both Load methods test
			/// for this.
			/// </summary>
			public int chapter = -1;														// 再生章
			public int part = -1;															// 再生パート
			public int currentReadIndex = -1;												// 再生インデックス
			public int backupReadIndex = -1;												// バックアップページインデックス
			public int battleIndex;															// 再生バトルインデックス
			public bool forceReadIndex;														// ページジャンプ再生判定
			public bool battleMode;															// バトルモード判定							
			public bool inBattle;															// バトル中判定

			public SoundData bgm = new SoundData();											// BGM再生状態
			public SoundData me = new SoundData();											// ME再生状態


			public List<int> battleResultList = new List<int>();							// バトル終了項目
			public int currentSectionIndex = 1;												// 現在の再生語り部
			public bool enabledSection;														// 説明文再生許可
			public int luaVersion;															// 一時データバージョン
			public List<List<int>> entryEnemyList = new List<List<int>>();					// 敵エントリーリスト
			public List<int> entryAllyList = new List<int>();								// 味方エントリーリスト
			public List<int> selectList = new List<int>();									// 選択肢項目
			public List<InputText> inputList = new List<InputText>();						// ユーザー入力項目
			public List<string> backLog = new List<string>();

			/// <summary>
			/// At most one level deep: the backup operations null out the backup's own backup.
			/// </summary>
			public Data resume_backup = null;												// リジューム時の差し替え用データ
		}

		[Serializable]
		public class InputText
		{
			public bool sucsess = false;
			public string text = string.Empty;

			public InputText() { }

			public InputText( bool suc, string tex )
			{
				this.sucsess = suc;
				this.text = tex;
			}
		}

		// ストーリー用外部データ保存処理
		[Serializable]
		public class StoryExternalData : StoryExternalDataBase
		{
			// singleton処理
			private static StoryExternalData instance_;
			static StoryExternalData() { }
			private StoryExternalData()
				: base( "story_data" )
			{
			}
			public static StoryExternalData Instance
			{
				get
				{
					if ( instance_ == null )
					{
						instance_ = new StoryExternalData();
					}
					return instance_;
				}
			}

			public void Load( bool enabled_overwrite )
			{
				// This reduces to: overwrite is requested, or no chapter is loaded yet. With
				// overwrite false and data present, nothing is reread.
				if ( enabled_overwrite || ( !enabled_overwrite && data_.chapter == -1 ) )
				{
					// テンポラリファイルがあったら読み込み
					if ( File.Exists( Path.Combine(CRI.BindModule.installTargetPath, "story_temp_main.bin" ) ) )
					{
						try
						{
							// ファイルロード
							StoryTempData storyTemp = new StoryTempData( "story_temp_main.bin" );
							storyTemp.Load();

							// A nonzero version marks the temporary file as usable. Its fields
							// then replace the current data and the saved file is not read.
							if ( storyTemp.data_.version_ != 0 )
							{
								// 再生章設定
								data_.chapter = storyTemp.data_.chapter_;
								// 再生パート設定
								data_.part = storyTemp.data_.part_;
								// bgm情報設定
								data_.bgm.name = storyTemp.data_.bgm_name_;
								data_.bgm.fadeTime = storyTemp.data_.bgm_fo_;
								data_.bgm.volume = storyTemp.data_.bgm_vol_;
								// me情報設定
								data_.me.name = storyTemp.data_.me_name_;
								data_.me.fadeTime = storyTemp.data_.me_fo_;
								data_.me.volume = storyTemp.data_.me_vol_;
								// luaバージョン
								data_.luaVersion = storyTemp.data_.version_;
								// index強制されているか
								data_.forceReadIndex = storyTemp.data_.tutorial_mode_read_index_ > 0;
								// index
								data_.currentReadIndex = !data_.forceReadIndex ? storyTemp.data_.read_index_ : storyTemp.data_.tutorial_mode_read_index_;
								// appバージョン書き換え
								data_.app_version = BuildSetting.GetVersion( false );
								// ユーザーID書き換え
								data.user_id = GameConfig.game_config_data != null ? GameConfig.UserID : string.Empty;

								storyTemp.Initialize();
								// ここでreturnさせないと初期データを上書きしてしまう
								return;
							}
						}
						catch { }

						// Reached when the version is 0 or loading threw an exception. The file is
						// deleted so later loads skip it and read the saved file.
						File.Delete( Path.Combine(CRI.BindModule.installTargetPath, "story_temp_main.bin" ) );
					}

					// ファイルロード
					if ( !Load( ref data_ ) )
					{
						// ファイルが無かったらデータ作成初期化
						this.ClearData();
					}
				}
			}
		}


		// 栞用外部データ保存処理
		[Serializable]
		public class GurimoireExternalData : StoryExternalDataBase
		{
			// singleton処理
			private static GurimoireExternalData instance_;
			static GurimoireExternalData() { }
			private GurimoireExternalData()
				: base( "story_resume_data" )
			{
			}
			public static GurimoireExternalData Instance
			{
				get
				{
					if ( instance_ == null )
					{
						instance_ = new GurimoireExternalData();
					}
					return instance_;
				}
			}

			public void Load( bool enabled_overwrite )
			{
				// Same gate as StoryExternalData.Load, but there is no temporary-file import.
				if ( enabled_overwrite || ( !enabled_overwrite && data_.chapter == -1 ) )
				{
					// ファイルロード
					if ( !Load( ref data_ ) )
					{
						// ファイルが無かったらデータ作成初期化
						this.ClearData();
					}
				}
			}
		}

		
		// リジュームデータ共通処理
		[Serializable]
		public class StoryExternalDataBase : ResumeBase<Data>
		{
			[SerializeField] protected Data data_ = null;

			//-------------------
			// 初期化
			protected StoryExternalDataBase( string filename )
				: base( filename )
			{
				// 初期データの生成
				data_ = new Data();
			}


			public Data data { get { return data_; } }

			// 再生データの有無を確かめる
			public bool IsExistTemporaryData()
			{
				// True once any chapter has been set, whether by loading or by the game.
				return data_.chapter != -1;
			}

			// 栞データの有無を確かめる
			public bool IsExistBookmarkData( int chapter, int part )
			{
				// Both numbers must be positive, and data saved in battle mode never counts as a
				// bookmark.
				if ( chapter > 0 && part > 0 )
				{
					// 新規データじゃないか
					if ( data_.chapter == chapter && data_.part == part && !data_.battleMode )
						return true;
				}

				return false;
			}


			// データセーブ
			public void Save()
			{
				base.Save( data_ );
			}

			// データロード可能判定(アップデート記録にも対応)
			protected override bool IsLoadable( Data out_data )
			{
				// Data is accepted when its user ID matches, or when it carries no user ID at all.
				return this.IsLoadableUserID( out_data ) || string.IsNullOrEmpty( out_data.user_id );
			}

			// 変数の初期化
			public void ClearData()
			{
				base.Clear();
				data_ = new Data();
			}



			// 一時的に現在の状態を保存
			public void BackupData()
			{
				Debug.Log( "BackupData" );
				data_.resume_backup = null;	// 現在のバックアップを開放
				// The backup is taken from the current state; the next line clears its nested
				// link.
				data_.resume_backup = data_.Clone<Data>();
				data_.resume_backup.resume_backup = null;	// これが参照だった場合無限ループ
				Save();
			}

			// 現在の状態をバックアップから展開
			public void RestoreData()
			{
				if ( data.resume_backup != null )
				{
					Debug.Log( "RestoreData" );
					// The backup becomes current with no backup of its own, so after a restore no
					// backup remains.
					data_.resume_backup.resume_backup = null;
					data_ = data_.resume_backup;
					data_.resume_backup = null;	// 参照だったらここで開放しないと無限ループ
					Save();
				}
			}

			// 現在の状態とバックアップを交換
			public void ExchangeData()
			{
				if ( data.resume_backup != null )
				{
					Debug.LogWarning( "ExchangeData" );

					// 現在のコピー
					Data tmp_data_a = data_.resume_backup.Clone<Data>();

					// 相手側のデータのコピー
					Data tmp_data_b = data_.Clone<Data>();

					// 参照だったらここで開放しないと無限ループ
					tmp_data_a.resume_backup = null;
					// Clearing both nested links before pairing them keeps exactly one level after
					// the swap.
					tmp_data_b.resume_backup = null;

					// データ交換
					data_ = tmp_data_a;
					data_.resume_backup = tmp_data_b;

					Save();
				}
			}
		}
	} // Story
} // Academy
