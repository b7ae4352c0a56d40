using System;
using System.Collections.Generic;
using System.Linq;
using Academy.CharacterAvatar;
using Academy.Equipment;

namespace Academy.Common
{
	/// <summary>
	/// The player's data held while the game runs (GameSystem.user): the values the server last
	/// sent and what the screens changed since.
	/// </summary>
	public class UserParameter
	{
		#region フィールド
		public Parameter parameter = new Parameter();				// 基本パラメータ
		public FixData fix_data = new FixData();					// 固定パラメータ
		public UserItemData item_data = new UserItemData();			// 所持アイテム
		public UserInfoData user_info = new UserInfoData();			// マイルームの情報
		public HeaderData header_data;								// ヘッダーに出す値
		public BattleParameter battle_param = new BattleParameter();	// バトル用パラメータ
		public StoryData story_data = new StoryData();				// 本棚の話
		public API.PersonalInfo personal_info = new API.PersonalInfo();	// 性別と誕生日
		public List<API.BannerInformationData> banner_info = new List<API.BannerInformationData>();	// バナー
		public AvatarSet avatar = new AvatarSet();			// 着用アバター
		public AvatarSet display_avatar = new AvatarSet();	// 表示用アバター
		public bool is_new_notice;		// 新しいお知らせがある
		public bool is_first_login;		// 今日はじめてのログイン
		public bool is_board_degree;	// 掲示板の称号を持っている
		private AllData all_data_;
		#endregion

		public UserParameter()
		{
			// The header reads the same objects the rest of the game changes.
			header_data = new HeaderData(item_data, parameter);
		}

		/// <summary>
		/// 所持称号（parameter.degree_list と同じもの）
		/// </summary>
		public DegreeList degree_list
		{
			get { return parameter.degree_list; }
		}

		/// <summary>
		/// The data bundle stored by SetData; setting it takes over every part of the bundle.
		/// </summary>
		public AllData all_data
		{
			get { return all_data_; }
			set
			{
				all_data_ = value;
				parameter = value.parameter;
				fix_data = value.fix_data;
				item_data = value.item_data;
				user_info = value.user_info;
				battle_param = value.battle_param;
				story_data = value.story_data;
				personal_info = value.personal_info;
				banner_info = value.banner_info;
				avatar = value.avatar;
				display_avatar = value.display_avatar;
				header_data = new HeaderData(item_data, parameter);
			}
		}

		/// <summary>
		/// Stores the current parts as all_data.
		/// </summary>
		public void SetData()
		{
			AllData data = new AllData();
			data.parameter = parameter;
			data.fix_data = fix_data;
			data.item_data = item_data;
			data.user_info = user_info;
			data.battle_param = battle_param;
			data.story_data = story_data;
			data.personal_info = personal_info;
			data.banner_info = banner_info;
			data.avatar = avatar;
			data.display_avatar = display_avatar;
			all_data_ = data;
		}

		/// <summary>
		/// The worn equipment of the avatar slot, looked up in the equipment table by category, sex,
		/// id and colour; inner wear and an empty slot give null.
		/// </summary>
		public EquipmentData GetEquipData(int in_category)
		{
			AvatarData avatar_data = avatar.avatars[in_category];
			return AppGameData.temporary.equipment_data_list.FirstOrDefault(
				a => a.category == AvatarUtil.GetAvatarCategory(avatar_data.avatar_category_id) &&
				a.sex == parameter.sex &&
				a.id == avatar_data.avatar_id &&
				a.equip_id != AvatarUtil.MAN_INNER &&
				a.equip_id != AvatarUtil.WOMAN_INNER &&
				a.color == avatar_data.avatar_color_id);
		}

		// 着ている装備すべて
		private List<EquipmentData> GetAllEquipData()
		{
			List<EquipmentData> list = new List<EquipmentData>();
			for (int i = 0; i < avatar.avatars.Count; i++)
			{
				EquipmentData data = GetEquipData(i);
				if (data != null)
				{
					list.Add(data);
				}
			}
			return list;
		}

