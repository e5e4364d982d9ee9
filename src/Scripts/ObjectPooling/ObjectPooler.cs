/*
 * Declares an empty ObjectPooler class with no members or behaviour.
 */
using UnityEngine;

namespace LB_ObjectPooling
{
    public class ObjectPooler
    {
    }
}
