/*
 * Computes property-based battle values for each arcana by calling functions in a Lua environment
 * reached through Controller_. makePropertyParam stores the results in the arcana's simulate_
 * fields, and static accessors later hand them back to battle code. The expected order is: assign
 * Controller_, call Initialize, run makePropertyParam for each battle slot, and only then call
 * accessors that read simulate_ fields. Some of those accessors also combine the cached values
 * with a random roll. Slot 4 is paired with each of slots 0 to 3, and each of those is paired only
 * with slot 4, giving five-entry arrays indexed by target slot. Every Lua call shares the static
 * LuaResult buffer, which Destroy clears along with Controller_.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Academy {
	namespace ArcanaBattle{
		// ------------------------------------------------------------------
		/// <summary>
		/// アルカナのプロパティを制御するクラスです
		/// </summary>
		public class ArcanaProperty {
			public ArcanaProperty(){}

			// プロパティIDと項目を紐づけるEnum
			public enum PropertyName{
				/// <summary>
				/// Each value is a property ID as held in BattleArcanaData.propertys and passed to
				/// the Lua functions. StatusDisorder depends on each status pair having its High
				/// entry at the base value plus one, e.g. Sleep=15 and HighSleep=16, so renumbering
				/// those pairs changes its result.
				/// </summary>
				Avoidance=0,				// 回避_0
				HighAvoidance=1,			// 回避率上昇付与_0
				Charge=2,					// チャージ_0
				HighCharge=3,				// チャージ上昇付与_0
				Critical=4,					// クリティカル_0
				HighCritical=5,				// クリティカル上昇付与_0
				Miss=6,						// ミス_0
				HighMiss=7,					// ミス上昇付与_0
				SmallRecovery=8,			// 小回復_0
				Recovery=9,					// 回復_0
				BigRecovery=10,				// 大回復_0
				HighRecovery=11,			// 回復効果上昇付与_0
				Bewitching=12,				// 魅惑_0
				HighBewitching=13,			// 魅惑耐性上昇付与_0
				InvalidBewitching=14,		// 魅惑無効_0
				Sleep=15,					// 睡眠_0
				HighSleep=16,				// 睡眠耐性上昇付与_0
				InvalidSleep=17,			// 睡眠無効_0
				Paralysis=18,				// 束縛_0
				HighParalysis=19,			// 束縛耐性上昇付与_0
				InvalidParalysis=20,		// 束縛無効_0
				Poison=21,					// 毒_0
				HighPoison=22,				// 毒耐性上昇付与_0
				InvalidPoison=23,			// 毒無効_0
				Curse=24,					// 呪い_0
				HighCurse=25,				// 呪い耐性上昇付与_0
				InvalidCurse=26,			// 呪い無効_0
				Arousal=27,					// 覚醒発動率_0
				HighArousal=28,				// 覚醒発動率上昇_0
				OpeningArousal=29,			// 序盤覚醒ゲージ上昇_0
				SmallSurvival=30,			// くすの木結界発動　小_0
				Survival=31,				// くすの木結界発動_0
				HighSurvival=32,			// くすの木の効果上昇_0
				Suit_0=33,					// コイン攻撃ダメージ増加_0
				HighSuit_0=34,				// コイン攻撃ダメージKiwami増加_0
				Suit_1=35,					// 物理攻撃ダメージ増加_0
				HighSuit_1=36,				// 物理攻撃ダメージKiwami増加_0
				Suit_2=37,					// 魔法攻撃ダメージ増加_0
				HighSuit_2=38,				// 魔法攻撃ダメージKiwami増加_0
				Suit_3=39,					// 非属性ダメージ増加_0
				HighSuit_3=40,				// 非属性ダメージKiwami増加_0
				ProtectionArcana=41,		// 同系統アルカナ状態異常回避_0
				HighProtectionArcana=42,	// 同系統アルカナ状態異常回避Kiwami_0
				Week_0=43,					// 己よりコイン弱点ダメージ増加_0
				HighWeek_0=44,				// 己よりコイン弱点ダメージ増加Kiwami_0		
				Week_1=45,					// 己より物理弱点ダメージ増加_0
				HighWeek_1=46,				// 己より物理弱点ダメージ増加Kiwami_0
				Week_2=47,					// 己より魔法弱点ダメージ増加_0
				HighWeek_2=48,				// 己より魔法弱点ダメージ増加Kiwami_0	
				Week_3=49,					// 己より非属性弱点ダメージ増加_0	
				HighWeek_3=50,				// 己より非属性弱点ダメージ増加Kiwami_0			
				Week_4=51,					// 敵よりコイン弱点ダメージ増加_0
				HighWeek_4=52,				// 敵よりコイン弱点ダメージ増加Kiwami_0
				Week_5=53,					// 敵より物理弱点ダメージ増加_0
				HighWeek_5=54,				// 敵より物理弱点ダメージ増加Kiwami_0
				Week_6=55,					// 敵より魔法弱点ダメージ増加_0
				HighWeek_6=56,				// 敵より魔法弱点ダメージ増加Kiwami_0
				Major_0=57,					// 全体小魔法_0
				HighMajor_0=58,				// 全体小魔法Kiwami_0
				Major_1=59,					// 味方全体小魔法_0
				HighMajor_1=60,				// 味方全体小魔法Kiwami_0
				Major_2=61,					// 全体小物理_0
				HighMajor_2=62,				// 全体小物理Kiwami_0
				Major_3=63,					// 味方全体小物理_0
				HighMajor_3=64,				// 味方全体小物理Kiwami_0
				Major_4=65,					// 全体小コイン_0
				HighMajor_4=66,				// 全体小コインKiwami_0
				Major_5=67,					// 味方全体小コイン_0
				HighMajor_5=68,				// 味方全体小コインKiwami_0
				Major_6=69,					// 全体小非属性攻撃_0
				HighMajor_6=70,				// 全体小非属性攻撃Kiwami_0
				Major_7=71,					// 味方全体小非属性攻撃_0
				HighMajor_7=72,				// 味方全体小非属性攻撃Kiwami_0
				Major_8=73,					// 全体小バフ_0
				HighMajor_8=74,				// 全体小バフKiwami_0
				Major_9=75,					// 全体小デバフ_0
				HighMajor_9=76,				// 全体小デバフKiwami_0
				Major_10=77,				// 敵魔法補助ドレイン_0
				HighMajor_10=78,			// 魔法補助ドレインKiwami_0
				Major_11=79,				// 敵物理補助ドレイン_0
				HighMajor_11=80,			// 物理補助ドレインKiwami_0
				Major_12=81,				// 敵コイン補助ドレイン_0
				HighMajor_12=82,			// コイン補助ドレインKiwami_0
				Major_13=83,				// 敵非属性補助ドレイン_0
				HighMajor_13=84,			// 非属性補助ドレインKiwami_0
				Major_14=85,				// 敵魔法ステータスドレイン_0
				HighMajor_14=86,			// 敵魔法ステータスドレインKiwami_0
				Major_15=87,				// 敵物理ステータスドレイン_0
				HighMajor_15=88,			// 敵物理ステータスドレインKiwami_0
				Major_16=89,				// 敵コインステータスドレイン_0
				HighMajor_16=90,			// 敵コインステータスドレインKiwami_0
				Major_17=91,				// 敵非属性ステータスドレイン_0
				HighMajor_17=92,			// 敵非属性ステータスドレインKiwami_0
				Major_18=93,				// 敵中魔法_0
				HighMajor_18=94,			// 敵中魔法Kiwami_0
				Major_19=95,				// 敵中物理_0
				HighMajor_19=96,			// 敵中物理Kiwami_0
				Major_20=97,				// 敵中コイン_0
				HighMajor_20=98,			// 敵中コインKiwami_0
				Major_21=99,				// 敵中非属性_0
				HighMajor_21=100,			// 敵中非属性Kiwami_0
				Barrier_0=101,				// 魔法吸収
				Barrier_1=102,				// 物理吸収
				Barrier_2=103,				// コイン吸収
				Barrier_4=104,				// 魔法無効　反射
				Barrier_5=105,				// 物理無効　反射
				Barrier_6=106,				// コイン無効　反射
				Barrier_7=107,				// 魔法無効
				Barrier_8=108,				// 物理無効
				Barrier_9=109,				// コイン無効
				Barrier_10=110,				// 魔法耐性
				Barrier_11=111,				// 物理耐性
				Barrier_12=112,				// コイン耐性
				Barrier_13=113,				// 吸収　反射の消失率アップ
				Barrier_14=114,				// 無効　反射の消失率アップ
				Barrier_15=115,				// 魔法吸収の属性無効
				Barrier_16=116,				// 物理吸収の属性無効
				Barrier_17=117,				// コイン吸収の属性無効
				Barrier_18=118,				// 魔法吸収の属性弱点
				Barrier_19=119,				// 物理吸収の属性弱点
				Barrier_20=120,				// コイン吸収の属性弱点
				Barrier_21=121,				// 無効　反射の持続ターン数アップ
				Barrier_22=122,				// 吸収　反射の持続ターン数アップ
				Barrier_23=123,				// 魔法攻撃ない時 コイン物理吸収
				Barrier_24=124,				// 物理攻撃ない時 コイン魔法吸収
				MajorKiwami_1=125,			// 味方全体小魔法発動の上昇
				MajorKiwami_2=126,			// 味方全体小魔法発動の上昇
				MajorKiwami_3=127,			// 味方全体小物理発動の上昇
				MajorKiwami_4=128,			// 味方全体小物理発動の上昇
				MajorKiwami_5=129,			// 味方全体小コイン発動の上昇
				MajorKiwami_6=130,			// 味方全体小コイン発動の上昇
			 	MajorKiwami_7=131,			// 味方全体小非属性発動の上昇
				MajorKiwami_8=132,			// 味方全体小非属性発動の上昇
				MajorKiwami_9=133,			// 味方全体小バフ発動の上昇
			 	MajorKiwami_10=134,			// 味方全体小バフ発動の上昇
				MajorKiwami_11=135,			// 全体小デバフ発動の上昇
				MajorKiwami_12=136,			// 全体小デバフ発動の上昇
				MajorKiwami_13=137,			// 敵魔法補助ドレイン発動の上昇
				MajorKiwami_14=138,			// 敵魔法補助ドレイン発動の上昇
				MajorKiwami_15=139,			// 敵物理補助ドレイン発動の上昇
				MajorKiwami_16=140,			// 敵物理補助ドレイン発動の上昇
				MajorKiwami_17=141,			// 敵コイン補助ドレイン発動の上昇
				MajorKiwami_18=142,			// 敵コイン補助ドレイン発動の上昇
				MajorKiwami_19=143,			// 敵非属性補助ドレイン発動の上昇
				MajorKiwami_20=144,			// 敵非属性補助ドレイン発動の上昇
				MajorKiwami_21=145,			// 敵衰弱アップ
				MajorKiwami_22=146,			// 敵衰弱アップ
				Charge_10=147,				// チャージ+10％
				Charge_15=148,				// チャージ+15％
				Critical_15=149,			// クリティカル+15％
				Week0_10=150,				// ウィーク0 弱点耐性10％減
				Week0_15=151,				// ウィーク0 弱点耐性15％減
				Week1_10=152,				// ウィーク1 弱点耐性10％減
				Week1_15=153,				// ウィーク1 弱点耐性15％減
				Week2_10=154,				// ウィーク2 弱点耐性10％減
				Week2_15=155,				// ウィーク2 弱点耐性15％減
				Week3_10=156,				// ウィーク3 弱点耐性10％減
				Week3_15=157,				// ウィーク3 弱点耐性15％減
				Week4_10=158,				// ウィーク4 弱点耐性10％減
				Week4_15=159,				// ウィーク4 弱点耐性15％減
				Week5_10=160,				// ウィーク5 弱点耐性10％減
				Week5_15=161,				// ウィーク5 弱点耐性15％減
				Week6_10=162,				// ウィーク6 弱点耐性10％減
				Week6_15=163,				// ウィーク6 弱点耐性15％減
				Major25_1=164,				// 25%味方全体小魔法
				Major50_1=165,				// 50%味方全体小魔法
				Major25_2=166,				// 25%味方全体小物理
				Major50_2=167,				// 50%味方全体小物理
				Major25_3=168,				// 25%味方全体小コイン
				Major50_3=169,				// 50%味方全体小コイン
				Major25_4=170,				// 25%味方全体小非属性
				Major50_4=171,				// 50%味方全体小非属性
				Major25_5=172,				// 25%味方全体小バフ
				Major50_5=173,				// 50%味方全体小バフ
				Major25_6=174,				// 25%全体小デバフ
				Major50_6=175,				// 50%全体小デバフ
				Major25_7=176,				// 25%敵魔法補助ドレイン
				Major50_7=177,				// 50%敵魔法補助ドレイン
				Major25_8=178,				// 25%敵物理補助ドレイン
				Major50_8=179,				// 50%敵物理補助ドレイン
				Major25_9=180,				// 25%敵コイン補助ドレイン
				Major50_9=181,				// 50%敵コイン補助ドレイン
				Major25_10=182,				// 25%敵非属性補助ドレイン
				Major50_10=183,				// 50%敵非属性補助ドレイン
				Major25_11=184,				// 25%敵魔法ステータスドレイン
				Major50_11=185,				// 50%敵魔法ステータスドレイン
				Major25_12=186,				// 25%敵物理ステータスドレイン
				Major50_12=187,				// 50%敵物理ステータスドレイン
				Major25_13=188,				// 25%敵コインステータスドレイン
				Major50_13=189,				// 50%敵コインステータスドレイン
				Major25_14=190,				// 25%敵非属性ステータスドレイン
				Major50_14=191,				// 50%敵非属性ステータスドレイン
				Major25_15=192,				// 25%敵中魔法
				Major50_15=193,				// 50%敵中魔法
				Major25_16=194,				// 25%敵中物理
				Major50_16=195,				// 50%敵中物理
				Major25_17=196,				// 25%敵中コイン
				Major50_17=197,				// 50%敵中コイン
				Major25_18=198,				// 25%敵中非属性
				Major50_18=199,				// 50%敵中非属性
				Major25_19=200,				// 25%敵コイン吸収魔法
				Major50_19=201,				// 50%敵コイン吸収魔法
				Major25_20=202,				// 25%敵コイン吸収物理
				Major50_20=203,				// 50%敵コイン吸収物理
				Major25_21=204,				// 25%敵魔法吸収コイン
				Major50_21=205,				// 50%敵魔法吸収コイン
				Major25_22=206,				// 25%敵物理吸収コイン
				Major50_22=207,				// 50%敵物理吸収コイン
				Arousal_15=208,				// 覚醒発動率15％上昇
				Survival_15=209,			// くすの木15％上昇
				Avoidance_5=210,			// 回避5％上昇
				/// <summary>
				/// MaxNum sits one past the last ID, 210, so it equals the number of IDs from 0 to
				/// 210.
				/// </summary>
				MaxNum=211,					// 最大数　ポイズンボールアルカナはMajor25_21のまま。
			}

			// プロパティアルカナの発動率が見れないので、Luaに登録してもらう必要がある
			static object[] LuaResult=new object[0];
			/// <summary>
			/// Filled by Initialize with one int for each value returned by the Lua function
			/// GetAutoRecoveryIds; it stays null until Initialize runs.
			/// </summary>
			static List<int> autoRecoveryIds=null;

			/// <summary>
			/// 初期化します
			/// </summary>
			public static void Initialize(){
				LuaResult=new object[0];
				// Controller_ must be assigned before this call, because the Lua environment is
				// reached through it. Each returned object goes through Convert.ToInt32 because
				// Call yields untyped objects.
				LuaResult = Controller_.env.GetFunction("GetAutoRecoveryIds").Call();
				autoRecoveryIds=new List<int>();
				for(int i=0;i<LuaResult.Length;i++){
					autoRecoveryIds.Add(System.Convert.ToInt32(LuaResult[i]));
				}
			}

			/// <summary>
			/// 各プロパティのパラメータを作成します
			/// </summary>
			public static void makePropertyParam(int battle_id, List<Academy.Arcana.BattleArcanaData> arcana_datas){
				// Precondition: arcana_datas has at least five slots. A null entry at battle_id
				// returns before any simulate_ field is written.
				Academy.Arcana.BattleArcanaData arcana = arcana_datas[battle_id];
				if(arcana == null)
					return;

				// 回避
				arcana.simulate_avoidance = _avoidance(arcana);
				// チャージ
				arcana.simulate_charge = _charge(arcana);
				// クリティカル
				arcana.simulate_critical = _critical(arcana);
				// ミス
				arcana.simulate_miss = _miss(arcana);
				// 自動回復
				arcana.simulate_haveRecovery = _isAutoRecovery(arcana);
				// This must come after the simulate_haveRecovery assignment above, because
				// _getAutoRecoveryList reads that field to decide whether to ask Lua for a list at
				// all.
				arcana.simulate_recoveryList = _getAutoRecoveryList(arcana);
				// 覚醒
				arcana.simulate_arousal = _arousal(arcana);
				// 序盤覚醒
				arcana.simulate_openingArousal = _openingArousal(arcana);

				// くすの木
				arcana.simulate_survival = _survival(arcana);

				// コイン・物理・魔法・非属性攻撃ダメージ増加
				arcana.simulate_suits = new int[5];
				// Both result arrays have five entries indexed by target battle id, so Suit and
				// Week can read them directly. Entries that are never computed below stay 0.
				Academy.Arcana.BattleArcanaData suit_data;
				Academy.GameData.SuitData suit;

				// プレイヤー分
				if(battle_id == 4){
					// For slot 4, every non-null slot from 0 to 3 gets its own value. For example,
					// targets in slots 0 and 2 fill simulate_suits[0] and [2], while [1], [3] and
					// [4] stay 0.
					for(int i=0;i<4;i++){
						if(arcana_datas[i] == null)
							continue;
						suit_data = arcana_datas[i];
						suit = GameSystem.arcana_manager.GetSuitData(suit_data.suit);
						arcana.simulate_suits[i] = _suit(arcana, suit);
					}
				}
				else{
					// Any other slot is compared only with slot 4, so arcana_datas[4] must be
					// non-null here; the single value is stored at index 4.
					suit_data = arcana_datas[4];
					suit = GameSystem.arcana_manager.GetSuitData(suit_data.suit);
					arcana.simulate_suits[4] = _suit(arcana, suit);
				}

				// 属性日
				arcana.simulate_week = new int[5];
				// プレイヤー分
				if(battle_id == 4){
					for(int i=0;i<4;i++){
						if(arcana_datas[i] == null)
							continue;
						suit_data = arcana_datas[i];
						// The target's week_type is the attribute handed to the Lua CheckWeek
						// function, together with this arcana's property list.
						arcana.simulate_week[i] = _week(arcana, suit_data.week_type);
					}
				}
				else{
					suit_data = arcana_datas[4];
					arcana.simulate_week[4] = _week(arcana, suit_data.week_type);
				}
			}

			/// <summary>
			/// 回避を計算し返却します
			/// </summary>
			static int _avoidance(Academy.Arcana.BattleArcanaData arcana){
				int ret = 0;
				LuaResult=new object[0];
				// LuaResult is one static buffer shared by every method in this class. Each call
				// replaces it, and only the first returned value is read. Lua receives the
				// property ID list together with its count.
				LuaResult = Controller_.env.GetFunction("CalcAvoidanceValue").Call(new object[]{arcana.propertys, arcana.propertys.Count});
				ret=System.Convert.ToInt32(LuaResult[0]);
				return ret;
			}

			/// <summary>
			/// チャージを計算し返却します
			/// </summary>
			static int _charge(Academy.Arcana.BattleArcanaData arcana){
				int ret = 0;
				LuaResult=new object[0];
				LuaResult = Controller_.env.GetFunction("CalcChargeValue").Call(new object[]{arcana.propertys, arcana.propertys.Count});
				ret=System.Convert.ToInt32(LuaResult[0]);
				return ret;
			}

			/// <summary>
			/// クリティカルを計算し返却します
			/// </summary>
			static int _critical(Academy.Arcana.BattleArcanaData arcana){
				int ret = 2;
				LuaResult=new object[0];
				LuaResult = Controller_.env.GetFunction("CalcCriticalValue").Call(new object[]{arcana.propertys,arcana.propertys.Count});
				ret=System.Convert.ToInt32(LuaResult[0]);
				return ret;
			}

			/// <summary>
			/// ミスを計算し返却します
			/// </summary>
			static int _miss(Academy.Arcana.BattleArcanaData arcana){
				LuaResult=new object[0];
				LuaResult = Controller_.env.GetFunction("CalcMissValue").Call(new object[]{arcana.propertys,arcana.propertys.Count});
				int ret=0;
				ret=System.Convert.ToInt32(LuaResult[0]);
				return ret;
			}

			/// <summary>
			/// 自動回復する場合の判定をした判定結果を返します
			/// </summary>
			static bool _isAutoRecovery(Academy.Arcana.BattleArcanaData arcana){
				LuaResult=new object[0];
				// The first Lua return value is converted with ToBoolean. The cached result
				// decides whether _getAutoRecoveryList does any work.
				LuaResult = Controller_.env.GetFunction("IsAutoRecovery").Call(new object[]{arcana.propertys,arcana.propertys.Count});
				bool ret=false;
				ret=System.Convert.ToBoolean(LuaResult[0]);
				return ret;
			}

			/// <summary>
			/// 自動回復出来る回復アルカナのリストを取得します
			/// </summary>
			static int[][] _getAutoRecoveryList(Academy.Arcana.BattleArcanaData arcana){
				int[][] recoveryList = null;
				if(arcana.simulate_haveRecovery){
					LuaResult=new object[0];
					// Lua returns the target IDs as a single comma-separated string in the first
					// result.
					LuaResult = Controller_.env.GetFunction("GetAutoRecoveryIdList").Call(new object[]{arcana.propertys,arcana.propertys.Count});
					string[] targetList=System.Convert.ToString(LuaResult[0]).Split(',');
					// The last split piece is dropped, so "12,15," splits into three pieces and
					// gives setNum 2. recoveryList stays null when simulate_haveRecovery is false.
					int setNum = targetList.Length-1;
					recoveryList = new int[setNum][];
					for(int i=0;i<setNum;i++){
						int aid=int.Parse(targetList[i]);
						LuaResult=new object[0];
						// For each ID, Lua returns two values: the first is stored at [0] and the
						// second at [1]. GetAutoRecoveryList later uses them as the min and max of
						// a random roll.
						LuaResult = Controller_.env.GetFunction("GetAutoRecoveryAreaValue").Call(new object[]{aid});
						int percent = System.Convert.ToInt32(LuaResult[0]);
						int value = System.Convert.ToInt32(LuaResult[1]);
						recoveryList[i] = new int[2];
						recoveryList[i][0] = percent;
						recoveryList[i][1] = value;
					}
				}
				return recoveryList;
			}

			/// <summary>
			/// 覚醒率を計算します
			/// </summary>
			static int _arousal(Academy.Arcana.BattleArcanaData arcana){
				int ret = 0;

				LuaResult=new object[0];
				LuaResult = Controller_.env.GetFunction("CalcArousalValue").Call(new object[]{arcana.propertys, arcana.propertys.Count});
				ret=System.Convert.ToInt32(LuaResult[0]);
				return ret;
			}

			/// <summary>
			/// 序盤覚醒上昇率を計算します
			/// </summary>
			static int _openingArousal(Academy.Arcana.BattleArcanaData arcana){
				LuaResult=new object[0];
				LuaResult = Controller_.env.GetFunction("CalcOpeningArousalValue").Call(new object[]{arcana.propertys, arcana.propertys.Count});
				int ret=System.Convert.ToInt32(LuaResult[0]);
				return ret;
			}

			/// <summary>
			/// くすの木を計算します
			/// </summary>
			static int _survival(Academy.Arcana.BattleArcanaData arcana){
				int ret = 0;
				LuaResult=new object[0];
				LuaResult = Controller_.env.GetFunction("CalcSurvivalValue").Call(new object[]{arcana.propertys,arcana.propertys.Count});
				ret=System.Convert.ToInt32(LuaResult[0]);
				return ret;
			}

			/// <summary>
			/// スートアルカナを計算します
			/// </summary>
			static int _suit(Academy.Arcana.BattleArcanaData arcana, Academy.GameData.SuitData target_suit){
				int ret = 100;
				LuaResult=new object[0];

				if(GameSystem.arcana_manager.IsProtectionArcana(target_suit)){
					// Suits that the arcana manager classes as protection go through
					// CheckProtectionArcana, and all others go through CheckNormalSuit. Both
					// receive the property list, its count and the target's suit value.
					LuaResult = Controller_.env.GetFunction("CheckProtectionArcana").Call(new object[]{arcana.propertys,arcana.propertys.Count, target_suit.suit});
				}else{
					LuaResult = Controller_.env.GetFunction("CheckNormalSuit").Call(new object[]{arcana.propertys,arcana.propertys.Count, target_suit.suit});
				}
                ret = System.Convert.ToInt32(LuaResult[0]);
				return ret;
			}

			/// <summary>
			/// 属性日を計算を返します
			/// </summary>
			static int _week(Academy.Arcana.BattleArcanaData arcana, int target_week){
				int ret = 100;
				LuaResult=new object[0];
				LuaResult = Controller_.env.GetFunction("CheckWeek").Call(new object[]{arcana.propertys,arcana.propertys.Count, target_week});
                ret = System.Convert.ToInt32(LuaResult[0]);
                return ret;
			}

			/// <summary>
			/// 回避アルカナの計算したものを返却します
			/// </summary>
			public static int Avoidance(Academy.Arcana.BattleArcanaData arcana){
				int ret = 0;
				// Like Charge, Critical, Miss and isAutoRecovery, this only reads the value cached
				// by makePropertyParam, which must already have run for this arcana.
				ret = arcana.simulate_avoidance;
				return ret;
			}

			/// <summary>
			/// チャージアルカナの計算したものを返却します
			/// </summary>
			public static int Charge(Academy.Arcana.BattleArcanaData arcana){
				int ret = 0;
				ret = arcana.simulate_charge;
				return ret;
			}

			/// <summary>
			/// クリティカルアルカナの計算したものを返却します
			/// </summary>
			public static int Critical(Academy.Arcana.BattleArcanaData arcana){
				int ret = 2;
				ret = arcana.simulate_critical;
				return ret;
			}

			/// <summary>
			/// ミスアルカナの計算したものを返却します
			/// </summary>
			public static int Miss(Academy.Arcana.BattleArcanaData arcana){
				int ret = arcana.simulate_miss;
				return ret;
			}

			/// <summary>
			/// 自動回復か判定したものを返却します
			/// </summary>
			public static bool isAutoRecovery(Academy.Arcana.BattleArcanaData arcana){
				bool ret = false;
				ret = arcana.simulate_haveRecovery;
				return ret;
			}

			/// <summary>
			/// 自動回復の回復値のリストを返却します
			/// </summary>
			public static List<int> GetAutoRecoveryList(Academy.Arcana.BattleArcanaData arcana){
				List<int> retList = new List<int>();
				// Each cached entry gets one roll, so the returned list has the same length and
				// order as simulate_recoveryList. Lua GetRamdom receives entry [0] as min and [1]
				// as max, both as floats.
				for(int i=0;i<arcana.simulate_recoveryList.Length;i++){
					float min = arcana.simulate_recoveryList[i][0];
					float max = arcana.simulate_recoveryList[i][1];
					LuaResult=new object[0];
					LuaResult = Controller_.env.GetFunction("GetRamdom").Call(new object[]{min, max});
					var tmp=System.Convert.ToDouble(LuaResult[0]);
					// The double from Lua is truncated toward zero by the int cast, e.g. 12.9
					// becomes 12.
					int value = (int)tmp;

					retList.Add(value);
				}
				return retList;
			}

			/// <summary>
			/// 状態異常耐性処理をする場合のダメージ減少値(％)を返します
			/// </summary>
			public static float StatusEndure(Academy.Arcana.BattleArcanaData arcana, int skill_type){
				// This default of 1.0 is returned for any skill type not matched below.
				float restraintRate = 1.0f;

				if(  skill_type == (int)Academy.Skill.SkillType.EvilPoison 
					|| skill_type == (int)Academy.Skill.SkillType.DeadlyPoison
					|| skill_type == (int)Academy.Skill.SkillType.Poison){
					// The three poison skill types share poison_avoid. Every branch divides the
					// stored value by Probability.Unit, so a value equal to Unit gives 1.0 and
					// half of Unit gives 0.5.
					restraintRate = arcana.poison_avoid / (float)Academy.Common.ConstantData.Probability.Unit;
				}
				else if(skill_type == (int)Academy.Skill.SkillType.Paralysis){
					restraintRate = arcana.paralysis_avoid / (float)Academy.Common.ConstantData.Probability.Unit;
				}
				else if(skill_type == (int)Academy.Skill.SkillType.Threat){
					restraintRate = arcana.threat_avoid / (float)Academy.Common.ConstantData.Probability.Unit;
				}
				else if(skill_type == (int)Academy.Skill.SkillType.Sleep){
					restraintRate = arcana.sleep_avoid / (float)Academy.Common.ConstantData.Probability.Unit;
				}
				else if(skill_type == (int)Academy.Skill.SkillType.Curse){
					restraintRate = arcana.curse_avoid / (float)Academy.Common.ConstantData.Probability.Unit;
				}
				else if(skill_type == (int)Academy.Skill.SkillType.Bewitching){
					restraintRate = arcana.bewitching_avoid / (float)Academy.Common.ConstantData.Probability.Unit;
				}
				else if(skill_type == (int)Academy.Skill.SkillType.Admire){
					restraintRate = arcana.admire_avoid / (float)Academy.Common.ConstantData.Probability.Unit;
					}
				else if(skill_type == (int)Academy.Skill.SkillType.PowDown){
					restraintRate = arcana.powdown_avoid / (float)Academy.Common.ConstantData.Probability.Unit;
				}
				else if(skill_type == (int)Academy.Skill.SkillType.DefDown){
					restraintRate = arcana.defdown_avoid / (float)Academy.Common.ConstantData.Probability.Unit;
				}

				return restraintRate;
			}

			/// <summary>
			/// 状態異常付与スキルが対象にかかった時の減少値(%)を返します
			/// </summary>
			public static float StatusDisorder(Academy.Arcana.BattleArcanaData arcana, int skill_type){
				int status_id = 0;
				// Only these status skill types are looked up. Any other type returns 1.0 without
				// checking the property list.
				switch((Academy.Skill.SkillType)skill_type){
				case Academy.Skill.SkillType.Bewitching:
					status_id = (int)PropertyName.Bewitching;
					break;
				case Academy.Skill.SkillType.Sleep:
					status_id = (int)PropertyName.Sleep;
					break;
				case Academy.Skill.SkillType.Paralysis:
					status_id = (int)PropertyName.Paralysis;
					break;
				case Academy.Skill.SkillType.Poison:
                case Academy.Skill.SkillType.DeadlyPoison:
				case Academy.Skill.SkillType.EvilPoison:
					status_id = (int)PropertyName.Poison;
					break;
				case Academy.Skill.SkillType.Curse:
					status_id = (int)PropertyName.Curse;
					break;
				default:
					return 1.0f;
				}
				// def tests for the base ID and high for the ID one above it, e.g. Sleep 15 and
				// HighSleep 16. A repeated ID counts once, because Exists only tests presence.
				bool def = arcana.propertys.Exists(delegate(int a) { return a == status_id; });
				bool high = arcana.propertys.Exists(delegate(int a) { return a == status_id + 1; });
				float res_rate = 1.0f;
				// The bonuses add up: base only gives 1.5, high only gives 1.25, and both give
				// 1.75.
				if(def)
					res_rate += 0.50f;
				if(high)
					res_rate += 0.25f;

				return res_rate;
			}

			/// <summary>
			/// 覚醒が発動するかを判定して返します。
			/// </summary>
			public static bool Arousal(Academy.Arcana.BattleArcanaData arcana){
				int add_prop = 0;	// アルカナ・プロパティ
				bool isArousal=false;
				int probability = arcana.arousal_probability;

				add_prop = arcana.simulate_arousal;
				// r scales the arcana's base arousal probability by the cached property rate over
				// Probability.Unit, and r2 adds one before the roll.
				float r=(float)probability*(float)add_prop/(float)Academy.Common.ConstantData.Probability.Unit;
				float r2=r+1.0f;

				// With zero base probability and no garments, the roll is skipped and the result
				// is false. Zero probability with garments present still rolls, with r2 equal to
				// 1.
				if(probability==0){
					if(arcana.garments==null || arcana.garments.Count==0){
						isArousal=false;
						return isArousal;
					}
				}

				// UnityEngine.Random.Range with int arguments excludes the upper bound, so the
				// roll runs from 0 to Unit-1. Success covers (int)r2 + 1 of those outcomes; for
				// example, r2 = 1.0 succeeds on rolls 0 and 1.
				if (UnityEngine.Random.Range(0, (int)Academy.Common.ConstantData.Probability.Unit) <= (int)r2) {
					isArousal = true;
				}
				return isArousal;
			}

			/// <summary>
			/// 該当する序盤覚醒の付与値を返す
			/// </summary>
			public static int OpeningArousal(Academy.Arcana.BattleArcanaData arcana){
				float arousal_add = 0.0f;
				int opening_arousal=(int)arcana.opening_arousal;

				// This is the same garment check as in Arousal: zero opening arousal with no
				// garments returns 0 at once.
				if(opening_arousal==0){
					if(arcana.garments==null || arcana.garments.Count==0){
						arousal_add = 0;
						return (int)arousal_add;
					}
				}

				int sim=(int)arcana.simulate_openingArousal;
				// The result is opening_arousal times the cached rate over Probability.Unit, plus
				// one, then truncated. With opening_arousal 0 and garments present, this gives 1.
				arousal_add=(float)opening_arousal*(float)sim/(float)Academy.Common.ConstantData.Probability.Unit;
				arousal_add=arousal_add+1.0f;
				return (int)arousal_add;
			}

			/// <summary>
			/// くすの木が発動するかを返します。
			/// </summary>
			public static bool Survival(Academy.Arcana.BattleArcanaData arcana, int difficulty){
				int degree = 0;					// 発動難度
				bool isSurvival=false;

				degree = arcana.simulate_survival;
				// Survival needs a positive cached degree and a difficulty no higher than it. For
				// example, degree 30 succeeds for difficulty 25 or 30 but not 31, and degree 0
				// never succeeds.
				if(0<degree && difficulty <= degree){
					isSurvival = true;
				}

				return isSurvival;
			}

			/// <summary>
			/// 対象に対するスートアルカナの計算値を返します。
			/// </summary>
			public static int Suit(Academy.Arcana.BattleArcanaData arcana, int target_battleId){
				int add_prop = 0;
				// target_battleId indexes the five-entry array built by makePropertyParam, so it
				// must be between 0 and 4. A slot that was not paired with this arcana reads 0.
				add_prop = arcana.simulate_suits[target_battleId];
				return add_prop;
			}

			/// <summary>
			/// 対象に対する属性アルカナの計算値を返します。
			/// </summary>
			public static int Week(Academy.Arcana.BattleArcanaData arcana, int target_battleId){
				int add_prop = 0;
				// This uses the same slot indexing as Suit, but reads simulate_week, which was
				// filled from each target's week_type.
				add_prop = arcana.simulate_week[target_battleId];
				return add_prop;
			}

			/// <summary>
			/// 該当するスートに対するメジャーの増減値を返します。(100=変化無し)
			/// </summary>
			public static int Major(Academy.Arcana.BattleArcanaData arcana, int target_suit){
				int add_prop = 100;
				return add_prop;
			}

			/// <summary>
			/// 該当するスートに対するバリアの吸収・無効・反射率を返します。(100=変化無し)
			/// </summary>
			public static int Barrier(Academy.Arcana.BattleArcanaData arcana, int target_suit){
				int add_prop = 100;
				LuaResult=new object[0];
				// Unlike most accessors, this value is not cached: each call runs Lua CheckBarrier
				// on the current property list and the given suit.
				LuaResult = Controller_.env.GetFunction("CheckBarrier").Call(new object[]{arcana.propertys, arcana.propertys.Count, target_suit});
                add_prop = System.Convert.ToInt32(LuaResult[0]);
                return add_prop;
			}

			/// <summary>
			/// アタック属性アルカナとアタック属性の 耐性 or 弱点 or 無効　の比率を返します。(100=変化無し)
			/// </summary>
			public static int AttackAttributeArcana(Academy.Skill.SkillData skill, Academy.Arcana.BattleArcanaData enemy){
				int rate = 100;
				// Only the first set flag, checked in the order physical, magic, coin,
				// non-attribute, chooses which of the enemy's endure rates is returned. A skill
				// with none of these flags gets 100.
				if(skill.physics_attack){
					rate = enemy.physical_attr_endure;
				}
				else if(skill.magic_attack){
					rate = enemy.magic_attr_endure;
				}
				else if(skill.coin_attack){
					rate = enemy.coin_attr_endure;
				}
				else if(skill.none_attr_attack){
					rate = enemy.none_attr_endure;
				}

				return rate;
			}


			public static void Destroy(){
				// This drops the controller and the shared buffer. After it runs, Controller_ must
				// be assigned again before any method that calls Lua.
				Controller_ = null;
				LuaResult=null;
			}

			/// <summary>
			/// Every Lua call in this class reaches the environment through this property's env. It
			/// must be set before Initialize, makePropertyParam, GetAutoRecoveryList or Barrier.
			/// </summary>
			public static ArcanaBattleController Controller_{get;set;}

		}

	}
}
