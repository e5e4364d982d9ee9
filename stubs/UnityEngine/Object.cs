// Stand-in for the Unity engine, not Unity: the object model the scripts call. GameObjects in a hierarchy of
// Transforms (positions stored plainly, no matrix maths), components, activation messages, cloning, and
// destruction at the end of the frame, with Unity's null for destroyed objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
#pragma warning disable CS0660, CS0661
    public class Object
    {
        internal bool m_bDestroyed;

        public virtual string name { get; set; }

        public static bool operator ==(Object _a, Object _b)
        {
            bool _bANull = (object)_a == null || _a.m_bDestroyed == true;
            bool _bBNull = (object)_b == null || _b.m_bDestroyed == true;
            return (_bANull == true || _bBNull == true) ? _bANull == _bBNull : ReferenceEquals(_a, _b);
        }

        public static bool operator !=(Object _a, Object _b)
        {
            return (_a == _b) == false;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public static T Instantiate<T>(T _original, Transform _parent) where T : Object
        {
            return Engine.Clone(_original, _parent);
        }

        public static void Destroy(Object _object)
        {
            Engine.s_liPendingDestroys.Add(_object);
        }
    }
#pragma warning restore CS0660, CS0661

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_liComponents = new List<Component>();
        internal bool m_bActiveSelf = true;

        public Transform transform { get; }
        public Scene scene { get; internal set; } = SceneManager.GetActiveScene();
        public bool activeSelf { get { return m_bActiveSelf; } }
        public bool activeInHierarchy { get { return m_bActiveSelf == true && (transform.parent == null || transform.parent.gameObject.activeInHierarchy == true); } }

        public GameObject(string _strName, params Type[] _components)
        {
            name = _strName;
            transform = (Transform)AddComponent(typeof(Transform));

            foreach (Type _type in _components)
            {
                AddComponent(_type);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type _type)
        {
            Component _component = (Component)Activator.CreateInstance(_type, true);
            _component.gameObject = this;
            m_liComponents.Add(_component);
            Engine.s_liComponents.Add(_component);

            if (_component is MonoBehaviour _behaviour && activeInHierarchy == true)
            {
                _behaviour.OnActiveChanged(true);
            }

            return _component;
        }

        public T GetComponent<T>()
        {
            foreach (Component _component in m_liComponents)
            {
                if (_component is T _found)
                {
                    return _found;
                }
            }

            return default;
        }

        public void SetActive(bool _bValue)
        {
            bool _bWasActive = activeInHierarchy;
            m_bActiveSelf = _bValue;
            OnHierarchyChanged(_bWasActive);
        }

        internal void OnHierarchyChanged(bool _bWasActive)
        {
            if (activeInHierarchy != _bWasActive)
            {
                Broadcast(_bWasActive == false);
            }
        }

        // Awake the first time a behaviour is active in the hierarchy, OnDisable when it stops being so
        private void Broadcast(bool _bActive)
        {
            foreach (Component _component in m_liComponents.ToArray())
            {
                (_component as MonoBehaviour)?.OnActiveChanged(_bActive);
            }

            foreach (Transform _child in transform.m_liChildren.ToArray())
            {
                if (_child.gameObject.m_bActiveSelf == true)
                {
                    _child.gameObject.Broadcast(_bActive);
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> m_liChildren = new List<Transform>();

        /// <summary>
        /// Moving a parent leaves its children's positions unchanged here, while in Unity children
        /// move with their parent.
        /// </summary>
        [field: SerializeField] public Vector3 position { get; set; }
        [field: SerializeField] public Quaternion rotation { get; set; } = Quaternion.identity;
        [field: SerializeField] public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);
        public Transform parent { get; internal set; }
        public int childCount { get { return m_liChildren.Count; } }

        public Transform GetChild(int _iIndex)
        {
            return m_liChildren[_iIndex];
        }

        public void SetParent(Transform _parent)
        {
            SetParent(_parent, true);
        }

        // Positions are stored as they are, so the world position stays either way
        public void SetParent(Transform _parent, bool _bWorldPositionStays)
        {
            bool _bWasActive = gameObject.activeInHierarchy;
            parent?.m_liChildren.Remove(this);
            parent = _parent;
            parent?.m_liChildren.Add(this);
            gameObject.OnHierarchyChanged(_bWasActive);
        }

        public void SetPositionAndRotation(Vector3 _v3Position, Quaternion _rotation)
        {
            position = _v3Position;
            rotation = _rotation;
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool m_bAwoken;

        public void StartCoroutine(IEnumerator _routine)
        {
            Engine.StepCoroutine(this, _routine);
        }

        /// <summary>
        /// Only Awake (once) and OnDisable are sent here; OnEnable and Start never are. Unity sends
        /// OnEnable on each activation and Start before a behaviour's first Update.
        /// </summary>
        internal void OnActiveChanged(bool _bActive)
        {
            if (_bActive == true && m_bAwoken == false)
            {
                m_bAwoken = true;
                Send("Awake");
            }
            else if (_bActive == false && m_bAwoken == true)
            {
                Send("OnDisable");
            }
        }

        // A message is found by name on the behaviour's own type, private ones too
        internal void Send(string _strMessage)
        {
            MethodInfo _method = GetType().GetMethod(_strMessage, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            // An exception thrown inside a message escapes to the caller here, so it can abort
            // Engine.Frame or AddComponent, unlike Unity, which logs such an exception and goes
            // on.
            _method?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }
}
