/*
 * Turns a remaining duration in minutes into a price by linear interpolation inside configured
 * ranges, grouped by category. PricingVariables is a lazily created singleton filled by ParseJson,
 * which clears it and then builds one PricingCategory per named category. GetPrice routes by
 * category or by resource type, and returns 0 for unknown categories, non-positive values, or
 * resource types other than ammo and steel.
 */
using UnityEngine;
using System.Collections.Generic;

/* In this class, we keep track of all pricing variables and give handy lookups for pricing various aspects of the game. */

public class PricingCategory
{
	public class PriceRange
	{
		public int MinDuration { get; set; }
		public int MaxDuration { get; set; }
		public int DurationSpan { get { return MaxDuration - MinDuration; } }
		public int MinPrice { get; set; }
		public int MaxPrice { get; set; }
		public int PriceSpan { get { return MaxPrice - MinPrice; } }
	}
	
	List<PriceRange> mPriceRanges = new List<PriceRange>();
	
	public List<PriceRange> PriceRanges { get { return mPriceRanges; } }
	
	/// <summary>
	/// Picks the first range, in list order, with MinDuration &lt;= minutes &lt; MaxDuration, or
	/// else the last range, which extrapolates. For example, with range 0–60 and price 1–10, 30
	/// minutes gives 1 + ceil(9 × 0.5) = 6, and 90 minutes gives 1 + ceil(13.5) = 15.
	/// </summary>
	public int GetPrice(int minutesRemaining)
	{
		if (mPriceRanges.Count == 0 || minutesRemaining <= 0)
			return 0;

		PriceRange targetRange = null;
		foreach (PriceRange range in mPriceRanges)
		{
			if (minutesRemaining >= range.MinDuration
				 && minutesRemaining < range.MaxDuration)
			{
				targetRange = range;
				break;
			}
		}
		
		if (targetRange == null)
		{
			targetRange = mPriceRanges[mPriceRanges.Count - 1];
		}
		
		int durationOffset = minutesRemaining - targetRange.MinDuration;
		float durationPercentage = (float)durationOffset / (float)targetRange.DurationSpan;
		int price = targetRange.MinPrice + Mathf.CeilToInt(targetRange.PriceSpan * durationPercentage);
	

		return price;
	}
}

public class PricingVariables
{
	public enum Category 
	{
		Buildings,
		Units,
		Recruiters,
		AmmoToPC,
		SteelToPC,
	}
	
	public class CategoryUtils : EnumUtils<Category> { }
	
	// Define all the price categories here

	Dictionary<Category, PricingCategory> mCategories = new Dictionary<Category, PricingCategory>();

	// singleton 
	private static PricingVariables mInstance = null;
	public static PricingVariables Instance() 
	{
		if(mInstance == null) 
			mInstance = new PricingVariables();
		return mInstance;
	}	
	
	public int GetPrice(Category category, int value)
	{
		if (!mCategories.ContainsKey(category))
			return 0;
		
		return mCategories[category].GetPrice(value);
	}
	
	public int GetPrice(ResourceType type, int value)
	{
		if (value > 0)
		{
			switch (type)
			{
				case ResourceType.Ammo:
					return GetPrice(Category.AmmoToPC, value);
				case ResourceType.Steel:
					return GetPrice(Category.SteelToPC, value);
			}
		}
		return 0;
	}

	public void ClearVariables() 
	{
		mCategories.Clear();
	}
	
	public void ParseJson(List<object> categories) 
	{
		ClearVariables();
		if(categories != null) 
		{
			foreach(object var in categories) {
				Dictionary<string,object> dict = var as Dictionary<string,object>;
				if(dict != null) {
					string tempStr = null;
					object varTemp = null;
					
					dict.TryGetValue("Name", out varTemp);
					tempStr = System.Convert.ToString( varTemp );
				
					Category category = EnumUtils<Category>.FromString( tempStr );
					// A repeated category name keeps the first entry's ranges.
					if (!mCategories.ContainsKey( category ))
					{
						PricingCategory pricingCategory = new PricingCategory();
						dict.TryGetValue("Ranges", out varTemp);
						// With no "Ranges" list, the category has no ranges and prices everything
						// at 0.
						List<object> rangeList = varTemp as List<object>;
						if (rangeList != null)
						{
							foreach (object rangeObj in rangeList)
							{
								Dictionary<string,object> rangeDict = rangeObj as Dictionary<string,object>;
								if (rangeDict != null)
								{
									PricingCategory.PriceRange range = new PricingCategory.PriceRange();
									
									// A missing key converts null to 0. Ranges keep their JSON
									// order, which decides the first match in GetPrice.
									rangeDict.TryGetValue("dmin", out varTemp);
									range.MinDuration = System.Convert.ToInt32(varTemp);
									rangeDict.TryGetValue("dmax", out varTemp);
									range.MaxDuration = System.Convert.ToInt32(varTemp);
									rangeDict.TryGetValue("pmin", out varTemp);
									range.MinPrice = System.Convert.ToInt32(varTemp);
									rangeDict.TryGetValue("pmax", out varTemp);
									range.MaxPrice = System.Convert.ToInt32(varTemp);
									
									pricingCategory.PriceRanges.Add(range);
								}
						    }
						}
						mCategories.Add(category, pricingCategory);
					}
				}	
			}
		}
    }
}
