using UnityEngine;

public class HordeCounter : MonoBehaviour {
	
	ZombieHorde mHorde;
	
	// Use this for initialization
	void Start () {

		// Looked up once; if no "Horde" object exists at start, Find returns null and GetComponent
		// throws here.
		mHorde = GameObject.Find("Horde").GetComponent<ZombieHorde>();
	}
	
	// Update is called once per frame
	void Update () {
	
		if (mHorde != null)
		{
			// Looked up every frame.
			GUIText text = this.GetComponentInChildren(typeof(GUIText)) as GUIText;
			text.text = mHorde.Units.Count.ToString();
		}
	}

}
