/*
 * Static UI helpers plus a lazily created singleton holding shared text and tint colors.
 * GetSpritePrefixForDecoyBacking maps a decoy asset id to a sprite prefix, and
 * GetRequiredBarracksLevelForUnit looks up a unit's level-1 definition in the template model.
 * Instance builds the single object on its first call and fills every color property before
 * returning it.
 */
using UnityEngine;

public class UiUtil
{
	public static string GetSpritePrefixForDecoyBacking(string assetId)
	{
		// Ids without a case, for example "2" or "8", get the same prefix as "1".
		switch(assetId)
		{
		case "1":
			return "ui_panel_decoy_IceCream";
		case "3":
			return "ui_panel_decoy_Police";
		case "4":
			return "ui_panel_decoy_PumpJack";
		case "5":
			return "ui_panel_decoy_Disco";
		case "6":
			return "ui_panel_decoy_Garage";
		case "7":
			return "ui_panel_decoy_Gas";
		case "9":
			return "ui_panel_decoy_Fire";
		}

		return "ui_panel_decoy_IceCream";
	}

	public static int GetRequiredBarracksLevelForUnit(UnitDefinition definition)
	{
		// Reads LaboratoryLevel from the level-1 definition of the template with the unit's name,
		// whatever level the passed definition has.
		return UnitTemplateModel.Instance().GetTemplateByName(definition.Name).FindDefinitionByLevel(1).LaboratoryLevel;
	}

	private void InitializeConstants()
	{
		// Each component is a float between 0 and 1.
		ColorTextStandard = new Color(0.97647f, 0.8588235f, 0.09411765f);
		ColorTextOutlineStandard = new Color(0.396f, 0.02745f, 0.19216f);
		ColorTextDisabled = new Color(0.6863f, 0.6823f, 0.662745f);
		ColorTextOutlineDisabled = new Color(0f, 0f, 0f);
		ColorTextAlert = new Color(1f, 0.196078f, 0f);
		ColorTextOutlineAlert = new Color(0.396f, 0.02745f, 0.1921569f);
		ColorTextOutlineYouWonAlert = new Color(0.015686f, 0.3372549f, 0.0039215684f);
		ColorTextOutlineYouLostAlert = new Color(0.50196f, 0.0783137f, 0.06666667f);
		ColorTintWetEffect = new Color(0.607843f, 0.768627f, 1f);
		ColorTintZombifyEffect = new Color(0.043137f, 0.964705f, 0.980392f);
	}

	/// <summary>
	/// The constructor is private, so only Instance creates the object.
	/// </summary>
	private UiUtil() { }

	public static UiUtil Instance()
	{
		if(mInstance == null)
		{
			mInstance = new UiUtil();
			// Runs right after construction, so the color properties already hold their values by
			// the time any caller receives the instance.
			mInstance.InitializeConstants();
		}
		return mInstance;
	}

	private static UiUtil mInstance = null;

	/// <summary>
	/// The setters are private, so the colors are fixed once InitializeConstants has run.
	/// </summary>
	public Color ColorTextStandard
	{
		get;
		private set;
	}
	
	public Color ColorTextOutlineStandard
	{
		get;
		private set;
	}

	public Color ColorTextDisabled
	{
		get;
		private set;
	}

	public Color ColorTextOutlineDisabled
	{
		get;
		private set;
	}
	
	public Color ColorTextAlert
	{
		get;
		private set;
	}

	public Color ColorTextOutlineAlert
	{
		get;
		private set;
	}
	
	public Color ColorTextOutlineYouWonAlert
	{
		get;
		private set;
	}

	public Color ColorTextOutlineYouLostAlert
	{
		get;
		private set;
	}

	public Color ColorTintWetEffect
	{
		get;
		private set;
	}

	public Color ColorTintZombifyEffect
	{
		get;
		private set;
	}
}
