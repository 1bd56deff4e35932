/*
 * Picks one grid sprite whose name matches the building's footprint and places it under the
 * building. Non-road buildings other than intersections get a footprint padded by one cell on each
 * side, with the grid origin shifted down-left to match. SetScale must run before SetVisible,
 * because mSprite is only assigned there. Until then, SetCell and SetTint do nothing.
 */
using UnityEngine;
using System.Collections.Generic;

public class MoveSkirt : MonoBehaviour
{
    private List<SpriteRenderer> mSprites;
    private SpriteRenderer mSprite;
    /// <summary>
    /// Becomes (-1,-1) for padded footprints, so the grid's origin cell is one cell left of and
    /// below the building's current cell.
    /// </summary>
    private Vector2 mCellOffset = Vector2.zero;

    public void Awake()
    {
        mSprites = new List<SpriteRenderer>(GetComponentsInChildren<SpriteRenderer>(true));
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }

    public void SetCell(Vector2 currentCell, Vector2 entranceOffset)
    {
        if (mSprite)
        {
            // Placement ignores entranceOffset; only the current cell and the padding offset are
            // used.
            gameObject.transform.position = World.GetInstance().GridToWorldPosition(currentCell + mCellOffset);            
        }
    }

    public void SetVisible(bool visible)
    {
        mSprite.gameObject.SetActive(visible);
    }
    
    public void SetScale(BuildingBase building)
    {
        float width = building.EntityDefinition.Width;
        float height = building.EntityDefinition.Height;

        mCellOffset = Vector2.zero;

        if (!building.IsOfType(EntityType.RoadPlaceable) && !building.EntityDefinition.Name.Contains("Intersection"))
        {
            mCellOffset = new Vector2(-1, -1);
            width += 2;
            height += 2;
        }

        // The first child is the fallback when no child's name matches the footprint.
        mSprite = mSprites[0];

        foreach (SpriteRenderer renderer in mSprites)
        {
            renderer.gameObject.SetActive(false);

            // For a padded 2x3 building, the float sizes 4 and 5 format as "Grid4x5". Every other
            // grid is deactivated in this loop.
            if (renderer.name == "Grid" + width + "x" + height)
            {
                mSprite = renderer;
            }
        }

        mSprite.gameObject.SetActive(true);
    }

    public void SetTint(Color color)
    {
        if (mSprite)
        {
            mSprite.color = color;
        }
    }

    public void SetSortingOrder(int order)
    {
        foreach (SpriteRenderer renderer in mSprites)
        {
            renderer.sortingOrder = order;
        }
    }

}
