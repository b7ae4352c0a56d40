// Stand-in for NGUI's layout and scrolling (UIGrid, UITable, UIScrollView, UIDragScrollView, UICenterOnChild,
// UIWrapContent, SpringPanel): children are placed in rows and columns, and scroll views move their
// panel's position and clip offset plainly.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	/// <summary>
	/// Only None is here. NGUI's grid can also sort its children alphabetically, horizontally,
	/// vertically or by a custom comparison before placing them.
	/// </summary>
	public enum Sorting
	{
		None,
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;
	public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	// The active children, in the order they stand.
	public List<Transform> GetChildList()
	{
		Transform myTrans = transform;
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < myTrans.childCount; ++i)
		{
			Transform t = myTrans.GetChild(i);
			if (t.gameObject.activeSelf) list.Add(t);
		}
		return list;
	}

	public void AddChild(Transform trans)
	{
		if (trans != null)
		{
			trans.parent = transform;
			ResetPosition(GetChildList());
		}
	}

	// Takes the child out of the layout (it keeps its parent) and lays out the rest.
	public bool RemoveChild(Transform t)
	{
		List<Transform> list = GetChildList();
		if (list.Remove(t))
		{
			ResetPosition(list);
			return true;
		}
		return false;
	}

	public static int SortHorizontal(Transform a, Transform b) { return a.localPosition.x.CompareTo(b.localPosition.x); }
	public static int SortVertical(Transform a, Transform b) { return b.localPosition.y.CompareTo(a.localPosition.y); }

	protected virtual void Start()
	{
		Reposition();
		enabled = false;
	}

	protected virtual void Update()
	{
		Reposition();
		enabled = false;
	}

	public virtual void Reposition()
	{
		ResetPosition(GetChildList());
	}

	protected void ResetPosition(List<Transform> list)
	{
		int x = 0;
		int y = 0;
		int maxX = 0;
		int maxY = 0;
		for (int i = 0; i < list.Count; ++i)
		{
			Transform t = list[i];
			float depth = t.localPosition.z;
			// Each child is moved into place at once. NGUI's grid can instead spring children to
			// their places when animateSmoothly is set, and it calls onReposition afterwards.
			t.localPosition = (arrangement == Arrangement.Horizontal) ?
				new Vector3(cellWidth * x, -cellHeight * y, depth) :
				new Vector3(cellWidth * y, -cellHeight * x, depth);
			maxX = Mathf.Max(maxX, x);
			maxY = Mathf.Max(maxY, y);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}

		if (pivot != UIWidget.Pivot.TopLeft)
		{
			Vector2 po = NGUIMath.GetPivotOffset(pivot);
			float fx, fy;
			if (arrangement == Arrangement.Horizontal)
			{
				fx = Mathf.Lerp(0f, maxX * cellWidth, po.x);
				fy = Mathf.Lerp(-maxY * cellHeight, 0f, po.y);
			}
			else
			{
				fx = Mathf.Lerp(0f, maxY * cellWidth, po.x);
				fy = Mathf.Lerp(-maxX * cellHeight, 0f, po.y);
			}
			foreach (Transform t in list)
			{
				Vector3 pos = t.localPosition;
				pos.x -= fx;
				pos.y -= fy;
				t.localPosition = pos;
			}
		}
	}
}

// Lays out its children by their widgets' sizes: in rows of "columns" cells, or one row when 0.
public class UITable : MonoBehaviour
{
	public enum Direction
	{
		Down,
		Up,
	}

	public int columns = 0;
	public Direction direction = Direction.Down;
	public Vector2 padding = Vector2.zero;