		/// <summary>最大MP: the level's MP and what the equipment adds.</summary>
		public int GetTotalMP()
		{
			return battle_param.max_mp + GetAllEquipData().Sum(a => a.mp);
		}

		/// <summary>素早さ: the level's speed and what the equipment adds.</summary>
		public int GetTotalSpeed()
		{
			return parameter.speed + GetAllEquipData().Sum(a => a.agi);
		}

		/// <summary>予知力: the level's prophecy and what the equipment adds.</summary>
		public int GetTotalProphecy()
		{
			return parameter.prophecy + GetAllEquipData().Sum(a => a.propecy);
		}

		/// <summary>神加護: the level's protection and what the equipment adds.</summary>
		public int GetTotalProtection()
		{
			return parameter.protection + GetAllEquipData().Sum(a => a.protection);
		}

		/// <summary>最大PP: the game's PP limit (raised for a special student) and what the equipment adds.</summary>
		public int GetTotalPP()
		{
			Academy.GameData.GameDefineData define = AppGameData.temporary.game_define_data;
			int max_pp = define.user_pp_max + (user_info.is_spStudent ? define.spstudent_user_pp_max : 0);
			return max_pp + GetAllEquipData().Sum(a => a.addPp);
		}

		/// <summary>捕獲率: what the equipment adds, in percent.</summary>
		public int GetTotalArcanaCaptureUp()
		{
			return GetAllEquipData().Sum(a => a.arcanaCaptureUp);
		}

		/// <summary>
		/// True when the level is the last one of the user level table.
		/// </summary>
		public bool IsMaxLevel(int in_level)
		{
			List<UserDataTable> table = AppGameData.temporary.user_data_table;
			return in_level >= table[table.Count - 1].level;
		}

		/// <summary>
		/// Sets the level from the experience and the level's values from the table.
		/// </summary>
		public void LevelReflection()
		{
			parameter.level = UserDataManager.GetCurrentLevel(parameter.exp);
			UserDataManager.ParameterUpdate();
		}

		/// <summary>
		/// Adds in_num (negative to use) to the free tickets.
		/// </summary>
		public void IncreaseFreeTicketNum(int in_num)
		{
			item_data.ticket += in_num;
		}

		/// <summary>
		/// True once the birthday is registered.
		/// </summary>
		public bool IsRegisteredUserPersonalInfo()
		{
			return personal_info != null && string.IsNullOrEmpty(personal_info.birthday) == false;
		}

		#region 内部クラス
		/// <summary>基本パラメータ</summary>
		public class Parameter
		{
			public int user_id;					// ユーザーID
			public string user_name;			// 名前
			public string friendId;				// フレンドID
			public int sex;						// 性別
			public int level;					// レベル
			public int exp;						// 経験値
			public int max_exp;					// 次のレベルまでの経験値
			public int pp;						// PP
			public int max_pp;					// PPの上限
			public int one_pp_recovery_time_;	// PP回復の残り時間（分）
			public int pp_recovery_time_;		// PP回復の残り時間（秒）
			public int speed;					// 素早さ
			public int prophecy;				// 未来予知
			public int protection;				// 守護度
			public int max_friend;				// フレンドの上限
			public int main_degree;				// メイン称号
			public DegreeList degree_list = new DegreeList();	// 所持称号
			public int hair_id;					// 髪型
			public int class_id;				// クラスID
			public string class_name;			// クラス名
			public int class_rankId;			// クラスランク
			public int class_colorId;			// クラスカラー
			public bool backupFlag;				// 引き継ぎ設定済み
		}

		/// <summary>SetData で保存したデータ一式</summary>
		public class AllData
		{
			public Parameter parameter;
			public FixData fix_data;
			public UserItemData item_data;
			public UserInfoData user_info;
			public BattleParameter battle_param;
			public StoryData story_data;
			public API.PersonalInfo personal_info;
			public List<API.BannerInformationData> banner_info;
			public AvatarSet avatar;
			public AvatarSet display_avatar;
		}

		/// <summary>カテゴリごとのアバター</summary>
		public class AvatarSet
		{
			public List<AvatarData> avatars = new List<AvatarData>();
			public int class_color;		// クラスカラー
			public bool muffler;		// 魔女マフラーを着けている
		}

