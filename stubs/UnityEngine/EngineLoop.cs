// Stand-in for Unity's player loop: frames, Time, coroutines (Coroutine, YieldInstruction, WaitForSeconds, ...), Invoke, messages, Instantiate and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>Plays the engine's part: each call runs one frame. Used by the start and by tests only.</summary>
	public static class EngineLoop
	{
		public static void RunFrame(float deltaTime = 1f / 60f) { Engine.RunFrame(deltaTime); }

		/// <summary>A tap on the screen: Input.GetMouseButtonUp(0) reports it in the next frame only. Used by the start and by tests only.</summary>
		public static void TapScreen() { Input.tapFrame_ = Time.frameCount + 1; }
	}

	public static class Time
	{
		static readonly Stopwatch clock_ = Stopwatch.StartNew();
		static float time_;
		static float deltaTime_;
		static float unscaledTime_;
		static float unscaledDeltaTime_;
		static float timeScale_ = 1f;
		internal static float levelLoadTime_;
		static int frameCount_;

		public static float time { get { return time_; } }
		public static float deltaTime { get { return deltaTime_; } }
		public static float unscaledTime { get { return unscaledTime_; } }
		public static float unscaledDeltaTime { get { return unscaledDeltaTime_; } }
		/// <summary>
		/// This returns the raw scaled delta of the last frame; Unity's value is smoothed over
		/// several frames.
		/// </summary>
		public static float smoothDeltaTime { get { return deltaTime_; } }
		public static float timeSinceLevelLoad { get { return time_ - levelLoadTime_; } }
		public static int frameCount { get { return frameCount_; } }
		public static float timeScale { get { return timeScale_; } set { timeScale_ = value; } }

		/// <summary>Real seconds since start, never behind the time the frames have played.</summary>
		public static float realtimeSinceStartup { get { return Math.Max((float)clock_.Elapsed.TotalSeconds, unscaledTime_); } }

		/// <summary>
		/// dt is used as given, with no upper limit; Unity caps deltaTime at Time.maximumDeltaTime.
		/// </summary>
		internal static void Advance(float dt)
		{
			frameCount_++;
			unscaledTime_ += dt;
			unscaledDeltaTime_ = dt;
			deltaTime_ = dt * timeScale_;
			time_ += deltaTime_;
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds_;

		public WaitForSeconds(float seconds) { seconds_ = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner_;
		internal IEnumerator routine_;
		internal Coroutine child_;
		internal object wait_;
		internal int yieldFrame_;
		internal float resumeTime_;
		internal bool done_;
		internal bool stopped_;
		internal string methodName_;

		internal Coroutine() { }
	}

	/// <summary>A component the engine advances once a frame while it is active and enabled (animation, particles).</summary>
	internal interface IFrameTicker
	{
		void Tick(float deltaTime);
	}

	internal static class Engine
	{
		sealed class InvokeEntry
		{
			public MonoBehaviour owner;
			public string method;
			public float time;
			public bool cancelled;
			public int frame;
		}

		sealed class PendingDestroy
		{
			public Object target;
			public float time;
		}

		static readonly List<GameObject> gameObjects_ = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours_ = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines_ = new List<Coroutine>();
		static readonly List<InvokeEntry> invokes_ = new List<InvokeEntry>();
		static readonly List<AsyncOperation> operations_ = new List<AsyncOperation>();
		static readonly List<PendingDestroy> pendingDestroy_ = new List<PendingDestroy>();
		static readonly HashSet<Object> destroying_ = new HashSet<Object>(ReferenceEqualityComparer.Instance);
		static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> methods_ = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();
		static readonly MethodInfo memberwiseClone_ = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		#region frame

		/// <summary>
		/// Each frame sends only Start, Update and LateUpdate to behaviours; Unity also sends
		/// FixedUpdate, OnGUI and the rendering messages, which never arrive here.
		/// </summary>
		internal static void RunFrame(float deltaTime)
		{
			Time.Advance(deltaTime);

			MonoBehaviour[] list = behaviours_.ToArray();
			foreach (MonoBehaviour mb in list)
			{
				if (mb.destroyed_ || mb.started_ || !mb.isActiveAndEnabled) continue;
				mb.started_ = true;
				IEnumerator routine = CallMessage(mb, "Start") as IEnumerator;
				if (routine != null) StartCoroutine(mb, routine);
			}

			foreach (AsyncOperation op in operations_.ToArray())
			{
				if (!op.allowSceneActivation) continue;
				operations_.Remove(op);
				op.done_ = true;
				if (op.complete_ != null) op.complete_();
			}

			RunInvokes();

			foreach (MonoBehaviour mb in list)
				if (!mb.destroyed_ && mb.started_ && mb.isActiveAndEnabled) CallMessage(mb, "Update");

			RunCoroutines(false);

			foreach (GameObject go in LiveGameObjects())
			{
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.components_.ToArray())
				{
					IFrameTicker ticker = c as IFrameTicker;
					Behaviour b = c as Behaviour;
					if (ticker != null && !c.destroyed_ && (b == null || b.enabled_)) ticker.Tick(Time.deltaTime);
				}
			}

			foreach (MonoBehaviour mb in list)
				if (!mb.destroyed_ && mb.started_ && mb.isActiveAndEnabled) CallMessage(mb, "LateUpdate");

			RunCoroutines(true);

			foreach (PendingDestroy p in pendingDestroy_.ToArray())
			{
				if (p.time > Time.time) continue;
				pendingDestroy_.Remove(p);
				DestroyNow(p.target);
			}

			behaviours_.RemoveAll(b => b.destroyed_);
			gameObjects_.RemoveAll(g => g.destroyed_);
		}

		static void RunInvokes()
		{
			foreach (InvokeEntry e in invokes_.ToArray())
			{
				if (e.cancelled || e.owner.destroyed_ || e.frame >= Time.frameCount || Time.time < e.time) continue;
				e.cancelled = true;
				MethodInfo m = FindMethod(e.owner.GetType(), e.method, 0);
				if (m == null) { Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called."); continue; }
				Call(e.owner, m, null);
			}
			invokes_.RemoveAll(e => e.cancelled || e.owner.destroyed_);
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in coroutines_.ToArray())
			{
				if (c.done_ || c.stopped_) continue;
				if (Ready(c, endOfFrame)) Step(c);
			}
			coroutines_.RemoveAll(c => c.done_ || c.stopped_);
		}

		#endregion

		#region objects

		internal static void Register(GameObject go) { gameObjects_.Add(go); }

		internal static void AddOperation(AsyncOperation op) { operations_.Add(op); }

		internal static List<GameObject> LiveGameObjects()
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in gameObjects_)
				if (!go.destroyed_ && !go.asset_) list.Add(go);
			return list;
		}

		internal static GameObject FindGameObject(string name)
		{
			if (name == null) return null;
			if (name.IndexOf('/') < 0)
			{
				foreach (GameObject go in LiveGameObjects())
					if (go.name == name && go.activeInHierarchy) return go;
				return null;
			}
			bool rootOnly = name.StartsWith("/");
			string path = name.TrimStart('/');
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			string rest = slash < 0 ? "" : path.Substring(slash + 1);
			foreach (GameObject go in LiveGameObjects())
			{
				if (go.name != first || (rootOnly && go.transform.parent != null)) continue;
				Transform t = rest.Length == 0 ? go.transform : go.transform.Find(rest);
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}

		internal static Object[] FindObjectsOfType(Type type, bool firstOnly)
		{
			List<Object> list = new List<Object>();
			foreach (GameObject go in LiveGameObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) list.Add(go);
				foreach (Component c in go.components_)
					if (type.IsInstanceOfType(c)) list.Add(c);
				if (firstOnly && list.Count > 0) break;
			}
			return list.ToArray();
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type == typeof(Transform))
			{
				Debug.LogError("AddComponent asking for invalid type " + (type == null ? "null" : type.Name));
				return null;
			}
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type t in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (t != null && go.GetComponent(t) == null) AddComponent(go, t);
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject_ = go;
			go.components_.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null) behaviours_.Add(mb);
			Behaviour b = c as Behaviour;
			if (b != null && go.activeInHierarchy)
			{
				b.awoken_ = true;
				CallMessage(b, "Awake");
				SendOnEnable(b);
			}
			return c;
		}

		static void Subtree(GameObject go, List<GameObject> list, bool activeOnly)
		{
			list.Add(go);
			foreach (Transform child in go.transform.children_)
				if (!activeOnly || child.gameObject.activeSelf) Subtree(child.gameObject, list, activeOnly);
		}

		/// <summary>OnEnable goes to an awoken, enabled behaviour on an active object, once until OnDisable.</summary>
		internal static void SendOnEnable(Behaviour b)
		{
			if (b.onEnableSent_ || !b.awoken_ || !b.enabled_ || b.destroyed_ || b.gameObject_ == null || !b.gameObject_.activeInHierarchy) return;
			b.onEnableSent_ = true;
			CallMessage(b, "OnEnable");
		}

		internal static void SendOnDisable(Behaviour b)
		{
			if (!b.onEnableSent_) return;
			b.onEnableSent_ = false;
			CallMessage(b, "OnDisable");
		}

		/// <summary>Sends Awake/OnEnable or OnDisable to the objects whose activeInHierarchy has just changed.</summary>
		internal static void ActiveChanged(GameObject go, bool now)
		{
			List<GameObject> list = new List<GameObject>();
			Subtree(go, list, true);
			foreach (GameObject g in list)
			{
				foreach (Component c in g.components_.ToArray())
				{
					if (g.activeInHierarchy != now) break;
					Behaviour b = c as Behaviour;
					if (b == null || b.destroyed_) continue;
					if (now)
					{
						if (!b.awoken_)
						{
							b.awoken_ = true;
							CallMessage(b, "Awake");
						}
						SendOnEnable(b);
					}
					else
					{
						MonoBehaviour mb = b as MonoBehaviour;
						if (mb != null) StopCoroutines(mb, x => true);
						SendOnDisable(b);
					}
				}
			}
		}

		internal static void Destroy(Object obj, float t)
		{
			if (obj == null) return;
			pendingDestroy_.Add(new PendingDestroy { target = obj, time = Time.time + t });
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null || destroying_.Contains(obj)) return;
			if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not allowed.");
				return;
			}
			destroying_.Add(obj);
			try
			{
				GameObject go = obj as GameObject;
				Component comp = obj as Component;
				if (go != null) DestroyGameObject(go);
				else if (comp != null) DestroyComponent(comp);
				else obj.destroyed_ = true;
			}
			finally
			{
				destroying_.Remove(obj);
			}
		}

		static void DestroyGameObject(GameObject go)
		{
			if (go.activeInHierarchy)
			{
				List<GameObject> active = new List<GameObject>();
				Subtree(go, active, true);
				foreach (GameObject g in active)
					foreach (Component c in g.components_.ToArray())
					{
						Behaviour b = c as Behaviour;
						if (b != null && !b.destroyed_) SendOnDisable(b);
					}
			}
			List<GameObject> all = new List<GameObject>();
			Subtree(go, all, false);
			foreach (GameObject g in all)
				foreach (Component c in g.components_.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null)
					{
						StopCoroutines(mb, x => true);
						CancelInvoke(mb, null);
					}
					Behaviour b = c as Behaviour;
					if (b != null && !b.destroyed_ && b.awoken_) CallMessage(b, "OnDestroy");
				}
			foreach (GameObject g in all)
			{
				foreach (Component c in g.components_) c.destroyed_ = true;
				g.destroyed_ = true;
			}
			Transform t = go.transform;
			if (t.parent_ != null)
			{
				t.parent_.children_.Remove(t);
				t.parent_ = null;
			}
		}

		static void DestroyComponent(Component c)
		{
			Behaviour b = c as Behaviour;
			if (b != null)
			{
				SendOnDisable(b);
				if (b.awoken_) CallMessage(b, "OnDestroy");
			}
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				StopCoroutines(mb, x => true);
				CancelInvoke(mb, null);
			}
			c.gameObject_.components_.Remove(c);
			c.destroyed_ = true;
		}

		#endregion

		#region instantiate

		internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject;
			if (src == null && original is Component) src = ((Component)original).gameObject;
			if (src == null)
			{
				// This is a shallow field copy, so arrays, lists and class instances stay shared
				// with the original; Unity clones the serialized data of an asset such as a
				// ScriptableObject.
				Object copy = (Object)memberwiseClone_.Invoke(original, null);
				copy.instanceId_ = Object.NewInstanceId();
				copy.dontDestroyOnLoad_ = false;
				copy.name = original.name + "(Clone)";
				return copy;
			}

			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject clone = CloneTree(src, map);
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				Component from = pair.Key as Component;
				if (from != null && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
			}
			clone.name = src.name + "(Clone)";

			Transform st = src.transform;
			Transform ct = clone.transform;
			Vector3 worldPos = position ?? st.position;
			Quaternion worldRot = rotation ?? st.rotation;
			if (parent != null)
			{
				ct.parent_ = parent;
				parent.children_.Add(ct);
				if (position.HasValue || worldSpace)
				{
					ct.position = worldPos;
					ct.rotation = worldRot;
				}
			}
			else
			{
				ct.localPosition_ = worldPos;
				ct.localRotation_ = worldRot;
			}

			if (clone.activeInHierarchy) ActiveChanged(clone, true);
			return original is Component ? map[original] : clone;
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject g = new GameObject(src.name);
			g.activeSelf_ = src.activeSelf_;
			g.tag = src.tag;
			g.layer = src.layer;
			g.hideFlags = src.hideFlags;
			map[src] = g;
			Transform st = src.transform;
			Transform gt = g.transform;
			map[st] = gt;
			gt.localPosition_ = st.localPosition_;
			gt.localRotation_ = st.localRotation_;
			gt.localScale_ = st.localScale_;
			foreach (Component c in src.components_)
			{
				if (c is Transform || c.destroyed_) continue;
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				cc.gameObject_ = g;
				g.components_.Add(cc);
				Behaviour b = c as Behaviour;
				if (b != null) ((Behaviour)cc).enabled_ = b.enabled_;
				MonoBehaviour mb = cc as MonoBehaviour;
				if (mb != null) behaviours_.Add(mb);
				map[c] = cc;
			}
			foreach (Transform child in st.children_)
			{
				if (child.gameObject.destroyed_) continue;
				GameObject cg = CloneTree(child.gameObject, map);
				cg.transform.parent_ = gt;
				gt.children_.Add(cg.transform);
			}
			return g;
		}

		static bool IsEngineBase(Type t)
		{
			return t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform);
		}

		static bool IsStandIn(Type t) { return t.Assembly == typeof(Object).Assembly; }

		static bool IsSerializedField(FieldInfo f)
		{
			if (f.IsInitOnly || f.IsLiteral || f.IsStatic || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
			return (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializableType(f.FieldType);
		}

		static bool IsSerializableType(Type t)
		{
			// Any struct counts as serializable here; Unity serializes only its built-in structs
			// and those marked [Serializable].
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableElement(t.GetGenericArguments()[0]);
			return IsSerializableClass(t);
		}

		static bool IsSerializableElement(Type t)
		{
			return !t.IsArray && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializableType(t);
		}

		static bool IsSerializableClass(Type t)
		{
			return t.IsClass && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false)
				&& (t.Namespace == null || !t.Namespace.StartsWith("System"));
		}

		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); !IsEngineBase(t); t = t.BaseType)
				CopyDeclaredFields(t, from, to, map, IsStandIn(t), 0);
		}

		static void CopyDeclaredFields(Type t, object from, object to, Dictionary<Object, Object> map, bool loose, int depth)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (f.IsInitOnly) continue;
				if (!loose && !IsSerializedField(f)) continue;
				object value;
				if (TryCloneValue(f.GetValue(from), map, loose, depth, out value)) f.SetValue(to, value);
			}
		}

		static bool TryCloneValue(object v, Dictionary<Object, Object> map, bool loose, int depth, out object result)
		{
			result = v;
			// A null value stays null in the clone; for a field or list element of a serializable
			// class type, Unity's serializer creates a new instance instead.
			if (v == null) return true;
			Object o = v as Object;
			if (o != null)
			{
				Object mapped;
				if (map.TryGetValue(o, out mapped)) result = mapped;
				return true;
			}
			Type t = v.GetType();
			if (t.IsValueType || t == typeof(string)) return true;
			if (depth > 8) return loose;
			if (t.IsArray && t.GetArrayRank() == 1)
			{
				Array src = (Array)v;
				Array dst = Array.CreateInstance(t.GetElementType(), src.Length);
				for (int i = 0; i < src.Length; i++)
				{
					object e;
					if (!TryCloneValue(src.GetValue(i), map, loose, depth + 1, out e)) return false;
					dst.SetValue(e, i);
				}
				result = dst;
				return true;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList src = (IList)v;
				IList dst = (IList)Activator.CreateInstance(t);
				foreach (object item in src)
				{
					object e;
					if (!TryCloneValue(item, map, loose, depth + 1, out e)) return false;
					dst.Add(e);
				}
				result = dst;
				return true;
			}
			if (IsSerializableClass(t))
			{
				object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(t, true)
					: RuntimeHelpers.GetUninitializedObject(t);
				for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
					CopyDeclaredFields(bt, v, copy, map, loose && IsStandIn(bt), depth + 1);
				result = copy;
				return true;
			}
			return loose;
		}

		#endregion

		#region messages

		static MethodInfo[] Methods(Type type, string name)
		{
			Dictionary<string, MethodInfo[]> byName;
			if (!methods_.TryGetValue(type, out byName))
			{
				byName = new Dictionary<string, MethodInfo[]>();
				methods_[type] = byName;
			}
			MethodInfo[] found;
			if (!byName.TryGetValue(name, out found))
			{
				List<MethodInfo> list = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) list.Add(m);
				found = list.ToArray();
				byName[name] = found;
			}
			return found;
		}

		static MethodInfo FindMethod(Type type, string name, int parameterCount)
		{
			foreach (MethodInfo m in Methods(type, name))
				if (m.GetParameters().Length == parameterCount) return m;
			return null;
		}

		static object Call(object target, MethodInfo m, object[] args)
		{
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (ArgumentException e)
			{
				Debug.LogException(e);
			}
			return null;
		}

		/// <summary>Calls a parameterless engine message (Awake, Start, Update, ...) if the behaviour declares it.</summary>
		internal static object CallMessage(Behaviour b, string name)
		{
			MethodInfo m = FindMethod(b.GetType(), name, 0);
			return m == null ? null : Call(b, m, null);
		}

		internal static bool SendMessageTo(GameObject go, string name, object value)
		{
			bool received = false;
			foreach (Component c in go.components_.ToArray())
			{
				if (c.destroyed_ || !(c is MonoBehaviour)) continue;
				MethodInfo m = null;
				if (value != null)
					foreach (MethodInfo one in Methods(c.GetType(), name))
						if (one.GetParameters().Length == 1 && one.GetParameters()[0].ParameterType.IsInstanceOfType(value)) { m = one; break; }
				if (m == null) m = FindMethod(c.GetType(), name, 0) ?? FindMethod(c.GetType(), name, 1);
				if (m == null) continue;
				received = true;
				Call(c, m, m.GetParameters().Length == 1 ? new object[] { value } : null);
			}
			return received;
		}

		#endregion

		#region coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (owner.destroyed_ || owner.gameObject_ == null || !owner.gameObject_.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			return Begin(owner, routine);
		}

		static Coroutine Begin(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine { owner_ = owner, routine_ = routine };
			coroutines_.Add(c);
			Step(c);
			return c;
		}

		static bool Ready(Coroutine c, bool endOfFrame)
		{
			object y = c.wait_;
			if (y is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame || y is Coroutine || c.yieldFrame_ >= Time.frameCount) return false;
			if (y is WaitForSeconds) return Time.time >= c.resumeTime_;
			if (y is WWW) return ((WWW)y).isDone;
			if (y is AsyncOperation) return ((AsyncOperation)y).isDone;
			return true;
		}

		static void Step(Coroutine c)
		{
			while (!c.stopped_ && !c.done_)
			{
				c.wait_ = null;
				c.child_ = null;
				bool more;
				try
				{
					more = c.routine_.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					more = false;
				}
				if (c.stopped_) return;
				if (!more)
				{
					Finish(c);
					return;
				}
				object y = c.routine_.Current;
				c.yieldFrame_ = Time.frameCount;
				c.wait_ = y;
				if (y is WaitForSeconds)
				{
					c.resumeTime_ = Time.time + ((WaitForSeconds)y).seconds_;
				}
				else if (y is IEnumerator)
				{
					Coroutine child = Begin(c.owner_, (IEnumerator)y);
					if (child.done_) continue;
					c.child_ = child;
					c.wait_ = child;
				}
				else if (y is Coroutine)
				{
					if (((Coroutine)y).done_) continue;
				}
				return;
			}
		}

		static void Finish(Coroutine c)
		{
			c.done_ = true;
			foreach (Coroutine w in coroutines_.ToArray())
				if (!w.done_ && !w.stopped_ && ReferenceEquals(w.wait_, c)) Step(w);
		}

		static void Stop(Coroutine c)
		{
			c.stopped_ = true;
			if (c.child_ != null) Stop(c.child_);
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine c in coroutines_.ToArray())
				if (c.owner_ == owner && !c.done_ && !c.stopped_ && match(c)) Stop(c);
		}

		#endregion

		#region invoke

		internal static void AddInvoke(MonoBehaviour owner, string methodName, float time)
		{
			invokes_.Add(new InvokeEntry { owner = owner, method = methodName, time = Time.time + time, frame = Time.frameCount });
		}

		internal static void CancelInvoke(MonoBehaviour owner, string methodName)
		{
			foreach (InvokeEntry e in invokes_)
				if (e.owner == owner && (methodName == null || e.method == methodName)) e.cancelled = true;
		}

		#endregion
	}
}
