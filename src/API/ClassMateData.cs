/*
 * Reply describing one classmate's profile: ids, names, rank and contribution values, equipment,
 * recommended arcana and degrees. EquipmentsData names one BodyPartData slot per worn part, and
 * the reply carries two such sets, equipments and equipmentsDisplay. Each RecommendArcanaData
 * lists an arcana with its garments.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// クラスメイトの情報
	/// </summary>
	[Serializable] public class ClassMateData : BaseAPIResponse
	{
		public int userId;
		public string introduction;
		public int contribution;
		public int dispPrivateRank;
		public bool isFriend;
		/// <summary>
		/// pertner is uint here, while ClassRoomInformationData.UserData.pertner is int, so
		/// comparing the two needs a cast.
		/// </summary>
		public uint pertner;
		public EquipmentsData equipments;
		public EquipmentsData equipmentsDisplay;
		public List<RecommendArcanaData> recommendArcanaList;
		public string friendId;
		public string userName;
		public int sex;
		public int rank;
		public int privateRank;
		public int maxPrivateRank;
		public int maxClassRank;
		public int dispClassRank;
		public long bigArcanaPoint;
		public int classId;
		public int classRankId;
		public int colorId;
		public int needAmethyst;
		public List<DegreeListData> degrees;

		/// <summary>
		/// 装備
		/// </summary>
		[Serializable] public class EquipmentsData
		{
			public BodyPartData wand;
			public BodyPartData wear;
			public BodyPartData overcoat;
			public BodyPartData shoes;
			public BodyPartData accessory;
			public BodyPartData accessory_eye;
			public BodyPartData accessory_hair;
			public BodyPartData mascotR;
			public BodyPartData mascotL;
			public BodyPartData mascot_topR;
			public BodyPartData mascot_topL;
		}

		/// <summary>
		/// 装備部位
		/// </summary>
		[Serializable] public class BodyPartData
		{
			public int equipId;
			public string equipName;
			/// <summary>
			/// plus_level is a string, not a number, so it must be parsed before any arithmetic.
			/// </summary>
			public string plus_level;
		}

		/// <summary>
		/// おすすめのクラス
		/// </summary>
		[Serializable] public class RecommendArcanaData
		{
			public int id;
			public int level;
			public int dispArcanaId;
			/// <summary>
			/// Garments are listed per recommended arcana, not once for the whole profile.
			/// </summary>
			public List<UserGarmentData> garments;
		}
	}
}
