// Stand-in for iTween: a component per tween that moves, scales, rotates, shakes or interpolates a
// value over "time" after "delay" on Update, and calls onstart/onupdate/oncomplete by name on their
// targets as SendMessage does.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs each tween as its own iTween component added to the target. A static launcher copies the
/// arguments with lower-case keys and float numbers, records them in the shared tweens list and
/// calls Setup. Update then waits out the delay and captures the start and end values once. It
/// eases a percentage from 0 to 1 over "time" each frame and, at the end, loops, reverses or
/// disposes the component. The target overloads of Stop, Pause, Resume and Count act on that
/// object's iTween components.
/// </summary>
public class iTween : MonoBehaviour
{
	/// <summary>
	/// This stub has only these ten ease types, while iTween also offers others such as linear,
	/// spring, bounce and elastic. Passing one of those by name makes Enum.Parse in ReadEaseType
	/// throw, and any other value cast to EaseType falls through to the easeOutExpo formula in
	/// Ease.
	/// </summary>
	public enum EaseType
	{
		easeInQuad,
		easeOutQuad,
		easeInOutQuad,
		easeInCubic,
		easeOutCubic,
		easeInOutCubic,
		easeOutQuart,
		easeOutQuint,
		easeInExpo,
		easeOutExpo,
	}

	public enum LoopType
	{
		none,
		loop,
		pingPong,
	}

	// The arguments of every running tween, each with its "target" object.
	public static List<Hashtable> tweens = new List<Hashtable>();

	static int mNextId = 0;

	string id;
	string type;
	string method;
	float time;
	float delay;
	EaseType easeType;
	LoopType loopType;
	bool isRunning;
	bool isPaused;

	Hashtable mArgs;
	bool mIsLocal;
	bool mReverse;
	bool mStarted;
	float mDelayLeft;
	float mRunningTime;
	float mPercentage;
	Vector3[] mVectors;
	float[] mFloats;
	Color[] mColors;

	#region Launching

	public static Hashtable Hash(params object[] args)
	{
		Hashtable hashTable = new Hashtable(args.Length / 2);
		if (args.Length % 2 != 0)
		{
			Debug.LogError("Tween Error: Hash requires an even number of arguments!");
			return null;
		}
		for (int i = 0; i < args.Length - 1; i += 2) hashTable.Add(args[i], args[i + 1]);
		return hashTable;
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		args = CleanArgs(args);
		args["type"] = "move";
		args["method"] = "to";
		Launch(target, args);
	}

	// Puts the object at the given position at once and moves it back to where it was.
	public static void MoveFrom(GameObject target, Hashtable args)
	{
		args = CleanArgs(args);
		bool isLocal = args.Contains("islocal") && (bool)args["islocal"];
		Vector3 tempPosition = isLocal ? target.transform.localPosition : target.transform.position;
		Vector3 fromPosition = tempPosition;
		if (args.Contains("position")) fromPosition = ToVector3(args["position"], fromPosition, false);
		else fromPosition = ReadXYZ(args, fromPosition);
		if (isLocal) target.transform.localPosition = fromPosition;
		else target.transform.position = fromPosition;
		args["position"] = tempPosition;
		args["type"] = "move";
		args["method"] = "to";
		Launch(target, args);
	}

	public static void MoveAdd(GameObject target, Hashtable args)
	{
		args = CleanArgs(args);
		args["type"] = "move";
		args["method"] = "add";
		Launch(target, args);
	}

	public static void ScaleTo(GameObject target, Hashtable args)
	{
		args = CleanArgs(args);
		args["type"] = "scale";
		args["method"] = "to";
		Launch(target, args);
	}

	// Sets the scale at once and scales the object back to the scale it had.
	public static void ScaleFrom(GameObject target, Hashtable args)
	{
		args = CleanArgs(args);
		Vector3 tempScale = target.transform.localScale;
		Vector3 fromScale = tempScale;
		if (args.Contains("scale")) fromScale = ToVector3(args["scale"], fromScale, true);
		else fromScale = ReadXYZ(args, fromScale);
		target.transform.localScale = fromScale;
		args["scale"] = tempScale;
		args["type"] = "scale";
		args["method"] = "to";
		Launch(target, args);
	}

