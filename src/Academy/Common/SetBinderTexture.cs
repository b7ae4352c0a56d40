/*
 * Loads an image file's bytes through a CRI.BindModule and shows them as a texture on the
 * UITexture of the same object. Awake gets the UITexture and makes a 1x1 placeholder texture.
 * LoadTexture then loads the file into the binder only if it is not already there, and SetTexture
 * decodes the bytes and drops them from the binder. The caller's callback runs after that, and
 * Apply pushes the texture to the widget. Start and OnEnable can start this load on their own,
 * with Apply as the callback.
 */
using System;
using System.Collections;
namespace Academy.Common
{
	public class SetBinderTexture : UnityEngine.MonoBehaviour
	{
		/// <summary>
		/// Init is set when a placeholder texture is made, Loading while a load runs, End after a
		/// successful decode or DeleteTexture, and Error when the file's bytes were not found.
		/// </summary>
		public enum LoadStatus
		{
			Init = 0,
			Loading = 1,
			End = 2,
			Error = 3,
		}
		private UnityEngine.Texture2D tex;
		[UnityEngine.SerializeField]
		private bool loadOnStart;
		[UnityEngine.SerializeField]
		private bool loadOnEnable;
		[UnityEngine.SerializeField]
		private bool autoSnap;
		[UnityEngine.SerializeField]
		private string _file_name;
		private UnityEngine.MonoBehaviour _mono;
		/// <summary>
		/// While set, the next Apply does nothing; Apply clears it each time, so it skips only one
		/// call.
		/// </summary>
		private bool is_skip_;
		public string file_name
		{
			get
			{
				return this._file_name;
			}
			set
			{
				this._file_name = value;
			}
		}
		public UITexture ui_tex
		{
			get;
			set;
		}
		public CRI.BindModule binder
		{
			get;
			set;
		}
		public SetBinderTexture.LoadStatus Status
		{
			get;
			private set;
		}
		public void Initialize()
		{
			this.ui_tex = base.GetComponent<UITexture>();
			this.CreateTexture();
		}
		/// <summary>
		/// Does nothing if a texture already exists, so the Status reset to Init happens only for a
		/// fresh texture.
		/// </summary>
		public void CreateTexture()
		{
			if (this.tex == null)
			{
				this.tex = new UnityEngine.Texture2D(1, 1, UnityEngine.TextureFormat.ARGB32, false);
				this.Status = SetBinderTexture.LoadStatus.Init;
			}
		}
		public void DeleteTexture()
		{
			if (this.tex != null)
			{
				UnityEngine.Object.Destroy(this.tex);
			}
			this.tex = null;
			this.ui_tex.mainTexture = null;
			this.Status = SetBinderTexture.LoadStatus.End;
		}
		/// <summary>
		/// Leaves Status at Init, because CreateTexture runs after DeleteTexture sets End.
		/// </summary>
		public void ClearTexture()
		{
			this.DeleteTexture();
			this.CreateTexture();
		}
		public IEnumerator LoadTexture(string in_file_name, UnityEngine.Events.UnityAction<SetBinderTexture> action, UnityEngine.MonoBehaviour mono = null)
		{
			// The coroutine host is the passed MonoBehaviour, or this component when none is
			// given.
			this._mono = ((!(mono != null)) ? this : mono);
			yield return this._mono.StartCoroutine(this.LoadTexture(GameSystem.binder, in_file_name, action));
			yield break;
		}
		/// <summary>
		/// Starts coroutines on _mono, so _mono must already be set by the other overload, Start or
		/// OnEnable.
		/// </summary>
		public IEnumerator LoadTexture(CRI.BindModule in_binder, string in_file_name, UnityEngine.Events.UnityAction<SetBinderTexture> action)
		{
			this.Status = SetBinderTexture.LoadStatus.Loading;
			this.binder = in_binder;
			this._file_name = in_file_name;
			if (this.binder.load_files.ContainsKey(this._file_name))
			{
				this.SetTexture(this.binder, this._file_name, action);
				yield break;
			}
			yield return this._mono.StartCoroutine(this.binder.LoadFile(this._mono, this._file_name));
			this.SetTexture(this.binder, this._file_name, action);
			yield break;
		}
		private void SetTexture(CRI.BindModule in_binder, string tex_name, UnityEngine.Events.UnityAction<SetBinderTexture> action)
		{
			// The bytes can still be missing after LoadFile. The callback then still runs, with
			// Status set to Error.
			if (!this.binder.load_files.ContainsKey(this._file_name))
			{
				this.Status = SetBinderTexture.LoadStatus.Error;
				action(this);
				return;
			}
			this.tex.LoadImage(this.binder.load_files[this._file_name]);
			this.tex.wrapMode = UnityEngine.TextureWrapMode.Clamp;
			this.tex.name = this._file_name;
			// The decoded bytes are removed from the binder's cache, so a later load of the same
			// file goes through LoadFile again.
			this.binder.RemoveFile(this._file_name);
			this.Status = SetBinderTexture.LoadStatus.End;
			action(this);
		}
		public void Apply()
		{
			if (!this.is_skip_)
			{
				this.tex.Apply(false);
				this.ui_tex.mainTexture = this.tex;
				if (this.autoSnap)
				{
					this.ui_tex.MakePixelPerfect();
				}
				AdjustWidgetSizeByAspectRatio component = base.GetComponent<AdjustWidgetSizeByAspectRatio>();
				if (component != null && component.enabled)
				{
					component.Init();
					component.Adjust();
				}
			}
			this.is_skip_ = false;
		}
		private void Awake()
		{
			this.Initialize();
		}
		private void Start()
		{
			// The Loading check stops a second load from starting while one is running.
			if (this.loadOnStart && this.Status != SetBinderTexture.LoadStatus.Loading)
			{
				this._mono = GameSystem.scene_controller;
				this._mono.StartCoroutine(this.LoadTexture(this._file_name, delegate(SetBinderTexture p)
				{
					p.Apply();
				}, this._mono));
			}
		}
		private void OnEnable()
		{
			if (this.loadOnEnable && this.Status != SetBinderTexture.LoadStatus.Loading)
			{
				this._mono = GameSystem.scene_controller;
				this._mono.StartCoroutine(this.LoadTexture(this._file_name, delegate(SetBinderTexture p)
				{
					p.Apply();
				}, this._mono));
			}
		}
		private void OnDestroy()
		{
			if (this.tex != null)
			{
				UnityEngine.Object.Destroy(this.tex);
			}
			this.tex = null;
			this._file_name = null;
			this._mono = null;
		}
	}
}
