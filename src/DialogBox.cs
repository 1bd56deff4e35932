using UnityEngine;

public class DialogBox : MonoBehaviour {
	
	public string Title;
	public string Message;
	public GameObject NextObject;
	
	/// <summary>
	/// Turns the nearest space at or before each charsPerLine boundary into a newline. A newline
	/// already inside the window restarts the count after it. A message no longer than charsPerLine
	/// is returned unchanged.
	/// </summary>
	public string LineBreaks( string message, int charsPerLine )
	{
		string output = message;
		if( message.Length > charsPerLine )
		{
			bool complete = false;
			int lineIndex = charsPerLine;
			int lineStart = 0;
			while( !complete )
			{
				// The character after the end of the line is a space, so we can just cut the line there
				if( output[lineIndex] == ' ' )
				{
					// but if there's already a line break in the following text, honor that instead.
					int lbIndex = output.Substring(lineStart, charsPerLine).IndexOf("\n");
					if (lbIndex != -1) 
					{
						lineStart += (lbIndex + 2);
						lineIndex = lineStart + charsPerLine;
						if( lineIndex >= output.Length )
						{
							complete = true;
						}
					}
					else 
					{
						lineStart = lineIndex + 2;
						output = output.Remove(lineIndex,1);
						output = output.Insert(lineIndex,"\n");
						lineIndex = lineStart + charsPerLine;
						if( lineIndex >= output.Length )
						{
							complete = true;
						}
					}
				}
				else // If it's not a space, move back a character until we find one, then break
				{
					lineIndex--;
					if( lineIndex < lineStart )
					{
						// No space in this window, so break at the next space after it instead
						int nextSpace = output.IndexOf(' ', lineStart + charsPerLine);
						if( nextSpace == -1 )
						{
							complete = true;
						}
						else
						{
							lineIndex = nextSpace;
						}
					}
				}
			}
		}
		return output;
	}

	// Use this for initialization
	void Start () {
		// Expects at least two GUIText children: the first gets the title and the second the
		// message, in hierarchy order.
		GUIText[] guis = base.gameObject.GetComponentsInChildren<GUIText>();
		guis[0].text = Title;
		// Converts literal backslash-n typed in the inspector into real line breaks before
		// wrapping, so the wrap step sees them.
		Message = Message.Replace("\\n", "\n"); // Fix newslines so we don't have to use the UGLY j2k slashes
		Message = LineBreaks(Message, 50); // Wordwrap at some normal size
		guis[1].text = Message;
	}
		
	// Update is called once per frame
	void Update () 
	{
		// Any left click closes this box and activates NextObject when one is set.
		if (Input.GetMouseButtonDown(0))
		{
			if( NextObject != null )
				NextObject.SetActive(true);
			this.gameObject.SetActive(false);
		}		
	}
}
