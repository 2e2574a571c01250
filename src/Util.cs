/*
 * Finds a child of a GameObject by name, returning it or null.
 */
using UnityEngine;

internal static class Util 
{
    public static GameObject FindChild(GameObject pRoot, string pName)
    {
        var part = pRoot.transform.Find(pName);
        return (part == null) ? null : part.gameObject;
    }
}
