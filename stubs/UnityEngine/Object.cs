// Stand-in for the Unity engine's object model (Object, GameObject, Component, Transform,
// MonoBehaviour): plain C# objects with no native side. The scene they live in is in Engine.cs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideAndDontSave = 61,
    }

    public class Object
    {
        private string _name;
        private bool _destroyed;

        public virtual string name { get { return _name; } set { _name = value; } }
        public HideFlags hideFlags { get; set; }

        /// <summary>Destroys at once; the engine waits for the end of the frame, which no caller
        /// here can tell apart.</summary>
        public static void Destroy(Object obj)
        {
            if (obj == null) { return; }
            obj._destroyed = true;
            obj.OnDestroyed();
        }

        internal virtual void OnDestroyed() { }

        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, b)) { return true; }
            return IsGone(a) && IsGone(b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public override bool Equals(object other) { return base.Equals(other); }

        public override int GetHashCode() { return base.GetHashCode(); }

        private static bool IsGone(Object obj) { return ReferenceEquals(obj, null) || obj._destroyed; }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            Engine.Objects.Add(this);
        }

        public Transform transform { get; }

        /// <summary>Calls the new behaviour's Awake at once, as the engine does.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            Attach(component);
            if (component is MonoBehaviour) { Engine.Call(component, "Awake"); }
            return component;
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            Components.Add(component);
        }

        // Children go first, then every component; the object leaves the frame loop and physics.
        internal override void OnDestroyed()
        {
            foreach (GameObject child in Engine.Objects.Where(o => o.transform.parent == transform).ToList())
            {
                Destroy(child);
            }
            foreach (Component component in Components.ToList()) { Destroy(component); }
            Engine.Objects.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        /// <summary>Every component of the object that is a T, the Transform included.</summary>
        public T[] GetComponents<T>() { return gameObject.Components.OfType<T>().ToArray(); }

        internal override void OnDestroyed()
        {
            gameObject.Components.Remove(this);
            if (this is MonoBehaviour) { Engine.Call(this, "OnDestroy"); }
        }
    }

    public class MonoBehaviour : Component { }

    /// <summary>Position only: this stand-in has no rotation or scale. A child keeps its offset to
    /// its parent, so it follows the parent's moves.</summary>
    public sealed class Transform : Component
    {
        private Transform _parent;
        private Vector3 _localPosition;

        /// <summary>Setting it keeps the world position, as the engine's setter does.</summary>
        public Transform parent
        {
            get { return _parent; }
            set
            {
                Vector3 world = position;
                _parent = value;
                position = world;
            }
        }

        public Vector3 position
        {
            get { return _parent == null ? _localPosition : _parent.position + _localPosition; }
            set { _localPosition = _parent == null ? value : value - _parent.position; }
        }
    }
}
