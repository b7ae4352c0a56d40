// Stand-in for NGUI's widgets and panels (UIRect, UIWidget, UIBasicSprite, UISprite, UITexture,
// UILabel, UIPanel) and the assets they point at (UIAtlas, UISpriteData, UIFont): each keeps what it is
// given; nothing is drawn.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public GameObject cachedGameObject { get { return gameObject; } }

	public Transform cachedTransform { get { return transform; } }

	public abstract float alpha { get; set; }

	// The nearest UIRect above this one in the hierarchy.
	public UIRect parent
	{
		get { return transform.parent != null ? NGUITools.FindInParents<UIRect>(transform.parent.gameObject) : null; }
	}

	// Refreshes the rect; nothing is drawn, so there is nothing to refresh.
	public void Update() { }
}

public class UIWidget : UIRect
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth = 0;

	public float aspectRatio = 1f;

	public Color color
	{
		get { return mColor; }
		set { mColor = value; }
	}

	public override float alpha
	{
		get { return mColor.a; }
		set { mColor.a = value; }
	}

	public Pivot pivot
	{
		get { return mPivot; }
		set { mPivot = value; }
	}

	public int width
	{
		get { return mWidth; }
		set { mWidth = value < 2 ? 2 : value; }
	}

	public int height
	{
		get { return mHeight; }
		set { mHeight = value < 2 ? 2 : value; }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public virtual Material material { get; set; }

	public virtual Texture mainTexture
	{
		get { Material mat = material; return mat != null ? mat.mainTexture : null; }
		set { }
	}

	UIPanel mPanel;

	// The panel the widget draws in: the nearest UIPanel up the hierarchy unless one was set.
	public UIPanel panel
	{
		get { return mPanel != null ? mPanel : NGUITools.FindInParents<UIPanel>(gameObject); }
		set { mPanel = value; }
	}

	// Offset of the pivot point from the bottom-left corner, each axis 0..1.
	Vector2 pivotOffset { get { return NGUIMath.GetPivotOffset(mPivot); } }

	Vector3[] localCorners
	{
		get
		{
			Vector2 offset = pivotOffset;
			float x0 = -offset.x * mWidth;
			float y0 = -offset.y * mHeight;
			float x1 = x0 + mWidth;
			float y1 = y0 + mHeight;
			return new Vector3[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
		}
	}

	// Bottom-left, top-left, top-right and bottom-right corners in world space.
	public Vector3[] worldCorners
	{
		get
		{
			Vector3[] corners = localCorners;
			Transform t = cachedTransform;
			for (int i = 0; i < 4; ++i) corners[i] = t.TransformPoint(corners[i]);
			return corners;
		}
	}

	public void SetDimensions(int w, int h)
	{
		width = w;
		height = h;
	}

	public virtual void MarkAsChanged() { }

	public void ResizeCollider()
	{
		BoxCollider box = GetComponent<BoxCollider>();
		if (box == null) return;
		Vector2 offset = pivotOffset;
		box.center = new Vector3((0.5f - offset.x) * mWidth, (0.5f - offset.y) * mHeight, box.center.z);
		box.size = new Vector3(mWidth, mHeight, box.size.z);
	}

	public virtual void MakePixelPerfect()
	{
		Transform t = cachedTransform;
		Vector3 pos = t.localPosition;
		pos.x = Mathf.Round(pos.x);
		pos.y = Mathf.Round(pos.y);
		pos.z = Mathf.Round(pos.z);
		t.localPosition = pos;
		Vector3 ls = t.localScale;
		t.localScale = new Vector3(Mathf.Sign(ls.x), Mathf.Sign(ls.y), 1f);
	}
}

public abstract class UIBasicSprite : UIWidget
{
	public enum Flip
	{
		Nothing,
		Vertically,
		Both,
	}

	[SerializeField] protected Flip mFlip = Flip.Nothing;
	[Range(0f, 1f)] [SerializeField] protected float mFillAmount = 1f;

	public Flip flip
	{
		get { return mFlip; }
		set { mFlip = value; }
	}

	public float fillAmount
	{
		get { return mFillAmount; }
		set { mFillAmount = Mathf.Clamp01(value); }
	}
}

public class UISprite : UIBasicSprite
{
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName;

	// Name of the atlas that SetAtlasFromName binds again after the atlas reference was dropped.
	public string exAtlasName = string.Empty;

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set { mAtlas = value; }
	}

	public string spriteName
	{
		get { return mSpriteName; }
		set { mSpriteName = value; }
	}

	public override Material material
	{
		get { return mAtlas != null ? mAtlas.spriteMaterial : null; }
		set { }
	}

	// Binds the loaded atlas named exAtlasName.
	public void SetAtlasFromName()
	{
		if (string.IsNullOrEmpty(exAtlasName)) return;
		UIAtlas found = UIAtlas.Find(exAtlasName);
		if (found != null) mAtlas = found;
	}

	UISpriteData GetAtlasSprite()
	{
		return mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null;
	}

	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		UISpriteData sp = GetAtlasSprite();
		if (sp == null) return;
		width = sp.width + sp.paddingLeft + sp.paddingRight;
		height = sp.height + sp.paddingTop + sp.paddingBottom;
	}
}