	public static void RotateTo(GameObject target, Hashtable args)
	{
		args = CleanArgs(args);
		args["type"] = "rotate";
		args["method"] = "to";
		Launch(target, args);
	}

	public static void ShakePosition(GameObject target, Hashtable args)
	{
		args = CleanArgs(args);
		args["type"] = "shake";
		args["method"] = "position";
		Launch(target, args);
	}

	// Interpolates "from" to "to" (float, Vector2, Vector3 or Color) and hands each value to onupdate.
	public static void ValueTo(GameObject target, Hashtable args)
	{
		args = CleanArgs(args);
		if (!args.Contains("onupdate") || !args.Contains("from") || !args.Contains("to"))
		{
			Debug.LogError("iTween Error: ValueTo() requires an 'onupdate' callback function and a 'from' and 'to' property.");
			return;
		}
		args["type"] = "value";
		// iTween also interpolates Rect values. For a Rect "from", this stub fills no float or
		// colour array, so Apply takes its vector branch with the all-zero vectors GenerateTargets
		// allocated.
		args["method"] = args["from"].GetType().Name.ToLowerInvariant();
		Launch(target, args);
	}

	static void Launch(GameObject target, Hashtable args)
	{
		if (!args.Contains("id")) args["id"] = (mNextId++).ToString();
		if (!args.Contains("target")) args["target"] = target;
		tweens.Insert(0, args);
		iTween tween = target.AddComponent<iTween>();
		tween.Setup(args);
	}

	// Turns ints and doubles into floats and keys into lower case, as iTween works with floats.
	static Hashtable CleanArgs(Hashtable args)
	{
		Hashtable argsCopy = new Hashtable(args.Count);
		Hashtable argsCaseUnified = new Hashtable(args.Count);
		foreach (DictionaryEntry item in args) argsCopy.Add(item.Key, item.Value);
		foreach (DictionaryEntry item in argsCopy)
		{
			object value = item.Value;
			if (value is int) value = (float)(int)value;
			else if (value is double) value = (float)(double)value;
			argsCaseUnified[item.Key.ToString().ToLowerInvariant()] = value;
		}
		return argsCaseUnified;
	}

	static Vector3 ToVector3(object value, Vector3 fallback, bool localScale)
	{
		if (value is Transform)
		{
			Transform trans = (Transform)value;
			return localScale ? trans.localScale : trans.position;
		}
		if (value is Vector3) return (Vector3)value;
		return fallback;
	}

	static Vector3 ReadXYZ(Hashtable args, Vector3 v)
	{
		if (args.Contains("x")) v.x = (float)args["x"];
		if (args.Contains("y")) v.y = (float)args["y"];
		if (args.Contains("z")) v.z = (float)args["z"];
		return v;
	}

	/// <summary>
	/// Only these keys are read. iTween's "speed", which derives the duration from the distance,
	/// and "ignoretimescale" are ignored here. A tween launched with speed alone therefore runs for
	/// the default one second, and every tween follows the scaled Time.deltaTime.
	/// </summary>
	void Setup(Hashtable args)
	{
		mArgs = args;
		id = (string)args["id"];
		type = (string)args["type"];
		method = (string)args["method"];
		time = args.Contains("time") ? (float)args["time"] : 1f;
		delay = args.Contains("delay") ? (float)args["delay"] : 0f;
		easeType = args.Contains("easetype") ? ReadEaseType(args["easetype"]) : EaseType.easeOutExpo;
		loopType = args.Contains("looptype") ? (LoopType)args["looptype"] : LoopType.none;
		mIsLocal = args.Contains("islocal") && (bool)args["islocal"];
		mDelayLeft = delay;
	}