		/// <summary>所持称号</summary>
		public class DegreeList
		{
			public List<int> degree_id = new List<int>();
		}

		/// <summary>固定パラメータ</summary>
		public class FixData
		{
			public string name;		// 未設定なら null
		}

		/// <summary>ヘッダーに出す値</summary>
		public class HeaderData
		{
			public UserItemData user_item_;
			public Parameter user_param_;

			public HeaderData(UserItemData in_item, Parameter in_param)
			{
				user_item_ = in_item;
				user_param_ = in_param;
			}
		}

		/// <summary>バトル用パラメータ</summary>
		public class BattleParameter
		{
			public int max_mp;		// 最大MP
		}

		/// <summary>本棚の話</summary>
		public class StoryData
		{
			public List<API.Chapter> chapters_info_ = new List<API.Chapter>();
		}

		/// <summary>マイルームの情報</summary>
		public class UserInfoData
		{
			public int battleBadge;
			public int friendBadge;
			public int storyBadge;
			public int newPredictionBadge;
			public int answerWaitBadge;
			public int presentBadge;
			public bool classBadge;
			public int bannerSec;
			public string BannerUrl;
			public int loginCnt;
			public int totalPrediction;
			public int hittimes;
			public float hitrate;
			public int successtimes;
			public int totalBattle;
			public int arcanaCaptureCnt;
			public int subdualtimes;
			public int mutantsubdualtimes;
			public int friendsubdualtimes;
			public int classMaxRanking;
			public int maxRanking;
			public int rareGachaCnt;
			public float bestHitMagnification;
			public int bestRecordRanking;
			public int privatePoint;
			public int privateRanking;
			public int classPoint;
			public int classRanking;
			public float successHitRate;
			// Per category: [0] answers, [1] hits, [2] confident answers.
			public int[] currentEvents;
			public int[] politics;
			public int[] gourmet;
			public int[] hobby;
			public int[] non;
			public int[] sport;
			public int[] Entertainment;
			public int[] anime;
			public API.UserInfoDataList.WeeklyInfo weekly_info = new API.UserInfoDataList.WeeklyInfo();	// 週間成績
			public bool bigArcanaFound;
			public string bigArcana;				// 出現中の大アルカナ。いなければ null
			public int bigArcanaHp;
			public int bigArcanaId;
			public long appearTimeEndUNIXTime;
			public bool opend_major_info;
			public string information;
			public API.SpecialStudent spStudent;	// 特待生の情報
			public bool is_spStudent;				// 特待生
			public int tarot_battle_free;
			public int tarot_battle_use_amethyst;
			public int tarot_battle_max_stage_id;
			public int classRankId;
			public int graduatingClass;
			public int eventSpRecovaryRest;
			public List<API.SpecialEventPrintData> userSolicitation;				// スペシャルクイズの状態
			public List<API.SpecialEventBRITENIAPrintData> user_event_britenia_list;	// ブリテニアイベントの課題
		}

		/// <summary>所持アイテム</summary>
		public class UserItemData
		{
			/// <summary>
			/// Item ids for GetItem. They follow the order of the counters below, counted from
			/// amethyst as 0, in which grimoire_key falls on its shop item id 7.
			/// </summary>
			public static class ITEM_ID
			{
				public const int KITEM_ID_BATTLE_RIGHT = 4;
				public const int KITEM_ID_COSTUME_TICKET = 5;
			}


