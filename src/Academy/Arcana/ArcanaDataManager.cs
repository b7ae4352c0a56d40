/*
 * Keeps the player's owned arcana cards in a fixed-size list with one slot per suit id, and
 * answers lookups against the shared master card table in AppGameData.temporary.arcana_data by id,
 * suit, rank and appearance. SetData is the common builder: it clones or refreshes a card from its
 * master row, then derives level, stats, exp and evp from the exp, growth and rank tables.
 * Separate lists track rest timers and week-up ids. Several coroutines post battle-start requests
 * and leave their outcome in error_code for the caller. Initialize must run before any slot is
 * indexed, because the slot list starts empty.
 */
namespace Academy.Arcana
{
    using Academy;
    using Academy.ArcanaBattle;
    using Academy.ArcanaBattle.BattleSelect;
    using Academy.Common;
    using Academy.GameData;
    using API;
    using GameTextBank;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    public class ArcanaDataManager
    {
        /// <summary>
        /// Equals the divisor that GetRestTimePercentage writes as a literal, so a rest with this
        /// many seconds left reads as 1.0.
        /// </summary>
        private const float max_time = 1800f;
        /// <summary>
        /// Same prefix that GetMinorArcanaCardSpriteName writes inline. The names built after it
        /// carry group, rank and number, each zero-padded to two digits.
        /// </summary>
        private const string minor_arcana_card = "CardMinorArcana_0";
        private const string arcana_card = "CardArcana_";
        /// <summary>
        /// Same prefix that GetMinorArcanaUpSpriteName writes inline for the larger minor-card
        /// image.
        /// </summary>
        private const string minor_arcana_detail = "UpMinorArcana_0";
        private const string arcana_detail = "Arcana_";
        /// <summary>
        /// Same hex text that GetLevelColor passes to ColorUtility.ToRGB for a card at its rank's
        /// max level.
        /// </summary>
        private const string arcana_level_max_color_code = "ffde45";
        /// <summary>
        /// Loaded once by Initialize and handed out by GetCardDefaultTexture.
        /// </summary>
        private Texture2D default_texture_;
        /// <summary>
        /// Each load coroutine sets this to true before its request. Only the public setter clears
        /// it.
        /// </summary>
        private bool is_enemy_data_loading_;
        /// <summary>
        /// Indexed directly by suit id. A null slot means the suit is not owned. Initialize pads
        /// the list with nulls, so its length, not its contents, sets the valid suit range.
        /// </summary>
        private List<BattleArcanaData> arcana_data_ = new List<BattleArcanaData>();
        /// <summary>
        /// Each entry counts down in RestTimeUpdate and is removed once its time reaches zero.
        /// </summary>
        private List<RestData> rest_list_ = new List<RestData>();
        /// <summary>
        /// Replaced wholesale by SetWeekUpList and read only by IsWeekUp.
        /// </summary>
        private List<int> week_up_list_ = new List<int>();
        /// <summary>
        /// PushErrorEnd resets this to false after stepping back one button layer.
        /// </summary>
        private bool is_active_error_popup_;

        /// <summary>
        /// Hands out the live slot list, not a copy. Writes through it change the manager's own
        /// slots.
        /// </summary>
        public List<BattleArcanaData> arcana_data
        {
            get
            {
                return this.arcana_data_;
            }
        }

        /// <summary>
        /// The owned cards indexed by suit, as card data; a null slot is a suit not owned.
        /// </summary>
        public List<ArcanaData> arcana_list
        {
            get
            {
                // ConvertAll builds a new list on each call, but it holds the same card objects as
                // the slots.
                return this.arcana_data_.ConvertAll<ArcanaData>(a => a);
            }
        }

        /// <summary>
        /// Returns the live list. After SetRestDataList it is the very list the caller passed in.
        /// </summary>
        public List<RestData> rest_list
        {
            get
            {
                return this.rest_list_;
            }
        }

        public bool is_enemy_data_loading
        {
            get
            {
                return this.is_enemy_data_loading_;
            }
            set
            {
                this.is_enemy_data_loading_ = value;
            }
        }

        public bool is_active_error_popup
        {
            get
            {
                return this.is_active_error_popup_;
            }
        }

        /// <summary>
        /// 0 means the last request succeeded. The load coroutines store the server's code here or
        /// -1 for a local failure, and Initialize resets it to 0.
        /// </summary>
        public int error_code { get; set; }

        /// <summary>
        /// Drops the texture reference without destroying the asset, then empties the three lists.
        /// </summary>
        ~ArcanaDataManager()
        {
            if (this.default_texture_ != null)
            {
                this.default_texture_ = null;
            }
            this.arcana_data_.Clear();
            this.rest_list_.Clear();
            this.week_up_list_.Clear();
        }

        /// <summary>
        /// Safe to call again: the slots are padded only while the list is empty, so owned cards
        /// survive. The texture is loaded only while unset. Only error_code is always reset.
        /// </summary>
        public void Initialize()
        {
            if (this.arcana_data_.Count <= 0)
            {
                // Fixed slot count. A suit id at or past it cannot be used as an index into the
                // slots.
                for (int i = 0; i < 638; i++)
                {
                    this.arcana_data_.Add(null);
                }
            }
            if (this.default_texture_ == null)
            {
                this.default_texture_ = (Texture2D) Resources.Load("DefaultCardIcon/arcana_card_s_");
            }
            this.error_code = 0;
        }

        /// <summary>
        /// Checks the master table, not the owned slots, so any known id passes whether or not the
        /// player owns it.
        /// </summary>
        public bool CheckArcanaID(int id)
        {
            return AppGameData.temporary.arcana_data.Exists(p => p.id == id);
        }

        /// <summary>
        /// Returns 0 both for an unowned suit and for a slot with no garment list. The suit must
        /// still fall inside the slot range.
        /// </summary>
        public int GetArcanaEquipGarmentNum(int in_suit)
        {
            if ((this.arcana_data_ == null) || (this.arcana_data_[in_suit] == null) || (this.arcana_data_[in_suit].garments == null))
            {
                return 0;
            }
            return this.arcana_data_[in_suit].garments.Count;
        }

        /// <summary>
        /// Rebuilds the owned card for this id's suit from scratch through CreateArcanaData. A -1
        /// flag argument keeps the value cloned from the master row. target_rank picks another row
        /// of the same suit; for example, an id of rank 3 with target_rank 5 stores the suit's
        /// rank-5 card. The (suit, rank) pair is expected to exist in the master table.
        /// </summary>
        public void SetUserArcanaData(int id, int exp, int evp, int is_new = -1, int is_evolve = -1, int disp_arcanaId = -1, string all_disp_arcana = "", int target_rank = -1, List<int> garments = null)
        {
            // GetSuit reads the suit from the master row, so the id must exist there.
            int suit = this.GetSuit(id);
            int rank = this.GetRank(id);
            if (target_rank != -1)
            {
                rank = target_rank;
            }
            if (garments == null)
            {
                // With no garments passed in, the current slot's list object is carried over, not
                // copied, and a new slot starts with an empty list.
                garments = (this.arcana_data_[suit] == null) ? new List<int>() : this.arcana_data_[suit].garments;
            }
            BattleArcanaData data = this.CreateArcanaData(suit, rank, exp);
            data.evp = evp;
            data.garments = garments;
            if (is_new != -1)
            {
                data.isNew = is_new;
            }
            if (is_evolve != -1)
            {
                data.isEvolve = is_evolve;
            }
            if (disp_arcanaId != -1)
            {
                data.dispArcanaId = disp_arcanaId;
            }
            // Parses the comma text into the new card's allDispArcana. On empty text allDispArcana
            // stays as it came from the master row, yet the raw text on the next line is stored
            // either way.
            this.SetArcanaAllDispRank(data.allDispArcana, all_disp_arcana);
            data.all_disp_arcana = all_disp_arcana;
            this.arcana_data_[suit] = data;
        }

        /// <summary>
        /// Returns null both for an unowned suit and for a suit outside the slot range.
        /// </summary>
        public BattleArcanaData GetHasArcanaData(int id)
        {
            int suit = this.GetSuit(id);
            if ((suit < 0) || (this.arcana_data.Count <= suit))
            {
                return null;
            }
            return this.arcana_data_[suit];
        }

        /// <summary>
        /// Does nothing on null or empty text. Otherwise it clears the target list and refills it.
        /// For example "12,0,x,34" gives [12, 34]: zero and negative values are dropped silently,
        /// and a non-number is logged and skipped.
        /// </summary>
        public void SetArcanaAllDispRank(List<int> disp_arcana_list, string all_disp_arcana)
        {
            if (string.IsNullOrEmpty(all_disp_arcana) || (all_disp_arcana == null))
            {
                return;
            }
            disp_arcana_list.Clear();
            string[] strArray = all_disp_arcana.Split(new char[] { ',' });
            int result = 0;
            foreach (string str in strArray)
            {
                if (int.TryParse(str, out result))
                {
                    if (result > 0)
                    {
                        disp_arcana_list.Add(result);
                    }
                }
                else
                {
                    Debug.LogErrorFormat("Invalid value in all_disp_rank : {0}", new object[] { all_disp_arcana });
                }
            }
        }

        /// <summary>
        /// Overwrites the stored stats of an owned slot, which must not be null. Leaving out eval
        /// resets eval_point to 0.
        /// </summary>
        public void SetUserArcanaParameter(int id, int hp, int pow, int def, int beauty, int agi, int eval = 0)
        {
            int suit = this.GetSuit(id);
            this.arcana_data_[suit].hp = hp;
            this.arcana_data_[suit].pow = pow;
            this.arcana_data_[suit].def = def;
            this.arcana_data_[suit].beauty = beauty;
            this.arcana_data_[suit].agi = agi;
            this.arcana_data_[suit].eval_point = eval;
        }

        public bool IsPossession(int suit)
        {
            return this.arcana_data_[suit] != null;
        }

        /// <summary>
        /// True when any owned slot's suit id is at or above a fixed threshold. Empty slots are
        /// skipped.
        /// </summary>
        public bool IsPossessProtectionArcana()
        {
            bool flag = this.arcana_data_.Any<BattleArcanaData>(delegate (BattleArcanaData ar) {
                return (ar != null) && (ar.suit >= 0x38);
            });
            return flag;
        }

        /// <summary>
        /// A plain lookup by id. Nothing here checks that the row is a major card.
        /// </summary>
        public ArcanaData GetMajorArcanaData(int id)
        {
            return this.GetDictionaryArcana(id);
        }

        /// <summary>
        /// Takes the master rows with type 1 and rank 9, in table order, and returns the one at
        /// this position. Index 0 and anything at or past a fixed upper bound give null. For
        /// example, with ten matching rows index 3 returns the fourth. A short or empty list is
        /// logged and gives null.
        /// </summary>
        public ArcanaData GetMajorArcanaDataFromIndex(int index)
        {
            if (index <= 0)
            {
                return null;
            }
            if (0x18 <= index)
            {
                return null;
            }
            List<BattleArcanaData> list = AppGameData.temporary.arcana_data.Where<BattleArcanaData>(delegate (BattleArcanaData ar) {
                return (ar.type == 1) && (ar.rank == 9);
            }).ToList<BattleArcanaData>();
            if (list.Count <= 0)
            {
                Debug.LogError("none major arcana data");
                return null;
            }
            if (list.Count <= index)
            {
                Debug.LogError("none major arcana data count=" + list.Count + ", index=" + index);
                return null;
            }
            return list[index];
        }

        /// <summary>
        /// The description of the card with this id, or an empty string for an unknown id.
        /// </summary>
        public string GetDescription(int id)
        {
            ArcanaData data = this.GetDictionaryArcana(id);
            return (data == null) ? string.Empty : data.description;
        }

        /// <summary>
        /// Returns the wait_movie of the first master row with this id. An id of zero or less, or
        /// an unknown id, gives null.
        /// </summary>
        public string GetMajorArcanaMovie(int id)
        {
            if (id <= 0)
            {
                return null;
            }
            List<BattleArcanaData> list = AppGameData.temporary.arcana_data.Where<BattleArcanaData>(delegate (BattleArcanaData ar) {
                return ar.id == id;
            }).ToList<BattleArcanaData>();
            if (list.Count <= 0)
            {
                Debug.LogError("none major arcana data");
                return null;
            }
            return list[0].wait_movie;
        }

        /// <summary>
        /// The slot in the target list is the suit's number from the suit data, not the card id.
        /// Mutation cards go to sp_major_arcana_list and all other cards go to major_arcana_list.
        /// </summary>
        public void SetMajoArcanaData(BigArcanaData data)
        {
            int num = this.GetSuitData(this.GetSuit(data.arcanaId)).number;
            List<BigArcanaData> list = AppGameData.temporary.major_arcana_list;
            if (this.IsMutationMajorArcana(data.arcanaId))
            {
                list = AppGameData.temporary.sp_major_arcana_list;
            }
            // A slot is written only when it is past the target list's count or still holds the
            // placeholder id -1, so an entry that is already filled is never overwritten. Missing
            // slots are filled with placeholders, since the book screens read every entry.
            if ((list.Count <= num) || (list[num].arcanaId == -1))
            {
                // For example, with number 5 and a list of 3 entries, placeholders are added at
                // positions 3, 4 and 5, and then position 5 is replaced with the data.
                while (list.Count <= num)
                {
                    list.Add(new BigArcanaData { arcanaId = -1 });
                }
                list[num] = data;
            }
        }

        /// <summary>
        /// Badge count: owned minor slots flagged new or evolved. Empty slots are skipped.
        /// </summary>
        public int GetMinorArcanaBadgeNum()
        {
            return this.arcana_data_.Count<BattleArcanaData>(delegate (BattleArcanaData a) {
                return (a != null) && (this.IsMinorArcana(a) && ((a.isNew == 1) || (1 == a.isEvolve)));
            });
        }

        /// <summary>
        /// Same rule as the minor badge, applied to owned protection-group slots.
        /// </summary>
        public int GetProtectionMinorArcanaBadgeNum()
        {
            return this.arcana_data_.Count<BattleArcanaData>(delegate (BattleArcanaData a) {
                return (a != null) && (this.IsProtectionArcana(a) && ((a.isNew == 1) || (1 == a.isEvolve)));
            });
        }

        /// <summary>
        /// Counts entries flagged new whose id is at most the same bound that
        /// IsArcanaBookViewMajorArcana uses. The evolve flag is not counted here.
        /// </summary>
        public int GetMajorArcanaBadgeNum()
        {
            return AppGameData.temporary.major_arcana_list.Count<BigArcanaData>(delegate (BigArcanaData a) {
                return (a != null) && ((a.isNew == 1) && (a.arcanaId <= 570));
            });
        }

        /// <summary>
        /// Same rule as the major badge, applied to the mutation list.
        /// </summary>
        public int GetMutationMajorArcanaBadgeNum()
        {
            return AppGameData.temporary.sp_major_arcana_list.Count<BigArcanaData>(delegate (BigArcanaData a) {
                return (a != null) && ((a.isNew == 1) && (a.arcanaId <= 570));
            });
        }

        /// <summary>
        /// A negative rank is clamped to 0. appearance_id is ignored, so the first master row in
        /// table order with this suit and rank wins. No match gives -1.
        /// </summary>
        public int GetID(int suit, int rank)
        {
            if (rank < 0)
            {
                rank = 0;
            }
            BattleArcanaData data = AppGameData.temporary.arcana_data.FirstOrDefault<BattleArcanaData>(delegate (BattleArcanaData ar) {
                return (ar.suit == suit) && (ar.rank == rank);
            });
            if (data != null)
            {
                return data.id;
            }
            return -1;
        }

        /// <summary>
        /// Turns a group and number into a suit id through the suit data, then looks up the id. A
        /// missing suit gives -1.
        /// </summary>
        public int GetID(int suit_id, int suit_num, int rank)
        {
            SuitData suitData = this.GetSuitData(suit_id, suit_num);
            if (suitData != null)
            {
                int suit = suitData.id;
                return this.GetID(suit, rank);
            }
            return -1;
        }

        /// <summary>
        /// Find returns null for an unknown id and its suit is read without a check, so the id must
        /// exist in the master table.
        /// </summary>
        public int GetSuit(int id)
        {
            BattleArcanaData data = AppGameData.temporary.arcana_data.Find(delegate (BattleArcanaData ar) {
                return ar.id == id;
            });
            return data.suit;
        }

        /// <summary>
        /// Unlike GetSuit, an unknown id gives rank 0 instead of failing.
        /// </summary>
        public int GetRank(int id)
        {
            BattleArcanaData data = AppGameData.temporary.arcana_data.FirstOrDefault<BattleArcanaData>(delegate (BattleArcanaData a) {
                return a.id == id;
            });
            if (data == null)
            {
                return 0;
            }
            return data.rank;
        }

        /// <summary>
        /// Sorts all master rows of the id's suit by rank, ascending, and returns the first. For
        /// example, ranks [3, 1, 2] give 1. The suit must have at least one row.
        /// </summary>
        public int GetMinRank(int id)
        {
            int suit = this.GetSuit(id);
            List<BattleArcanaData> list = (from ar in AppGameData.temporary.arcana_data
                                           where ar.suit == suit
                                           select ar).ToList<BattleArcanaData>();
            list.Sort((a, b) => a.rank - b.rank);
            return list[0].rank;
        }

        /// <summary>
        /// Same as GetMinRank with the sort reversed, so ranks [3, 1, 2] give 3.
        /// </summary>
        public int GetMaxRank(int id)
        {
            int suit = this.GetSuit(id);
            List<BattleArcanaData> list = (from ar in AppGameData.temporary.arcana_data
                                           where ar.suit == suit
                                           select ar).ToList<BattleArcanaData>();
            list.Sort((a, b) => b.rank - a.rank);
            return list[0].rank;
        }

        /// <summary>
        /// Stores the caller's list by reference. Later updates and removals change that same list.
        /// </summary>
        public void SetRestDataList(List<RestData> rest_list)
        {
            this.rest_list_ = rest_list;
        }

        /// <summary>
        /// Remaining seconds are default_time minus the seconds passed since recover_time, using
        /// local time. For example, default 1800 with recover_time ten minutes ago gives 1200.
        /// After thirty minutes the value is 0 or less and the entry is dropped.
        /// </summary>
        public void RestTimeUpdate()
        {
            DateTime now = DateTime.Now;
            // Walks backward so that RemoveAt does not shift an entry that has not been visited
            // yet.
            for (int i = this.rest_list_.Count - 1; i >= 0; i--)
            {
                TimeSpan span = (TimeSpan) (now - this.rest_list_[i].recover_time);
                this.rest_list_[i].time = this.rest_list_[i].default_time - (int) span.TotalSeconds;
                if (this.rest_list_[i].time <= 0)
                {
                    this.rest_list_.RemoveAt(i);
                }
            }
        }

        public bool IsRest(int id)
        {
            return this.rest_list_.Exists(r => r.id == id);
        }

        /// <summary>
        /// Removes every entry with this id, including any duplicates.
        /// </summary>
        public void RestRecover(int id)
        {
            this.rest_list_.RemoveAll(delegate (RestData a) {
                return a.id == id;
            });
        }

        /// <summary>
        /// Remaining time as a fraction of 1800 seconds. For example, 900 gives 0.5. A missing
        /// entry gives 0, and the value is not clamped, so more than 1800 seconds reads above 1.
        /// </summary>
        public float GetRestTimePercentage(int id)
        {
            RestData data = this.rest_list_.FirstOrDefault<RestData>(delegate (RestData a) {
                return a.id == id;
            });
            return ((data == null) ? 0f : (((float) data.time) / 1800f));
        }

        /// <summary>
        /// Raw remaining seconds as last set by RestTimeUpdate, or 0 when the id is not resting.
        /// </summary>
        public int GetRestTime(int id)
        {
            RestData data = this.rest_list_.FirstOrDefault<RestData>(r => r.id == id);
            return ((data == null) ? 0 : data.time);
        }

        public void SetWeekUpList(List<int> week_up_list)
        {
            this.week_up_list_ = week_up_list;
        }

        public bool IsWeekUp(int id)
        {
            return this.week_up_list_.Exists(we => we == id);
        }

        public SuitData GetSuitData(int suit_id)
        {
            return AppGameData.temporary.arcana_suit_data.FirstOrDefault<SuitData>(delegate (SuitData a) {
                return a.id == suit_id;
            });
        }

        public SuitData GetSuitData(int suit, int number)
        {
            return AppGameData.temporary.arcana_suit_data.FirstOrDefault<SuitData>(delegate (SuitData a) {
                return (a.suit == suit) && (a.number == number);
            });
        }

        /// <summary>
        /// Differs from GetID: it returns 0 rather than -1 on no match, does not clamp the rank,
        /// and checks for a missing master table.
        /// </summary>
        public int GetArcanaId(int suit, int rank)
        {
            if (AppGameData.temporary.arcana_data == null)
            {
                return 0;
            }
            BattleArcanaData data = AppGameData.temporary.arcana_data.FirstOrDefault<BattleArcanaData>(delegate (BattleArcanaData a) {
                return (a.suit == suit) && (a.rank == rank);
            });
            if (data == null)
            {
                return 0;
            }
            return data.id;
        }

        /// <summary>
        /// Level is the number of exp rows of this rank whose total is at most exp, capped at the
        /// rank's limit level. For example, totals [0, 100, 250, 450] with exp 260 give 3, or 2 if
        /// the limit is 2. A rank outside the table logs a warning and gives 1.
        /// </summary>
        public int GetLevel(int rank, int exp)
        {
            if ((0 > rank) || (AppGameData.temporary.arcana_exp_table.tables.Count <= rank))
            {
                Debug.LogWarning("not found arcana_exp_table");
                return 1;
            }
            List<ExpData> list = (from e in AppGameData.temporary.arcana_exp_table.tables[rank].table
                                  where e.total <= exp
                                  select e).ToList<ExpData>();
            int count = list.Count;
            int getLimitLevel = Academy.Common.GameData.ArcanaLimitLevel.GetLimitLevel(rank);
            if (count > getLimitLevel)
            {
                count = getLimitLevel;
            }
            return count;
        }

        public bool IsMaxLevel(int rank, int level)
        {
            return level >= Academy.Common.GameData.ArcanaLimitLevel.GetLimitLevel(rank);
        }

        /// <summary>
        /// Returns the need of the first row in table order whose total exceeds exp. For example,
        /// totals [0, 100, 250, 450] with exp 260 give the need of the row with total 450. At max
        /// level it gives 0.
        /// </summary>
        public int GetNextExp(int rank, int exp, int level)
        {
            int num = 0;
            if (!this.IsMaxLevel(rank, level))
            {
                List<ExpData> list = (from e in AppGameData.temporary.arcana_exp_table.tables[rank].table
                                      where e.total > exp
                                      select e).ToList<ExpData>();
                num = list[0].need;
            }
            return num;
        }

        /// <summary>
        /// Exp earned inside the current level: exp minus the total of the row at index level-1.
        /// For example, level 3 with that row's total at 250 and exp 260 gives 10. level must be at
        /// least 1.
        /// </summary>
        public int GetCurrentExp(int rank, int leevl, int exp)
        {
            ExpData data = AppGameData.temporary.arcana_exp_table.tables[rank].table[leevl - 1];
            return (exp - data.total);
        }

        /// <summary>
        /// No bounds check, unlike GetArcanaTotalEvp, so rank must index the rank table.
        /// </summary>
        public int GetArcanaNeedEvp(int rank)
        {
            return AppGameData.temporary.arcana_rank_table[rank].need_evp;
        }

        /// <summary>
        /// Out-of-range ranks give 0. SetData passes rank-1, so a rank-0 card starts with evp 0.
        /// </summary>
        public int GetArcanaTotalEvp(int rank)
        {
            if ((0 > rank) || (AppGameData.temporary.arcana_rank_table.Count <= rank))
            {
                return 0;
            }
            return AppGameData.temporary.arcana_rank_table[rank].next_total_evp;
        }

        public int GetArcanaMixidEvp(int rank)
        {
            return AppGameData.temporary.arcana_rank_table[rank].get_evp;
        }

        /// <summary>
        /// Uses the first master row with this id, so the id must exist.
        /// </summary>
        public string GetDegree(int arcana_id)
        {
            int id = arcana_id;
            List<BattleArcanaData> list = AppGameData.temporary.arcana_data.Where<BattleArcanaData>(ar => ar.id == id).ToList<BattleArcanaData>();
            return list[0].degree;
        }

        /// <summary>
        /// The "0" is literal text, not padding, so 3 gives "week_03" but 12 gives "week_012".
        /// </summary>
        public string GetArcanaWeekSpriteName(int week_type)
        {
            return $"week_0{week_type}";
        }

        /// <summary>
        /// Same literal-zero rule: rank 4 gives "card_rank_04".
        /// </summary>
        public string GetCardRankSpriteName(int rank)
        {
            return $"card_rank_0{rank}";
        }

        /// <summary>
        /// Fills only an empty slot and never replaces an owned card. The card is built at (suit,
        /// rank) with the given exp and marked new. The default -1 suit cannot index the slots, so
        /// callers must pass a real suit.
        /// </summary>
        public void AddArcanaData(int suit = -1, int rank = -1, int exp = 0, string all_disp_arcana = "")
        {
            if (this.arcana_data_[suit] == null)
            {
                int id = this.GetID(suit, rank);
                BattleArcanaData data = this.SetData(id, exp, null, null, string.Empty);
                data.isNew = 1;
                if (!string.IsNullOrEmpty(all_disp_arcana))
                {
                    this.SetArcanaAllDispRank(data.allDispArcana, all_disp_arcana);
                }
                this.arcana_data_[suit] = data;
            }
        }

        /// <summary>
        /// Overwrites the slot at the card's own suit, whether or not it is occupied.
        /// </summary>
        public void AddArcanaData(BattleArcanaData arcana)
        {
            this.arcana_data_[arcana.suit] = arcana;
        }

        /// <summary>
        /// Builds a fresh card from the first master row for (suit, rank). SetData gives null when
        /// no such row exists.
        /// </summary>
        public BattleArcanaData CreateArcanaData(int suit, int rank, int exp = 0)
        {
            int id = this.GetID(suit, rank);
            BattleArcanaData data = this.SetData(id, exp, null, null, string.Empty);
            return data;
        }

        /// <summary>
        /// Builds a fresh card at exp 0 straight from an id. An unknown id gives null.
        /// </summary>
        public BattleArcanaData CreateArcanaData(int id)
        {
            BattleArcanaData data = this.SetData(id, 0, null, null, string.Empty);
            return data;
        }

        /// <summary>
        /// Unlike GetBattleArcanaData, an unknown id gives a blank object instead of failing.
        /// </summary>
        public BattleArcanaData GetEnemyArcanaData(int id)
        {
            BattleArcanaData data;
            List<BattleArcanaData> list = AppGameData.temporary.arcana_data.Where<BattleArcanaData>(delegate (BattleArcanaData ar) {
                return ar.id == id;
            }).ToList<BattleArcanaData>();
            if (list.Count > 0)
            {
                data = list[0].Clone();
            }
            else
            {
                data = new BattleArcanaData();
            }
            return data;
        }

        /// <summary>
        /// Rebuilds by suit and rank first. When that row is not the requested one, for example a
        /// card with an appearance that shares the suit and rank with the base card, it builds
        /// straight from the id instead.
        /// </summary>
        public ArcanaData GetArcanaData(int id)
        {
            int suit = this.GetSuit(id);
            int rank = this.GetRank(id);
            ArcanaData data = this.CreateArcanaData(suit, rank, 0);
            if (data.id != id)
            {
                data = this.CreateArcanaData(id);
            }
            return data;
        }

        public ArcanaData GetArcanaData(int suit, int rank)
        {
            ArcanaData data = this.CreateArcanaData(suit, rank, 0);
            return data;
        }

        /// <summary>
        /// Clones the first master row with this id, which must exist.
        /// </summary>
        public BattleArcanaData GetBattleArcanaData(int id)
        {
            List<BattleArcanaData> list = AppGameData.temporary.arcana_data.Where<BattleArcanaData>(ar => ar.id == id).ToList<BattleArcanaData>();
            return list[0].Clone();
        }

        /// <summary>
        /// Reads the card through the shared GameSystem.arcana_manager instance. Unless is_lock is
        /// set, the first display entry with the same rank and a positive appearance replaces both
        /// the id used and the appearance. Minor cards get the composed minor name. Others get the
        /// padded id, for example 42 as "Arcana_00042.png".
        /// </summary>
        public string GetArcanaUpSpriteName(int id, bool is_lock = false)
        {
            string str;
            ArcanaData data = GameSystem.arcana_manager.GetBattleArcanaData(id);
            int sprite_id = data.sprite_id;
            int appearance_id = data.appearance_id;
            if ((data.allDispArcana != null) && !is_lock)
            {
                for (int i = 0; i < data.allDispArcana.Count; i++)
                {
                    ArcanaData data2 = this.GetDictionaryArcana(data.allDispArcana[i]);
                    if (((data2 != null) && (data2.rank == data.rank)) && (0 < data2.appearance_id))
                    {
                        sprite_id = data2.id;
                        appearance_id = data2.appearance_id;
                        break;
                    }
                }
            }
            bool flag = this.IsMinorArcana(sprite_id);
            if (flag)
            {
                str = this.GetMinorArcanaUpSpriteName(sprite_id, appearance_id);
            }
            else
            {
                str = $"Arcana_{sprite_id:D5}.png";
            }
            return str;
        }

        /// <summary>
        /// Builds a background name from a base card of the same suit. Minor ranks 7 and 8 borrow
        /// the rank-6 row and swap ".png" for "_bg.png". Non-minor cards borrow the rank-2 row and
        /// swap it for "00.png", so "Arcana_00042.png" becomes "Arcana_0004200.png". If the
        /// borrowed row is missing, the original id is kept. An unknown id gives an empty string.
        /// </summary>
        public string GetArcanaBgName(int id)
        {
            string str = string.Empty;
            ArcanaData data = this.GetDictionaryArcana(id);
            if (data == null)
            {
                return str;
            }
            string str2 = string.Empty;
            int num = data.id;
            if (this.IsMinorArcana(data))
            {
                str2 = "_bg.png";
                if ((data.rank == 7) || (data.rank == 8))
                {
                    data = this.GetDictionaryArcana(data.suit, 6, 0);
                }
            }
            else
            {
                str2 = "00.png";
                data = this.GetDictionaryArcana(data.suit, 2, 0);
            }
            if (data != null)
            {
                num = data.id;
            }
            str = GameSystem.arcana_manager.GetDictionaryArcanaUpSpriteName(num);
            return str.Replace(".png", str2);
        }

        /// <summary>
        /// True for a fixed set of ids: one contiguous range plus several single ids.
        /// </summary>
        public bool isEventMinor(int arcana_id)
        {
            if ((((arcana_id >= 0x267) && (arcana_id <= 0x26a)) || (arcana_id == 0x29f)) || (((arcana_id == 0x2a0) || (arcana_id == 0x2a1)) || ((arcana_id == 0x2a2) || (arcana_id == 0x2a4))))
            {
                return true;
            }
            return (arcana_id == 0x2a5);
        }

        /// <summary>
        /// Looks first in the shared instance's owned slots, so owned display settings apply, and
        /// falls back to a card built from the master table. Display entries are resolved as in
        /// GetArcanaUpSpriteName. Non-minor names pad the id itself, not sprite_id, for example
        /// "CardArcana_00042.png".
        /// </summary>
        public string GetArcanaCardSpriteName(int id, bool is_lock = false)
        {
            string str;
            ArcanaData data = GameSystem.arcana_manager.arcana_data_.FirstOrDefault<BattleArcanaData>(a => (a != null) && (a.id == id));
            if ((data == null) || (data.id <= 0))
            {
                data = GameSystem.arcana_manager.GetArcanaData(id);
            }
            int appearance_id = data.appearance_id;
            if ((data.allDispArcana != null) && !is_lock)
            {
                for (int i = 0; i < data.allDispArcana.Count; i++)
                {
                    ArcanaData arcanaData = this.GetArcanaData(data.allDispArcana[i]);
                    if ((arcanaData != null) && ((arcanaData.rank == data.rank) && (0 < arcanaData.appearance_id)))
                    {
                        id = arcanaData.id;
                        appearance_id = arcanaData.appearance_id;
                        break;
                    }
                }
            }
            bool flag = this.IsMinorArcana(id);
            if (flag)
            {
                str = this.GetMinorArcanaCardSpriteName(id, appearance_id);
            }
            else
            {
                str = $"CardArcana_{id:D5}.png";
            }
            return str;
        }

        public Texture2D GetCardDefaultTexture()
        {
            return this.default_texture_;
        }

        /// <summary>
        /// Name parts are group, rank and number, each padded to two digits. For example, group 1,
        /// rank 6 and number 2 give "CardMinorArcana_0010602.png", and appearance 3 gives
        /// "CardMinorArcana_0010602_3.png".
        /// </summary>
        private string GetMinorArcanaCardSpriteName(int id, int appearanceId)
        {
            string str;
            int suit = this.GetSuit(id);
            int rank = this.GetRank(id);
            SuitData suitData = this.GetSuitData(suit);
            if (0 < appearanceId)
            {
                str = $"{"CardMinorArcana_0"}{suitData.suit:D2}{rank:D2}{suitData.number:D2}_{appearanceId}.png";
            }
            else
            {
                str = $"{"CardMinorArcana_0"}{suitData.suit:D2}{rank:D2}{suitData.number:D2}.png";
            }
            return str;
        }

        /// <summary>
        /// Same layout as the card name with the Up prefix. The appearance suffix is added only
        /// when it is positive.
        /// </summary>
        private string GetMinorArcanaUpSpriteName(int id, int apperarance_id)
        {
            string str;
            int suit = this.GetSuit(id);
            int rank = this.GetRank(id);
            SuitData suitData = this.GetSuitData(suit);
            if (0 < apperarance_id)
            {
                str = $"{"UpMinorArcana_0"}{suitData.suit:D2}{rank:D2}{suitData.number:D2}_{apperarance_id}.png";
            }
            else
            {
                str = $"{"UpMinorArcana_0"}{suitData.suit:D2}{rank:D2}{suitData.number:D2}.png";
            }
            return str;
        }

        /// <summary>
        /// Recomputes the given object's stats in place at its own exp. The return value is dropped
        /// because the object itself is updated.
        /// </summary>
        public void SetArcanaData(BattleArcanaData arcana)
        {
            this.SetData(arcana.id, arcana.exp, arcana, null, string.Empty);
        }

        /// <summary>
        /// Recomputes the owned slot in place, which must not be null. evp is saved first and
        /// restored afterward, because SetData overwrites it with the rank's threshold.
        /// </summary>
        public BattleArcanaData SetArcanaData(ArcanaData arcana)
        {
            int evp = arcana.evp;
            BattleArcanaData data = this.arcana_data_[arcana.suit];
            this.SetData(arcana.id, arcana.exp, data, null, string.Empty);
            data.evp = evp;
            return data;
        }

        /// <summary>
        /// Moves an owned card to the next master row of its suit with the same appearance, in
        /// table order, so the rows must be listed by rising rank. For example, ranks [1, 2, 3]
        /// with rank 2 move to the rank-3 row, keeping exp and the display lists. If the rank is
        /// not found or is already last, the old object stays. Either way it gets isEvolve 1 and
        /// keeps its isNew, garments and dispArcanaId.
        /// </summary>
        public void RankUp(int suit, int rank, int appearance_id = 0)
        {
            BattleArcanaData data = this.arcana_data_[suit];
            int isNew = data.isNew;
            int index = 0;
            int rank_index = -1;
            List<BattleArcanaData> list = (from p in AppGameData.temporary.arcana_data
                                           where (p.suit == suit) && (p.appearance_id == appearance_id)
                                           select p).ToList<BattleArcanaData>();
            for (index = 0; index < list.Count; index++)
            {
                if (list[index].rank == rank)
                {
                    rank_index = index;
                    break;
                }
            }
            if ((0 <= rank_index) && ((rank_index + 1) < list.Count))
            {
                int next_id = list[rank_index + 1].id;
                List<int> allDispArcana = data.allDispArcana;
                data = this.SetData(next_id, data.exp, null, allDispArcana, data.all_disp_arcana);
            }
            // data may still be the old slot object here, so these flags are written straight onto
            // the owned card.
            data.isEvolve = 1;
            data.isNew = isNew;
            if (this.arcana_data_[suit] != null)
            {
                data.garments = this.arcana_data_[suit].garments;
            }
            if (this.arcana_data_[suit] != null)
            {
                data.dispArcanaId = this.arcana_data_[suit].dispArcanaId;
            }
            this.AddArcanaData(data);
        }

        /// <summary>
        /// Replaces the whole master table. Every lookup in this class reads the new list
        /// afterward.
        /// </summary>
        public void ImportArcanaData(string data)
        {
            AppGameData.temporary.arcana_data = JsonControl.ToObject<List<BattleArcanaData>>(data);
        }

        /// <summary>
        /// Posts a battle start, waits out any retry the request raises, and after a reconnect
        /// re-sends fresh requests. On success it saves the resume state. With is_error false, a
        /// failure just leaves its code in error_code. Otherwise code 30014 ends the coroutine at
        /// once. Other codes try the resume path for major battles, then more plain retries, and
        /// set -1 when nothing is received.
        /// </summary>
        public IEnumerator LoadEnemyData(bool is_major = true, int battle_id = -1, int predict_id = -1, int saved_battle_id = -1, bool is_error = true, bool in_re_connect = true, int stage_id = -1, int stage_cnt = -1, int useTicket = 0, int is_tarot = 0, bool is_tutorial = false)
        {
            this.is_enemy_data_loading_ = true;
            BattleStartAPI api = new BattleStartAPI(GameSystem.instance);
            BattleStartPost post_data = new BattleStartPost {
                predictId = predict_id,
                is_tutorial = is_tutorial,
                storyId = -1,
                arcanaId = -1,
                escape = -1,
                battleId = battle_id,
                savedBattleId = saved_battle_id,
                stage_id = stage_id,
                stage_cnt = stage_cnt,
                useType = useTicket,
                isTarot = is_tarot
            };
            api.SetPostParam(post_data);
            yield return GameSystem.instance.StartCoroutine(api.RequestToPost());
            // Records whether the request asked for a retry at least once, which enables the
            // reconnect loop below.
            bool ReConnect = false;
            // Polls ReTryFlg in RequestWaitTime steps and stays here as long as it remains set.
            while (api.ReTryFlg)
            {
                yield return new WaitForSeconds(api.RequestWaitTime);
                ReConnect = true;
            }
            if (in_re_connect && ReConnect)
            {
                // After a reconnect, fresh requests are sent until the server returns code 0, up
                // to RetryCnt times, waiting RequestWaitTime between them.
                int reconnect_cnt = 0;
                do
                {
                    if (reconnect_cnt > 0)
                    {
                        yield return new WaitForSeconds(api.RequestWaitTime);
                    }
                    reconnect_cnt++;
                    Debug.Log("リトライ...");
                    api = new BattleStartAPI(GameSystem.instance);
                    api.SetPostParam(post_data);
                    yield return GameSystem.instance.StartCoroutine(api.RequestToPost());
                }
                while (((api.data == null) || (api.data.code != 0)) && (reconnect_cnt < api.RetryCnt));
            }
            // Read after every retry path, so it reflects the last request sent.
            this.error_code = api.GetErrorCode();
            // The success branch is the only one that saves resume state. With is_error false, a
            // failing code is left in error_code for the caller.
            if ((this.error_code == 0) || !is_error)
            {
                if (this.error_code == 0)
                {
                    Academy.ArcanaBattle.ArcanaBattleResume.BattleSave(BattleResumeState.Start);
                }
            }
            else if (this.error_code == 30014)
            {
                // Ends the coroutine and keeps this code in error_code.
                yield break;
            }
            else
            {
                yield return new WaitForSeconds(api.RequestWaitTime);
                // APIretry gives false only when the resume response named the same endpoint and
                // was copied into the original request. Then nothing more is sent and error_code
                // keeps the server's code.
                if (is_major && this.APIretry(api, post_data, api.api_path))
                {
                    int retry_cnt = api.RetryCnt;
                    // Re-posts the same request object while no data has arrived, at most RetryCnt
                    // times, waiting before each try.
                    while ((retry_cnt > 0) && (api.data == null))
                    {
                        yield return new WaitForSeconds(api.RequestWaitTime);
                        api.SetPostParam(post_data);
                        yield return GameSystem.instance.StartCoroutine(api.RequestToPost());
                        retry_cnt--;
                    }
                    if (api.data == null)
                    {
                        this.error_code = -1;
                    }
                }
                else
                {
                    this.error_code = -1;
                }
            }
        }

        /// <summary>
        /// Builds a resume request from a subset of the original fields; the rest keep their
        /// defaults. When the response's apiName matches the endpoint path, its battle fields are
        /// copied into the original request's re_BattleStartData and the result is false. Otherwise
        /// the result is true.
        /// </summary>
        private bool APIretry(BattleStartAPI _api, BattleStartPost post_data, string EndPointAPI)
        {
            bool flag = true;
            BattleStartResumeAPI napi = new BattleStartResumeAPI(GameSystem.instance);
            BattleStartPost post = new BattleStartPost {
                predictId = post_data.predictId,
                storyId = post_data.storyId,
                escape = post_data.escape,
                battleId = post_data.battleId,
                savedBattleId = post_data.savedBattleId
            };
            napi.SetPostParam(post);
            napi.RequestToPost();
            if (((napi != null) && (napi.data != null)) && ((napi.data.apiName != null) && napi.data.apiName.Equals(EndPointAPI)))
            {
                flag = false;
                _api.re_BattleStartData.arcana = napi.data.response.arcana;
                _api.re_BattleStartData.barrier = napi.data.response.barrier;
                _api.re_BattleStartData.discovery = napi.data.response.discovery;
                _api.re_BattleStartData.majorTurn = napi.data.response.majorTurn;
                _api.re_BattleStartData.message = napi.data.response.message;
                _api.re_BattleStartData.playerSkills = napi.data.response.playerSkills;
                _api.re_BattleStartData.response = napi.data.response;
                _api.re_BattleStartData.token = napi.data.response.token;
                _api.re_BattleStartData.user_info = napi.data.response.user_info;
            }
            return flag;
        }

        /// <summary>
        /// Steps the button controller back one layer and marks the error popup as closed.
        /// </summary>
        private void PushErrorEnd(int flag)
        {
            GameSystem.button_controller.BackLayer();
            this.is_active_error_popup_ = false;
        }

        /// <summary>
        /// Posts a friend major battle start whose flags depend on the room type. Create, In and
        /// TicketCreate mark the battle as held and pass is_help through; TicketCreate also sets
        /// the free-ticket flag. Help joins the given friend's battle with help allowed, stores the
        /// friend id, and asks for return point 10 on success. On failure the friend battle state
        /// is cleared.
        /// </summary>
        public IEnumerator LoadFriendMajorData(FriendMajorCheckItemPopup.RoomType type, bool is_help, string friend_id, int useTicket)
        {
            string debug_msg = string.Empty;
            int return_point = -1;
            this.is_enemy_data_loading_ = true;
            API.FriendMajorBattleStartAPI api = new API.FriendMajorBattleStartAPI(GameSystem.instance);
            API.BattleStartPost post = new API.BattleStartPost {
                predictId = -1,
                storyId = -1,
                arcanaId = -1,
                escape = -1,
                battleId = -1,
                savedBattleId = -1,
                stage_id = -1,
                stage_cnt = -1,
                useType = useTicket,
                isTarot = 0
            };
            if (type == FriendMajorCheckItemPopup.RoomType.Create)
            {
                debug_msg = "* 開催, 要請=" + is_help + ", ";
                post.friendBigArcanaHeld = 1;
                if (is_help)
                {
                    post.allowHelpFlag = 1;
                }
                else
                {
                    post.allowHelpFlag = 0;
                }
            }
            else if (type == FriendMajorCheckItemPopup.RoomType.In)
            {
                debug_msg = "* 入場, 要請=" + is_help + ", ";
                post.friendBigArcanaHeld = 1;
                if (is_help)
                {
                    post.allowHelpFlag = 1;
                }
                else
                {
                    post.allowHelpFlag = 0;
                }
            }
            else if (type == FriendMajorCheckItemPopup.RoomType.TicketCreate)
            {
                debug_msg = "* 無料開催, 要請=" + is_help + ", ";
                post.friendBigArcanaHeld = 1;
                post.friendBigArcanaFreeTicket = 1;
                if (is_help)
                {
                    post.allowHelpFlag = 1;
                }
                else
                {
                    post.allowHelpFlag = 0;
                }
            }
            else if (type == FriendMajorCheckItemPopup.RoomType.Help)
            {
                debug_msg = "* 参戦:  friend_id=" + friend_id + ", ";
                post.friendBigArcanaJoin = 1;
                post.allowHelpFlag = 1;
                post.organizerFriendId = friend_id;
                AppGameData.temporary.battle_friendMajor_friendId = friend_id;
                return_point = 10;
            }
            // Only picks the debug text by useTicket. The value sent to the server is the useType
            // set above.
            if (useTicket == 0)
            {
                debug_msg = debug_msg + "消費=PP";
            }
            else
            {
                debug_msg = debug_msg + "消費=バトル権利";
            }
            api.SetPostParam(post);
            yield return GameSystem.instance.StartCoroutine(api.RequestToPost());
            this.error_code = 0;
            // error_code comes from the response data if present, then from the error data, and is
            // -1 when neither arrived.
            if (api == null)
            {
                this.error_code = -1;
            }
            else if (api.data != null)
            {
                this.error_code = api.data.code;
            }
            else if (api.error_data != null)
            {
                this.error_code = api.error_data.code;
            }
            else
            {
                this.error_code = -1;
            }
            // Failure clears the friend battle flag and friend id, including the id that the Help
            // branch stored before the request.
            if (this.error_code != 0)
            {
                AppGameData.temporary.battle_friendMajorBattle = 0;
                AppGameData.temporary.battle_friendMajor_friendId = null;
            }
            if (this.error_code == 0)
            {
                if (this.error_code == 0)
                {
                    AppGameData.temporary.battle_friendMajorBattle = 1;
                    if (return_point > 0)
                    {
                        AppGameData.temporary.arcana_battle_container.battle_environment.return_point = 10;
                    }
                }
            }
            else
            {
                // These codes each end the coroutine with error_code left set for the caller.
                if (this.error_code == 30014)
                {
                    yield break;
                }
                if (this.error_code == 20139)
                {
                    yield break;
                }
                if (this.error_code == 30022)
                {
                    yield break;
                }
                if ((this.error_code == 30025) || (this.error_code == 30026))
                {
                    yield break;
                }
            }
        }

        /// <summary>
        /// Restarts a minor battle that escapes the given major battle. The return point read
        /// before the request is written back only on success. The code is stored both here and on
        /// the shared GameSystem.arcana_manager instance.
        /// </summary>
        public IEnumerator RestartLoadMinorEnemyData(int battle_id)
        {
            int return_point = AppGameData.temporary.arcana_battle_container.battle_environment.return_point;
            this.is_enemy_data_loading_ = true;
            BattleStartAPI api = new BattleStartAPI(GameSystem.instance);
            BattleStartPost post_data = new BattleStartPost {
                predictId = -1,
                storyId = -1,
                arcanaId = -1,
                escape = -1,
                battleId = -1,
                bigArcanaEscapeFlag = 1,
                bigArcanaBattleId = battle_id
            };
            api.NonErrorPop = true;
            post_data.useType = AppGameData.temporary.battle_useTicket;
            api.SetPostParam(post_data);
            yield return GameSystem.instance.StartCoroutine(api.RequestToPost());
            this.error_code = api.GetErrorCode();
            GameSystem.arcana_manager.error_code = this.error_code;
            if (this.error_code == 0)
            {
                AppGameData.temporary.arcana_battle_container.battle_environment.return_point = return_point;
            }
        }

        /// <summary>
        /// Story battle start without an error popup. Only error_code records the outcome.
        /// </summary>
        public IEnumerator LoadStoryEnemyData(int story_id, int arcana_id, int battle_counter)
        {
            this.is_enemy_data_loading_ = true;
            BattleStartAPI api = new BattleStartAPI(GameSystem.instance);
            api.NonErrorPop = true;
            BattleStartPost post_data = new BattleStartPost {
                predictId = -1,
                bigArcanaEscapeFlag = 1,
                storyId = story_id,
                arcanaId = arcana_id,
                storyBattleCounter = battle_counter
            };
            api.SetPostParam(post_data);
            yield return GameSystem.instance.StartCoroutine(api.RequestToPost());
            this.error_code = api.GetErrorCode();
        }

        /// <summary>
        /// The slots must be cleared before Initialize runs, because Initialize pads only an empty
        /// list. The result is the fixed number of empty slots again.
        /// </summary>
        public void AllRefresh()
        {
            this.arcana_data_.Clear();
            this.rest_list_.Clear();
            this.week_up_list_.Clear();
            this.Initialize();
            AppGameData.temporary.major_arcana_list.Clear();
            AppGameData.temporary.sp_major_arcana_list.Clear();
        }

        /// <summary>
        /// True when the card's master row has a positive appearance_id. An unknown id makes
        /// CreateArcanaData give null, so the id must exist.
        /// </summary>
        public bool IsSPArcana(int arcana_id)
        {
            ArcanaData data = this.CreateArcanaData(arcana_id);
            return (0 < data.appearance_id);
        }

        /// <summary>
        /// Cards with an appearance always use the rank-9 sprite. Others use their own rank, for
        /// example rank 3 as "battlebefore_rank_03". The "0" is literal text.
        /// </summary>
        public string GetSpriteNameBattleBeforeRank(ArcanaData arcana_data)
        {
            if (GameSystem.arcana_manager.IsSPArcana(arcana_data.id))
            {
                return $"battlebefore_rank_0{9}";
            }
            return $"battlebefore_rank_0{arcana_data.rank}";
        }

        /// <summary>
        /// Any positive appearance gives "arcana_bk_hd_11". Otherwise the name uses rank plus one
        /// after a literal "0", so rank 2 gives "arcana_bk_hd_03" and rank 9 gives
        /// "arcana_bk_hd_010".
        /// </summary>
        public string GetSpriteNameArcanaBkHd(int rank, int appearanceId)
        {
            if (1 <= appearanceId)
            {
                return $"arcana_bk_hd_{11}";
            }
            return $"arcana_bk_hd_0{rank + 1}";
        }

        /// <summary>
        /// The text key pads the rank to two digits, so rank 4 reads the entry "AECANA_BK_RANK_04".
        /// </summary>
        public string GetSpriteNameArcanaCountRank(int rank, bool is_sp)
        {
            if (is_sp)
            {
                GameTextBank.TextTable table = GameTextBank.GameTextList.GetTable("Arcana", "AECANA_BK_RANK_ADD_ART");
                return table.text;
            }
            return GameTextBank.GameTextList.GetTable("Arcana", "AECANA_BK_RANK_" + rank.ToString("D2")).text;
        }

        /// <summary>
        /// True when the id's suit belongs to the minor or the protection groups. Other cards and
        /// unknown suits give false.
        /// </summary>
        public bool isCapture(int arcana_id)
        {
            bool flag = false;
            int suit = this.GetSuit(arcana_id);
            SuitData suitData = this.GetSuitData(suit);
            if (this.IsMinorArcana(suitData) || this.IsProtectionArcana(suitData))
            {
                flag = true;
            }
            return flag;
        }

        /// <summary>
        /// Ignores suits outside the slot range and empty slots.
        /// </summary>
        public void ClearNewOrEvolve(int suit)
        {
            if (((0 <= suit) && (suit < this.arcana_data_.Count)) && (this.arcana_data_[suit] != null))
            {
                this.arcana_data_[suit].isEvolve = 0;
                this.arcana_data_[suit].isNew = 0;
            }
        }

        public void UpdateDispLock(int suit, int id)
        {
            if (((0 <= suit) && (suit < this.arcana_data_.Count)) && (this.arcana_data_[suit] != null))
            {
                this.arcana_data_[suit].dispArcanaId = id;
            }
        }

        /// <summary>
        /// Core builder. A master row for the id is required, or the result is null. Without a
        /// target the row is cloned. Each stat is floor(base * growth[curve] / 1000) from the
        /// growth row for the new level; for example, hp 500 with growth 1200 gives 600. evp is set
        /// to the previous rank's total threshold and max_evp to this rank's.
        /// </summary>
        private BattleArcanaData SetData(int id, int exp, BattleArcanaData arcana = null, List<int> allDispArcana = null, string all_disp_arcana = "")
        {
            List<BattleArcanaData> list = (from ar in AppGameData.temporary.arcana_data
                                           where ar.id == id
                                           select ar).ToList<BattleArcanaData>();
            if (list.Count == 0)
            {
                return null;
            }
            if (arcana == null)
            {
                arcana = list[0].Clone();
            }
            // Base stats and growth curves always come from the master row, even when a target
            // object is passed, so repeated calls do not compound.
            BattleArcanaData data = list[0];
            arcana.exp = exp;
            // The rank used for the level is the target's rank, which for a clone equals the
            // master row's rank.
            arcana.level = this.GetLevel(arcana.rank, exp);
            // The growth table needs a row for every reachable level, because the first match is
            // used without a check.
            List<ArcanaGrowthData> list2 = (from g in AppGameData.temporary.arcana_growth_table
                                            where g.lebel == arcana.level
                                            select g).ToList<ArcanaGrowthData>();
            float num = ((float) (data.hp * list2[0].growth[data.hp_growth])) / 1000f;
            arcana.hp = Mathf.FloorToInt(num);
            num = ((float) (data.pow * list2[0].growth[data.pow_growth])) / 1000f;
            arcana.pow = Mathf.FloorToInt(num);
            num = ((float) (data.def * list2[0].growth[data.def_growth])) / 1000f;
            arcana.def = Mathf.FloorToInt(num);
            num = ((float) (data.agi * list2[0].growth[data.agi_growth])) / 1000f;
            arcana.agi = Mathf.FloorToInt(num);
            num = ((float) (data.beauty * list2[0].growth[data.beauty_growth])) / 1000f;
            arcana.beauty = Mathf.FloorToInt(num);
            arcana.exp = exp;
            arcana.max_exp = this.GetNextExp(arcana.rank, exp, arcana.level);
            // For example, a rank-3 card gets the next_total_evp of the rank-2 row here and of the
            // rank-3 row for max_evp.
            arcana.evp = this.GetArcanaTotalEvp(arcana.rank - 1);
            arcana.max_evp = this.GetArcanaTotalEvp(arcana.rank);
            // The display list and its text are replaced only when given, so a refreshed target
            // keeps its own.
            if (allDispArcana != null)
            {
                arcana.allDispArcana = allDispArcana;
            }
            if (!string.IsNullOrEmpty(all_disp_arcana))
            {
                arcana.all_disp_arcana = all_disp_arcana;
            }
            return arcana;
        }

        /// <summary>
        /// Percent bonuses parsed once from a "|"-separated text entry. Only the first three
        /// entries are read, in the order hp, pow, def.
        /// </summary>
        private List<int> day_correction;
        /// <summary>
        /// On a day when the card's week effect is active, scales hp, pow and def by (100 + p) /
        /// 100 and rounds half up. For example, p = 10 and hp 155 give 170.5, which becomes 171.
        /// The same object is changed and returned, so a second call applies the bonus again. A
        /// non-numeric text entry makes int.Parse throw.
        /// </summary>
        public BattleArcanaData DayCorrect(BattleArcanaData arcana)
        {
            if (this.day_correction == null)
            {
                string dataText = GameTextList.GetTable("Arcana", "ARCANA_DAY_CORRECTION_HpAtkDef").text;
                string[] strArray = dataText.Split(new char[] { '|' });
                this.day_correction = new List<int>();
                for (int i = 0; i < strArray.Length; i++)
                {
                    int percent = int.Parse(strArray[i]);
                    this.day_correction.Add(percent);
                }
            }
            if (AppGameData.IsWeekEffectActiveDay(arcana))
            {
                float factor = (100 + this.day_correction[0]) / 100f;
                float value = arcana.hp * factor;
                arcana.hp = (int)(value + 0.5f);
                factor = (100 + this.day_correction[1]) / 100f;
                value = arcana.pow * factor;
                arcana.pow = (int)(value + 0.5f);
                factor = (100 + this.day_correction[2]) / 100f;
                value = arcana.def * factor;
                arcana.def = (int)(value + 0.5f);
            }
            return arcana;
        }

        /// <summary>
        /// Keys are the ranks in [start_rank, end_rank) for which the master table has a card of
        /// the group, each starting at 0. Each owned card of the group that has a display list adds
        /// 1 to every key from 0 up to its rank. For example, an owned rank-3 card raises keys 0 to
        /// 3. Display ids with an appearance are counted under key end_rank + 1.
        /// </summary>
        private Dictionary<int, int> CountHasRank(bool is_minor, int start_rank, int end_rank)
        {
            if (this.arcana_data_ == null)
            {
                return null;
            }
            Dictionary<int, int> dictionary = new Dictionary<int, int>();
            List<BattleArcanaData> list = is_minor ? AppGameData.temporary.arcana_data.Where<BattleArcanaData>(a => this.IsMinorArcana(a)).ToList<BattleArcanaData>() : AppGameData.temporary.arcana_data.Where<BattleArcanaData>(a => this.IsProtectionArcana(a)).ToList<BattleArcanaData>();
            for (int i = start_rank; i < end_rank; i++)
            {
                if (list.Any<BattleArcanaData>(a => a.rank == i))
                {
                    dictionary.Add(i, 0);
                }
            }
            int key = end_rank + 1;
            int sp_count = 0;
            // Empty slots drop out here, because the group checks give false for null.
            List<BattleArcanaData> list2 = is_minor ? this.arcana_data_.Where<BattleArcanaData>(a => this.IsMinorArcana(a)).ToList<BattleArcanaData>() : this.arcana_data_.Where<BattleArcanaData>(a => this.IsProtectionArcana(a)).ToList<BattleArcanaData>();
            for (int j = 0; j < list2.Count; j++)
            {
                if ((list2[j] != null) && (list2[j].allDispArcana != null))
                {
                    for (int k = list2[j].rank; k >= 0; k--)
                    {
                        if (dictionary.ContainsKey(k))
                        {
                            dictionary[k] = dictionary[k] + 1;
                        }
                    }
                    foreach (int disp_id in list2[j].allDispArcana)
                    {
                        if (this.IsSPArcana(disp_id))
                        {
                            sp_count++;
                        }
                    }
                }
            }
            // Always written, even when it is 0. With end_rank 8 the key is 9.
            dictionary[key] = sp_count;
            return dictionary;
        }

        /// <summary>
        /// Minor groups, rank keys 0 to 7, with the appearance count under key 9.
        /// </summary>
        public Dictionary<int, int> GetCountHasRankMinor()
        {
            return this.CountHasRank(true, 0, 8);
        }

        /// <summary>
        /// Protection groups, rank keys 2 to 7, with the appearance count under key 9.
        /// </summary>
        public Dictionary<int, int> GetCountHasRankSPMinor()
        {
            if (this.arcana_data_ == null)
            {
                return null;
            }
            return this.CountHasRank(false, 2, 8);
        }

        /// <summary>
        /// Hidden only for a non-appearance rank of 5 or more with count 0. For example, rank 6
        /// with count 0 gives false and rank 4 gives true.
        /// </summary>
        public bool IsShowRankGetCount(int rank, int count, bool is_sp)
        {
            return (is_sp || (0 < count)) || (rank < 5);
        }

        /// <summary>
        /// Reads the count from text and falls back to a fixed value when the text is missing or
        /// not a number.
        /// </summary>
        public int GetMinorSPCount()
        {
            string src = null;
            GameTextList.GetText("Arcana", "SP_MAX_COUNT", ref src);
            int result = 0;
            if (int.TryParse(src, out result))
            {
                return result;
            }
            return 0x38;
        }

        /// <summary>
        /// Returns the max-level color once the level reaches the max_level of the card's rank row.
        /// Ranks past the rank table use row 0. Any missing table or unknown id gives white.
        /// </summary>
        public Color GetLevelColor(ArcanaData arcana)
        {
            if (arcana == null)
            {
                return Color.white;
            }
            if (AppGameData.temporary.arcana_data == null)
            {
                return Color.white;
            }
            if (AppGameData.temporary.arcana_rank_table == null)
            {
                return Color.white;
            }
            if (!this.CheckArcanaID(arcana.id))
            {
                return Color.white;
            }
            int index = (AppGameData.temporary.arcana_rank_table.Count <= arcana.rank) ? 0 : arcana.rank;
            RankData data = AppGameData.temporary.arcana_rank_table[index];
            if (arcana.level >= data.max_level)
            {
                return Academy.Common.ColorUtility.ToRGB("ffde45");
            }
            return Color.white;
        }

        /// <summary>
        /// Counts master rows of the protection groups at this rank that have no appearance.
        /// </summary>
        public int GetProtectionCount(int rank)
        {
            if (AppGameData.temporary.arcana_data == null)
            {
                return 0;
            }
            return AppGameData.temporary.arcana_data.Count<BattleArcanaData>(delegate (BattleArcanaData a) {
                return ((1 > a.appearance_id) && (rank == a.rank)) && this.IsProtectionArcana(a);
            });
        }

        /// <summary>
        /// Counts master rows of the protection groups that have an appearance, at any rank.
        /// </summary>
        public int GetProtectionSPCount()
        {
            if (AppGameData.temporary.arcana_data == null)
            {
                return 0;
            }
            return AppGameData.temporary.arcana_data.Count<BattleArcanaData>(delegate (BattleArcanaData a) {
                return (1 <= a.appearance_id) && this.IsProtectionArcana(a);
            });
        }

        /// <summary>
        /// Keeps only the first master row, in table order, of each protection suit. suit_list is
        /// filled during the single ToList pass. The result is sorted by group number and then by
        /// suit id.
        /// </summary>
        public List<BattleArcanaData> GetDictionaryProtectionArcana()
        {
            if (AppGameData.temporary.arcana_data == null)
            {
                return null;
            }
            List<int> suit_list = new List<int>();
            return AppGameData.temporary.arcana_data.Where<BattleArcanaData>(delegate (BattleArcanaData a) {
                if (suit_list.Contains(a.suit))
                {
                    return false;
                }
                if (this.IsProtectionArcana(a))
                {
                    suit_list.Add(a.suit);
                    return true;
                }
                return false;
            }).OrderBy<BattleArcanaData, int>(a => this.GetSuitData(a.suit).suit).ThenBy<BattleArcanaData, int>(a => a.suit).ToList<BattleArcanaData>();
        }

        /// <summary>
        /// Same as above, limited to suits whose group lies in [start_suit, end_suit], both ends
        /// included. Suits without suit data are skipped.
        /// </summary>
        public List<BattleArcanaData> GetDictionaryProtectionArcana(int start_suit, int end_suit)
        {
            if (AppGameData.temporary.arcana_data == null)
            {
                return null;
            }
            List<int> suit_list = new List<int>();
            SuitData suit_data = null;
            return AppGameData.temporary.arcana_data.Where<BattleArcanaData>(delegate (BattleArcanaData a) {
                if (suit_list.Contains(a.suit))
                {
                    return false;
                }
                suit_data = this.GetSuitData(a.suit);
                if ((suit_data == null) || (start_suit > suit_data.suit) || (end_suit < suit_data.suit))
                {
                    return false;
                }
                if (this.IsProtectionArcana(a))
                {
                    suit_list.Add(a.suit);
                    return true;
                }
                return false;
            }).OrderBy<BattleArcanaData, int>(a => this.GetSuitData(a.suit).suit).ThenBy<BattleArcanaData, int>(a => a.suit).ToList<BattleArcanaData>();
        }

        /// <summary>
        /// The id goes to its master row, then to its suit data, then to the group number. A
        /// missing link at any step gives false.
        /// </summary>
        public bool IsMinorArcana(int arcana_id)
        {
            return this.IsMinorArcana(this.GetDictionaryArcana(arcana_id));
        }

        public bool IsMinorArcana(ArcanaData data)
        {
            if ((data == null) || (data.suit < 0))
            {
                return false;
            }
            return this.IsMinorArcana(this.GetSuitData(data.suit));
        }

        /// <summary>
        /// Minor cards are the groups 0 to 3.
        /// </summary>
        public bool IsMinorArcana(SuitData suit_data)
        {
            if (suit_data == null)
            {
                return false;
            }
            switch (suit_data.suit)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    return true;

                default:
                    return false;
            }
        }

