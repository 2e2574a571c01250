// A stand-in for the Unity engine, written for this project: objects, components, the transform
// hierarchy and scripts, with the members that src/ and the example use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        /// <summary>
        /// Clones a prefab with its children and components into the scene.
        /// </summary>
        public static Object Instantiate(Object original) => ((GameObject)original).Clone(null);

        /// <summary>
        /// Destroys the object at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!ReferenceEquals(obj, null))
                Host.ToDestroy.Add(obj);
        }

        /// <summary>
        /// Unlike Unity, no OnDestroy or OnDisable is called on the scripts destroyed here.
        /// </summary>
        public static void DestroyImmediate(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed)
                return;
            // A Transform is removed like any other component here, whereas Unity refuses to
            // destroy a GameObject's Transform.
            if (obj is Component c)
            {
                c.gameObject.components.Remove(c);
                c.destroyed = true;
                return;
            }
            var go = (GameObject)obj;
            Host.Roots.Remove(go);
            go.transform.parent?.children.Remove(go.transform);
            foreach (var t in go.transform.children.ToArray())
                DestroyImmediate(t.gameObject);
            foreach (var comp in go.components)
                comp.destroyed = true;
            go.transform.destroyed = go.destroyed = true;
        }

        // A destroyed object compares equal to null, as in Unity.
        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (IsNull(a) && IsNull(b) && (ReferenceEquals(a, null) || ReferenceEquals(b, null)));
        public static bool operator !=(Object a, Object b) => !(a == b);
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            // The transform is not added to components, so GetComponent<Transform> gives null in
            // this stub, unlike Unity, which returns the transform.
            transform = new Transform { gameObject = this };
            if (inScene)
                Host.Roots.Add(this);
        }

        public Renderer renderer => GetComponent<Renderer>();
        public Animation animation => GetComponent<Animation>();
        public ParticleEmitter particleEmitter => GetComponent<ParticleEmitter>();

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (var c in components)
                if (c is T t)
                    return t;
            return null;
        }

        public T[] GetComponentsInChildren<T>() where T : Component
        {
            var found = new List<T>();
            foreach (var go in Tree())
                foreach (var c in go.components)
                    if (c is T t)
                        found.Add(t);
            return found.ToArray();
        }

        /// <summary>
        /// This object and all below it, parents first.
        /// </summary>
        internal IEnumerable<GameObject> Tree()
        {
            yield return this;
            foreach (var child in transform.children.ToArray())
                foreach (var go in child.gameObject.Tree())
                    yield return go;
        }

        internal static IEnumerable<GameObject> Scene()
        {
            foreach (var root in Host.Roots.ToArray())
                foreach (var go in root.Tree())
                    yield return go;
        }

        public static GameObject Find(string name)
        {
            foreach (var go in Scene())
                if (go.name == name)
                    return go;
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var found = new List<GameObject>();
            foreach (var go in Scene())
                if (go.tag == tag)
                    found.Add(go);
            return found.ToArray();
        }

        internal GameObject Clone(Transform parent)
        {
            // The clone keeps the original's name, unlike Unity, which appends (Clone) to it.
            var go = new GameObject(name, parent == null) { tag = tag };
            go.transform.localPosition = transform.localPosition;
            go.transform.localRotation = transform.localRotation;
            go.transform.localScale = transform.localScale;
            go.transform.parentT = parent;
            parent?.children.Add(go.transform);
            foreach (var c in components)
            {
                var copy = c.Copy();
                copy.gameObject = go;
                go.components.Add(copy);
            }
            foreach (var child in transform.children)
                child.gameObject.Clone(go.transform);
            return go;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public Renderer renderer => gameObject.renderer;
        public Animation animation => gameObject.animation;
        public ParticleEmitter particleEmitter => gameObject.particleEmitter;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        internal virtual Component Copy() => (Component)MemberwiseClone();
    }

    public class Transform : Component
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Vector3 position
        {
            // A parent's localScale is not applied here, unlike Unity, where it scales the child's
            // world position.
            get => parentT == null ? localPosition : parentT.position + parentT.rotation * localPosition;
            set => localPosition = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * (value - parentT.position);
        }

        public Quaternion rotation
        {
            get => parentT == null ? localRotation : parentT.rotation * localRotation;
            set => localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }

        /// <summary>
        /// Setting it keeps the world position and rotation; a child leaves the scene's roots.
        /// </summary>
        public Transform parent
        {
            get => parentT;
            set
            {
                var p = position;
                var r = rotation;
                parentT?.children.Remove(this);
                Host.Roots.Remove(gameObject);
                parentT = value;
                // A null parent throws here, unlike Unity, where it makes the object a root again.
                value.children.Add(this);
                position = p;
                rotation = r;
            }
        }

        /// <summary>
        /// Finds a direct child by name, or a path of names joined by '/'.
        /// </summary>
        public Transform Find(string name)
        {
            var t = this;
            foreach (var part in name.Split('/'))
            {
                t = t.children.Find(c => c.gameObject.name == part);
                if (t == null)
                    return null;
            }
            return t;
        }

        public void LookAt(Vector3 worldPosition)
        {
            var forward = worldPosition - position;
            if (forward.sqrMagnitude > 1e-10f)
                rotation = Quaternion.LookRotation(forward, Vector3.up);
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
        private readonly List<Routine> routines = new List<Routine>();

        private class Routine
        {
            public IEnumerator Steps;
            public float ResumeAt;
        }

        /// <summary>
        /// Runs the routine up to its first yield now, and on from there in later frames.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            var r = new Routine { Steps = routine };
            if (Step(r))
                routines.Add(r);
        }

        private static bool Step(Routine r)
        {
            if (!r.Steps.MoveNext())
                return false;
            // A coroutine started in Start or Update that yields null resumes in that same frame
            // here, since Host.Frame runs RunCoroutines afterwards with Time.time unchanged; Unity
            // resumes it in the next frame.
            r.ResumeAt = Time.time + (r.Steps.Current is WaitForSeconds w ? w.seconds : 0);
            return true;
        }

        internal void RunCoroutines()
        {
            foreach (var r in routines.ToArray())
                if (!destroyed && Time.time >= r.ResumeAt && !Host.Guard(() => Step(r)))
                    routines.Remove(r);
        }

        /// <summary>
        /// A new script of the same type with the public fields copied, as Unity copies the
        /// serialized fields; readonly and private ones stay the new instance's own.
        /// </summary>
        internal override Component Copy()
        {
            var copy = (Component)Activator.CreateInstance(GetType(), true);
            foreach (var f in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                if (!f.IsInitOnly && f.DeclaringType != typeof(Object))
                    f.SetValue(copy, f.GetValue(this));
            return copy;
        }

        internal void Call(string method)
        {
            var m = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m != null)
                Host.Guard(() => m.Invoke(this, null) == null);
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
}
