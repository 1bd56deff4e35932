using System.Collections.Generic;

/// <summary>
/// What one entity has done to others, per kind (killed, targeted, damaged), plus the objective
/// marks already counted for it, so each objective counts an entity at most once.
/// </summary>
public class EntityTrackingHistory
{
    private Dictionary<EntityTrackingType, List<EntityBase>> mRecords = new Dictionary<EntityTrackingType, List<EntityBase>>();
    private Dictionary<EntityTrackingType, HashSet<string>> mObjectiveMarks = new Dictionary<EntityTrackingType, HashSet<string>>();

    /// <summary>
    /// An entity is recorded once per kind however often it is registered again.
    /// </summary>
    public void RegisterEntity(EntityTrackingType type, EntityBase entity)
    {
        List<EntityBase> records;
        if (!mRecords.TryGetValue(type, out records))
        {
            records = new List<EntityBase>();
            mRecords.Add(type, records);
        }

        if (!records.Contains(entity))
        {
            records.Add(entity);
        }
    }

    public bool IsEntityRegistered(EntityTrackingType type, EntityBase entity)
    {
        List<EntityBase> records;
        return mRecords.TryGetValue(type, out records) && records.Contains(entity);
    }

    /// <summary>
    /// Counts the recorded entities of this kind that are of any of the given entity types.
    /// </summary>
    public int GetRecordCountForType(EntityTrackingType type, EntityType entityType)
    {
        int count = 0;
        List<EntityBase> records;
        if (mRecords.TryGetValue(type, out records))
        {
            foreach (EntityBase entity in records)
            {
                if (entity.IsOfType(entityType))
                {
                    count++;
                }
            }
        }
        return count;
    }

    public void MarkForObjective(EntityTrackingType type, string objectiveId)
    {
        HashSet<string> marks;
        if (!mObjectiveMarks.TryGetValue(type, out marks))
        {
            marks = new HashSet<string>();
            mObjectiveMarks.Add(type, marks);
        }
        marks.Add(objectiveId);
    }

    public bool IsMarkedForObjective(EntityTrackingType type, string objectiveId)
    {
        HashSet<string> marks;
        return mObjectiveMarks.TryGetValue(type, out marks) && marks.Contains(objectiveId);
    }
}
