// Stand-in for NGUI's EventDelegate: a callback given as a delegate or as a target behaviour plus a
// method name, and the helpers that run or fill lists of them.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[System.Serializable]
public class EventDelegate
{
	public delegate void Callback();

	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;

	Callback mCachedCallback;

	public EventDelegate() { }

	public EventDelegate(Callback call) { Set(call); }

	public MonoBehaviour target
	{
		get { return mTarget; }
		set
		{
			mTarget = value;
			mCachedCallback = null;
		}
	}

	void Set(Callback call)
	{
		mCachedCallback = call;
		if (call != null)
		{
			mTarget = call.Target as MonoBehaviour;
			mMethodName = call.Method.Name;
		}
		else
		{
			mTarget = null;
			mMethodName = null;
		}
	}

	/// <summary>
	/// Only a method with no parameters is looked up on the target. NGUI's EventDelegate can also
	/// call methods that take parameters, filled from a serialized list. This stub has no such
	/// list.
	/// </summary>
	Callback GetCallback()
	{
		if (mCachedCallback != null) return mCachedCallback;
		if (mTarget == null || string.IsNullOrEmpty(mMethodName)) return null;
		MethodInfo method = null;
		for (System.Type type = mTarget.GetType(); type != null && method == null; type = type.BaseType)
			method = type.GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
		if (method == null) return null;
		mCachedCallback = (Callback)System.Delegate.CreateDelegate(typeof(Callback), mTarget, method);
		return mCachedCallback;
	}

	bool Execute()
	{
		Callback call = GetCallback();
		if (call == null) return false;
		call();
		return true;
	}

	public override bool Equals(object obj)
	{
		if (obj == null) return mCachedCallback == null && (mTarget == null || string.IsNullOrEmpty(mMethodName));
		if (obj is Callback)
		{
			Callback callback = (Callback)obj;
			if (callback.Equals(mCachedCallback)) return true;
			MonoBehaviour mb = callback.Target as MonoBehaviour;
			return mTarget == mb && string.Equals(mMethodName, callback.Method.Name);
		}
		if (obj is EventDelegate)
		{
			EventDelegate del = (EventDelegate)obj;
			if (mCachedCallback != null && del.mCachedCallback != null)
				return mCachedCallback.Equals(del.mCachedCallback);
			return mTarget == del.mTarget && string.Equals(mMethodName, del.mMethodName);
		}
		return false;
	}

	public override int GetHashCode() { return mMethodName != null ? mMethodName.GetHashCode() : 0; }

	// Runs every entry of the list; an entry that removes itself while running does not make the next one skipped.
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; )
		{
			EventDelegate del = list[i];
			if (del != null)
			{
				del.Execute();
				if (i >= list.Count) break;
				if (list[i] != del) continue;
			}
			++i;
		}
	}

	public static EventDelegate Set(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		EventDelegate del = new EventDelegate(callback);
		list.Clear();
		list.Add(del);
		return del;
	}

	public static void Set(List<EventDelegate> list, EventDelegate del)
	{
		if (list == null) return;
		list.Clear();
		list.Add(del);
	}

	/// <summary>
	/// This stub has no oneShot flag, so every copy stays in the list after it runs. In NGUI, Add
	/// can mark an entry one-shot, and Execute removes that entry once it has run.
	/// </summary>
	public static void Add(List<EventDelegate> list, EventDelegate ev)
	{
		if (list == null) return;
		foreach (EventDelegate existing in list)
			if (existing != null && existing.Equals(ev)) return;
		EventDelegate copy = new EventDelegate();
		copy.mTarget = ev.mTarget;
		copy.mMethodName = ev.mMethodName;
		copy.mCachedCallback = ev.mCachedCallback;
		list.Add(copy);
	}

	public static bool Remove(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; ++i)
		{
			EventDelegate del = list[i];
			if (del != null && del.Equals(callback))
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}

	public static bool Remove(List<EventDelegate> list, EventDelegate ev)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; ++i)
		{
			EventDelegate del = list[i];
			if (del != null && del.Equals(ev))
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}
}