public class UITexture : UIBasicSprite
{
	[SerializeField] Texture mTexture;
	[SerializeField] Material mMat;
	[SerializeField] bool mFixedAspect = false;

	public override Texture mainTexture
	{
		get
		{
			if (mTexture != null) return mTexture;
			return mMat != null ? mMat.mainTexture : null;
		}
		set { mTexture = value; }
	}

	public override Material material
	{
		get { return mMat; }
		set { mMat = value; }
	}

	public bool fixedAspect
	{
		get { return mFixedAspect; }
		set { mFixedAspect = value; }
	}

	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		Texture tex = mainTexture;
		if (tex == null) return;
		width = tex.width;
		height = tex.height;
	}
}

public class UILabel : UIWidget
{
	public enum Effect
	{
		None,
		Outline,
		Outline8,
	}

	public enum Overflow
	{
		ShrinkContent,
		ResizeFreely,
	}

	static readonly Regex mEncoding = new Regex(@"\[(?:[0-9A-Fa-f]{6}|[0-9A-Fa-f]{8}|-|/?[bius]|/?sub|/?sup|/?c|url=[^\]]*|/url)\]");

	[SerializeField] string mText = "";
	[SerializeField] int mFontSize = 16;
	[SerializeField] Font mTrueTypeFont;
	[SerializeField] UIFont mFont;
	[SerializeField] Effect mEffectStyle = Effect.None;
	[SerializeField] Color mEffectColor = Color.black;
	[SerializeField] Vector2 mEffectDistance = Vector2.one;
	[SerializeField] NGUIText.Alignment mAlignment = NGUIText.Alignment.Automatic;
	[SerializeField] Overflow mOverflow = Overflow.ShrinkContent;
	[SerializeField] int mMaxLineCount = 0;
	[SerializeField] int mSpacingY = 0;
	[SerializeField] bool mEncodingOn = true;
	[SerializeField] Color mGradientTop = Color.white;
	[SerializeField] Color mGradientBottom = new Color(0.7f, 0.7f, 0.7f);

	public string text
	{
		get { return mText; }
		set
		{
			mText = value ?? "";
			ProcessText();
		}
	}

	public int fontSize
	{
		get { return mFontSize; }
		set
		{
			mFontSize = value;
			ProcessText();
		}
	}

	public Font trueTypeFont
	{
		get { return mTrueTypeFont; }
		set { mTrueTypeFont = value; }
	}

	public UIFont bitmapFont
	{
		get { return mFont; }
		set { mFont = value; }
	}

	public Effect effectStyle
	{
		get { return mEffectStyle; }
		set { mEffectStyle = value; }
	}

	public Color effectColor
	{
		get { return mEffectColor; }
		set { mEffectColor = value; }
	}

	public Vector2 effectDistance
	{
		get { return mEffectDistance; }
		set { mEffectDistance = value; }
	}

	public NGUIText.Alignment alignment
	{
		get { return mAlignment; }
		set { mAlignment = value; }
	}

	public Overflow overflowMethod
	{
		get { return mOverflow; }
		set
		{
			mOverflow = value;
			ProcessText();
		}
	}

	public int maxLineCount
	{
		get { return mMaxLineCount; }
		set
		{
			mMaxLineCount = value;
			ProcessText();
		}
	}

	public int spacingY
	{
		get { return mSpacingY; }
		set { mSpacingY = value; }
	}

	public bool supportEncoding
	{
		get { return mEncodingOn; }
		set { mEncodingOn = value; }
	}

	public Color gradientTop
	{
		get { return mGradientTop; }
		set { mGradientTop = value; }
	}

	public Color gradientBottom
	{
		get { return mGradientBottom; }
		set { mGradientBottom = value; }
	}

	// Size of the text as laid out: half a font size per ASCII character, a full one per other
	// character, lines wrapped at the widget's width unless it resizes freely.
	public Vector2 printedSize
	{
		get
		{
			string s = mEncodingOn ? mEncoding.Replace(mText, "") : mText;
			float wrap = (mOverflow == Overflow.ResizeFreely) ? float.MaxValue : mWidth;
			float maxWidth = 0f;
			float lineWidth = 0f;
			int lines = 1;
			foreach (char c in s)
			{
				if (c == '\n')
				{
					++lines;
					lineWidth = 0f;
					continue;
				}
				float advance = c < 0x80 ? mFontSize * 0.5f : mFontSize;
				if (lineWidth > 0f && lineWidth + advance > wrap)
				{
					++lines;
					lineWidth = 0f;
				}
				lineWidth += advance;
				if (lineWidth > maxWidth) maxWidth = lineWidth;
			}
			if (mMaxLineCount > 0 && lines > mMaxLineCount) lines = mMaxLineCount;
			if (s.Length == 0) return Vector2.zero;
			return new Vector2(maxWidth, lines * mFontSize + (lines - 1) * mSpacingY);
		}
	}

