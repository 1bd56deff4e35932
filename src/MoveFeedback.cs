/*
 * Shows placement feedback around a building being moved: four arrows just outside its footprint,
 * a skirt grid under it, and, for buildings that stack on top of others, pooled indicators over
 * every free base they could stack on. UpdateBuilding sets scale, position, sorting order and
 * skirt visibility on every call. It builds stack indicators only when the building differs from
 * the last one seen. SetActive(false) returns the indicators to the pool and forgets the building,
 * so the next UpdateBuilding builds them again. Awake must run first, since it fills the sprite
 * list used by SetSortingOrder.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class MoveFeedback : MonoBehaviour
{
    public GameObject MoveArrowN;
    public GameObject MoveArrowE;
    public GameObject MoveArrowS;
    public GameObject MoveArrowW;

    /// <summary>
    /// Filled with inactive children too (the true argument), so arrows that are currently hidden
    /// still get their sorting order updated.
    /// </summary>
    private List<SpriteRenderer> mSprites;
    /// <summary>
    /// The building the stack indicators were last built for; compared by reference so indicators
    /// are fetched once per building rather than on every update.
    /// </summary>
    private BuildingBase mBuilding;

    public MoveSkirt MoveSkirt;

    public PrefabGameObjectPool WeaponStackIndicatorPool;
    /// <summary>
    /// Indicators taken from WeaponStackIndicatorPool; they stay owned here until SetActive(false)
    /// releases them back to the pool.
    /// </summary>
    private List<WeaponStackIndicator> mActiveWeaponStackIndicators;    

    public void Awake()
    {
        mSprites = new List<SpriteRenderer>(GetComponentsInChildren<SpriteRenderer>(true));
        mActiveWeaponStackIndicators = new List<WeaponStackIndicator>();
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
        MoveSkirt.SetActive(active);

        if (!active)
        {
            // Clearing this makes the next UpdateBuilding treat even the same building as new, so
            // its indicators are rebuilt after the release below.
            mBuilding = null;
            if (mActiveWeaponStackIndicators != null)
            {
                foreach (WeaponStackIndicator i in mActiveWeaponStackIndicators)
                {
                    WeaponStackIndicatorPool.Release(i.gameObject);
                }

                mActiveWeaponStackIndicators.Clear();
            }
        }
    }

    public void UpdateBuilding(BuildingBase building, bool showSkirt)
    {
        SetScale(building);
        SetCell(building.EntityState.CurrentCell, building.EntityState.CenterCell, building.EntityState.EntranceOffset);
        // One below the building's own order, so the arrows and skirt draw behind the building
        // sprite.
        SetSortingOrder(building.SpriteState.SpriteRenderer.sortingOrder - 1);

        MoveSkirt.SetVisible(showSkirt);

        if (mBuilding != building)
        {
            // Figure out if this building would be stackable if it were its current location, and if so,
            // show an indicator of where it stacks.

            if (building.GetStackType() == BuildingBase.StackType.StackType_Top)
            {                
                List<BuildingBase> buildings = World.Instance.BuildingList.Buildings;

                foreach (BuildingBase b in buildings)
                {
                    // A base qualifies only if it stacks as a base, has nothing on top, is not
                    // under construction, and has the same StackWidth as the moved building.
                    if (b.GetStackType() == BuildingBase.StackType.StackType_Base &&
                        b.StackTop == null &&
                        !b.IsUnderNewConstruction &&
                        building.EntityDefinition.StackWidth == b.EntityDefinition.StackWidth &&
                        WeaponStackIndicatorPool != null)
                    {
                        WeaponStackIndicator w = WeaponStackIndicatorPool.Fetch<WeaponStackIndicator>();

                        if (null != w)
                        {
                            // Find the kind of base this is sitting on.
                            if (building.EntityDefinition.Name == "Howitzer")
                            {
                                w.SetCannonMode();
                            }
                            else
                            {
                                w.SetMachineGunMode();
                            }

                            // Parented to the world rather than to this feedback object, so the
                            // markers stay over their bases while the moved building follows
                            // input.
                            w.transform.parent = World.Instance.gameObject.transform;
                            mActiveWeaponStackIndicators.Add(w);

                            // Placed at the base's current cell plus its StackAnchor1 offset,
                            // which is where a top piece would attach.
                            w.transform.position = World.Instance.GridToWorldPosition(b.EntityState.CurrentCell + b.EntityDefinition.StackAnchor1);
                        }
                    }
                }
            }

            mBuilding = building;
        }

    }    

    public void SetCell(Vector2 currentCell, Vector2 centerCell, Vector2 entranceCell)
    {
        // The feedback root sits at the building's center cell, while the skirt is placed from the
        // current cell.
        gameObject.transform.localPosition = World.GetInstance().GridToWorldPosition(centerCell);

        MoveSkirt.SetCell(currentCell, entranceCell);
    }

    public void SetScale(BuildingBase building)
    {
        float width = building.EntityDefinition.Width;
        float height = building.EntityDefinition.Height;
        Vector2 entranceOffset = building.EntityState.EntranceOffset;

        float offsetX = 0;
        float offsetY = 0;

        // Non-road buildings other than intersections get one extra cell on every side. A 2x3
        // building becomes 4x5, so the E/W arrows sit 2 cells from center and the N/S arrows sit
        // 2.5 cells from center.
        if (!building.IsOfType(EntityType.RoadPlaceable) && !building.EntityDefinition.Name.Contains("Intersection"))
        {
            height += 2;
            width += 2;
        }

        MoveArrowN.transform.localPosition = World.GetInstance().GridToWorldOffset(0 + offsetX, height / 2 + offsetY);
        MoveArrowS.transform.localPosition = World.GetInstance().GridToWorldOffset(0 + offsetX, -height / 2 + offsetY);
        MoveArrowE.transform.localPosition = World.GetInstance().GridToWorldOffset(width / 2 + offsetX, 0 + offsetY);
        MoveArrowW.transform.localPosition = World.GetInstance().GridToWorldOffset(-width / 2 + offsetX, 0 + offsetY);

        MoveSkirt.SetScale(building);
    }

    public void SetTint(Color color)
    {
        MoveSkirt.SetTint(color);
    }

    public void SetSortingOrder(int order)
    {
        foreach (SpriteRenderer renderer in mSprites)
        {
            renderer.sortingOrder = order;
        }
        MoveSkirt.SetSortingOrder(order);
    }

    public void DropBuilding(BuildingBase building)
    {
        // The sorting order is only recomputed when a building is given; the skirt is hidden in
        // either case.
        if (building)
        {
            SetSortingOrder(building.SpriteState.SpriteRenderer.sortingOrder - 1);
        }

        MoveSkirt.SetVisible(false);
    }
}
