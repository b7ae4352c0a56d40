// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour, Transform): a live hierarchy with active flags and messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32,
		DontSave = 52,
		HideAndDontSave = 61
	}

	public enum SendMessageOptions
	{
		RequireReceiver,
		DontRequireReceiver
	}

	public enum Space
	{
		World,
		Self
	}

	public class UnityException : Exception
	{
		public UnityException() { }
		public UnityException(string message) : base(message) { }
	}

	public class Object
	{
		static int lastInstanceId_;

		internal int instanceId_ = NewInstanceId();
		internal bool destroyed_;
		internal bool dontDestroyOnLoad_;
		string name_ = "";

		public string name
		{
			get { return GetObjectName(); }
			set { SetObjectName(value); }
		}

		internal static int NewInstanceId() { return Interlocked.Increment(ref lastInstanceId_); }

		internal virtual string GetObjectName() { return name_; }
		internal virtual void SetObjectName(string value) { name_ = value; }

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() { return instanceId_; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (o == null && other != null && !(other is Object)) return false;
			return this == o;
		}

		public override int GetHashCode() { return instanceId_; }

		/// <summary>False once destroyed, and for a component made with new that no GameObject holds.</summary>
		internal virtual bool IsAlive() { return !destroyed_; }

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = (object)x == null;
			bool yNull = (object)y == null;
			if (xNull && yNull) return true;
			if (yNull) return !x.IsAlive();
			if (xNull) return !y.IsAlive();
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) { return !(x == y); }

		public static implicit operator bool(Object exists) { return exists != null; }

		public static Object Instantiate(Object original) { return Engine.Instantiate(original, null, false, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Engine.Instantiate(original, null, true, position, rotation); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Engine.Instantiate(original, parent, true, position, rotation); }
		public static Object Instantiate(Object original, Transform parent) { return Engine.Instantiate(original, parent, false, null, null); }
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Engine.Instantiate(original, parent, instantiateInWorldSpace, null, null); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Instantiate(original, null, false, null, null); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Engine.Instantiate(original, null, true, position, rotation); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Engine.Instantiate(original, parent, true, position, rotation); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Engine.Instantiate(original, parent, false, null, null); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Engine.Instantiate(original, parent, worldPositionStays, null, null); }

		public static void Destroy(Object obj) { Engine.Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { Engine.Destroy(obj, t); }
		public static void DestroyObject(Object obj) { Engine.Destroy(obj, 0f); }
		public static void DestroyObject(Object obj, float t) { Engine.Destroy(obj, t); }
		public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }
		/// <summary>
		/// The allowDestroyingAssets argument is ignored here, so an asset goes the same way as a
		/// scene object; Unity refuses to destroy an asset unless that flag is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { Engine.DestroyNow(obj); }

		public static void DontDestroyOnLoad(Object target)
		{
			if (target == null) return;
			GameObject go = target as GameObject;
			if (go == null && target is Component) go = ((Component)target).gameObject;
			// For a child object this stub marks its root instead; Unity applies DontDestroyOnLoad
			// only to root GameObjects (or components on them) and gives a warning for any other.
			if (go != null) go.transform.root.gameObject.dontDestroyOnLoad_ = true;
			else target.dontDestroyOnLoad_ = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] found = Engine.FindObjectsOfType(type, true);
			return found.Length > 0 ? found[0] : null;
		}
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object[] FindObjectsOfType(Type type) { return Engine.FindObjectsOfType(type, false); }
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			Object[] found = Engine.FindObjectsOfType(typeof(T), false);
			T[] result = new T[found.Length];
			for (int i = 0; i < found.Length; i++) result[i] = (T)found[i];
			return result;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components_ = new List<Component>();
		Transform transform_;
		internal bool activeSelf_ = true;
		internal bool asset_;
		string tag_ = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			transform_ = new Transform();
			transform_.gameObject_ = this;
			components_.Add(transform_);
			Engine.Register(this);
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform { get { return transform_; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any int is stored here, unlike Unity, which reports an error for a layer outside 0 to
		/// 31.
		/// </summary>
		public int layer { get; set; }
		/// <summary>
		/// Any string is accepted here, unlike Unity, which throws a UnityException when the tag is
		/// not defined in its tag manager.
		/// </summary>
		public string tag { get { return tag_; } set { tag_ = value; } }

		public bool activeSelf { get { return activeSelf_; } }

		public bool activeInHierarchy
		{
			get
			{
				if (!activeSelf_ || destroyed_ || asset_) return false;
				Transform p = transform_.parent;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}

		[Obsolete("GameObject.active is obsolete. Use GameObject.SetActive(), GameObject.activeSelf or GameObject.activeInHierarchy.")]
		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public void SetActive(bool value)
		{
			if (activeSelf_ == value || destroyed_) return;
			bool was = activeInHierarchy;
			activeSelf_ = value;
			bool now = activeInHierarchy;
			if (was != now) Engine.ActiveChanged(this, now);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType) { return Engine.AddComponent(this, componentType); }

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in components_)
				if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> list = new List<Component>();
			foreach (Component c in components_)
				if (type.IsInstanceOfType(c)) list.Add(c);
			return list.ToArray();
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in components_)
				if (c is T) list.Add((T)(object)c);
			return list.ToArray();
		}

		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return null;
			Component c = GetComponent(type);
			if (c != null) return c;
			foreach (Transform child in transform_.children_)
			{
				c = child.gameObject.GetComponentInChildren(type, includeInactive);
				if (c != null) return c;
			}
			return null;
		}

		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T), false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

		public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(type, includeInactive, list);
			return list.ToArray();
		}

		void CollectInChildren(Type type, bool includeInactive, List<Component> list)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (Component c in components_)
				if (type.IsInstanceOfType(c)) list.Add(c);
			foreach (Transform child in transform_.children_)
				child.gameObject.CollectInChildren(type, includeInactive, list);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			Component[] found = GetComponentsInChildren(typeof(T), includeInactive);
			T[] result = new T[found.Length];
			for (int i = 0; i < found.Length; i++) result[i] = (T)(object)found[i];
			return result;
		}

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = transform_; t != null; t = t.parent)
			{
				if (!t.gameObject.activeInHierarchy) continue;
				Component c = t.gameObject.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}

		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Engine.SendMessageTo(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name) { return Engine.FindGameObject(name); }

		/// <summary>
		/// A tag that is not defined gives null in this stub, unlike Unity, which throws a
		/// UnityException; otherwise the first live GameObject that is active in the hierarchy and
		/// has exactly this tag is returned.
		/// </summary>
		public static GameObject FindWithTag(string tag)
		{
			foreach (GameObject go in Engine.LiveGameObjects())
				if (go.activeInHierarchy && go.tag_ == tag) return go;
			return null;
		}
	}

	public class Component : Object
	{
		internal GameObject gameObject_;

		public GameObject gameObject { get { return gameObject_; } }
		public Transform transform { get { return gameObject_ != null ? gameObject_.transform : null; } }

		internal override bool IsAlive() { return !destroyed_ && gameObject_ != null; }

		internal override string GetObjectName() { return gameObject_ != null ? gameObject_.name : base.GetObjectName(); }
		internal override void SetObjectName(string value) { if (gameObject_ != null) gameObject_.name = value; else base.SetObjectName(value); }

		public string tag { get { return gameObject_.tag; } set { gameObject_.tag = value; } }

		public T GetComponent<T>() { return gameObject_.GetComponent<T>(); }
		public Component GetComponent(Type type) { return gameObject_.GetComponent(type); }
		public T[] GetComponents<T>() { return gameObject_.GetComponents<T>(); }
		public Component[] GetComponents(Type type) { return gameObject_.GetComponents(type); }
		public T GetComponentInChildren<T>() { return gameObject_.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return gameObject_.GetComponentInChildren<T>(includeInactive); }
		public Component GetComponentInChildren(Type t) { return gameObject_.GetComponentInChildren(t); }
		public Component GetComponentInChildren(Type t, bool includeInactive) { return gameObject_.GetComponentInChildren(t, includeInactive); }
		public T[] GetComponentsInChildren<T>() { return gameObject_.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject_.GetComponentsInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren(Type t) { return gameObject_.GetComponentsInChildren(t); }
		public Component[] GetComponentsInChildren(Type t, bool includeInactive) { return gameObject_.GetComponentsInChildren(t, includeInactive); }
		public T GetComponentInParent<T>() { return gameObject_.GetComponentInParent<T>(); }
		public Component GetComponentInParent(Type t) { return gameObject_.GetComponentInParent(t); }

		public void SendMessage(string methodName) { gameObject_.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { gameObject_.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { gameObject_.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { gameObject_.SendMessage(methodName, value, options); }
	}

	public class Behaviour : Component
	{
		internal bool enabled_ = true;
		internal bool awoken_;
		internal bool onEnableSent_;

		public bool enabled
		{
			get { return enabled_; }
			set
			{
				if (enabled_ == value) return;
				enabled_ = value;
				if (value) Engine.SendOnEnable(this);
				else Engine.SendOnDisable(this);
			}
		}

		public bool isActiveAndEnabled { get { return enabled_ && gameObject_ != null && gameObject_.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started_;

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }

		/// <summary>Starts the coroutine method of this behaviour that has the name and takes no arguments.</summary>
		public Coroutine StartCoroutine(string methodName)
		{
			System.Reflection.MethodInfo method = null;
			for (Type t = GetType(); t != null && method == null; t = t.BaseType)
				method = t.GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			Coroutine coroutine = Engine.StartCoroutine(this, (IEnumerator)method.Invoke(this, null));
			if (coroutine != null) coroutine.methodName_ = methodName;
			return coroutine;
		}

		public void StopCoroutine(IEnumerator routine) { Engine.StopCoroutines(this, c => c.routine_ == routine); }
		public void StopCoroutine(Coroutine routine) { Engine.StopCoroutines(this, c => c == routine); }
		/// <summary>Stops the coroutines started by this name.</summary>
		public void StopCoroutine(string methodName) { Engine.StopCoroutines(this, c => c.methodName_ == methodName); }
		public void StopAllCoroutines() { Engine.StopCoroutines(this, c => true); }

		public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time); }
		public void CancelInvoke() { Engine.CancelInvoke(this, null); }
		public void CancelInvoke(string methodName) { Engine.CancelInvoke(this, methodName); }
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform parent_;
		internal readonly List<Transform> children_ = new List<Transform>();
		internal Vector3 localPosition_;
		internal Quaternion localRotation_ = Quaternion.identity;
		internal Vector3 localScale_ = Vector3.one;

		internal Transform() { }

		public Vector3 localPosition { get { return localPosition_; } set { localPosition_ = value; } }
		public Quaternion localRotation { get { return localRotation_; } set { localRotation_ = value; } }
		public Vector3 localScale { get { return localScale_; } set { localScale_ = value; } }
		public Vector3 localEulerAngles { get { return localRotation_.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return parent_ == null ? localPosition_ : parent_.TransformPoint(localPosition_); }
			set { localPosition = parent_ == null ? value : parent_.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parent_ == null ? localRotation_ : parent_.rotation * localRotation_; }
			set { localRotation = parent_ == null ? value : Quaternion.Inverse(parent_.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

		public Vector3 lossyScale { get { return parent_ == null ? localScale_ : Vector3.Scale(parent_.lossyScale, localScale_); } }

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(localPosition_, localRotation_, localScale_);
				return parent_ == null ? local : parent_.localToWorldMatrix * local;
			}
		}

		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

		public Transform parent
		{
			get { return parent_; }
			set { SetParent(value, true); }
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.parent_ != null) t = t.parent_;
				return t;
			}
		}

		public int childCount { get { return children_.Count; } }

		public void SetParent(Transform p) { SetParent(p, true); }

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == parent_) return;
			for (Transform t = p; t != null; t = t.parent_)
				if (t == this) { Debug.LogError("Can't set the parent of a Transform to itself or one of its children"); return; }
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			bool was = gameObject_.activeInHierarchy;
			if (parent_ != null) parent_.children_.Remove(this);
			parent_ = p;
			if (p != null) p.children_.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				if (p != null)
				{
					Vector3 ps = p.lossyScale;
					localScale = new Vector3(ps.x != 0f ? scale.x / ps.x : scale.x, ps.y != 0f ? scale.y / ps.y : scale.y, ps.z != 0f ? scale.z / ps.z : scale.z);
				}
				else
				{
					localScale = scale;
				}
			}
			bool now = gameObject_.activeInHierarchy;
			if (was != now) Engine.ActiveChanged(gameObject_, now);
		}

		public Transform GetChild(int index)
		{
			if (index < 0 || index >= children_.Count) throw new UnityException("Transform child out of bounds");
			return children_[index];
		}

		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				Transform next = null;
				foreach (Transform c in t.children_)
					if (c.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		[Obsolete("FindChild has been deprecated. Use Find instead (UnityUpgradable) -> Find([mscorlib] System.String)", false)]
		public Transform FindChild(string name) { return Find(name); }

		public void SetAsLastSibling()
		{
			if (parent_ == null) return;
			parent_.children_.Remove(this);
			parent_.children_.Add(this);
		}

		public Vector3 TransformPoint(Vector3 position)
		{
			Vector3 p = localPosition_ + localRotation_ * Vector3.Scale(localScale_, position);
			return parent_ == null ? p : parent_.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 p = parent_ == null ? position : parent_.InverseTransformPoint(position);
			p = Quaternion.Inverse(localRotation_) * (p - localPosition_);
			return new Vector3(Div(p.x, localScale_.x), Div(p.y, localScale_.y), Div(p.z, localScale_.z));
		}

		public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }

		static float Div(float a, float b) { return b != 0f ? a / b : 0f; }

		public void Rotate(Vector3 eulerAngles) { Rotate(eulerAngles, Space.Self); }
		public void Rotate(Vector3 eulerAngles, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulerAngles);
			if (relativeTo == Space.Self) localRotation = localRotation_ * q;
			else rotation = q * rotation;
		}
		public void Rotate(float xAngle, float yAngle, float zAngle) { Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self); }
		public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }
		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			if (relativeTo == Space.Self) localRotation = localRotation_ * q;
			else rotation = q * rotation;
		}

		public IEnumerator GetEnumerator() { return new ChildEnumerator(this); }

		sealed class ChildEnumerator : IEnumerator
		{
			readonly Transform outer_;
			int index_ = -1;

			public ChildEnumerator(Transform outer) { outer_ = outer; }
			public object Current { get { return outer_.GetChild(index_); } }
			public bool MoveNext() { return ++index_ < outer_.childCount; }
			public void Reset() { index_ = -1; }
		}
	}
}