	static EaseType ReadEaseType(object value)
	{
		if (value is string) return (EaseType)System.Enum.Parse(typeof(EaseType), (string)value, true);
		return (EaseType)value;
	}

	#endregion

	#region Stopping, pausing and counting

	public static void Stop()
	{
		foreach (Hashtable tween in new List<Hashtable>(tweens)) Stop((GameObject)tween["target"]);
		tweens.Clear();
	}

	public static void Stop(GameObject target)
	{
		foreach (iTween item in target.GetComponents<iTween>()) item.Dispose();
	}

	// Stops the tweens whose type and method begin with the given name, such as "move" or "value".
	public static void Stop(GameObject target, string type)
	{
		foreach (iTween item in target.GetComponents<iTween>())
			if (item.Matches(type)) item.Dispose();
	}

	public static void Pause(GameObject target)
	{
		foreach (iTween item in target.GetComponents<iTween>()) item.isPaused = true;
	}

	public static void Pause(GameObject target, string type)
	{
		foreach (iTween item in target.GetComponents<iTween>())
			if (item.Matches(type)) item.isPaused = true;
	}

	public static void Resume(GameObject target)
	{
		foreach (iTween item in target.GetComponents<iTween>()) item.isPaused = false;
	}

	public static void Resume(GameObject target, string type)
	{
		foreach (iTween item in target.GetComponents<iTween>())
			if (item.Matches(type)) item.isPaused = false;
	}

	public static int Count() { return tweens.Count; }

	public static int Count(GameObject target) { return target.GetComponents<iTween>().Length; }

	bool Matches(string name)
	{
		string full = type + method;
		return full.Length >= name.Length && string.Equals(full.Substring(0, name.Length), name, System.StringComparison.OrdinalIgnoreCase);
	}

	void Dispose()
	{
		for (int i = 0; i < tweens.Count; ++i)
		{
			if ((string)tweens[i]["id"] == id)
			{
				tweens.RemoveAt(i);
				break;
			}
		}
		isRunning = false;
		enabled = false;
		Destroy(this);
	}

	#endregion

	#region Running

	void Update()
	{
		if (mArgs == null || isPaused) return;
		if (!mStarted)
		{
			if (mDelayLeft > 0f)
			{
				mDelayLeft -= Time.deltaTime;
				if (mDelayLeft > 0f) return;
			}
			TweenStart();
			if (!isRunning) return;
		}
		if (!isRunning)
		{
			// Waiting out the delay before the next loop.
			mDelayLeft -= Time.deltaTime;
			if (mDelayLeft > 0f) return;
			isRunning = true;
		}
		if (!mReverse ? mPercentage < 1f : mPercentage > 0f) TweenUpdate();
		else TweenComplete();
	}

	void TweenStart()
	{
		mStarted = true;
		ConflictCheck();
		CallBack("onstart");
		GenerateTargets();
		isRunning = true;
		mPercentage = 0f;
		mRunningTime = 0f;
		if (time <= 0f) mPercentage = 1f;
	}

	// A new tween of the same kind ends the ones already running on the object.
	void ConflictCheck()
	{
		if (type == "value") return;
		foreach (iTween item in GetComponents<iTween>())
			if (item != this && item.isRunning && item.type == type) item.Dispose();
	}

	void TweenUpdate()
	{
		Apply();
		CallBack("onupdate");
		mRunningTime += Time.deltaTime;
		mPercentage = (time > 0f) ? mRunningTime / time : 1f;
		if (mReverse) mPercentage = 1f - mPercentage;
	}

	void TweenComplete()
	{
		isRunning = false;
		mPercentage = (mPercentage > 0.5f) ? 1f : 0f;
		Apply();
		if (type == "value") CallBack("onupdate");
		if (loopType == LoopType.none) Dispose();
		else TweenLoop();
		CallBack("oncomplete");
	}

