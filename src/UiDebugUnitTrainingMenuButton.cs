/*
 * Fills four labels for a debug unit training entry and runs the stored callback on press; the
 * callback must be set through Initialize before any press.
 */
using UnityEngine;
using System;

public class UiDebugUnitTrainingMenuButton : MonoBehaviour
{
    public UILabel UnitNameLabel;
    public UILabel UnitLevelLabel;
    public UILabel TrainingCostLabel;
    public UILabel BuildCostLabel;

    private Action mCallback;

    public void Initialize(string unitName, string unitLevel, string trainingCost, string buildCost, Action callback)
    {
        this.UnitNameLabel.text = unitName;
        this.UnitLevelLabel.text = unitLevel;
        this.TrainingCostLabel.text = trainingCost;
        this.BuildCostLabel.text = buildCost;

        this.mCallback = callback;
    }

    public void OnButtonPressed()
    {
        this.mCallback();
    }
}
