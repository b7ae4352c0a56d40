/*
 * Runs the prophecy answer (hit or miss) scene. Initialize creates the AnswerManager from a pool
 * on first use and builds the list of friends whose copied bets hit. Both Initialize and
 * MyRoomAnswerDataSet read AppGameData.temporary.prediction_answer_data, so that data must be set
 * before either runs. MyRoomAnswerDataSet turns that server data into question_data_ and
 * answer_data_, which every hit and miss query below then scans. Textures load once per
 * controller, and the enemy texture is cached by name and destroyed in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Academy.Common;
using Academy.UI;
using Academy.GameData;
using Academy.Prophecy;

namespace Academy.Answer
{
	/// <summary>
	/// 当たりはずれ判定シーンの管理コントローラー.
	/// </summary>
	public class AnswerController : SceneControllerBase
	{
		/*
		 * プロパティ
		 */
		[System.Serializable]
		private struct BinderFile
		{
			/// <summary>
			/// Key passed to TextureList.GetFileName to find the file that LoadResource loads into
			/// binder_.
			/// </summary>
			public string					tag_;
			public SetBinderTexture			binder_;
		}

		// アンサーシーンの管理クラス.
		public AnswerManager answer_manager { get { return answer_manager_; } }
		[SerializeField]
		private Transform						answer_manager_trans_			= null;
		[SerializeField]
		private GameObject						prophecy_effect_object_			= null;
		[SerializeField]
		private List<BinderFile>				binders_						= null;
		[SerializeField]
		private AnswerEffectManager 			effect_manager_					= null;
		public GameObject prophecy_effect_object{ get { return prophecy_effect_object_; } }
		public AnswerState.EventFlag next_state { get { return next_state_; } set { next_state_ = value; } }
		public AnswerEffectManager effect_manager { get { return effect_manager_; } }
		public API.JanText jan_text_data { get { return jan_text_data_; } set { jan_text_data_ = value; } }
		public List<AnswerFriendData> free_ride_friends { get { return free_ride_friends_; } }
		/// <summary>
		/// Becomes true once LoadResource has loaded every binder, and it is never reset.
		/// </summary>
		public bool load_atlas_flag { get { return load_atlas_flag_; } }

		private AnswerManager				answer_manager_					= null;
		private AnswerState.EventFlag		next_state_						= AnswerState.EventFlag.NONE;
		/// <summary>
		/// Taken from prediction user_info.exp in MyRoomAnswerDataSet.
		/// </summary>
		private int							get_exp_						= 0;
		/// <summary>
		/// Set in MyRoomAnswerDataSet: true only when the user's own bets sum above zero and no
		/// answer hits.
		/// </summary>
		private bool						trans_clan_flag_				= false;
		private Texture2D					trans_enemy_tex_				= null;
		private bool						cancel_flag_					= false;
		private bool						load_atlas_flag_				= false;

		/// <summary>
		/// Handle kept so that LightingSeStop can stop the looping sound started by LightingSePlay.
		/// </summary>
		private CriAtomExPlayback			loop_se_						= new CriAtomExPlayback();
		private List<ProphecyAnswerData>	answer_data_					= new List<ProphecyAnswerData>();
		private ProphecyData				question_data_					= new ProphecyData();
		private API.JanText					jan_text_data_					= null;
		private List<AnswerFriendData>		free_ride_friends_				= new List<AnswerFriendData>();

		/// <summary>
		/// 初期化.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
			prophecy_effect_object_.SetActive(false);

			// The pool and manager are created only on the first call; later calls reuse the same
			// manager but still run its Initialize.
			if (answer_manager_ == null)
			{
				PoolCreate("AnswerManager", gameObject, false);
				var answer_prefab = new PathologicalGames.PrefabPool(answer_manager_trans_);
				PrefabPoolCreate(answer_prefab);
				answer_manager_ = PoolObjectCreate(answer_manager_trans_).GetComponent<AnswerManager>();
				answer_manager_.gameObject.transform.localScale = Vector3.one;
			}
			answer_manager_.Initialize(this);
			// Reads AppGameData.temporary.prediction_answer_data, so that data must already be
			// set.
			free_ride_friends_ = GetFreeRideToFriendsList();
		}

		public IEnumerator LoadResource(Action in_end)
		{
			// Loads only once per controller; later calls skip straight to in_end.
			if (!load_atlas_flag_)
			{
				foreach(BinderFile file in binders_)
				{
					string	filename	= TextureList.GetFileName(file.tag_);
					
					// Each yield waits for one binder to finish before the next one starts, so
					// textures load one after another.
					yield return StartCoroutine(file.binder_.LoadTexture(filename, (SetBinderTexture p) => {
						p.Apply();
					}));
				}
				load_atlas_flag_ = true;
			}			
			
			// Called whether or not anything was loaded, so callers always get the callback.
			in_end.Invoke();
		}

		/// <summary>
		/// 回答の問題文を取得.
		/// </summary>
		public ProphecyData GetQuestionData()
		{
			return question_data_;
		}

		/// <summary>
		/// 回答選択肢データ取得.
		/// </summary>
		public List<ProphecyAnswerData> GetAnswerData()
		{
			return answer_data_;
		}

		public Texture2D GetTransEnemyTexture()
		{
			return trans_enemy_tex_;
		}

		/// <summary>
		/// 予言が当たったか判定する.
		/// </summary>
		/// <returns><c>true</c>, if the fortune comes true, <c>false</c> otherwise.</returns>
		public bool AnswerHitCheck()
		{
			bool rv = false;
			// Returns at the first hit; an empty answer list gives false.
			for (int i = 0; i < answer_data_.Count; ++i)
			{
				if (answer_data_[i].CheckHit())
				{
					rv = true;
					break;
				}
			}
			return rv;
		}

		/// <summary>
		/// 予言が信念の当たりだったか確認する.
		/// </summary>
		/// <returns>The confidence hit check.</returns>
		public bool AnswerConfidenceHitCheck()
		{
			bool rv = false;
			for(int i=0; i<answer_data_.Count; ++i)
			{
				// Both tests apply to the same entry, so a confidence bet that missed plus a plain
				// hit elsewhere still gives false.
				if (answer_data_[i].CheckHit() && answer_data_[i].IsConfidence())
				{
					rv = true;
					break;
				}
			}
			return rv;
		}
		/// <summary>
		/// 当たっている予言の番号を取る.
		/// </summary>
		/// <returns>The hit number.</returns>
		public List<int>	AnswerHitNumber()
		{
			List<int>	rv	= new List<int>();
			for (int i = 0; i < answer_data_.Count; ++i)
			{
				// Uses the answer_correct flag set from correctList in MyRoomAnswerDataSet, not
				// CheckHit as AnswerHitData does. The returned values are zero-based positions in
				// answer_data_.
				if (answer_data_[i].answer_correct)
				{
					rv.Add(i);
				}
			}
			return rv;
		}

		/// <summary>
		/// 外れている予言の番号を取る.
		/// </summary>
		/// <returns>The miss number.</returns>
		public List<int>	AnswerMissNumber()
		{
			List<int>	rv	= new List<int>();
			for (int i = 0; i < answer_data_.Count; ++i)
			{
				if (answer_data_[i].CheckMiss())
				{
					rv.Add(i);
				}
			}
			return rv;
		}

		/// <summary>
		/// 当たっている予言のデータを取る.
		/// </summary>
		/// <returns>The hit data.</returns>
		public List<ProphecyAnswerData>	AnswerHitData()
		{
			List<ProphecyAnswerData>	rv	= new List<ProphecyAnswerData>();
			for (int i = 0; i < answer_data_.Count; ++i)
			{
				if (answer_data_[i].CheckHit())
				{
					rv.Add(answer_data_[i]);
				}
			}
			return rv;
		}

		/// <summary>
		/// 外れている予言のデータを取る.
		/// </summary>
		/// <returns>The miss data.</returns>
		public List<ProphecyAnswerData>	AnswerMissData()
		{
			List<ProphecyAnswerData> rv	= new List<ProphecyAnswerData>();
			for (int i = 0; i < answer_data_.Count; ++i)
			{
				if (answer_data_[i].CheckMiss())
				{
					rv.Add(answer_data_[i]);
				}
			}
			return rv;
		}

		public int GetAnswerExp()
		{
			return get_exp_;
		}

		public void TemporaryResetData()
		{
			answer_manager_.answer_production.AnswerFlashReset();
			answer_manager_.player_result.LevelUpEffectReset();
			// Clears the shared data that Initialize and MyRoomAnswerDataSet read, so it must be
			// set again before either of them runs.
			AppGameData.temporary.prediction_answer_data	= null;
			answer_data_.Clear();
		}

		/// <summary>
		/// 厳しそうな予言かチェクする.
		/// </summary>
		/// <returns><c>true</c>, if clan check was transed, <c>false</c> otherwise.</returns>
		public bool TransClanCheck()
		{
			return trans_clan_flag_;
		}

		/// <summary>
		/// 結果発表時の一見表示用エフェクトのオブジェクト.
		/// </summary>
		public void BattleLightEffectSet()
		{
			// Keeps the effect object alive across scene loads.
			DontDestroyOnLoad(prophecy_effect_object_);
		}

		/// <summary>
		/// 結果発表時のループ再生されるSEのを再生する.
		/// </summary>
		public void LightingSePlay()
		{
			// The true argument makes the sound loop; the returned handle replaces any earlier
			// one.
			loop_se_	= CRI.AtomAudioPlayer.Play( "ANSWER_BATTLE_LIGHT", true );
		}

		/// <summary>
		/// 結果発表時に鳴っているループSEを止める.
		/// </summary>
		public void LightingSeStop()
		{
			loop_se_.Stop();
		}

		/// <summary>
		/// answer_cache.prediction_answer_dataの中身をロードしやすいように形を変える.
		/// </summary>
		public void	MyRoomAnswerDataSet()
		{
			// Requires prediction_answer_data and its prediction to be set.
			API.AnswerData			prediction_data	= AppGameData.temporary.prediction_answer_data.prediction;
			cancel_flag_							= prediction_data.cancelFlag;
			get_exp_								= prediction_data.user_info.exp;
			ProphecyData	data					= new ProphecyData();
			data.index								= prediction_data.id;
			data.test_title							= prediction_data.detail;
			data.category							= prediction_data.type;
			data.totalAmount						= prediction_data.totalAmount;
			data.giveawayAmount						= prediction_data.giveawayAmount;
			data.friendBonus						= prediction_data.friendBonus;
			data.prediction_overlap_cnt				= prediction_data.predictionOverlapCnt;
			ProphecyDetailData	detail_data			= new ProphecyDetailData();
			detail_data.answer_commentary			= prediction_data.janAnswer;
			detail_data.test_detail					= prediction_data.detail;
			List<ProphecyAnswerData> answer_list	= new List<ProphecyAnswerData>();
			trans_clan_flag_						= false;
			int hit_bet_sum							= 0;
			// Builds one ProphecyAnswerData per server choice, in the server's order.
			for (int i = 0; i < prediction_data.answerList.Count; ++i)
			{
				ProphecyAnswerData	answer			= new ProphecyAnswerData();
				// Turns escaped "\n" sequences in the server text into real line breaks.
				answer.answer_word					= prediction_data.answerList[i].text.Replace("\\n","\n");
				answer.odds_rate					= prediction_data.answerList[i].ods;
				//選択項目の中で当たり項目を探す
				for (int j = 0; j < prediction_data.userAnsList.Count; ++j)
				{
					// Adds every user entry with this choice's number, so one choice can hold
					// several bets, such as the user's own bet and copied ones.
					if (prediction_data.answerList[i].number == prediction_data.userAnsList[j].number)
					{
						ProphecyAnswerData.Data	answer_data		= new ProphecyAnswerData.Data();
						answer_data.bet_price					= prediction_data.userAnsList[j].bet;
						answer_data.bet_odds_rate				= prediction_data.userAnsList[j].ods;
						answer_data.confidence_flag				= prediction_data.userAnsList[j].confidenceFlag;
						answer_data.cnt_free_ridden				= prediction_data.userAnsList[j].cntFreeRidden;
						answer_data.free_ride_id				= prediction_data.userAnsList[j].freeRideTo;
						answer_data.number						= prediction_data.userAnsList[j].number;
						// Only bets with no freeRideTo target (zero or less) count toward
						// hit_bet_sum, so copied bets never set the flag.
						if(prediction_data.userAnsList[j].freeRideTo <= 0)
						{// 自分がナッシングしたベット
							hit_bet_sum						+= prediction_data.userAnsList[j].bet;
						}
						answer.answer_data_.Add(answer_data);
					}
				}
				// 予言選択肢の中に当たり項目があるかチェック
				if (prediction_data.correctList != null)
				{
					for (int j = 0; j < prediction_data.correctList.Count; ++j)
					{
						// correctList numbers are compared with i + 1, so correct number 1 marks
						// the choice at index 0.
						if (i + 1 == prediction_data.correctList[j].number)
						{
							answer.answer_correct = true;
							break;
						}
					}
				}

				answer_list.Add(answer);
			}
			// For example, 100 bet by the user on a choice with no choice hitting gives true. The
			// loop below sets it back to false as soon as any choice's CheckHit is true.
			trans_clan_flag_	= (hit_bet_sum > 0);	//自分がナッシング or クランズ(クラン参加不可類はとりあえずなしで)
			// 外れた選択肢をカウントし厳しそうな予言かチェックする
			for (int i = 0; i < answer_list.Count; ++i)
			{
				if (answer_list[i].CheckHit())
				{
					trans_clan_flag_	= false;
					break;
				}
			}
			data.detail_data						= detail_data;
			// detail_data has to be assigned first, because this line writes through it.
			data.detail_data.prophecy_answer_data_list = answer_list;
			question_data_ 							= data;
			answer_data_							= answer_list;
		}

		public bool IsQuestionnaireProphecyCategory()
		{
			return ProphecyUtil.IsQuestionnaireProphecyCategory(question_data_);
		}
		
		public IEnumerator TransClanLoad()
		{
			// The sprite name comes from the current battle enemy's id and doubles as the cache
			// key below.
			string		sprite_name	= GameSystem.arcana_manager.GetArcanaUpSpriteName(AppGameData.temporary.arcana_battle_container.battle_enemy.id, false);

			if (trans_enemy_tex_ != null)
			{
				// If the cached texture already has this name, it is reused and the load is
				// skipped.
				if (trans_enemy_tex_.name == sprite_name)
				{
					yield break;
				}
				// The old texture is destroyed before it is replaced, so only one runtime texture
				// exists at a time.
				Destroy(trans_enemy_tex_);
				trans_enemy_tex_	= null;
			}

			yield return StartCoroutine(GameSystem.binder.LoadFile(this, sprite_name));
			// Starts at 0x0; Unity's LoadImage resizes the texture to the loaded image.
			// Apply(false, true) then uploads it and drops the readable CPU copy.
			trans_enemy_tex_					= new Texture2D(0, 0, TextureFormat.ARGB32, false);
			trans_enemy_tex_.LoadImage(GameSystem.binder.load_files[sprite_name]);
			trans_enemy_tex_.wrapMode			= TextureWrapMode.Clamp;
			trans_enemy_tex_.name				= sprite_name;
			trans_enemy_tex_.Apply(false, true);
		}

		/// <summary>
		/// お礼押した時にイベントほい.
		/// </summary>
		private void ResultAnswerCheck(int flag)
		{
			// The flag is ignored; closing the popup always moves the scene to the NEXT state.
			answer_manager.JyanPopClose();
			next_state_		= AnswerState.EventFlag.NEXT;
		}

		/// <summary>
		/// 解説ボタン時のpopupを開く処理.
		/// </summary>
		public void AnswerCommentPopup()
		{
			// Requires jan_text_data_ to be assigned through jan_text_data beforehand.
			answer_manager.JyanPopView(jan_text_data_.janAnswerUrl, ResultAnswerCheck);
		}

		public bool GetAnswerCancelFlag()
		{
			return cancel_flag_;
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			// Frees the texture created at runtime by TransClanLoad.
			if (trans_enemy_tex_ != null)
			{
				Destroy(trans_enemy_tex_);
				trans_enemy_tex_	= null;
			}
		}


		//----------------------------------------------------------//
		private List<AnswerFriendData> GetFreeRideToFriendsList()
		{
			var rv					= new List<AnswerFriendData>();
			var predictionData		= AppGameData.temporary.prediction_answer_data.prediction;

			// Without friends, or without a correctList, no copied bet can be matched, so an empty
			// list is returned.
			if (predictionData.friend != null && predictionData.friend.Count > 0 && predictionData.correctList != null)
			{
				// Without a correctList no copied bet can be a hit, so the list stays empty.
				var correct_list	= predictionData.correctList.Select(p => p.number).ToList();

				int user_id					= GameSystem.user.parameter.user_id;
				// Keeps the current user's entries that copied another player (freeRideTo above
				// zero); the next line drops any whose number is not correct.
				List<API.UserAnsList> list	= predictionData.userAnsList.FindAll(p => p.userId == user_id && p.freeRideTo > 0);
				list.RemoveAll(p => !correct_list.Contains(p.number));

				for (int i = 0; i < list.Count; ++i)
				{
					int number			= list[i].number;
					// freeRideTo holds the copied player's id, which is matched against friendId
					// below.
					int user_id_2		= list[i].freeRideTo;
					for (int k = 0; k < predictionData.friend.Count; ++k)
					{
						API.FriendData fd	= predictionData.friend[k];
						// Each friend is added at most once, even if several copied bets point to
						// them.
						if (rv.Exists(p => p.friend_.friendId == fd.friendId))
						{
							continue;
						}
						if (user_id_2 != fd.friendId)
						{
							continue;
						}
						// The friend must also have answered the same number that was copied.
						var find	= fd.friendAnswers.Where(p => p.friendAnserId == number);
						if (find.Count() == 0)
						{
							continue;
						}
						// Among all of that friend's correct answers, AnswerUtil picks one to
						// show, and the break moves on to the next copied bet.
						var find_hit	= fd.friendAnswers.Where(p => correct_list.Contains(p.friendAnserId));
						var fad			= AnswerUtil.GetLargestFriendAnswerData(find_hit);
						if (fad != null)
						{
							rv.Add(new AnswerFriendData { friend_ = fd, answer_ = fad, visible_tweet_ = true, free_ride_to_ = false });
							break;
						}
					}
				}
				rv	= AnswerUtil.SortFriendAnswerData(rv, false).ToList();
			}
			return rv;
		}
	}
}
