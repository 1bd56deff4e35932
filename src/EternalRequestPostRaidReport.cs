/*
 * Builds the POST that reports a finished raid against an account, and serializes everything once
 * in the constructor. Each per-resource quantity is flattened into an int list in
 * ResourceTypeUtil.Values order, so the server reads a list position as one resource type.
 * Per-building damage is read from the resource manager and keyed by building id. Shield state
 * sits in a nested extraData object, and logRaid is only written when it is false.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using MiniJSON;

public class EternalRequestPostRaidReport : ServerRequest
{

    public EternalRequestPostRaidReport(ResourceManager resourceManager,
                                        ResourceStorage raidableResources,
                                        string accountId,
                                        string replayData,
                                        Dictionary<string, object> expendedUnitSerializedList,
                                        Dictionary<string, object> remainingUnitSerializedList,
                                        ResourceCount bonusResourceCount,
                                        bool shieldBroken,
                                        DateTime startTime,
                                        DateTime finishTime,
                                        int xpGained,
                                        List<long> triggeredTrapIds,
                                        bool raiderWon,
                                        bool createRaidLog = true)
    {
        RequestMethod = Method.POST;
        ResourceLocation = "/gamedata/raid/results/account/" + accountId;

        Dictionary<string, object> requestBody = new Dictionary<string, object>();

        // Sent as raidedResources: each entry is one type's AvailableCapacity. The same index
        // refers to the same type in all three lists.
        List<int> availableRaidableResources = new List<int>();
        foreach(ResourceType type in ResourceTypeUtil.Values)
            availableRaidableResources.Add(raidableResources.GetResource(type).AvailableCapacity);

        // Capacity per type, sent as totalResources; entry i pairs with entry i of
        // raidedResources.
        List<int> totalRaidableResources = new List<int>();
        foreach(ResourceType type in ResourceTypeUtil.Values)
            totalRaidableResources.Add(raidableResources.GetResource(type).Capacity);

        // Bonus amounts are read from the count by type, keeping the same index order as the two
        // lists above.
        List<int> bonusResources = new List<int>();
        foreach(ResourceType type in ResourceTypeUtil.Values)
            bonusResources.Add(bonusResourceCount[type]);

        // The DateTimes are converted with the server clock's timestamp format before being added
        // to the body.
        requestBody.Add("startTime", ServerClock.ToTimestamp(startTime));
        requestBody.Add("finishTime", ServerClock.ToTimestamp(finishTime));
        requestBody.Add("raidedResources", availableRaidableResources);
        requestBody.Add("totalResources", totalRaidableResources);
        requestBody.Add("bonusResources", bonusResources);
        requestBody.Add("expendedUnits", expendedUnitSerializedList);
        requestBody.Add("remainingReserves", remainingUnitSerializedList);
        requestBody.Add("replay", replayData);
        requestBody.Add("xp", xpGained);
        requestBody.Add("triggeredTraps", triggeredTrapIds);
        requestBody.Add("raiderWon", raiderWon);

        // The payload mirrors each building's damage data: a damage list of Amount per type, a
        // total list of Capacity per type, and accTime.
        Dictionary<long, ResourceManager.DamageData> raidDamages = resourceManager.GetRaidBuildingDamage();
        Dictionary<long, object> raidDamagesPayload = new Dictionary<long, object>();
        foreach(var damageData in raidDamages)
        {
            Dictionary<string, object> dataPayload = new Dictionary<string, object>();
            List<int> damages = new List<int>();
            List<int> totals = new List<int>();
            dataPayload.Add("damage", damages);
            dataPayload.Add("total", totals);
            // The lists are added before they are filled. Because the dictionary holds the same
            // list objects, the loop below still fills what the payload contains.
            raidDamagesPayload.Add(damageData.Key, dataPayload);

            foreach(ResourceType type in ResourceTypeUtil.Values)
            {
                var resource = damageData.Value.Storage.GetResource(type);
                damages.Add(resource.Amount);
                totals.Add(resource.Capacity);
            }

            // The accumulated time is truncated to whole seconds and boxed as an int, so 12.9
            // seconds is sent as 12.
            object beingDamagedTime = (int)damageData.Value.AccTime.TotalSeconds;
            dataPayload.Add("accTime", beingDamagedTime);
        }

        requestBody.Add("raidDamages", raidDamagesPayload);

        // shieldBroken goes inside a nested extraData object rather than at the top level of the
        // body.
        Dictionary<string, object> extraData = new Dictionary<string, object>();
        extraData.Add("shieldBroken", shieldBroken);
        requestBody.Add("extraData", extraData);
 
        // This field defaults to true if it doesn't exist so older versions of the game will be unaffected.
        if (!createRaidLog)
        {
            requestBody.Add("logRaid", createRaidLog);
        }

        // Payload is a string, so later changes to the lists or dictionaries passed in do not
        // alter what is sent.
        Payload = Json.Serialize(requestBody);
    }
}
