/*
 * Keeps a pool of plain objects built with new(), using a stack of idle objects and a set of
 * objects handed out. CreateObject pops an idle object, constructing one first when the stack is
 * empty, and records it as in use. Recycle pushes an object back only if it is recorded as in use;
 * otherwise it logs an error. Recycling the same object twice therefore cannot put a duplicate on
 * the idle stack.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LB_ObjectPooling
{
    public class ObjectPool<T> where T : new()
    {
        /// <summary>
        /// The initial capacity of 8 only presizes the stack; the pool grows by one object per
        /// request whenever it runs empty.
        /// </summary>
        private Stack<T> m_stackIdleObjects = new Stack<T>(8);
        private HashSet<T> m_hashObjectsInUse = new HashSet<T>();

        public T CreateObject()
        {
            return GetIdleObject();
        }

        private T GetIdleObject()
        {
            CreateObjectIfNecessary();

            T _object = m_stackIdleObjects.Pop();

            if (_object != null)
            {
                m_hashObjectsInUse.Add(_object);
            }

            return _object;
        }

        private void CreateObjectIfNecessary()
        {
            if (m_stackIdleObjects.Count == 0)
            {
                T _object = new T();

                m_stackIdleObjects.Push(_object);
            }
        }

        public void Recycle(T _object)
        {
            if (m_hashObjectsInUse.Contains(_object))
            {
                m_hashObjectsInUse.Remove(_object);
                m_stackIdleObjects.Push(_object);
            }
            else
            {
                Debug.LogError(string.Format("Could not recycle object of type {0} in object pool.", typeof(T)));
            }
        }
    }
}