	public List<Transform> GetChildList()
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform t = transform.GetChild(i);
			if (t.gameObject.activeSelf) list.Add(t);
		}
		return list;
	}

	protected virtual void Start()
	{
		Reposition();
		enabled = false;
	}

	protected virtual void Update()
	{
		Reposition();
		enabled = false;
	}

	public void Reposition()
	{
		List<Transform> children = GetChildList();
		int rows = columns > 0 ? children.Count / columns + 1 : 1;
		int cols = columns > 0 ? columns : children.Count;
		Bounds[,] bounds = new Bounds[rows, cols];
		Bounds[] boundsCols = new Bounds[cols];
		Bounds[] boundsRows = new Bounds[rows];
		int x = 0;
		int y = 0;
		foreach (Transform t in children)
		{
			Bounds b = NGUIMath.CalculateRelativeWidgetBounds(t, t);
			Vector3 scale = t.localScale;
			b.SetMinMax(Vector3.Scale(b.min, scale), Vector3.Scale(b.max, scale));
			bounds[y, x] = b;
			boundsCols[x].Encapsulate(b);
			boundsRows[y].Encapsulate(b);
			if (++x >= columns && columns > 0)
			{
				x = 0;
				++y;
			}
		}

		x = 0;
		y = 0;
		float xOffset = 0f;
		float yOffset = 0f;
		foreach (Transform t in children)
		{
			Bounds b = bounds[y, x];
			Vector3 pos = t.localPosition;
			pos.x = xOffset + b.extents.x - b.center.x + padding.x;
			if (direction == Direction.Down) pos.y = -yOffset - b.extents.y - b.center.y - padding.y;
			else pos.y = yOffset + b.extents.y - b.center.y + padding.y;
			t.localPosition = pos;
			xOffset += boundsCols[x].size.x + padding.x * 2f;
			if (++x >= columns && columns > 0)
			{
				x = 0;
				++y;
				xOffset = 0f;
				yOffset += boundsRows[y - 1].size.y + padding.y * 2f;
			}
		}
	}
}

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
	public delegate void OnDragNotification();

	/// <summary>
	/// Only two kinds of movement are here, and canMoveHorizontally and canMoveVertically each
	/// allow just one axis. NGUI's scroll view also has Unrestricted and Custom movement, which can
	/// move on both axes.
	/// </summary>
	public enum Movement
	{
		Horizontal,
		Vertical,
	}

	public Movement movement = Movement.Horizontal;
	/// <summary>
	/// This field is stored but never read in this stub. In NGUI it stops dragging when the content
	/// already fits inside the panel.
	/// </summary>
	public bool disableDragIfFits = false;
	public UIProgressBar horizontalScrollBar;
	public UIProgressBar verticalScrollBar;
	public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;
	public OnDragNotification onDragFinished;
	public OnDragNotification onStoppedMoving;

	UIPanel mPanel;
	bool mPressed = false;
	bool mDragStarted = false;
	bool mShouldMove = false;

	// Nothing drags the content by itself, so the momentum stays at rest.
	public Vector3 currentMomentum { get; set; }

	public UIPanel panel
	{
		get
		{
			if (mPanel == null) mPanel = GetComponent<UIPanel>();
			return mPanel;
		}
	}

	public bool isDragging { get { return mPressed && mDragStarted; } }

	internal bool canMoveHorizontally { get { return movement == Movement.Horizontal; } }

	internal bool canMoveVertically { get { return movement == Movement.Vertical; } }

	// Bounds of the content widgets in the scroll view's local space.
	Bounds bounds { get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform); } }

	void DisableSpring()
	{
		SpringPanel sp = GetComponent<SpringPanel>();
		if (sp != null) sp.enabled = false;
	}

	// Places the content so that x, y (0..1 from left and top) of its scrollable range is in view.
	public void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		DisableSpring();
		UIPanel p = panel;
		Bounds b = bounds;
		if (b.min.x == b.max.x || b.min.y == b.max.y) return;

		Vector4 clip = p.finalClipRegion;
		float hx = clip.z * 0.5f;
		float hy = clip.w * 0.5f;
		float left = b.min.x + hx;
		float right = b.max.x - hx;
		float bottom = b.min.y + hy;
		float top = b.max.y - hy;
		if (p.clipping == UIDrawCall.Clipping.SoftClip)
		{
			left -= p.clipSoftness.x;
			right += p.clipSoftness.x;
			bottom -= p.clipSoftness.y;
			top += p.clipSoftness.y;
		}

		float ox = Mathf.Lerp(left, right, x);
		float oy = Mathf.Lerp(top, bottom, y);

		if (!updateScrollbars)
		{
			Vector3 pos = transform.localPosition;
			if (canMoveHorizontally) pos.x += clip.x - ox;
			if (canMoveVertically) pos.y += clip.y - oy;
			transform.localPosition = pos;
		}
		if (canMoveHorizontally) clip.x = ox;
		if (canMoveVertically) clip.y = oy;

		Vector4 cr = p.baseClipRegion;
		p.clipOffset = new Vector2(clip.x - cr.x, clip.y - cr.y);

		if (updateScrollbars) UpdateScrollbars(false);
	}

	public void ResetPosition()
	{
		if (!NGUITools.GetActive(this)) return;
		Vector2 pv = NGUIMath.GetPivotOffset(contentPivot);
		SetDragAmount(pv.x, 1f - pv.y, false);
		SetDragAmount(pv.x, 1f - pv.y, true);
	}

	// Sets the scroll bars' values from where the content stands in the view.
	public void UpdateScrollbars(bool recalculateBounds)
	{
		UIPanel p = panel;
		if (p == null || (horizontalScrollBar == null && verticalScrollBar == null)) return;
		Bounds b = bounds;
		Vector4 clip = p.finalClipRegion;

		if (horizontalScrollBar != null && b.size.x > 0f)
		{
			float half = Mathf.Round(clip.z * 0.5f);
			if (p.clipping == UIDrawCall.Clipping.SoftClip) half -= p.clipSoftness.x;
			float viewMin = clip.x - half;
			float viewMax = clip.x + half;
			UpdateScrollbars(horizontalScrollBar, viewMin - b.min.x, b.max.x - viewMax, b.size.x, half * 2f, false);
		}
		if (verticalScrollBar != null && b.size.y > 0f)
		{
			float half = Mathf.Round(clip.w * 0.5f);
			if (p.clipping == UIDrawCall.Clipping.SoftClip) half -= p.clipSoftness.y;
			float viewMin = clip.y - half;
			float viewMax = clip.y + half;
			UpdateScrollbars(verticalScrollBar, viewMin - b.min.y, b.max.y - viewMax, b.size.y, half * 2f, true);
		}
	}

	void UpdateScrollbars(UIProgressBar slider, float contentMin, float contentMax, float contentSize, float viewSize, bool inverted)
	{
		if (viewSize < contentSize)
		{
			contentMin = Mathf.Clamp01(contentMin / contentSize);
			contentMax = Mathf.Clamp01(contentMax / contentSize);
		}
		else
		{
			contentMin = Mathf.Clamp01(-contentMin / contentSize);
			contentMax = Mathf.Clamp01(-contentMax / contentSize);
		}
		// Only the bar's value is set here. NGUI also sets a UIScrollBar's barSize from the share
		// of the content that is in view.
		float padding = contentMin + contentMax;
		slider.value = inverted ? ((padding > 0.001f) ? 1f - contentMin / padding : 0f) :
			((padding > 0.001f) ? contentMin / padding : 1f);
	}

	/// <summary>
	/// Releasing only ends the drag and calls onDragFinished. NGUI's scroll view also pulls content
	/// that was dragged past its edges back inside when restrictWithinBounds is set.
	/// </summary>
	public void Press(bool pressed)
	{
		if (pressed)
		{
			mPressed = true;
			mDragStarted = false;
			DisableSpring();
			return;
		}
		if (mPressed && mDragStarted)
		{
			if (onDragFinished != null) onDragFinished();
			mShouldMove = true;
		}
		mPressed = false;
		mDragStarted = false;
	}

	/// <summary>
	/// This only records that a drag began, so a drag never moves the content in this stub. NGUI's
	/// scroll view moves its content with the pointer here and builds up momentum.
	/// </summary>
	public void Drag()
	{
		if (!mPressed || mDragStarted) return;
		mDragStarted = true;
	}

	void LateUpdate()
	{
		// A finished drag comes to rest at once: there is no momentum to run out.
		if (mShouldMove && !mPressed)
		{
			SpringPanel sp = GetComponent<SpringPanel>();
			if (sp != null && sp.enabled) return;
			mShouldMove = false;
			if (onStoppedMoving != null) onStoppedMoving();
		}
	}
}

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	protected void OnEnable()
	{
		if (scrollView == null) scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
	}

	protected virtual void OnPress(bool pressed)
	{
		if (scrollView && enabled && NGUITools.GetActive(gameObject)) scrollView.Press(pressed);
	}

	protected virtual void OnDrag(Vector2 delta)
	{
		if (scrollView && NGUITools.GetActive(this)) scrollView.Drag();
	}
}