        public bool IsProtectionArcana(int arcana_id)
        {
            return this.IsProtectionArcana(this.GetDictionaryArcana(arcana_id));
        }

        public bool IsProtectionArcana(ArcanaData data)
        {
            if ((data == null) || (data.suit < 0))
            {
                return false;
            }
            return this.IsProtectionArcana(this.GetSuitData(data.suit));
        }

        /// <summary>
        /// Protection cards are the groups 4 to 8.
        /// </summary>
        public bool IsProtectionArcana(SuitData suit_data)
        {
            if (suit_data == null)
            {
                return false;
            }
            switch (suit_data.suit)
            {
                case 4:
                case 5:
                case 6:
                case 7:
                case 8:
                    return true;

                default:
                    return false;
            }
        }

        public ArcanaData GetDictionaryArcana(int id)
        {
            if (AppGameData.temporary.arcana_data == null)
            {
                return null;
            }
            return AppGameData.temporary.arcana_data.FirstOrDefault<BattleArcanaData>(delegate (BattleArcanaData a) {
                return a.id == id;
            });
        }

        /// <summary>
        /// The default appearance 0 picks the base card of the suit and rank.
        /// </summary>
        public ArcanaData GetDictionaryArcana(int suit, int rank, int appearance = 0)
        {
            if (AppGameData.temporary.arcana_data == null)
            {
                return null;
            }
            return AppGameData.temporary.arcana_data.FirstOrDefault<BattleArcanaData>(delegate (BattleArcanaData a) {
                return (a.rank == rank) && ((a.appearance_id == appearance) && (suit == a.suit));
            });
        }

