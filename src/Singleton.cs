/*
 * Base class that gives each subclass one static instance; persistent copies keep the first and
 * destroy later duplicates, while non-persistent ones overwrite it.
 */
using UnityEngine;

public class Singleton<Instance> : MonoBehaviour where Instance : Singleton<Instance>
{
    public bool isPersistant = true;
    public static Instance instance;

    public virtual void Awake()
    {
        if (!isPersistant)
        {
            instance = this as Instance;
            return;
        }
        
        if (!instance)
        {
            instance = this as Instance;
        }
        else
        {
            print("DESTROY SINGLETON " + gameObject.name);
            Destroy(gameObject);
        }
        // The object is detached to the scene root because DontDestroyOnLoad applies to root
        // objects.
        transform.parent = null;
        DontDestroyOnLoad(gameObject);        
    }
}
