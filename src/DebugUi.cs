/*
 * Shows client, server, account and endpoint details on labels in debug builds and hides those
 * labels in other builds; Refresh replaces the change list label with the text of the "cl"
 * resource.
 */
using UnityEngine;

public class DebugUi : MonoBehaviour
{
    public UILabel ChangeListLabel;
    public UILabel ServerClLabel;
	public UILabel AccountIdLabel;

	public GameObject DEBUG_RaidOverrideOpponent;
	
    private void Start ()
    {
        // Debug.isDebugBuild picks the branch, so release players never see version or account
        // details.
        if(Debug.isDebugBuild)
        {
            this.ChangeListLabel.gameObject.SetActive(true);
			this.AccountIdLabel.gameObject.SetActive(true);

            string format = TorviVia.UISpriteManager.Instance.Missing.texture.format.ToString();
            this.ChangeListLabel.text = 
				"C: " + Version.ClientVersion;
            this.ServerClLabel.text =
                "S: " + Version.ServerVersion;

			if(AccountIdLabel != null)
			{
				AccountIdLabel.text = "AccountId: " + SundownEncryptedPlayerPrefs.GetAccountId() + "\n" + GameConfig.Instance().GetServerEndpoint ();
			}

        }
        else
        {
            this.ChangeListLabel.gameObject.SetActive(false);
            this.AccountIdLabel.gameObject.SetActive(false);
            this.ServerClLabel.gameObject.SetActive(false);
        }
    }

    public void Refresh()
    {
        // Refresh requires a TextAsset named "cl" under a Resources folder.
        TextAsset clAsset = (TextAsset)Resources.Load("cl", typeof(TextAsset));        
        string format = TorviVia.UISpriteManager.Instance.Missing.texture.format.ToString();
        this.ChangeListLabel.text = clAsset.text;
    }

}