	void TweenLoop()
	{
		if (loopType == LoopType.loop)
		{
			mPercentage = 0f;
			mRunningTime = 0f;
			Apply();
		}
		else
		{
			mReverse = !mReverse;
			mRunningTime = 0f;
		}
		mDelayLeft = delay;
		if (mDelayLeft <= 0f) isRunning = true;
	}

	void GenerateTargets()
	{
		Transform t = transform;
		mVectors = new Vector3[3];
		switch (type)
		{
			case "move":
				mVectors[0] = mVectors[1] = mIsLocal ? t.localPosition : t.position;
				if (method == "add")
				{
					Vector3 amount = mArgs.Contains("amount") ? (Vector3)mArgs["amount"] : ReadXYZ(mArgs, Vector3.zero);
					mVectors[1] = mVectors[0] + (mIsLocal ? t.localRotation * amount : t.TransformDirection(amount));
				}
				else if (mArgs.Contains("position")) mVectors[1] = ToVector3(mArgs["position"], mVectors[0], false);
				else mVectors[1] = ReadXYZ(mArgs, mVectors[0]);
				break;
			case "scale":
				mVectors[0] = mVectors[1] = t.localScale;
				if (mArgs.Contains("scale")) mVectors[1] = ToVector3(mArgs["scale"], mVectors[0], true);
				else mVectors[1] = ReadXYZ(mArgs, mVectors[0]);
				break;
			case "rotate":
				mVectors[0] = mVectors[1] = mIsLocal ? t.localEulerAngles : t.eulerAngles;
				if (mArgs.Contains("rotation"))
				{
					object r = mArgs["rotation"];
					if (r is Transform) mVectors[1] = ((Transform)r).eulerAngles;
					else if (r is Vector3) mVectors[1] = (Vector3)r;
				}
				else mVectors[1] = ReadXYZ(mArgs, mVectors[0]);
				// The shortest way round for each angle.
				mVectors[1] = new Vector3(
					Clerp(mVectors[0].x, mVectors[1].x, 1f),
					Clerp(mVectors[0].y, mVectors[1].y, 1f),
					Clerp(mVectors[0].z, mVectors[1].z, 1f));
				break;
			case "shake":
				mVectors[0] = mIsLocal ? t.localPosition : t.position;
				mVectors[1] = mArgs.Contains("amount") ? (Vector3)mArgs["amount"] : ReadXYZ(mArgs, Vector3.zero);
				break;
			case "value":
				object from = mArgs["from"];
				object to = mArgs["to"];
				if (from is float)
				{
					mFloats = new float[] { (float)from, (float)to, (float)from };
				}
				else if (from is Vector2)
				{
					Vector2 f = (Vector2)from;
					Vector2 e = (Vector2)to;
					mVectors = new Vector3[] { f, e, f };
				}
				else if (from is Vector3)
				{
					mVectors = new Vector3[] { (Vector3)from, (Vector3)to, (Vector3)from };
				}
				else if (from is Color)
				{
					mColors = new Color[] { (Color)from, (Color)to, (Color)from };
				}
				break;
		}
	}