        public List<BattleArcanaData> GetDictionaryArcanaList(int suit)
        {
            if (AppGameData.temporary.arcana_data == null)
            {
                return null;
            }
            return AppGameData.temporary.arcana_data.Where<BattleArcanaData>(delegate (BattleArcanaData a) {
                return ((a != null) && (a.suit >= 0)) && (a.suit == suit);
            }).ToList<BattleArcanaData>();
        }

        /// <summary>
        /// Maps a card to the base row with the same suit and rank and appearance 0. If none
        /// exists, the input is returned unchanged.
        /// </summary>
        public ArcanaData ConvertArcanaFromSP(ArcanaData data)
        {
            ArcanaData data2 = AppGameData.temporary.arcana_data.FirstOrDefault<BattleArcanaData>(delegate (BattleArcanaData a) {
                return ((a.rank == data.rank) && (a.suit == data.suit)) && (0 == a.appearance_id);
            });
            return ((data2 == null) ? data : data2);
        }

        /// <summary>
        /// Up sprite name straight from the master row, with no display override. Non-minor cards
        /// use sprite_id padded to five digits.
        /// </summary>
        public string GetDictionaryArcanaUpSpriteName(int id)
        {
            if (AppGameData.temporary.arcana_data == null)
            {
                return string.Empty;
            }
            ArcanaData data = AppGameData.temporary.arcana_data.FirstOrDefault<BattleArcanaData>(delegate (BattleArcanaData a) {
                return a.id == id;
            });
            if (data == null)
            {
                return string.Empty;
            }
            if (this.IsMinorArcana(data))
            {
                return this.GetMinorArcanaUpSpriteName(data.id, data.appearance_id);
            }
            return $"Arcana_{data.sprite_id:D5}.png";
        }

