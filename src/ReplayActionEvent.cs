/*
 * Holds one replay step (its action, the frame it happened on and its named arguments) and turns
 * it into a plain dictionary for JSON storage and back. The argument constructor stamps the
 * current World.FrameCount; the empty one leaves everything for Deserialize to fill.
 */
using System;
using System.Collections.Generic;

public class ReplayActionEvent
{
    #region Properties

    public ReplayAction ReplayAction
    {
        get;
        set;
    }
    
    public int Frame
    {
        get;
        set;
    }

    public Dictionary<string, object> Arguments
    {
        get;
        set;
    }

    #endregion

    #region Constructors
    public ReplayActionEvent (ReplayAction action, Dictionary<string, object> arguments)
    {
        ReplayAction = action;
        Arguments = arguments;
        Frame = World.FrameCount;
    }

    public ReplayActionEvent()
    {
    }
    #endregion

    #region Public Methods
    public Dictionary<string, object> Serialize()
    {
        Dictionary<string, object> data = new Dictionary<string, object>();

        // The action is stored by enum name, which Enum.Parse reverses; renaming a member breaks
        // older replays.
        data.Add("Type", ReplayAction.ToString());
        data.Add("Frame", Frame);
        data.Add("Arguments", Arguments);

        return data;
    }

    public void Deserialize(Dictionary<string, object> data)
    {
        object value = null;
        data.TryGetValue("Type", out value);
        ReplayAction = (ReplayAction)Enum.Parse(typeof(ReplayAction), value as string);
        data.TryGetValue("Frame", out value);
        Frame = Convert.ToInt32(value);
        data.TryGetValue("Arguments", out value);
        Arguments = (Dictionary<string, object>)value;
    }
    #endregion
}