	void Apply()
	{
		Transform t = transform;
		float p = mPercentage;
		switch (type)
		{
			case "move":
			case "scale":
			case "rotate":
			{
				Vector3 v = new Vector3(
					Ease(mVectors[0].x, mVectors[1].x, p),
					Ease(mVectors[0].y, mVectors[1].y, p),
					Ease(mVectors[0].z, mVectors[1].z, p));
				if (p >= 1f) v = mVectors[1];
				if (type == "move")
				{
					if (mIsLocal) t.localPosition = v;
					else t.position = v;
				}
				else if (type == "scale") t.localScale = v;
				else if (mIsLocal) t.localRotation = Quaternion.Euler(v);
				else t.rotation = Quaternion.Euler(v);
				break;
			}
			case "shake":
			{
				float diminishing = 1f - p;
				Vector3 offset = new Vector3(
					Random.Range(-mVectors[1].x * diminishing, mVectors[1].x * diminishing),
					Random.Range(-mVectors[1].y * diminishing, mVectors[1].y * diminishing),
					Random.Range(-mVectors[1].z * diminishing, mVectors[1].z * diminishing));
				if (mIsLocal) t.localPosition = mVectors[0] + offset;
				else t.position = mVectors[0] + offset;
				break;
			}
			case "value":
				if (mFloats != null)
				{
					mFloats[2] = (p >= 1f) ? mFloats[1] : Ease(mFloats[0], mFloats[1], p);
					mArgs["onupdateparams"] = mFloats[2];
				}
				else if (mColors != null)
				{
					Color c = new Color(
						Ease(mColors[0].r, mColors[1].r, p),
						Ease(mColors[0].g, mColors[1].g, p),
						Ease(mColors[0].b, mColors[1].b, p),
						Ease(mColors[0].a, mColors[1].a, p));
					mColors[2] = (p >= 1f) ? mColors[1] : c;
					mArgs["onupdateparams"] = mColors[2];
				}
				else
				{
					Vector3 v = new Vector3(
						Ease(mVectors[0].x, mVectors[1].x, p),
						Ease(mVectors[0].y, mVectors[1].y, p),
						Ease(mVectors[0].z, mVectors[1].z, p));
					mVectors[2] = (p >= 1f) ? mVectors[1] : v;
					if (method == "vector2") mArgs["onupdateparams"] = (Vector2)mVectors[2];
					else mArgs["onupdateparams"] = mVectors[2];
				}
				break;
		}
	}

	// Calls the named method on the "...target" object, or on this object, with "...params".
	void CallBack(string callbackType)
	{
		if (!mArgs.Contains(callbackType)) return;
		GameObject target = mArgs.Contains(callbackType + "target") ? (GameObject)mArgs[callbackType + "target"] : gameObject;
		object callback = mArgs[callbackType];
		if (callback is string)
		{
			target.SendMessage((string)callback, mArgs[callbackType + "params"], SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			Debug.LogError("iTween Error: Callback method references must be passed as a String!");
			Destroy(this);
		}
	}

	#endregion

	#region Easing

	float Ease(float start, float end, float value)
	{
		switch (easeType)
		{
			case EaseType.easeInQuad: return (end - start) * value * value + start;
			case EaseType.easeOutQuad: return -(end - start) * value * (value - 2) + start;
			case EaseType.easeInOutQuad:
			{
				value /= .5f;
				end -= start;
				if (value < 1) return end * 0.5f * value * value + start;
				value--;
				return -end * 0.5f * (value * (value - 2) - 1) + start;
			}
			case EaseType.easeInCubic: return (end - start) * value * value * value + start;
			case EaseType.easeOutCubic:
				value--;
				return (end - start) * (value * value * value + 1) + start;
			case EaseType.easeInOutCubic:
			{
				value /= .5f;
				end -= start;
				if (value < 1) return end * 0.5f * value * value * value + start;
				value -= 2;
				return end * 0.5f * (value * value * value + 2) + start;
			}
			case EaseType.easeOutQuart:
				value--;
				return -(end - start) * (value * value * value * value - 1) + start;
			case EaseType.easeOutQuint:
				value--;
				return (end - start) * (value * value * value * value * value + 1) + start;
			case EaseType.easeInExpo: return (end - start) * Mathf.Pow(2, 10 * (value - 1)) + start;
			default: return (end - start) * (-Mathf.Pow(2, -10 * value) + 1) + start;
		}
	}

	static float Clerp(float start, float end, float value)
	{
		float min = 0.0f;
		float max = 360.0f;
		float half = Mathf.Abs((max - min) * 0.5f);
		float retval;
		float diff;
		if ((end - start) < -half)
		{
			diff = ((max - start) + end) * value;
			retval = start + diff;
		}
		else if ((end - start) > half)
		{
			diff = -((max - end) + start) * value;
			retval = start + diff;
		}
		else retval = start + (end - start) * value;
		return retval;
	}

	#endregion
}
