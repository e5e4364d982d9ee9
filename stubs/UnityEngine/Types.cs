// Stand-in for the Unity engine, not Unity: the plain types, attributes, log and effects the scripts call.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float _fX, float _fY, float _fZ)
        {
            x = _fX;
            y = _fY;
            z = _fZ;
        }

        public override string ToString()
        {
            return string.Format("({0:F2}, {1:F2}, {2:F2})", x, y, z);
        }
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

        public Quaternion(float _fX, float _fY, float _fZ, float _fW)
        {
            x = _fX;
            y = _fY;
            z = _fZ;
            w = _fW;
        }
    }

    public static class Debug
    {
        public static void Log(object _message)
        {
            Console.WriteLine(_message);
        }

        public static void LogError(object _message)
        {
            Console.WriteLine("Error: " + _message);
        }

        public static void LogError(object _message, Object _context)
        {
            // The context object is dropped here, while Unity uses it to point at that object from
            // the console entry.
            LogError(_message);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    /// <summary>
    /// The required type is ignored and AddComponent adds nothing for it here, unlike Unity, which
    /// adds the required component along with the one that asks for it.
    /// </summary>
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type _requiredComponent)
        {
        }
    }

    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
    }

    public sealed class WaitForSeconds
    {
        internal readonly float m_fSeconds;

        public WaitForSeconds(float _fSeconds)
        {
            m_fSeconds = _fSeconds;
        }
    }

    public sealed class AnimationClip : Object
    {
        public float length;
    }

    // Plays its clip: isPlaying until the clip's length of engine time has passed
    public sealed class Animation : Component
    {
        [field: SerializeField] public AnimationClip clip { get; set; }
        private float m_fStartTime = float.NegativeInfinity;

        public bool isPlaying { get { return clip != null && Engine.time < m_fStartTime + clip.length; } }

        public void Play()
        {
            m_fStartTime = Engine.time;
        }
    }

    public enum ParticleSystemStopAction
    {
        None,
        Callback
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting
    }

    // Advances only while its GameObject is active; when it stops with the Callback stop action, the
    // behaviours on its GameObject get OnParticleSystemStopped during the frame
    public sealed class ParticleSystem : Component
    {
        [SerializeField] private float m_fDuration = 5;
        [SerializeField] private bool m_bLoop = true;
        [SerializeField] private ParticleSystemStopAction m_eStopAction;
        /// <summary>
        /// A system starts only when Play is called, unlike Unity, where a system with the default
        /// Play On Awake setting starts by itself.
        /// </summary>
        private bool m_bPlaying;
        private bool m_bEmitting;
        private bool m_bStopping;
        private float m_fTime;

        public MainModule main { get { return new MainModule(this); } }
        public bool isPlaying { get { return m_bPlaying; } }

        public struct MainModule
        {
            private readonly ParticleSystem m_system;

            internal MainModule(ParticleSystem _system)
            {
                m_system = _system;
            }

            public ParticleSystemStopAction stopAction { get { return m_system.m_eStopAction; } set { m_system.m_eStopAction = value; } }
            public float duration { get { return m_system.m_fDuration; } set { m_system.m_fDuration = value; } }
            public bool loop { get { return m_system.m_bLoop; } set { m_system.m_bLoop = value; } }
        }

        public void Play(bool _bWithChildren)
        {
            foreach (ParticleSystem _system in Systems(_bWithChildren))
            {
                _system.m_bPlaying = true;
                _system.m_bEmitting = true;
                _system.m_bStopping = false;
                _system.m_fTime = 0;
            }
        }

        // StopEmittingAndClear stops at once, StopEmitting lets the particles die out over the next frame
        public void Stop(bool _bWithChildren, ParticleSystemStopBehavior _eStopBehavior)
        {
            foreach (ParticleSystem _system in Systems(_bWithChildren))
            {
                _system.m_bEmitting = false;

                if (_eStopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear && _system.m_bPlaying == true)
                {
                    _system.m_bPlaying = false;
                    _system.m_bStopping = true;
                }
            }
        }

        internal void Simulate(float _fDeltaTime)
        {
            if (m_bPlaying == true)
            {
                m_fTime += _fDeltaTime;
                m_bStopping = m_bEmitting == false || (m_bLoop == false && m_fTime >= m_fDuration);
                m_bPlaying = m_bStopping == false;
            }

            if (m_bStopping == true && m_eStopAction == ParticleSystemStopAction.Callback)
            {
                foreach (Component _component in gameObject.m_liComponents.ToArray())
                {
                    (_component as MonoBehaviour)?.Send("OnParticleSystemStopped");
                }
            }

            m_bStopping = false;
        }

        // This system and, with children, those below it
        private List<ParticleSystem> Systems(bool _bWithChildren)
        {
            List<Transform> _liTransforms = new List<Transform> { transform };
            List<ParticleSystem> _liSystems = new List<ParticleSystem>();

            for (int i = 0; i < _liTransforms.Count; i++)
            {
                ParticleSystem _system = _liTransforms[i].gameObject.GetComponent<ParticleSystem>();

                if (_system != null)
                {
                    _liSystems.Add(_system);
                }

                if (_bWithChildren == true)
                {
                    _liTransforms.AddRange(_liTransforms[i].m_liChildren);
                }
            }

            return _liSystems;
        }
    }
}