        /// <summary>
        /// Major cards are those whose group lies from 0x64 up to but not including 500. 0x64 is
        /// the 100 that GetAppropriateSuitidsForBigarcana subtracts. The suit data must exist for a
        /// known id.
        /// </summary>
        public bool IsMajorArcana(int id)
        {
            if (AppGameData.temporary.arcana_data == null)
            {
                return false;
            }
            ArcanaData data = AppGameData.temporary.arcana_data.FirstOrDefault<BattleArcanaData>(a => a.id == id);
            if (data == null)
            {
                return false;
            }
            int suit = data.suit;
            suit = GameSystem.arcana_manager.GetSuitData(suit).suit;
            if ((0x64 <= suit) && (suit < 500))
            {
                return true;
            }
            return false;
        }

		/// <summary>
		/// Uses the same upper id bound as the major badge counts.
		/// </summary>
		public bool IsArcanaBookViewMajorArcana(int id)
		{
			if (570 < id) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// A major card counts as a mutation only at rank 10.
		/// </summary>
		public bool IsMutationMajorArcana(int id)
        {
            if (AppGameData.temporary.arcana_data == null)
            {
                return false;
            }
            ArcanaData data = AppGameData.temporary.arcana_data.FirstOrDefault<BattleArcanaData>(a => a.id == id);
            if (data == null)
            {
                return false;
            }
            int suit = data.suit;
            suit = GameSystem.arcana_manager.GetSuitData(suit).suit;
            if ((data.rank == 10) && ((0x64 <= suit) && (suit < 500)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gives id + 1 whenever the id has a master row. Whether id + 1 is a mutation row is not
        /// checked.
        /// </summary>
        public int toMutationId(int arcana_id)
        {
            if (this.GetMajorArcanaData(arcana_id) == null)
            {
                return -1;
            }
            return (arcana_id + 1);
        }

        /// <summary>
        /// The reverse step, id - 1, applies only when the id is itself a mutation.
        /// </summary>
        public int toNormalId(int arcana_id)
        {
            if (!this.IsMutationMajorArcana(arcana_id))
            {
                return -1;
            }
            return (arcana_id - 1);
        }

        private bool ExistProperty(List<int> propertys, int property_id)
        {
            return propertys.Exists(p => p == property_id);
        }

        /// <summary>
        /// For a major target, offset = group - 100. Owned minor slots (type 0) or protection slots
        /// (any other type) qualify when their propertys hold any of six ids: base + 2*offset and
        /// the id after it for two bases, and base + offset for two more. For example, group 103
        /// checks offsets 6, 7, 6, 7, 3 and 3. Each qualifying suit id is listed once.
        /// </summary>
        public List<int> GetAppropriateSuitidsForBigarcana(int target_id, int type)
        {
            List<int> list = new List<int>();
            if (!this.IsMajorArcana(target_id))
            {
                return list;
            }
            ArcanaData data = GameSystem.arcana_manager.GetArcanaData(target_id);
            SuitData data2 = GameSystem.arcana_manager.GetSuitData(data.suit);
            int suit = data2.suit;
            List<BattleArcanaData> list2 = new List<BattleArcanaData>();
            list2 = (type == 0) ? (from p in this.arcana_data_
                                   where (p != null) && this.IsMinorArcana(p.id)
                                   select p).ToList<BattleArcanaData>() : (from p in this.arcana_data_
                                                                           where (p != null) && this.IsProtectionArcana(p.id)
                                                                           select p).ToList<BattleArcanaData>();
            for (int i = 0; i < list2.Count; i++)
            {
                BattleArcanaData data3 = list2[i];
                int num4 = 0xa4;
                int num5 = 0x39;
                int num6 = 0x7d;
                int num7 = 0xd3;
                int num8 = suit - 100;
                bool flag = this.ExistProperty(data3.propertys, num4 + (num8 * 2));
                bool flag2 = this.ExistProperty(data3.propertys, (num4 + (num8 * 2)) + 1);
                bool flag3 = this.ExistProperty(data3.propertys, num5 + (num8 * 2));
                bool flag4 = this.ExistProperty(data3.propertys, (num5 + (num8 * 2)) + 1);
                bool flag5 = this.ExistProperty(data3.propertys, num6 + num8);
                bool flag6 = this.ExistProperty(data3.propertys, num7 + num8);
                if ((((flag || flag2) || flag3) || (flag4 || flag5)) || flag6)
                {
                    SuitData suitData = GameSystem.arcana_manager.GetSuitData(data3.suit);
                    if (!list.Exists(ar => ar == suitData.id))
                    {
                        list.Add(suitData.id);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// True for two fixed arcana ids.
        /// </summary>
        public bool IsCanonBattle(int arcana_id)
        {
            if (arcana_id == 750)
            {
                return true;
            }
            return (arcana_id == 0x2ef);
        }

        /// <summary>
        /// True for one fixed arcana id.
        /// </summary>
        public bool IsJackmanBattle(int arcana_id)
        {
            return (arcana_id == 0x35e);
        }
    }
}
