/*
 * Defines serializable rest and login-arcana records, and a manager that applies garment bonuses
 * to a battle arcana's stats. Garments are looked up by id or by category in the shared
 * AppGameData.temporary.arcana_garment list. equip resolves each id, skips unknown ones, and hands
 * each garment to _equip. _equip walks the garment's column entries. The first sixteen Column
 * codes add a clamped amount to a matching stat field. Every other code goes to _property, which
 * turns it into a property index appended to the arcana. All changes are made to the arcana object
 * passed in, which is also returned. RestData and LoginArcanaData are plain records that the
 * manager does not touch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CRI;
using UnityEngine;

namespace Academy
{
	namespace Arcana
	{
        /// <summary>
        /// 休息.
        /// </summary>
        [Serializable]
		public class RestData
		{
            /// <summary>
            /// ID.
            /// </summary>
			public int					id		 = 0;

            /// <summary>
            /// 休息時間.
            /// </summary>
			public int					time	 = 0;

            /// <summary>
            /// 休息時間.
            /// </summary>
			public int					default_time	 = 0;

            /// <summary>
            /// True while time is positive; a time of zero or a negative time both read as not
            /// resting.
            /// </summary>
            public bool is_rest
            {
                get
                {
                    return 0 < time;
                }
            }

            /// <summary>
            /// Starts at zero ticks, the minimum DateTime value, until something assigns a real
            /// recovery moment.
            /// </summary>
            public DateTime             recover_time = new DateTime(0);
		}
        
        /// <summary>
        /// ログインアルカナ.
        /// </summary>
        [Serializable]
        public class LoginArcanaData
        {
            /// <summary>
            /// ID.
            /// </summary>
            public int        id;

            /// <summary>
            /// 能動経験値.
            /// </summary>
            public int        exp;

            /// <summary>
            /// 受動経験値.
            /// </summary>
            public int        evp;
        }

        /// <summary>
        /// アカデミー MasterGarmentData 管理クラス.
        /// </summary>
        public class ArcanaGarmentManager
        {
            #region enum

            /// <summary>
            /// The numeric values of these members are the type codes read from
            /// GarmentColumnView.type, so their order matters. Inserting or reordering a member
            /// shifts every later code, including Property_0, and silently remaps garment data.
            /// </summary>
            public enum Column
            {
                Arousal,            // 発動確率.
                OpeningArousal,     // 最初の発動確率.
                Avoid,              // 回避.

                ParalysisAvoid,     // 精神異常付与回避(麻痺).
                SleepAvoid,         // 精神異常付与回避(睡眠).
                ThreatAvoid,        // 精神異常付与回避(威圧).
                CurseAvoid,         // 精神異常付与回避(呪縛).
                PoisonAvoid,        // 精神異常付与回避(毒).
                BewitchingAvoid,    // 精神異常付与回避(魅了).
                AdmireAvoid,        // 精神異常付与回避(賞賛).

                PowdownAvoid,        // 強化解除回避(威力).
                DefdownAvoid,        // 強化解除回避(防御).

                PhysicalAttrEndure, // 根性 物理属性.
                MagicAttrEndure,    // 根性 魔法属性.
                CoinAttrEndure,     // 根性 コイン属性.
                NoneAttrEndure,     // 根性 無属性.

                /// <summary>
                /// Property_0 has the value 16, directly after the sixteen named stat columns;
                /// _property subtracts it, so Property_n becomes property index n.
                /// </summary>
                Property_0,
                Property_1,
                Property_2,
                Property_3,
                Property_4,
                Property_5,
                Property_6,
                Property_7,
                Property_8,
                Property_9,
                Property_10,
                Property_11,
                Property_12,
                Property_13,
                Property_14,
                Property_15,
                Property_16,
                Property_17,
                Property_18,
                Property_19,
                Property_20,
                Property_21,
                Property_22,
                Property_23,
                Property_24,
                Property_25,
                Property_26,
                Property_27,
                Property_28,
                Property_29,
                Property_30,
                Property_31,
                Property_32,
                Property_33,
                Property_34,
                Property_35,
                Property_36,
                Property_37,
                Property_38,
                Property_39,
                Property_40,
                Property_41,
                Property_42,
                Property_43,
                Property_44,
                Property_45,
                Property_46,
                Property_47,
                Property_48,
                Property_49,
                Property_50,
                Property_51,
                Property_52,
                Property_53,
                Property_54,
                Property_55,
                Property_56,
                Property_57,
                Property_58,
                Property_59,
                Property_60,
                Property_61,
                Property_62,
                Property_63,
                Property_64,
                Property_65,
                Property_66,
                Property_67,
                Property_68,
                Property_69,
                Property_70,
                Property_71,
                Property_72,
                Property_73,
                Property_74,
                Property_75,
                Property_76,
                Property_77,
                Property_78,
                Property_79,
                Property_80,
                Property_81,
                Property_82,
                Property_83,
                Property_84,
                Property_85,
                Property_86,
                Property_87,
                Property_88,
                Property_89,
                Property_90,
                Property_91,
                Property_92,
                Property_93,
                Property_94,
                Property_95,
                Property_96,
                Property_97,
                Property_98,
                Property_99,
                Property_100,
                Property_101,
                Property_102,
                Property_103,
                Property_104,
                Property_105,
                Property_106,
                Property_107,
                Property_108,
                Property_109,
                Property_110,
                Property_111,
                Property_112,
                Property_113,
                Property_114,
                Property_115,
                Property_116,
                Property_117,
                Property_118,
                Property_119,
                Property_120,
                Property_121,
                Property_122,
                Property_123,
                Property_124,
                Property_125,
                Property_126,
                Property_127,
                Property_128,
                Property_129,
                Property_130,
                Property_131,
                Property_132,
                Property_133,
                Property_134,
                Property_135,
                Property_136,
                Property_137,
                Property_138,
                Property_139,
                Property_140,
                Property_141,
                Property_142,
                Property_143,
                Property_144,
                Property_145,
                Property_146,
                Property_147,
                Property_148,
                Property_149,
                Property_150,
                Property_151,
                Property_152,
                Property_153,
                Property_154,
                Property_155,
                Property_156,
                Property_157,
                Property_158,
                Property_159,
                Property_160,
                Property_161,
                Property_162,
                Property_163,
                Property_164,
                Property_165,
                Property_166,
                Property_167,
                Property_168,
                Property_169,
                Property_170,
                Property_171,
                Property_172,
                Property_173,
                Property_174,
                Property_175,
                Property_176,
                Property_177,
                Property_178,
                Property_179,
                Property_180,
                Property_181,
                Property_182,
                Property_183,
                Property_184,
                Property_185,
                Property_186,
            }

            #endregion

            #region constructer

            /// <summary>
            /// Upper count of equipped garments, exposed for callers; equip itself accepts a list
            /// of any length.
            /// </summary>
            public const int GARMENT_EQUIP_MAX = 22;

            /// <summary>
            /// コンストラクタ.
            /// </summary>
            public ArcanaGarmentManager()
            {
            }

            /// <summary>
            /// 初期化.
            /// </summary>
            public void Initialize()
            {
            }

            /// <summary>
            /// 着物を取得.
            /// </summary>
            public ArcanaGarment get(int garment_id)
            {
                // Linear scan of the loaded garment list; it returns the first match when an id is
                // duplicated, and null when no garment has this id.
                return AppGameData.temporary.arcana_garment.Where(p => p.id == garment_id).FirstOrDefault();
            }

            /// <summary>
            /// 着物一覧を取得.
            /// </summary>
            public List<ArcanaGarment> getCategory(int category_id, int kubun = -1)
            {
                // A kubun of -1 is the wildcard meaning any kubun; any other value must match
                // exactly. Both branches return a new list, which is empty when nothing matches.
                if(kubun == -1)
                {
                    return AppGameData.temporary.arcana_garment.Where(p => p.category == category_id).ToList();
                }

                return AppGameData.temporary.arcana_garment.Where(p => p.category == category_id && p.kubun == kubun).ToList();
            }

            /// <summary>
            /// 着物を着せる.
            /// </summary>

            public BattleArcanaData equip(BattleArcanaData arcana, List<int> garments)
            {
                // This is the same reference, not a copy, so the caller's object is modified and
                // also returned.
                BattleArcanaData arcana_ = arcana;
                // Garments apply in list order, and each addition is clamped at zero immediately,
                // so order can change the result. With avoid 5, a -10 garment then a +10 garment
                // gives 0 then 10, while the reverse order gives 15 then 5.
                for (int i = 0; i < garments.Count; i++)
                {
                    ArcanaGarment garment = this.get(garments[i]);
                    // Ids with no loaded garment are skipped without any log, so the remaining
                    // garments still apply.
                    if (garment == null)
                    {
                        continue;
                    }
                    // The returned value is ignored because _equip changes arcana_ in place.
                    _equip(arcana_, garment);
                }
                return arcana_;
            }
            

            /// <summary>
            /// Applies each column entry of the garment in turn; one garment may hold several
            /// entries, and repeated types simply add again.
            /// </summary>
            private BattleArcanaData _equip(BattleArcanaData arcana, ArcanaGarment garment)
            {
                // A garment with an empty columnView leaves the arcana untouched.
                for (int j = 0; j < garment.columnView.Count; j++)
                {
                    GarmentColumnView columns = garment.columnView[j];
                    // The int type is cast to Column without a range check, so codes with no named
                    // case fall through to default.
                    switch ((Column)columns.type)
                    {
                        case Column.Arousal:
                            // Values add to the current stat, so a negative column value lowers
                            // it. Mathf.Clamp keeps the result from going below zero, with
                            // Int32.MaxValue as the upper bound.
                            arcana.arousal_probability = Mathf.Clamp(arcana.arousal_probability + columns.value, 0, Int32.MaxValue);
                            break;

                        case Column.OpeningArousal:
                            arcana.opening_arousal = Mathf.Clamp(arcana.opening_arousal + columns.value, 0, Int32.MaxValue);
                            break;

                        case Column.Avoid:
                            arcana.avoid = Mathf.Clamp(arcana.avoid + columns.value, 0, Int32.MaxValue);
                            break;

                        case Column.ParalysisAvoid:
                            arcana.paralysis_avoid = Mathf.Clamp(arcana.paralysis_avoid + columns.value, 0, Int32.MaxValue);
                            break;

                        case Column.SleepAvoid:
                            arcana.sleep_avoid = Mathf.Clamp(arcana.sleep_avoid + columns.value, 0, Int32.MaxValue);
                            break;

                        case Column.ThreatAvoid:
                            arcana.threat_avoid = Mathf.Clamp(arcana.threat_avoid + columns.value, 0, Int32.MaxValue);
                            break;

                        case Column.CurseAvoid:
                            arcana.curse_avoid = Mathf.Clamp(arcana.curse_avoid + columns.value, 0, Int32.MaxValue);
                            break;

                        case Column.PoisonAvoid:
                            arcana.poison_avoid = Mathf.Clamp(arcana.poison_avoid + columns.value, 0, Int32.MaxValue);
                            break;

                        case Column.BewitchingAvoid:
                            arcana.bewitching_avoid = Mathf.Clamp(arcana.bewitching_avoid + columns.value, 0, Int32.MaxValue);
                            break;

                        case Column.AdmireAvoid:
                            arcana.admire_avoid = Mathf.Clamp(arcana.admire_avoid + columns.value, 0, Int32.MaxValue);
                            break;

                        case Column.PowdownAvoid:
                            arcana.powdown_avoid = Mathf.Clamp(arcana.powdown_avoid + columns.value, 0, Int32.MaxValue);
                            break;

                        case Column.DefdownAvoid:
                            arcana.defdown_avoid = Mathf.Clamp(arcana.defdown_avoid + columns.value, 0, Int32.MaxValue);
                            break;

                        case Column.PhysicalAttrEndure:
                            arcana.physical_attr_endure = Mathf.Clamp(arcana.physical_attr_endure + columns.value, 0, Int32.MaxValue);
                            break;

                        case Column.MagicAttrEndure:
                            arcana.magic_attr_endure = Mathf.Clamp(arcana.magic_attr_endure + columns.value, 0, Int32.MaxValue);
                            break;

                        case Column.CoinAttrEndure:
                            arcana.coin_attr_endure = Mathf.Clamp(arcana.coin_attr_endure + columns.value, 0, Int32.MaxValue);
                            break;

                        case Column.NoneAttrEndure:
                            arcana.none_attr_endure = Mathf.Clamp(arcana.none_attr_endure + columns.value, 0, Int32.MaxValue);
                            break;

                        // Every code outside the sixteen named stat columns is treated as a
                        // property entry and validated in _property. This includes codes past
                        // Property_186 and negative codes.
                        default:
                            _property(arcana, columns.type);
                            break;
                    }
                }
                return arcana;
            }

            /// <summary>
            /// Adds a garment's action_count to the arcana's action probability in percent,
            /// carrying whole hundreds into max_action_count. A sum of exactly 100 is stored as
            /// probability 100 without a carry. A negative count only logs an error and leaves the
            /// arcana unchanged; a count of zero does nothing.
            /// </summary>
            private void _actionCount(BattleArcanaData arcana, ArcanaGarment garment)
            {
                if (0 < garment.action_count)
                {
                    // Example: a probability of 70 plus an action_count of 50 gives 120, so
                    // max_action_count rises by 1 and the probability becomes 20. A probability of
                    // 40 plus 250 gives 290, adding 2 and leaving 90.
                    int probability = arcana.max_action_probability + garment.action_count;
                    if (100 < probability)
                    {
                        // Integer division gives the number of whole hundreds to carry, and the
                        // remainder keeps the leftover percent.
                        arcana.max_action_count += probability / 100;
                        arcana.max_action_probability = probability % 100;
                    }
                    else
                    {
                        arcana.max_action_probability = probability;
                    }
                }
                else if (garment.action_count < 0)
                {
                    Debug.LogError("* アクション数・減…は未対応");
                }
            }

            private void _property(BattleArcanaData arcana, int type)
            {
                // Converts the column type to a property index; for example, type 20 is
                // Property_4, so no becomes 4.
                int no = type - (int)Column.Property_0;
                // Rejects negative indexes and indexes greater than the number of loaded arcana
                // property entries. A rejected index is logged with its type and leaves the arcana
                // unchanged.
                if (no < 0 || AppGameData.temporary.arcana_property_data.Count < no)
                {
                    Debug.LogError("* 不正な type.  type=" + type + ", property=" + no + "");
                    return;
                }

                // The index is stored on the arcana rather than the property record; the bounds
                // check above compares it with arcana_property_data.
                arcana.propertys.Add(no);
            }
            

            #endregion
        }
    }
}
