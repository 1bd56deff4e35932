using UnityEngine;
using System;
using TorviVia;

/// <summary>
/// Component to show a category in the store.
/// </summary>
public class ScriptShowStoreCategoryComponent : ScriptComponent
{
    private string mBuildingCategory;

    public ScriptShowStoreCategoryComponent(ScriptArguments args) : base(args)
    {
        mBuildingCategory = Convert.ToString(args.Args[0]);
    }

    public override void Start()
    {
        ShowStoreCategory();
    }

    /// <summary>
    /// Component will wait for the store to be displayed before showing category.
    /// </summary>
    public override void Evaluate()
    {
        ShowStoreCategory();
    }

    private void ShowStoreCategory()
    {
        if ((!Complete) && ScriptManager.Store.gameObject.activeSelf)
        {
            ScriptManager.Store.ShowCategory(mBuildingCategory);         // show page

            Complete = true;        // done (we don't need to wait)
        }
    }
}
