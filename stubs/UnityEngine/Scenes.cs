// Stand-in for the Unity engine and its Addressables package, not the real thing: scenes (no scene files:
// a scene load adds an empty scene), the Addressables loads from a catalog the host fills, and their handles.
using System.Collections.Generic;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public enum LoadSceneMode
    {
        Additive = 1
    }

    public static class SceneManager
    {
        private static readonly List<Scene> s_liLoadedScenes = new List<Scene> { new Scene { name = "Main" } };

        public static int sceneCount { get { return s_liLoadedScenes.Count; } }

        public static Scene GetActiveScene()
        {
            return s_liLoadedScenes[0];
        }

        public static void LoadScene(string _strSceneName, LoadSceneMode _eMode)
        {
            // The scene counts as loaded at once, whatever the mode, unlike Unity, where a
            // LoadScene call completes in the next frame.
            s_liLoadedScenes.Add(new Scene { name = _strSceneName });
        }

        public static void MoveGameObjectToScene(GameObject _gameObject, Scene _scene)
        {
            _gameObject.scene = _scene;
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    public class AssetReference
    {
        public string AssetGUID { get; }

        public AssetReference(string _strGuid)
        {
            AssetGUID = _strGuid;
        }
    }

    public class ComponentReference<TComponent> : AssetReference
    {
        public ComponentReference(string _strGuid) : base(_strGuid)
        {
        }
    }

    public static class Addressables
    {
        internal static readonly Dictionary<string, Object> s_dictCatalog = new Dictionary<string, Object>();

        // The key is an AssetReference or its GUID
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object _key)
        {
            string _strGuid = _key is AssetReference _ref ? _ref.AssetGUID : (string)_key;
            // The load completes at once, and a GUID missing from the catalog throws
            // KeyNotFoundException here, unlike Addressables, whose handle reports a failed
            // operation.
            return new AsyncOperationHandle<TObject>((TObject)(object)s_dictCatalog[_strGuid]);
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> _handle)
        {
            _handle.Release();
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        private readonly Operation m_operation;

        public TObject Result { get { return m_operation.m_result; } }

        internal AsyncOperationHandle(TObject _result)
        {
            m_operation = new Operation { m_result = _result, m_bValid = true };
        }

        // False for a default handle and, for every copy, after Release
        public bool IsValid()
        {
            return m_operation != null && m_operation.m_bValid == true;
        }

        public TObject WaitForCompletion()
        {
            return Result;
        }

        internal void Release()
        {
            m_operation.m_bValid = false;
        }

        private sealed class Operation
        {
            internal TObject m_result;
            internal bool m_bValid;
        }
    }
}
