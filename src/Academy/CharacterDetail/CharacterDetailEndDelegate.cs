/*
 * Declares a void callback type that takes one ClassMateData argument.
 */
using Academy;
using Academy.CharacterAvatar;
using UnityEngine;
using Academy.Common;
using API;

namespace Academy.CharacterDetail
{
	public delegate void CharacterDetailEndDelegate( ClassMateData in_character_detail_data /* 生徒名簿用データ */);//生徒名簿
}
