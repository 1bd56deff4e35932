using UnityEngine;
using Assets.Scripts.AutomationServer;

public class TestAutomationManager : MonoBehaviour
{
    public TestAutomationManager()
    {
    }

    /// <summary>
    /// Never read or written in the shown code.
    /// </summary>
    static bool mIsInitialized = false;

    // Use this for initialization
    public void Start ()
    {

    }
}