			public int amethyst;						// アメジスト
			public int money;							// ゴールド
			public int ticket;							// 無料チケット
			public int summon_ticket;
			public int battle_right;
			public int costume_ticket { get { return Held(5); } set { SetItemQuantity(5, value); } }
			public int moon_shard { get { return Held(6); } set { SetItemQuantity(6, value); } }
			public int grimoire_key { get { return Held(7); } set { SetItemQuantity(7, value); } }
			public int exchange_gofu_ticket { get { return Held(8); } set { SetItemQuantity(8, value); } }
			public int event_battle_ticket { get { return Held(9); } set { SetItemQuantity(9, value); } }
			public int event_metal_ticket { get { return Held(10); } set { SetItemQuantity(10, value); } }
			public int event_examine_challenge_ticket { get { return Held(11); } set { SetItemQuantity(11, value); } }
			public int event_guardian_contest_ticket { get { return Held(12); } set { SetItemQuantity(12, value); } }
			public int event_mascot_contest_ticket { get { return Held(13); } set { SetItemQuantity(13, value); } }
			public int event_queen_contest_ticket { get { return Held(14); } set { SetItemQuantity(14, value); } }
			public int jackman_challenge_ticket { get { return Held(15); } set { SetItemQuantity(15, value); } }
			public int max_item_database;				// アイテムIDの上限

			private List<API.MyItemLists> item_list_ = new List<API.MyItemLists>();			// アイテム
			private List<API.UserGarmentData> arcana_item_list_ = new List<API.UserGarmentData>();	// 衣装と護符

			/// <summary>
			/// Replaces the held items with the server's list.
			/// </summary>
			public void SetItem(List<API.MyItemLists> in_list)
			{
				item_list_ = new List<API.MyItemLists>(in_list);
			}

			/// <summary>
			/// The held item of the id, or null.
			/// </summary>
			public API.MyItemLists GetItem(int in_item_id)
			{
				return item_list_.Find(p => p.itemId == in_item_id);
			}

			// The held quantity of the item id, 0 when it is not held.
			private int Held(int in_item_id)
			{
				API.MyItemLists item = GetItem(in_item_id);
				return (item != null) ? item.quantity : 0;
			}

			/// <summary>
			/// Sets the quantity of a held item; an item not held yet is added.
			/// </summary>
			public void SetItemQuantity(int in_item_id, int in_quantity)
			{
				API.MyItemLists item = GetItem(in_item_id);
				if (item == null)
				{
					item = new API.MyItemLists();
					item.itemId = (uint)in_item_id;
					item_list_.Add(item);
				}
				item.quantity = in_quantity;
			}

			/// <summary>
			/// How much is held of a cost: type 1 is amethyst, 2 gold and 5 an item (the same
			/// kinds as the presents).
			/// </summary>
			public uint GetItemAmount(int in_item_type, int in_item_id)
			{
				switch (in_item_type)
				{
					case 1:
						return (uint)amethyst;
					case 2:
						return (uint)money;
					case 5:
						return (uint)Held(in_item_id);
				}
				return 0;
			}

			/// <summary>
			/// Replaces the quantities of the given garments or amulets.
			/// </summary>
			public void UpdateArcanaItem(List<API.UserGarmentData> in_list)
			{
				if (in_list == null)
				{
					return;
				}
				foreach (API.UserGarmentData data in in_list)
				{
					SetArcanaItemQuantity(data.id, data.quantity);
				}
			}

			/// <summary>
			/// Sets the quantity of a garment or amulet; one not held yet is added.
			/// </summary>
			public void SetArcanaItemQuantity(int in_id, int in_quantity)
			{
				API.UserGarmentData data = arcana_item_list_.Find(p => p.id == in_id);
				if (data == null)
				{
					data = new API.UserGarmentData();
					data.id = in_id;
					arcana_item_list_.Add(data);
				}
				data.quantity = in_quantity;
			}

			/// <summary>
			/// The held quantity of a garment or amulet.
			/// </summary>
			public int GetArcanaItemQuantity(int in_id)
			{
				API.UserGarmentData data = arcana_item_list_.Find(p => p.id == in_id);
				return (data != null) ? data.quantity : 0;
			}

			/// <summary>
			/// Ids of the held garments or amulets whose kubun (区分) in the arcana garment table is
			/// in_kubun.
			/// </summary>
			public List<int> GetArcanaItemList(int in_kubun)
			{
				return arcana_item_list_
					.Where(p => p.quantity > 0 && GameSystem.arcana_garment.get(p.id) != null && GameSystem.arcana_garment.get(p.id).kubun == in_kubun)
					.Select(p => p.id)
					.ToList();
			}
		}
		#endregion
	}
}
