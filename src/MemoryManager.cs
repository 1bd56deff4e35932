/*
 * Persistent component that keeps the most recently woken instance in a static field, exposed
 * through Instance and cleared when an instance is destroyed.
 */
using UnityEngine;

public class MemoryManager : MonoBehaviour
{
	public MemoryManager()
	{
	}
	
	private static MemoryManager mInstance = null;
	
	
	void Awake()
	{
		if (mInstance != null)
		{
			// attempting to create duplicated managers
		}
		
		// Assigned unconditionally, so a later Awake replaces an earlier instance.
		mInstance = this;
		
		DontDestroyOnLoad(transform.gameObject);

        MemoryManager.ConfigureLibGC();
    }
    
    void OnDestroy()
    {
		mInstance = null;	
    }

    public static void ConfigureLibGC()
    {
    }
    
    public void ReceivedMemoryWarning()
    {
    }
    
    public static MemoryManager Instance
    {
        get {
            return mInstance;
        }
    }			
}
