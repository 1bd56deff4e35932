/*
 * Adds a single rescue helicopter reference to an inherited unit list. AddRescueHelicopter first
 * destroys any existing helicopter, then creates a new one through the inherited unit factory near
 * (30, 30). Hiding only deactivates the helicopter and keeps the reference; destroying also
 * removes the object and clears the reference.
 */
using System;
using UnityEngine;

public class HumanTroops : UnitList
{
    public HumanTroops() : base() { }

    public void HideRescueHelicopter()
    {
        if (RescueHelicopter != null)
        {
            RescueHelicopter.gameObject.SetActive(false);
            RescueHelicopter.EntityState.Active = false;
        }
    }

    public void DestroyRescueHelicopter()
    {
        if (RescueHelicopter != null)
        {
            RescueHelicopter.gameObject.SetActive(false);
            RescueHelicopter.EntityState.Active = false;

            // The helicopter is deactivated first, so it is already inactive for the rest of this
            // frame until Unity carries out the destroy.
            UnityEngine.Object.Destroy(RescueHelicopter.gameObject);
        }
        RescueHelicopter = null;
    }

    public void AddRescueHelicopter(EntityGroup group)
    {
        // Keeps at most one helicopter alive.
        DestroyRescueHelicopter();

        // Each offset is drawn in [-5, 5) from the shared seeded generator, so spawning uses up
        // two values from its sequence.
        Vector2 spawnLocation = new Vector2(30.0f + World.Instance.AIEngine.RandomRange(-5.0f, 5.0f), 
                                            30.0f + World.Instance.AIEngine.RandomRange(-5.0f, 5.0f));
        UnitBase newRescueHelicopter = mUnitFactory.CreateUnit("RescueHelicopter", 1, spawnLocation, group, 0L);

        newRescueHelicopter.EntityState.Active = true;
        RescueHelicopter = newRescueHelicopter;
    }

    public UnitBase RescueHelicopter { get; set; }
}