// Moves the scroll view so that a child stands at the centre of its panel.
public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnCenterCallback(GameObject centeredObject);

	public float springStrength = 8f;
	public SpringPanel.OnFinished onFinished;
	public OnCenterCallback onCenter;

	UIScrollView mScrollView;
	GameObject mCenteredObject;

	public GameObject centeredObject { get { return mCenteredObject; } }

	protected void Start() { Recenter(); }

	protected void OnEnable()
	{
		if (mScrollView) Recenter();
	}

	void OnDragFinished()
	{
		if (enabled) Recenter();
	}

	bool FindScrollView()
	{
		if (mScrollView != null) return true;
		mScrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
		if (mScrollView == null) return false;
		mScrollView.onDragFinished += OnDragFinished;
		return true;
	}

	// Centres on the active child nearest the panel's centre.
	public void Recenter()
	{
		// The child nearest the centre wins on distance alone. NGUI's version can also step to the
		// next or previous child when a drag went past nextPageThreshold.
		if (!FindScrollView() || mScrollView.panel == null) return;
		Transform trans = transform;
		if (trans.childCount == 0) return;

		Vector3[] corners = mScrollView.panel.worldCorners;
		Vector3 panelCenter = (corners[2] + corners[0]) * 0.5f;
		float min = float.MaxValue;
		Transform closest = null;
		UIGrid grid = GetComponent<UIGrid>();
		List<Transform> list = new List<Transform>();
		if (grid != null) list = grid.GetChildList();
		else for (int i = 0; i < trans.childCount; ++i) list.Add(trans.GetChild(i));
		foreach (Transform t in list)
		{
			if (!t.gameObject.activeInHierarchy) continue;
			float sqrDist = (t.position - panelCenter).sqrMagnitude;
			if (sqrDist < min)
			{
				min = sqrDist;
				closest = t;
			}
		}
		CenterOn(closest, panelCenter);
	}

	void CenterOn(Transform target, Vector3 panelCenter)
	{
		if (target != null && mScrollView != null && mScrollView.panel != null)
		{
			Transform panelTrans = mScrollView.panel.cachedTransform;
			mCenteredObject = target.gameObject;
			Vector3 localOffset = panelTrans.InverseTransformPoint(target.position) - panelTrans.InverseTransformPoint(panelCenter);
			if (!mScrollView.canMoveHorizontally) localOffset.x = 0f;
			if (!mScrollView.canMoveVertically) localOffset.y = 0f;
			localOffset.z = 0f;
			SpringPanel.Begin(mScrollView.panel.cachedGameObject, panelTrans.localPosition - localOffset, springStrength).onFinished = onFinished;
		}
		else mCenteredObject = null;

		if (onCenter != null) onCenter(mCenteredObject);
	}

	public void CenterOn(Transform target)
	{
		if (FindScrollView() && mScrollView.panel != null)
		{
			Vector3[] corners = mScrollView.panel.worldCorners;
			CenterOn(target, (corners[2] + corners[0]) * 0.5f);
		}
	}
}