	// A label that resizes freely takes the size of its text.
	void ProcessText()
	{
		if (mOverflow != Overflow.ResizeFreely) return;
		Vector2 size = printedSize;
		width = Mathf.CeilToInt(size.x);
		height = Mathf.CeilToInt(size.y);
	}

	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		ProcessText();
	}
}

public class UIPanel : UIRect
{
	[SerializeField] float mAlpha = 1f;
	[SerializeField] int mDepth = 0;
	[SerializeField] int mSortingOrder = 0;
	[SerializeField] UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
	[SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
	[SerializeField] Vector2 mClipSoftness = new Vector2(4f, 4f);
	[SerializeField] Vector2 mClipOffset = Vector2.zero;

	public int startingRenderQueue = 3000;

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public int sortingOrder
	{
		get { return mSortingOrder; }
		set { mSortingOrder = value; }
	}

	public UIDrawCall.Clipping clipping
	{
		get { return mClipping; }
		set { mClipping = value; }
	}

	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set { mClipOffset = value; }
	}

	public Vector2 clipSoftness
	{
		get { return mClipSoftness; }
		set { mClipSoftness = value; }
	}

	// Centre x, y and size z, w of the clip region before the offset.
	public Vector4 baseClipRegion
	{
		get { return mClipRange; }
		set { mClipRange = value; }
	}

	// The clip region with the offset applied; the whole screen when the panel does not clip.
	public Vector4 finalClipRegion
	{
		get
		{
			if (mClipping == UIDrawCall.Clipping.None)
				return new Vector4(mClipOffset.x, mClipOffset.y, Screen.width, Screen.height);
			return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w);
		}
	}

	public float height { get { return GetViewSize().y; } }

	// Bottom-left, top-left, top-right and bottom-right corners of the final clip region in world space.
	public Vector3[] worldCorners
	{
		get
		{
			Vector4 cr = finalClipRegion;
			float x0 = cr.x - 0.5f * cr.z;
			float y0 = cr.y - 0.5f * cr.w;
			float x1 = x0 + cr.z;
			float y1 = y0 + cr.w;
			Transform t = cachedTransform;
			return new Vector3[] {
				t.TransformPoint(new Vector3(x0, y0)),
				t.TransformPoint(new Vector3(x0, y1)),
				t.TransformPoint(new Vector3(x1, y1)),
				t.TransformPoint(new Vector3(x1, y0)),
			};
		}
	}

	public Vector2 GetViewSize()
	{
		if (mClipping != UIDrawCall.Clipping.None) return new Vector2(mClipRange.z, mClipRange.w);
		return new Vector2(Screen.width, Screen.height);
	}

	public void SetRect(float x, float y, float width, float height)
	{
		int w = Mathf.FloorToInt(width + 0.5f);
		int h = Mathf.FloorToInt(height + 0.5f);
		w = (w >> 1) << 1;
		h = (h >> 1) << 1;
		if (w < 2) w = 2;
		if (h < 2) h = 2;
		mClipRange = new Vector4(Mathf.Floor(x + 0.5f), Mathf.Floor(y + 0.5f), w, h);
	}

	public void Refresh() { }

	public void SetDirty() { }
}

[System.Serializable]
public class UISpriteData
{
	public string name = "Sprite";
	public int x = 0;
	public int y = 0;
	public int width = 0;
	public int height = 0;

	public int borderLeft = 0;
	public int borderRight = 0;
	public int borderTop = 0;
	public int borderBottom = 0;

	public int paddingLeft = 0;
	public int paddingRight = 0;
	public int paddingTop = 0;
	public int paddingBottom = 0;
}

public class UIAtlas : MonoBehaviour
{
	[SerializeField] Material material;
	[SerializeField] List<UISpriteData> mSprites = new List<UISpriteData>();

	static readonly List<UIAtlas> mLoaded = new List<UIAtlas>();

	public UIAtlas()
	{
		mLoaded.Add(this);
	}

	public Material spriteMaterial
	{
		get { return material; }
		set { material = value; }
	}

	public List<UISpriteData> spriteList
	{
		get { return mSprites; }
		set { mSprites = value; }
	}

	public UISpriteData GetSprite(string name)
	{
		if (string.IsNullOrEmpty(name)) return null;
		foreach (UISpriteData sd in mSprites)
			if (sd != null && sd.name == name) return sd;
		return null;
	}

	// The most recently created atlas of that name that still lives.
	public static UIAtlas Find(string name)
	{
		mLoaded.RemoveAll(a => a == null);
		for (int i = mLoaded.Count - 1; i >= 0; --i)
			if (mLoaded[i].name == name) return mLoaded[i];
		return null;
	}
}

public class UIFont : MonoBehaviour
{
}

public static class NGUIText
{
	public enum Alignment
	{
		Automatic,
		Left,
		Center,
	}
}

public class UIDrawCall : MonoBehaviour
{
	public enum Clipping
	{
		None = 0,
		SoftClip = 3,
	}

	// Frees draw calls no panel uses; there are none without rendering.
	public static void ReleaseInactive() { }
}
