using UnityEngine;

/// Attach this script as a parent to the fps text.
public class DebugFPS : MonoBehaviour
{
    public float updateInterval = 0.5F;
    
    private float accum = 0.0f; // FPS accumulated over the interval
    private int frames = 0; // Frames drawn over the interval
    private float timeleft; // Left time for current interval
    private bool mDebugFPSEnabled = false;
    
    void Start()
    {
        // Without a GUIText on this object the component turns itself off and never registers the
        // menu entry.
        if(!guiText)
        {
            enabled = false;
            return;
        }
        timeleft = updateInterval;  
        
        World world = World.GetInstance();
        
        if(world && (world.DebugMenu != null))
        {
            // Adds a "Toggle FPS" entry under the "Render" debug menu; each press flips
            // mDebugFPSEnabled.
            world.DebugMenu.RegisterDebugMenuItem("Render", "Toggle FPS", new DebugMenu.DebugCallback(ToggleFPS), true);
        }
    }
    
    void Update()
    {
    }
    
    private void ToggleFPS(DebugMenuButtonInfo buttonInfo)
    {
        mDebugFPSEnabled = !mDebugFPSEnabled;
    }
}
