using UnityEngine;
/// <summary>
/// A singleton is a pattern that most developers use when they want to access an object without having to search things every time.
/// This object has a static variable that will hold the object in question.
/// </summary>
/// <typeparam name="T"> The type of the script that needs to act like a singleton. </typeparam>
public abstract class Singleton<T> : MonoBehaviour where T : Component
{
    /// <summary>
    /// A private static object of type T.
    /// </summary>
    private static T instance;
    /// <summary>
    /// Finds an existing T in the scene on first access, or creates a new GameObject named after
    /// the type to hold one.
    /// </summary>
    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
                if (instance == null)
                {
                    GameObject gameObject = new GameObject();
                    gameObject.name = typeof(T).Name;
                    instance = gameObject.AddComponent<T>();
                }
            }
            return instance;
        }
    }

    /// <summary>
    /// Awake is called when the script instance is being loaded.
    /// If an instance of the object has already been set, then no other instance of the object should exist and thus it should be destroyed.
    /// </summary>
    protected virtual void Awake()
    {
        // Instance may already hold this object if another script read it before this Awake.
        if (instance == null || instance == this)
        {
            instance = this as T;
            // DontDestroyOnLoad only applies in play mode, so it is skipped when Awake runs in the
            // editor.
            if (Application.isPlaying)
                DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            // This removes the whole duplicate GameObject, including any other components on it.
            Destroy(gameObject);
        }
    }
}
