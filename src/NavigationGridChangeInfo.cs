/*
 * Records why a navigation grid refresh happened: each entity and kind of change that requested
 * it, plus the frame it was requested or applied in.
 */
using UnityEngine;
using System.Collections.Generic;

public class NavigationGridChangeInfo
{
    private List<ChangeSource> mChangeSources = new List<ChangeSource>();

    public class ChangeSource
    {
        public ChangeSource(EntityBase sourceEntity, ChangeType changeType)
        {
            ChangeType = changeType;
            SourceEntity = sourceEntity;
        }

        public ChangeType ChangeType { get; set; }

        public EntityBase SourceEntity { get; set; }
    }
    
    public NavigationGridChangeInfo()
    {
    }
    
    public int UpdateFrame { get; set; }

    public List<ChangeSource> ChangeSources
    {
        get
        {
            return mChangeSources;
        }
    }

    /// <summary>
    /// Sources are appended in call order with no duplicate check, so an entity requested twice is
    /// listed twice.
    /// </summary>
    public void AddChangeSource(ChangeSource source)
    {
        mChangeSources.Add(source);
    }
}
