/*
 * Writes a message to the Unity log with the prefix name in brackets ahead, as
 * "[UnityObjectPooler] text".
 */
using UnityEngine;

namespace LB_Utility.Unity
{
    public enum LogPrefix
    {
        UnityObjectPooler
    }

    public static class DebugHelper
    {
        public static void Log(string _strMessage, LogPrefix _ePrefix)
        {
            Debug.Log(string.Format("[{0}] {1}", _ePrefix, _strMessage));
        }
    }
}