// Keeps a scroll view's children in a row or column that wraps round as it scrolls.
public class UIWrapContent : MonoBehaviour
{
	public int itemSize = 100;

	UIPanel mPanel;
	UIScrollView mScroll;
	bool mHorizontal = false;
	List<Transform> mChildren = new List<Transform>();

	protected virtual void Start()
	{
		SortBasedOnScrollMovement();
		WrapContent();
	}

	bool CacheScrollView()
	{
		mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
		mScroll = mPanel != null ? mPanel.GetComponent<UIScrollView>() : null;
		if (mScroll == null) return false;
		if (mScroll.movement == UIScrollView.Movement.Horizontal) mHorizontal = true;
		else if (mScroll.movement == UIScrollView.Movement.Vertical) mHorizontal = false;
		else return false;
		return true;
	}

	public void SortBasedOnScrollMovement()
	{
		if (!CacheScrollView()) return;
		mChildren.Clear();
		for (int i = 0; i < transform.childCount; ++i) mChildren.Add(transform.GetChild(i));
		if (mHorizontal) mChildren.Sort(UIGrid.SortHorizontal);
		else mChildren.Sort(UIGrid.SortVertical);
		for (int i = 0; i < mChildren.Count; ++i)
			mChildren[i].localPosition = mHorizontal ? new Vector3(i * itemSize, 0f, 0f) : new Vector3(0f, -i * itemSize, 0f);
	}

