/*
 * Depth-first search for a descendant GameObject by exact name, returning null when the root is
 * null or nothing matches.
 */
using FrameworkNs;
using ModFrameworkNs.Publish;
using UnityEngine;

namespace ProjectSchoolNs.ModNs
{
    public static class ModAssetUtil
    {
        public static GameObject FindGameObject(GameObject root, string name)
        {
            // Unity's overloaded null check also catches destroyed objects.
            if (root == null)
                return null;

            if (!FindGameObject(root.transform, name, out var go))
                return null;

            return go;
        }

        /// <summary>
        /// The search is pre-order and never matches the root itself: each child is checked and
        /// then searched fully before the next sibling, so a match deep under child 0 wins over a
        /// direct child 1 with the same name.
        /// </summary>
        private static bool FindGameObject(Transform root, string name, out GameObject go)
        {
            var count = root.childCount;
            for (int i = 0; i < count; ++i)
            {
                var child = root.GetChild(i);
                if (child.name == name)
                {
                    go = child.gameObject;
                    return true;
                }

                if (child.childCount > 0)
                {
                    if (FindGameObject(child, name, out go))
                    {
                        return true;
                    }
                }
            }
            go = null;
            return false;
        }
    }
}
