using UnityEngine;

namespace com.pelvania.common.utils
{
    /// <summary>
    /// A component with one instance: Instance finds the scene's object of type T, or makes a
    /// GameObject named after T that holds one.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                // A destroyed instance compares equal to null, so a new scene finds its own.
                if (instance == null)
                {
                    instance = FindObjectOfType<T>();
                    if (instance == null)
                    {
                        instance = new GameObject(typeof(T).Name).AddComponent<T>();
                    }
                }
                return instance;
            }
        }
    }
}
