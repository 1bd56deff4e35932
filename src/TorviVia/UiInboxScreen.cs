using System.Collections.Generic;
using UnityEngine;

namespace TorviVia
{
    /// <summary>
    /// The inbox: raid log rows for attacks made and suffered, newest first, and the published
    /// inbox messages. Rows are built on Show and again when the loader reports new raid logs,
    /// and destroyed on Hide.
    /// </summary>
    public class UiInboxScreen : UiScreenBase
    {
        public UIGrid RaidLogGrid;
        public GameObject UiRaidLogEntryPrefab;
        public UIGrid MessageGrid;
        public GameObject UiInboxEntryPrefab;

        private UiInboxLoader mInboxLoader;
        private List<UiRaidLogEntry> mRaidLogEntries = new List<UiRaidLogEntry>();
        private List<UiInboxEntry> mMessageEntries = new List<UiInboxEntry>();

        public void Show(UiInboxLoader inboxLoader)
        {
            mInboxLoader = inboxLoader;
            // Removing before adding keeps one subscription when Show runs again.
            mInboxLoader.RaidLogsLoaded -= OnRaidLogsLoaded;
            mInboxLoader.RaidLogsLoaded += OnRaidLogsLoaded;

            gameObject.SetActive(true);
            Populate();

            AnimationState = UiAnimationStateBasic.SHOWN;
            DispatchAnimationState();
        }

        public override void Hide()
        {
            base.Hide();

            if (mInboxLoader != null)
            {
                mInboxLoader.RaidLogsLoaded -= OnRaidLogsLoaded;
            }
            ClearEntries();
            gameObject.SetActive(false);

            AnimationState = UiAnimationStateBasic.HIDDEN;
            DispatchAnimationState();
            // Lets the navigator pop this screen off its stack.
            DispatchEscapePressed();
        }

        public override void HandleEscapePressed()
        {
            Hide();
        }

        private void OnRaidLogsLoaded(UiInboxLoader sender, System.EventArgs args)
        {
            Populate();
        }

        private void Populate()
        {
            ClearEntries();

            World world = World.Instance;
            List<RaidLogEntry> raids = new List<RaidLogEntry>();
            AddRaids(raids, world.DefensiveRaidLogManager);
            AddRaids(raids, world.OffensiveRaidLogManager);
            raids.Sort(new RaidLogEntryComparer(true));

            foreach (RaidLogEntry raid in raids)
            {
                UiRaidLogEntry row = AddRow(UiRaidLogEntryPrefab, RaidLogGrid).GetComponent<UiRaidLogEntry>();
                // The row names the other side: the raidee for the player's own attacks, the
                // raider for attacks on the player.
                string opponentId = (raid.RaiderId == world.GetOwnerId()) ? raid.RaideeId : raid.RaiderId;
                string opponentName = world.UserNameCache.GetName(opponentId);
                row.Initialize(this, raid, mInboxLoader.ReplayStatusMap.ContainsKey(raid.RaidId), opponentName ?? string.Empty);
                mRaidLogEntries.Add(row);
            }

            foreach (InboxMessageDefinition message in InboxMessageModel.Instance().GetPublishedMessages())
            {
                UiInboxEntry row = AddRow(UiInboxEntryPrefab, MessageGrid).GetComponent<UiInboxEntry>();
                row.Initialize(message);
                mMessageEntries.Add(row);
            }

            RaidLogGrid.Reposition();
            MessageGrid.Reposition();
        }

        private static void AddRaids(List<RaidLogEntry> raids, RaidLogManager manager)
        {
            foreach (IGameplayLogEntry entry in manager.Entries)
            {
                RaidLogEntry raid = entry as RaidLogEntry;
                if (raid != null)
                {
                    raids.Add(raid);
                }
            }
        }

        private GameObject AddRow(GameObject prefab, UIGrid grid)
        {
            GameObject row = (GameObject)GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity);
            row.transform.parent = grid.transform;
            row.transform.localScale = Vector3.one;
            grid.GetChildList().Add(row.transform);
            return row;
        }

        private void ClearEntries()
        {
            // The grid lists are cleared first so Reposition never touches rows being destroyed;
            // Destroy only takes effect at the end of the frame, so rows are hidden at once.
            RaidLogGrid.GetChildList().Clear();
            MessageGrid.GetChildList().Clear();
            foreach (UiRaidLogEntry row in mRaidLogEntries)
            {
                row.Dispose();
                row.gameObject.SetActive(false);
                Destroy(row.gameObject);
            }
            foreach (UiInboxEntry row in mMessageEntries)
            {
                row.gameObject.SetActive(false);
                Destroy(row.gameObject);
            }
            mRaidLogEntries.Clear();
            mMessageEntries.Clear();
        }
    }
}
