/*
 * Runs the overridable Adjust at whichever Unity lifecycle points are switched on in the
 * inspector, after Start has called Init to cache the transform; subclasses override Init, calling
 * base first, and Adjust.
 */
using UnityEngine;

namespace Academy
{
namespace Common
{
// 画面のアスペクト比によって調整する (オブジェクトによって調整方針が違う)
// 継承していじってね
public class AdjustByAspectRatioBase : MonoBehaviour
{
	[SerializeField]
	bool on_update_ = false;

	[SerializeField]
	bool on_late_update_ = false;

	[SerializeField]
	bool on_start_ = true;

	[SerializeField]
	bool on_enabled_ = false;

	[SerializeField]
	bool on_disabled_ = false;

	protected Transform trans_;

	// virtual start
	virtual public void Init()
	{
		// 対象取得
		trans_ = transform;
	}

	// main
	virtual public void Adjust()
	{
	}

	#region MonoBehaviour
	void Start()
	{
		Init();
		if(on_start_)
		{
			Adjust();
		}
	}
	void Update()
	{
		if(on_update_)
		{
			Adjust();
		}
	}

	void LateUpdate()
	{
		if(on_late_update_)
		{
			Adjust();
		}
	}

	/// <summary>
	/// OnEnable fires before Start on first activation, so an Adjust here can run before Init has
	/// set trans_.
	/// </summary>
	void OnEnable()
	{
		if(on_enabled_)
		{
			Adjust();
		}
	}

	void OnDisable()
	{
		if(on_disabled_)
		{
			Adjust();
		}
	}
	#endregion
}
} // namespace Common
} // namespace Academy
