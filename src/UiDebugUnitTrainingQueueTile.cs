/*
 * Shows one debug training queue entry with unit name, group count, training slots and progress.
 * Its exit button removes that unit definition from the barracks queue.
 */
using UnityEngine;

public class UiDebugUnitTrainingQueueTile : MonoBehaviour
{
    private Barracks.TrainingGroup UnitTrainingGroup;
    private UnitDefinition UnitDefinition;
    private Barracks mBarracks;

    public UILabel CategoryNameLabel;
    public UILabel GroupCountLabel;
    public UILabel TrainingSlotsLabel;

    public UiProgressBarBasic ProgressBar;

    public void Initialize(Barracks.TrainingGroup group, UnitDefinition definition, Barracks barracks, float progress)
    {
        this.UnitTrainingGroup = group;
        this.UnitDefinition = definition;
        this.mBarracks = barracks;

        this.CategoryNameLabel.text = definition.Name;
        // Shows the count as "x " followed by the number, for example "x 4".
        this.GroupCountLabel.text = "x " + group.Count;
        this.TrainingSlotsLabel.text = "" + definition.TrainingSlots;
        this.ProgressBar.SetProgress(progress);
    }

    public void OnExitButtonPressed()
    {
        // Removal is requested by unit definition, not by the specific training group.
        this.mBarracks.RemoveFromQueue(this.UnitDefinition);
    }
}
