// Stand-in for the Unity engine, not Unity: the host's part that Unity's player does for the scripts. The start
// ([RuntimeInitializeOnLoadMethod]), frames (Update, coroutines, particle systems, then the pending Destroys),
// Unity's serializer (prefab fields, cloning) and the Addressables catalog that a build fills.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.AddressableAssets;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<Component> s_liComponents = new List<Component>();
        internal static readonly List<Object> s_liPendingDestroys = new List<Object>();
        private static readonly List<(MonoBehaviour, IEnumerator, float, int)> s_liCoroutines = new List<(MonoBehaviour, IEnumerator, float, int)>();
        private static readonly HashSet<Assembly> s_hashStartedAssemblies = new HashSet<Assembly>();
        private static int s_iFrame;

        public static float time { get; private set; }

        // Runs the [RuntimeInitializeOnLoadMethod] methods of the script assemblies, once per process
        public static void Start(params Assembly[] _assemblies)
        {
            foreach (Assembly _assembly in _assemblies)
            {
                if (s_hashStartedAssemblies.Add(_assembly) == false)
                {
                    continue;
                }

                foreach (Type _type in _assembly.GetTypes())
                {
                    foreach (MethodInfo _method in _type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        if (_method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute)) == true)
                        {
                            _method.Invoke(null, null);
                        }
                    }
                }
            }
        }

        public static void Frame(float _fDeltaTime)
        {
            time += _fDeltaTime;
            ++s_iFrame;

            foreach (Component _component in s_liComponents.ToArray())
            {
                if (_component is MonoBehaviour _behaviour && _behaviour.m_bAwoken == true && _behaviour.gameObject.activeInHierarchy == true)
                {
                    _behaviour.Send("Update");
                }
            }

            foreach ((MonoBehaviour, IEnumerator, float, int) _coroutine in s_liCoroutines.ToArray())
            {
                if (time >= _coroutine.Item3 && s_iFrame >= _coroutine.Item4)
                {
                    s_liCoroutines.Remove(_coroutine);
                    StepCoroutine(_coroutine.Item1, _coroutine.Item2);
                }
            }

            foreach (Component _component in s_liComponents.ToArray())
            {
                if (_component is ParticleSystem _system && _system.gameObject.activeInHierarchy == true)
                {
                    _system.Simulate(_fDeltaTime);
                }
            }

            while (s_liPendingDestroys.Count > 0)
            {
                Object _object = s_liPendingDestroys[0];
                s_liPendingDestroys.RemoveAt(0);
                // Only GameObjects are destroyed here: a queued Component becomes null at this
                // cast and is dropped, unlike Unity, whose Destroy removes a component on its own.
                DestroyNow(_object as GameObject);
            }
        }

        // As Unity's serializer sets a prefab's field
        public static void SetField(Object _target, string _strField, object _value)
        {
            _target.GetType().GetField(_strField, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(_target, _value);
        }

        // As a build of the Addressables catalog would
        public static void AddToCatalog(string _strGuid, Object _asset)
        {
            Addressables.s_dictCatalog[_strGuid] = _asset;
        }

        // Runs to the next yield; null waits a frame, WaitForSeconds its seconds of engine time
        internal static void StepCoroutine(MonoBehaviour _owner, IEnumerator _routine)
        {
            // A coroutine keeps running after its GameObject is deactivated and stops only once
            // its owner is destroyed, unlike Unity, which stops a behaviour's coroutines when its
            // GameObject is deactivated.
            if (_owner.m_bDestroyed == false && _routine.MoveNext() == true)
            {
                float _fWait = _routine.Current is WaitForSeconds _wait ? _wait.m_fSeconds : 0;
                s_liCoroutines.Add((_owner, _routine, time + _fWait, s_iFrame + 1));
            }
        }

        private static void DestroyNow(GameObject _gameObject)
        {
            if (_gameObject == null)
            {
                return;
            }

            bool _bWasActive = _gameObject.activeInHierarchy;

            foreach (Component _component in _gameObject.m_liComponents.ToArray())
            {
                if (_component is MonoBehaviour _behaviour && _behaviour.m_bAwoken == true)
                {
                    if (_bWasActive == true)
                    {
                        _behaviour.OnActiveChanged(false);
                    }

                    _behaviour.Send("OnDestroy");
                }
            }

            foreach (Transform _child in _gameObject.transform.m_liChildren.ToArray())
            {
                DestroyNow(_child.gameObject);
            }

            _gameObject.transform.parent?.m_liChildren.Remove(_gameObject.transform);
            _gameObject.transform.parent = null;
            _gameObject.m_bDestroyed = true;

            foreach (Component _component in _gameObject.m_liComponents)
            {
                _component.m_bDestroyed = true;
                s_liComponents.Remove(_component);
            }
        }

        // Clones the whole hierarchy; references into it, also inside a List<>, point at the clone's counterparts
        internal static T Clone<T>(T _original, Transform _parent) where T : Object
        {
            GameObject _source = _original as GameObject ?? (_original as Component).gameObject;
            Dictionary<Object, Object> _dictClones = new Dictionary<Object, Object>();
            GameObject _clone = CloneHierarchy(_source, _dictClones);

            foreach (KeyValuePair<Object, Object> _pair in _dictClones)
            {
                for (Type _type = _pair.Key.GetType(); _pair.Key is Component && _type != typeof(Component) && _type != typeof(MonoBehaviour); _type = _type.BaseType)
                {
                    foreach (FieldInfo _field in _type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (_field.IsPublic == true || _field.IsDefined(typeof(SerializeField)) == true)
                        {
                            _field.SetValue(_pair.Value, Remap(_field.GetValue(_pair.Key), _dictClones));
                        }
                    }
                }
            }

            _clone.name = _source.name + "(Clone)";
            // Positions keep their copied values, so the clone sits where the prefab did, unlike
            // Unity's Instantiate with a parent, which places the clone relative to that parent.
            _clone.transform.SetParent(_parent, false);
            _clone.SetActive(_source.activeSelf);

            return (T)_dictClones[_original];
        }

        private static GameObject CloneHierarchy(GameObject _source, Dictionary<Object, Object> _dictClones)
        {
            GameObject _clone = new GameObject(_source.name);
            _clone.m_bActiveSelf = false;
            _dictClones[_source] = _clone;
            _dictClones[_source.transform] = _clone.transform;

            foreach (Component _component in _source.m_liComponents)
            {
                if (_component is Transform == false)
                {
                    _dictClones[_component] = _clone.AddComponent(_component.GetType());
                }
            }

            foreach (Transform _child in _source.transform.m_liChildren)
            {
                GameObject _childClone = CloneHierarchy(_child.gameObject, _dictClones);
                _childClone.transform.SetParent(_clone.transform);
                _childClone.m_bActiveSelf = _child.gameObject.activeSelf;
            }

            return _clone;
        }

        private static object Remap(object _value, Dictionary<Object, Object> _dictClones)
        {
            if (_value is Object _object && _dictClones.TryGetValue(_object, out Object _clone) == true)
            {
                return _clone;
            }

            // Only generic lists are rebuilt here. Arrays and instances of plain serializable
            // classes come back as the same object, shared with the original, unlike Unity, which
            // copies serialized arrays and [Serializable] class values into the clone.
            if (_value is IList _list && _value.GetType().IsGenericType == true)
            {
                IList _liClone = (IList)Activator.CreateInstance(_value.GetType());

                foreach (object _item in _list)
                {
                    _liClone.Add(Remap(_item, _dictClones));
                }

                return _liClone;
            }

            return _value;
        }
    }
}
