using System;

using TorviVia;

/// <summary>
/// Models an instance of an occurrence that drives the presentation of an objective notification.
/// </summary>
public class ObjectiveNotificationOccurrence {
    /// <summary>
    /// The type of this objective notification occurrence {NEW_OBJECTIVES|OBJECTIVE_PROGRESS|OBJECTIVE_COMPLETION}
    /// </summary>
    public UIObjectiveNotification.ObjectiveNotificationType Type {
        get { return this.mType; }
        private set { this.mType = value; }
    }
    private UIObjectiveNotification.ObjectiveNotificationType mType;

    /// <summary>
    /// For occurrence type NEW_OBJECTIVES, the number of new objectives
    /// </summary>
    public int NumNewObjectives;

    /// <summary>
    /// For occurrence type OBJECTIVE_PROGRESS and OBJECTIVE_COMPLETION, the reference objective instance that drove this occurrence
    /// </summary>
    public Objective ReferredObjective;

    /// <summary>
    /// Callback to invoke when this notification occurrence's notifier is selected. Generally for NEW_OBJECTIVES occurrences.
    /// </summary>
    public Action SelectionCallbackNoParams;

    /// <summary>
    /// Callback to invoke when this notification occurrence's notifier is selected. Generally for OBJECTIVE_PROGRESS/OBJECTIVE_COMPLETION occurrences.
    /// </summary>
    public Action<Objective> SelectionCallbackObjectiveSpecific;

    /// <summary>
    /// Only the factory methods fill the payload fields, so an occurrence built here directly
    /// carries no objective count, objective or callback.
    /// </summary>
    public ObjectiveNotificationOccurrence(UIObjectiveNotification.ObjectiveNotificationType type) {
        this.Type = type;
    }

    public static ObjectiveNotificationOccurrence CreateOccurrenceNewObjectives(int numNewObjectives, System.Action selectionCallback) {
        return new ObjectiveNotificationOccurrence(UIObjectiveNotification.ObjectiveNotificationType.NEW_OBJECTIVES) {
            NumNewObjectives = numNewObjectives,
            SelectionCallbackNoParams = selectionCallback
        };
    }

    public static ObjectiveNotificationOccurrence CreateOccurrenceObjectiveProgress(Objective objective, Action<Objective> selectionCallback) {
        return new ObjectiveNotificationOccurrence(UIObjectiveNotification.ObjectiveNotificationType.OBJECTIVE_PROGRESS) {
            ReferredObjective = objective,
            SelectionCallbackObjectiveSpecific = selectionCallback
        };
    }

    public static ObjectiveNotificationOccurrence CreateOccurrenceObjectiveCompletion(Objective objective, Action<Objective> selectionCallback) {
        return new ObjectiveNotificationOccurrence(UIObjectiveNotification.ObjectiveNotificationType.OBJECTIVE_COMPLETION) {
            ReferredObjective = objective,
            SelectionCallbackObjectiveSpecific = selectionCallback
        };
    }

    /// <summary>
    /// A NEW_OBJECTIVES occurrence has no referred objective, so showing it records nothing as
    /// viewed.
    /// </summary>
    public void OnDisplay() {
        if (this.ReferredObjective != null) {
            this.ReferredObjective.UpdateLastValueViewed();
        }
    }

    /// <summary>
    /// Both callbacks fire if both are set, the no-parameter one first. The objective-specific one
    /// receives ReferredObjective, which can be null.
    /// </summary>
    public void OnSelect() {
        if (this.SelectionCallbackNoParams != null) {
            this.SelectionCallbackNoParams();
        }
        if (this.SelectionCallbackObjectiveSpecific != null) {
            this.SelectionCallbackObjectiveSpecific(this.ReferredObjective);
        }
    }   

}
