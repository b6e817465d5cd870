using UnityEngine;

/// <summary>
/// A singleton pattern that allows:
/// + Use outside of the scene
/// + Safety on quit
/// NOTE: Use Singleton<yourclassname> on your artifact
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    /// <summary>
    /// Each closed type T has its own lock, instance and quitting flag.
    /// </summary>
    private static object _lock = new object();
    private static T _instance;

    /// <summary>
    /// Gets the instance. A newly created singleton object is named "(singleton) [className]"
    /// </summary>
    /// <value>The instance.</value>
    public static T Instance
    {
        get
        {
            // Once the application starts quitting, Instance returns null for that T from then on.
            if (applicationIsQuitting)
            {
                return null;
            }

            lock (_lock)
            {
                // Unity's == null is also true for a destroyed object, so a lookup runs again.
                if (_instance == null)
                {
                    // Find existing instance
                    _instance = (T)FindObjectOfType(typeof(T));

                    // Failsafe if there's somehow more than one instance of the class
                    if (FindObjectsOfType(typeof(T)).Length > 1)
                    {
                        // With several instances, the one FindObjectOfType returned is used and
                        // nothing is created.
                        return _instance;
                    }

                    // Make a new object if needed
                    if (_instance == null)
                    {
                        GameObject singleton = new GameObject();
                        _instance = singleton.AddComponent<T>();
                        singleton.name = "(singleton) " + typeof(T).ToString();

                        // Only a created instance is kept across scene loads; a found one is not.
                        DontDestroyOnLoad(singleton); // Singletons stay through scene change
                    }
                }
                return _instance;
            }
        }
    }

    private static bool applicationIsQuitting = false;

    private void OnApplicationQuit()
    {
        applicationIsQuitting = true;
    }

    public void OnDestroy()
    {
    }
}
