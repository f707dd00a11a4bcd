/*
 * GameObject helpers that set a layer or a tag on an object and its whole hierarchy, and that
 * fetch a component or add it when it is absent.
 */
using UnityEngine;

namespace Hotfix.Engine.Base.Extensions.UnityEngine
{
    public static class GameObjectExtension
    {
        public static void SetLayerRecursive(this GameObject go, int layer)
        {
            // Depth-first: every descendant, active or not, is set before its parent.
            for (int i = 0; i < go.transform.childCount; i++)
            {
                go.transform.GetChild(i).gameObject.SetLayerRecursive(layer);
            }

            go.layer = layer;
        }
        
        public static void SetTagRecursive(this GameObject go, string tag)
        {
            for (int i = 0; i < go.transform.childCount; i++)
            {
                go.transform.GetChild(i).gameObject.SetTagRecursive(tag);
            }

            go.tag = tag;
        }
        
        public static T GetOrAddComponent<T>(this GameObject go) where T : MonoBehaviour
        {
            T com = go.GetComponent<T>();
            // Unity's overloaded null check treats a destroyed component as missing, so a new one
            // is added.
            if (null == com)
            {
                com = go.AddComponent<T>();
            }

            return com;
        }
    }
}
