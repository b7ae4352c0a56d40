using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Academy.Story
{
	/// <summary>
	/// The sprite set of one story character (body, hair, eyes, mouth) on its prefab. A pose
	/// picks the body by a two-letter pattern and the parts by id; sprite names are built from
	/// the character's base name.
	/// </summary>
	public class AdvCharacterSprite2 : MonoBehaviour
	{
		public struct PoseData
		{
			public struct PosePattern
			{
				public string pattern;
			}

			public PosePattern pose_;
			public int hair_id_;
			public int eye_id_;
			public int eye_color_id_;
			public int mouth_id_;
		}

		[SerializeField] private int character_id_ = 0;
		[SerializeField] private string base_name_ = string.Empty;
		[SerializeField] private UISprite body_sprite_ = null;
		[SerializeField] private UISprite hair_sprite_ = null;
		[SerializeField] private UISprite eye_sprite_ = null;
		[SerializeField] private UISprite mouth_sprite_ = null;
		[SerializeField] private BoxCollider collider_ = null;
		[SerializeField] private string default_pattern_ = "00";

		private PoseData pose_data_;
		private bool is_loading_sprite_ = true;
		private bool visible_ = true;
		private Color color_ = Color.white;
		private AdvCharacter owner_ = null;

		public int character_id { get { return character_id_; } }
		public BoxCollider collider { get { return collider_; } }
		public bool is_loading_sprite { get { return is_loading_sprite_; } }
		public PoseData pose_data { get { return pose_data_; } }
		public Color color { get { return color_; } }

		public bool visible
		{
			get { return visible_; }
			set
			{
				visible_ = value;
				foreach ( UISprite sprite in Parts() )
				{
					sprite.enabled = value;
				}
				if ( collider_ != null )
				{
					collider_.enabled = value;
				}
			}
		}

		/// <summary>
		/// Takes the prefab's name as the base of the sprite names and shows the default pose.
		/// </summary>
		public IEnumerator Initialize( string prefab_name, AdvCharacter owner )
		{
			owner_ = owner;
			name = prefab_name;
			if ( string.IsNullOrEmpty( base_name_ ) )
			{
				base_name_ = prefab_name.ToLower();
			}

			PoseData pose = default( PoseData );
			pose.pose_.pattern = default_pattern_;
			pose.hair_id_ = -1;
			pose.eye_id_ = -1;
			pose.eye_color_id_ = -1;
			pose.mouth_id_ = -1;
			SetPoseData( pose );

			yield return null;
			is_loading_sprite_ = false;
		}

		/// <summary>
		/// Shows a pose. A part id of -1 keeps that part as it is.
		/// </summary>
		public void SetPoseData( PoseData pose )
		{
			if ( string.IsNullOrEmpty( pose.pose_.pattern ) )
			{
				pose.pose_.pattern = pose_data_.pose_.pattern;
			}
			pose_data_.pose_.pattern = pose.pose_.pattern;
			if ( body_sprite_ != null && !string.IsNullOrEmpty( pose.pose_.pattern ) )
			{
				body_sprite_.spriteName = string.Format( "{0}_{1}", base_name_, pose.pose_.pattern );
			}
			if ( pose.hair_id_ >= 0 )
			{
				pose_data_.hair_id_ = pose.hair_id_;
				SetPart( hair_sprite_, string.Format( "{0}_hair_{1:00}", base_name_, pose.hair_id_ ) );
			}
			if ( pose.eye_id_ >= 0 || pose.eye_color_id_ >= 0 )
			{
				if ( pose.eye_id_ >= 0 ) pose_data_.eye_id_ = pose.eye_id_;
				if ( pose.eye_color_id_ >= 0 ) pose_data_.eye_color_id_ = pose.eye_color_id_;
				SetPart( eye_sprite_, string.Format( "{0}_eye_{1:00}_{2:00}", base_name_, Mathf.Max( 0, pose_data_.eye_id_ ), Mathf.Max( 0, pose_data_.eye_color_id_ ) ) );
			}
			if ( pose.mouth_id_ >= 0 )
			{
				pose_data_.mouth_id_ = pose.mouth_id_;
				SetPart( mouth_sprite_, string.Format( "{0}_mouth_{1:00}", base_name_, pose.mouth_id_ ) );
			}
		}

		public void SetColor( Color color )
		{
			color.a = color_.a;
			color_ = color;
			ApplyColor();
		}

		public void SetAlpha( float alpha )
		{
			color_.a = alpha;
			ApplyColor();
		}

		/// <summary>
		/// Draws every part with the given material.
		/// </summary>
		public void SetMaterial( Material material )
		{
			foreach ( UISprite sprite in Parts() )
			{
				sprite.material = material;
			}
		}

		/// <summary>
		/// Redraws the parts, as after a change of the material's values.
		/// </summary>
		public void ReDraw()
		{
			foreach ( UISprite sprite in Parts() )
			{
				sprite.MarkAsChanged();
			}
		}

		public void DestroyData()
		{
			foreach ( UISprite sprite in Parts() )
			{
				sprite.material = null;
			}
			owner_ = null;
		}

		private void SetPart( UISprite sprite, string sprite_name )
		{
			if ( sprite != null )
			{
				sprite.spriteName = sprite_name;
			}
		}

		private void ApplyColor()
		{
			foreach ( UISprite sprite in Parts() )
			{
				sprite.color = color_;
			}
		}

		private IEnumerable<UISprite> Parts()
		{
			if ( body_sprite_ != null ) yield return body_sprite_;
			if ( hair_sprite_ != null ) yield return hair_sprite_;
			if ( eye_sprite_ != null ) yield return eye_sprite_;
			if ( mouth_sprite_ != null ) yield return mouth_sprite_;
		}
	}
}