	// Moves the children that went further than half the row from the view's centre to the other end.
	public void WrapContent()
	{
		// Nothing calls this again when the panel scrolls, so wrapping happens only at Start or
		// when it is called directly. NGUI's wrap content runs it each time the panel's clip moves
		// and passes each moved item to onInitializeItem.
		if (mPanel == null && !CacheScrollView()) return;
		float extents = itemSize * mChildren.Count * 0.5f;
		Vector3[] corners = mPanel.worldCorners;
		for (int i = 0; i < 4; ++i) corners[i] = transform.InverseTransformPoint(corners[i]);
		Vector3 center = Vector3.Lerp(corners[0], corners[2], 0.5f);
		float ext2 = extents * 2f;
		foreach (Transform t in mChildren)
		{
			Vector3 pos = t.localPosition;
			float distance = mHorizontal ? pos.x - center.x : pos.y - center.y;
			if (distance < -extents)
			{
				if (mHorizontal) pos.x += ext2;
				else pos.y += ext2;
				t.localPosition = pos;
			}
			else if (distance > extents)
			{
				if (mHorizontal) pos.x -= ext2;
				else pos.y -= ext2;
				t.localPosition = pos;
			}
		}
	}
}

// Springs a panel to a position, moving its clip offset the other way so the view follows.
[RequireComponent(typeof(UIPanel))]
public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished();

	public static SpringPanel current;

	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public OnFinished onFinished;

	void Update()
	{
		UIPanel p = GetComponent<UIPanel>();
		Vector3 before = transform.localPosition;
		Vector3 after = NGUIMath.SpringLerp(before, target, strength, Time.unscaledDeltaTime);
		bool trigger = false;
		if ((after - target).sqrMagnitude < 0.01f)
		{
			after = target;
			enabled = false;
			trigger = true;
		}
		transform.localPosition = after;

		Vector3 offset = after - before;
		if (p != null)
		{
			Vector2 cr = p.clipOffset;
			cr.x -= offset.x;
			cr.y -= offset.y;
			p.clipOffset = cr;
		}
		UIScrollView drag = GetComponent<UIScrollView>();
		if (drag != null) drag.UpdateScrollbars(false);

		if (trigger && onFinished != null)
		{
			current = this;
			onFinished();
			current = null;
		}
	}

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		sp.enabled = true;
		return sp;
	}
}
