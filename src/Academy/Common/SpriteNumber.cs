/*
 * Shows a non-negative integer as a row of UISprites, one per digit, named sprite_name_ plus the
 * digit. Sprite objects come from the scene controller's pool or the system pool, depending on
 * system_obj_. CreateNumObj adds them, and Despown returns them to a pool. num_sprite_ holds the
 * digit sprites with the ones digit first. comma_sprite_ holds comma sprites, and sprite_list_
 * holds both in creation order. SetNum writes the digits into the sprites, and SortNum lays
 * sprite_list_ out from right to left and then shifts it for the sort type.
 */
using System;
using System.Collections.Generic;
namespace Academy.Common
{
	public class SpriteNumber : UnityEngine.MonoBehaviour
	{
		private enum Bymbol
		{
			Comma = 10,
			Point = 11,
		}
		[System.Serializable]
		private enum SortType
		{
			Center,
			Left,
			Right,
		}
		[UnityEngine.SerializeField]
		private UnityEngine.Transform sprite_obj_;
		[UnityEngine.SerializeField]
		private SpriteNumber.SortType sort_type_;
		[UnityEngine.SerializeField]
		private bool system_obj_;
		[UnityEngine.SerializeField]
		private float space_;
		[UnityEngine.SerializeField]
		private int depth_;
		/// <summary>
		/// A value above zero gives a fixed number of digits, padded with leading zeros; SetNum
		/// then never adds sprites. Zero or less lets the sprite count follow the number.
		/// </summary>
		[UnityEngine.SerializeField]
		private int limit_digit_;
		[UnityEngine.SerializeField]
		private bool num_comma_;
		[UnityEngine.SerializeField]
		private bool start_play_;
		[UnityEngine.SerializeField]
		private int start_num_;
		private int current_digit_;
		private int before_digit_;
		private string num_str;
		[UnityEngine.SerializeField]
		private string num_ = string.Empty;
		[UnityEngine.SerializeField]
		private string sprite_name_ = string.Empty;
		private List<UISprite> num_sprite_ = new List<UISprite>();
		private List<UISprite> comma_sprite_ = new List<UISprite>();
		private List<UISprite> sprite_list_ = new List<UISprite>();
		private UnityEngine.Color current_color_ = UnityEngine.Color.white;
		public bool is_check;
		public bool is_battle;
		/// <summary>
		/// Creates limit_digit_ sprites up front. The system_obj_ override happens first, so these
		/// sprites come from the matching pool.
		/// </summary>
		public void Initialize(int limit_digit = 0)
		{
			this.limit_digit_ = limit_digit;
			if (this.sprite_name_.IndexOf("arcana_lv_") == 0)
			{
				this.system_obj_ = false;
			}
			while (this.num_sprite_.Count < this.limit_digit_)
			{
				this.CreateNumObj();
			}
			this.SortNum();
		}
		public void SetNum(int num)
		{
			// The sign is dropped, so -42 is shown as 42.
			this.num_str = UnityEngine.Mathf.Abs(num).ToString();
			this.current_digit_ = this.num_str.Length;
			if (this.num_ == this.num_str)
			{
				return;
			}
			if (this.sprite_name_.IndexOf("arcana_lv_") == 0)
			{
				this.system_obj_ = false;
			}
			while (this.num_sprite_.Count < this.num_str.Length && this.limit_digit_ <= 0)
			{
				this.CreateNumObj();
			}
			int i = 0;
			// Walks from the most significant sprite (highest index) down to index 0. For limit 4
			// and num 42, the first two steps each prepend a "0", giving "0042", and write '0' to
			// sprites 3 and 2. Then '4' goes to sprite 1 and '2' to sprite 0.
			while (i < this.num_sprite_.Count)
			{
				int index = this.num_sprite_.Count - i - 1;
				if (this.num_str.Length < this.num_sprite_.Count && this.limit_digit_ > 0)
				{
					this.num_str = "0" + this.num_str;
					this.num_sprite_[index].spriteName = this.sprite_name_ + (int)(this.num_str[i] - '0');
				}
				else if (this.num_str.Length < this.num_sprite_.Count && this.limit_digit_ <= 0)
				{
					// With commas, extra sprites get the bare sprite_name_ and a pad zero, so
					// num_str stays aligned with the sprite indexes. Without commas, extra sprites
					// are returned to the pool.
					if (this.num_comma_)
					{
						this.num_sprite_[index].spriteName = this.sprite_name_;
						this.num_str = "0" + this.num_str;
					}
					else
					{
						UISprite remove_sprite = this.num_sprite_[index];
						this.Despown(remove_sprite);
						this.num_sprite_.Remove(remove_sprite);
						this.sprite_list_.Remove(remove_sprite);
						// Undoes the i++ below: after a removal, the same i points at the new last
						// sprite.
						i--;
					}
				}
				else
				{
					this.num_sprite_[index].spriteName = this.sprite_name_ + (int)(this.num_str[i] - '0');
				}
				i++;
			}
			if (this.current_digit_ != this.before_digit_)
			{
				this.SortNum();
				this.before_digit_ = this.current_digit_;
			}
			// The stored string may include pad zeros; GetNum parses it, so "0042" gives 42.
			this.num_ = this.num_str;
		}
		public int GetNum()
		{
			return (this.num_str == null) ? 0 : int.Parse(this.num_str);
		}
		public bool IsNotSet()
		{
			return string.IsNullOrEmpty(this.num_str);
		}
		public void SetDepth(int depth)
		{
			this.depth_ = depth;
			foreach (UISprite current in this.sprite_list_)
			{
				current.depth = depth;
			}
		}
		public void SetAlpha(float alpha)
		{
			foreach (UISprite current in this.sprite_list_)
			{
				current.alpha = alpha;
			}
		}
		public void SetColor(UnityEngine.Color color)
		{
			foreach (UISprite current in this.sprite_list_)
			{
				current.color = color;
			}
			this.current_color_ = color;
		}
		public void SetSpriteName(string sprite_name)
		{
			this.sprite_name_ = sprite_name;
		}
		/// <summary>
		/// Returns the position of sprite_list_[0], the ones digit. The list must not be empty.
		/// </summary>
		public UnityEngine.Vector3 EndPositon()
		{
			return this.sprite_list_[0].transform.localPosition;
		}
		public void SetSpriteSize(int in_w, int in_h)
		{
			foreach (UISprite current in this.sprite_list_)
			{
				current.SetDimensions(in_w, in_h);
			}
			this.SortNum();
		}
		public void AlignmentSprites()
		{
			foreach (UISprite current in this.num_sprite_)
			{
				current.transform.localPosition = UnityEngine.Vector3.zero;
			}
		}
		public void Refresh()
		{
			foreach (UISprite current in this.num_sprite_)
			{
				current.MakePixelPerfect();
			}
		}
		/// <summary>
		/// Returns every sprite to its pool but keeps the lists' entries.
		/// </summary>
		public void Despown()
		{
			if (this.sprite_list_ != null)
			{
				for (int i = 0; i < this.sprite_list_.Count; i++)
				{
					this.Despown(this.sprite_list_[i]);
				}
			}
		}
		private void CreateNumObj()
		{
			UnityEngine.Transform transform = null;
			if (!this.system_obj_)
			{
				transform = GameSystem.scene_controller.PoolObjectCreate(this.sprite_obj_);
			}
			else
			{
				transform = GameSystem.system_pool_manager.PoolObjectCreate(this.sprite_obj_);
			}
			transform.gameObject.layer = base.gameObject.layer;
			transform.parent = base.transform;
			transform.localScale = UnityEngine.Vector3.one;
			UISprite component = transform.GetComponent<UISprite>();
			component.panel = null;
			component.spriteName = this.sprite_name_ + "0";
			component.MakePixelPerfect();
			component.depth = this.depth_;
			component.enabled = true;
			this.AlignmentAddObject(component);
			this.num_sprite_.Add(component);
			// A comma sprite is inserted before the 4th, 7th, … digit. sprite_list_ then reads d1
			// d2 d3 comma d4 d5 d6 comma d7.
			if (this.num_comma_ && this.num_sprite_.Count > 1 && this.num_sprite_.Count % 3 == 1)
			{
				if (!this.system_obj_)
				{
					transform = GameSystem.scene_controller.PoolObjectCreate(this.sprite_obj_);
				}
				else
				{
					transform = GameSystem.system_pool_manager.PoolObjectCreate(this.sprite_obj_);
				}
				transform.parent = base.transform;
				transform.localScale = UnityEngine.Vector3.one;
				UISprite comma_sprite = transform.GetComponent<UISprite>();
				comma_sprite.panel = null;
				comma_sprite.enabled = true;
				comma_sprite.spriteName = this.sprite_name_ + "comma";
				comma_sprite.depth = this.depth_;
				comma_sprite.MakePixelPerfect();
				this.comma_sprite_.Add(comma_sprite);
				this.sprite_list_.Add(comma_sprite);
			}
			this.sprite_list_.Add(component);
			component.color = this.current_color_;
		}
		private void SortNum()
		{
			float prev_width = 0f;
			UnityEngine.Vector3 position = UnityEngine.Vector3.zero;
			float total_width = 0f;
			// Comma i is shown only when the number has at least (i+1)*3+1 digits, so the first
			// comma needs 4 digits. Fixed-width mode leaves the commas as they are.
			for (int i = 0; i < this.comma_sprite_.Count; i++)
			{
				if (this.limit_digit_ > 0)
				{
					break;
				}
				if (this.current_digit_ < (i + 1) * 3 + 1)
				{
					this.comma_sprite_[i].enabled = false;
				}
				else
				{
					this.comma_sprite_[i].enabled = true;
				}
			}
			for (int j = 0; j < this.sprite_list_.Count; j++)
			{
				// The first sprite's right edge sits at x=0, and each next sprite steps left by
				// half the previous width, half its own width, and space_. For three digits of
				// width 20 with space_ 2, x is -10, -32, -54 and total_width is 64.
				if (j == 0)
				{
					total_width = (float)this.sprite_list_[j].width;
					position.x = (float)(-this.sprite_list_[j].width / 2);
				}
				else if (this.num_comma_ && (j % 4 == 3 || j % 4 == 0))
				{
					total_width += (float)(this.sprite_list_[j].width / 3) + this.space_;
					position.x -= prev_width / 2f + (float)(this.sprite_list_[j].width / 3) + this.space_;
				}
				else
				{
					total_width += (float)this.sprite_list_[j].width + this.space_;
					position.x -= prev_width / 2f + (float)(this.sprite_list_[j].width / 2) + this.space_;
				}
				this.sprite_list_[j].transform.localPosition = position;
				prev_width = (float)this.sprite_list_[j].width;
			}
			// Right keeps the right edge at 0. Left shifts by total_width, and Center by half of
			// it. In the example above, Center gives 22, 0, -22.
			if (this.sort_type_ == SpriteNumber.SortType.Left)
			{
				for (int k = 0; k < this.sprite_list_.Count; k++)
				{
					UnityEngine.Vector3 localPosition = this.sprite_list_[k].transform.localPosition;
					localPosition.x += total_width;
					this.sprite_list_[k].transform.localPosition = localPosition;
				}
			}
			if (this.sort_type_ == SpriteNumber.SortType.Center)
			{
				for (int l = 0; l < this.sprite_list_.Count; l++)
				{
					UnityEngine.Vector3 localPosition2 = this.sprite_list_[l].transform.localPosition;
					localPosition2.x += total_width / 2f;
					this.sprite_list_[l].transform.localPosition = localPosition2;
				}
			}
		}
		/// <summary>
		/// Gives a new sprite a provisional position left of the previous one; SortNum sets the
		/// final layout.
		/// </summary>
		private void AlignmentAddObject(UISprite sprite)
		{
			UnityEngine.Vector3 position = UnityEngine.Vector3.zero;
			if (this.num_sprite_.Count == 0)
			{
				position.x = (float)(0 - sprite.width);
				sprite.transform.localPosition = position;
				return;
			}
			position = sprite.transform.localPosition;
			position.x -= (float)(this.sprite_list_[this.num_sprite_.Count - 1].width / 2 + sprite.width / 2) + this.space_;
			sprite.transform.localPosition = position;
		}
		private void Start()
		{
			if (this.start_play_)
			{
				this.SetNum(this.start_num_);
			}
		}
		private void OnEnable()
		{
			foreach (UISprite current in this.num_sprite_)
			{
				current.MakePixelPerfect();
			}
		}
		public bool CheckSpriteName()
		{
			if (this.is_check)
			{
				return this.is_check;
			}
			UISprite componentInChildren = base.transform.GetComponentInChildren<UISprite>();
			if (componentInChildren == null)
			{
				return false;
			}
			int length = this.sprite_name_.Length;
			// Substring needs the child's name to be at least as long as sprite_name_, or it
			// throws ArgumentOutOfRangeException. A true result is cached in is_check.
			string value = componentInChildren.spriteName.Substring(0, length);
			if (this.sprite_name_.Equals(value))
			{
				this.is_check = true;
			}
			return this.is_check;
		}
		private void OnDestroy()
		{
			// Only sprites from the system pool are returned here.
			if (this.system_obj_ && this.sprite_list_ != null)
			{
				for (int i = 0; i < this.sprite_list_.Count; i++)
				{
					this.Despown(this.sprite_list_[i]);
				}
			}
		}
		private void Despown(UISprite sprite)
		{
			if (null == sprite || null == sprite.transform)
			{
				return;
			}
			// The pool is chosen from the current system_obj_, the same flag CreateNumObj read.
			if (this.system_obj_)
			{
				GameSystem.system_pool_manager.PoolDespown(sprite.transform);
				if (GameSystem.system_pool_manager != null)
				{
					sprite.cachedTransform.parent = GameSystem.system_pool_manager.transform;
				}
			}
			else if (null != GameSystem.scene_controller)
			{
				GameSystem.scene_controller.PoolDespown(sprite.transform);
				sprite.cachedTransform.parent = GameSystem.scene_controller.transform;
			}
			sprite.color = UnityEngine.Color.white;
			sprite.cachedTransform.localPosition = UnityEngine.Vector3.zero;
			sprite.cachedTransform.localRotation = UnityEngine.Quaternion.identity;
			sprite.cachedTransform.localScale = UnityEngine.Vector3.one;
			sprite.panel = null;
			sprite.enabled = false;
		}
	}
}
