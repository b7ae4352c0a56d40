// Stand-in for NGUI's controls and input (UIProgressBar, UISlider, UIToggle, UIButtonScale,
// UIDragObject, UICamera): they keep their values and run their onChange delegates; no input arrives.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
	public delegate void OnDragFinished();

	public Transform thumb;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public OnDragFinished onDragFinished;

	[SerializeField] protected UIWidget mBG;
	[SerializeField] protected UIWidget mFG;
	[Range(0f, 1f)] [SerializeField] protected float mValue = 1f;

	public UIWidget backgroundWidget
	{
		get { return mBG; }
		set { mBG = value; }
	}

	public UIWidget foregroundWidget
	{
		get { return mFG; }
		set { mFG = value; }
	}

	// Setting a new value runs onChange.
	public float value
	{
		get { return mValue; }
		set
		{
			float val = Mathf.Clamp01(value);
			if (mValue == val) return;
			mValue = val;
			if (NGUITools.GetActive(this)) EventDelegate.Execute(onChange);
		}
	}

	public float alpha
	{
		get
		{
			if (mFG != null) return mFG.alpha;
			if (mBG != null) return mBG.alpha;
			return 1f;
		}
		set
		{
			if (mFG != null) mFG.alpha = value;
			if (mBG != null) mBG.alpha = value;
			if (thumb != null)
			{
				UIWidget w = thumb.GetComponent<UIWidget>();
				if (w != null) w.alpha = value;
			}
		}
	}
}

public class UISlider : UIProgressBar
{
}

public class UIToggle : MonoBehaviour
{
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] bool mIsActive = true;

	public bool value
	{
		get { return mIsActive; }
		set { Set(value); }
	}

	static UIToggle current_;	// the toggle whose onChange is running

	// A change of state runs onChange when notify is set; as in NGUI, a toggle set from inside
	// another's onChange does not run its own.
	public void Set(bool state, bool notify = true)
	{
		if (mIsActive == state) return;
		mIsActive = state;
		if (notify && current_ == null)
		{
			current_ = this;
			try
			{
				EventDelegate.Execute(onChange);
			}
			finally
			{
				current_ = null;
			}
		}
	}
}

public class UIButtonScale : MonoBehaviour
{
	public Vector3 hover = new Vector3(1.1f, 1.1f, 1.1f);
	public Vector3 pressed = new Vector3(1.05f, 1.05f, 1.05f);
	public float duration = 0.2f;
}

public class UIDragObject : MonoBehaviour
{
	public Transform target;
	public bool restrictWithinPanel = false;
}

// The camera that sends NGUI events; mainCamera is the first enabled one's camera.
public class UICamera : MonoBehaviour
{
	static readonly List<UICamera> list = new List<UICamera>();

	public static GameObject fallThrough;

	public static Camera mainCamera
	{
		get
		{
			foreach (UICamera cam in list)
				if (cam != null && cam.enabled && NGUITools.GetActive(cam.gameObject)) return cam.GetComponent<Camera>();
			return null;
		}
	}

	void Awake() { list.Add(this); }

	void OnDestroy() { list.Remove(this); }
}
