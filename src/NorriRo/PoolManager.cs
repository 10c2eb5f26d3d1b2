using UnityEngine;

namespace NorriRo
{
    /// <summary>
    /// Pool of objects kept as children of this object. A free object is an inactive child.
    /// </summary>
    public class PoolManager : MonoBehaviour
    {
        /// <summary>
        /// Returns the first inactive child. When every child is in use, the pool grows by an
        /// inactive copy of its first child, so the result is never null.
        /// </summary>
        public GameObject GetAvailableObj()
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                if (!transform.GetChild(i).gameObject.activeSelf)
                {
                    return transform.GetChild(i).gameObject;
                }
            }

            GameObject newObj = Instantiate(transform.GetChild(0).gameObject, transform);
            newObj.SetActive(false);
            return newObj;
        }
    }
}
