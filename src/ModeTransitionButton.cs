using UnityEngine;

// Temporary debug class, used to make it easy to transition modes via
// on-screen buttons while testing input mode implementations.
public class ModeTransitionButton : MonoBehaviour
{
    public CurrentGameMode CurrentGameMode;
    public GameModeBase TargetMode;

    public int YPosition;
    public int XPosition;
    public string Text;
    public int Width = 160;
    public int Height = 160;
    
	void Start()
    {
		
	}

    void Stop()
    {

    }
	
	void Update()
    {
		
	}

    void OnGUI()
    {
        // The Y position is measured up from the bottom of the screen, since GUI coordinates start
        // at the top.
        if(GUI.Button(new Rect(XPosition, Screen.height-YPosition, Width, Height), Text))
        {
            CurrentGameMode.TransitionToMode(TargetMode);
        }
    }
}
