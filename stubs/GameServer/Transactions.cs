// Stand-in for the game's server: how a posted transaction changes the stored town,
// and the mission a MissionDispatch starts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using static GameServer.ServerData;

namespace GameServer
{
    public static class Transactions
    {
        /// <summary>Applies one transaction to the account's town; returns its entry for "responses", or null.</summary>
        public static JsonNode Apply(ServerData data, Account account, JsonObject t)
        {
            JsonObject w = account.World;
            string type = S(t["type"]);
            long ts = L(t["timestamp"], Now), id = L(t["EntityID"]);
            JsonObject d = t["data"] as JsonObject ?? new JsonObject();
            JsonObject b = Building(w, id);
            JsonArray res = t["resources"] as JsonArray;
            if (res != null)
            {
                JsonArray have = w["resources"] as JsonArray ?? (JsonArray)(w["resources"] = new JsonArray(0, 0));
                for (int i = 0; i < res.Count; i++)
                {
                    if (i >= have.Count) have.Add(0);
                    have[i] = Math.Max(0, L(have[i]) + L(res[i]));
                }
            }
            Add(w, "pc", L(t["pc"]));
            Add(w, "population", L(t["pop"]));
            switch (type)
            {
                case "BuildingConstruct":
                    JsonObject nb = new JsonObject { ["ID"] = id, ["BuildingName"] = S(d["Name"]), ["Level"] = L(d["Level"], 1), ["CellX"] = L(d["CellX"]), ["CellY"] = L(d["CellY"]), ["ConstructionTime"] = ts, ["ConstructionType"] = 1, ["Active"] = "true" };
                    if (d["ActEnd"] != null) nb["ActionEndTime"] = L(d["ActEnd"]);
                    if (B(d["Discount"])) nb["ConstructionDiscountApplied"] = true;
                    Buildings(w).Remove(b);
                    Buildings(w).Add(nb);
                    break;
                case "BuildingComplete":
                    if (b != null) { b["Level"] = L(d["Level"], L(b["Level"])); b.Remove("ConstructionType"); b.Remove("ConstructionDiscountApplied"); }
                    break;
                case "BuildingUpgrade":
                    if (b != null) { b["ConstructionType"] = 2; b["ConstructionTime"] = ts; if (B(d["Discount"])) b["ConstructionDiscountApplied"] = true; }
                    break;
                case "BuildingCancelConstruction":
                case "SniperBuildingDelete":
                    Buildings(w).Remove(b);
                    break;
                case "BuildingCancelUpgrade":
                    b?.Remove("ConstructionType");
                    b?.Remove("ConstructionDiscountApplied");
                    break;
                case "BuildingMove":
                    if (b != null) { b["CellX"] = L(d["CellX"]); b["CellY"] = L(d["CellY"]); }
                    break;
                case "BuildingRestock": b?.Remove("IsStocked"); break;
                case "BuildingUnstock": if (b != null) b["IsStocked"] = false; break;
                case "ResourceCollect": if (b != null) b["LastLootTime"] = ts; break;
                case "BoostBuilding":
                    if (b != null) { b["BoostStartTime"] = ts; b["BoostDuration"] = L(d["duration"]); b["LastBoostAccumulationTime"] = L(d["lastacc"]); b["AccumulatedBoostDiscount"] = L(d["boostacc"]); }
                    break;
                case "MissionDispatch":
                    JsonObject mission = Dispatch(data, w, d, ts);
                    if (mission == null) return null;
                    Hero(w, "hero")["stamina"] = D(d["NewStamina"]);
                    w["mission"] = mission.DeepClone();
                    return mission;
                case "MissionStarted":
                    if (w["mission"] is JsonObject m) { m["MissionState"] = "GatesOpened"; m["MissionStateStartTime"] = ts; }
                    break;
                case "MissionCompleted":
                    string missionId = S(w["mission"]?["MissionId"]);
                    w.Remove("mission");
                    if (missionId != "" && !B(d["Cancelled"]))
                    {
                        JsonObject history = Obj(w, "history");
                        JsonObject h = history[missionId] as JsonObject ?? new JsonObject();
                        h["count"] = L(h["count"]) + 1;
                        h["lastCompletionTime"] = ts;
                        history[missionId] = h;
                    }
                    break;
                case "HeroStaminaRefilled": Hero(w, "hero")["stamina"] = D(d["NewStamina"]); Hero(w, "hero")["timestamp"] = ts; break;
                case "HeroStaminaBoosted":
                    JsonObject hb = Hero(w, "hero");
                    hb["stamina"] = D(d["NewStamina"]); hb["boosttimestamp"] = ts; hb["boostduration"] = L(d["Duration"]);
                    break;
                case "HeroXpUpdated": Add(Hero(w, "hero"), "xp", L(d["xp"])); break;
                case "HeroLevelUp":
                    JsonObject hl = Hero(w, S(d["heroType"]) == "raidhero" ? "raidhero" : "hero");
                    Add(hl, "level", 1);
                    hl["xp"] = Math.Max(0, L(hl["xp"]) - L(d["xp"]));
                    break;
                case "HeroNameUpdated": Hero(w, S(d["heroType"]) == "raidhero" ? "raidhero" : "hero")["name"] = S(d["heroname"]); break;
                case "AccountXpUpdated": Add(w, "accountXP", L(d["xp"])); break;
                case "AccountLevelUp":
                    w["accountLevel"] = Math.Max(1, L(w["accountLevel"], 1)) + 1;
                    w["accountXP"] = Math.Max(0, L(w["accountXP"]) - L(d["xp"]));
                    break;
                case "ZombieGenerated":
                case "ZombieDestroyed":
                    JsonObject horde = Obj(w, "horde");
                    foreach (var dir in d)
                        Count(Obj(horde, dir.Key), dir.Value as JsonObject, type == "ZombieGenerated" ? 1 : -1);
                    break;
                case "AttritionIntervalStarted": w["attritionStart"] = L(d["StartTime"]); break;
                case "TutorialVariableUpdated": w["tutorialvariables"] = d.DeepClone(); break;
                case "PerimeterWallUpdated": w["perimeterwall"] = (d["Walls"] ?? new JsonObject()).DeepClone(); break;
                case "ArmyUpdated": w["army"] = (d["army"] ?? d).DeepClone(); break;
                case "ArmyUnitDiscarded": w["army"] = (d["army"] ?? new JsonObject()).DeepClone(); break;
                case "UnitTrainModified":
                case "UnitTrainComplete":
                case "UnitTrainHurried":
                    if (b != null) { b["TrainQueue"] = (d["QueueResult"] ?? new JsonArray()).DeepClone(); b["TrainStart"] = L(d["TrainStart"]); }
                    if (d["army"] != null) w["army"] = d["army"].DeepClone();
                    break;
                case "UnitResearchStart":
                    if (b != null) { b["ResearchStartTime"] = ts; b["CurrentResearchUnit"] = S(d["CurrentResearchUnit"]); }
                    break;
                case "UnitResearchCancel":
                case "UnitResearchComplete":
                    b?.Remove("ResearchStartTime");
                    b?.Remove("CurrentResearchUnit");
                    JsonObject levels = Obj(w, "unitlevels");
                    if (type == "UnitResearchComplete") foreach (var u in d) levels[u.Key] = L(u.Value);
                    break;
                case "RequestPremiumCurrencyPurchase":
                    Add(w, "rewardpoints", Math.Max(0, L(t["pc"])));
                    return new JsonObject { ["rewardpoints"] = L(w["rewardpoints"]), ["pc"] = L(w["pc"]) };
            }
            return null;
        }

        /// <summary>The mission the hero is sent on, from the stored mission list; null if it can't be started.</summary>
        static JsonObject Dispatch(ServerData data, JsonObject w, JsonObject d, long ts)
        {
            string missionId = S(d["MissionID"]);
            JsonObject info = data.Missions.OfType<JsonObject>().FirstOrDefault(m => S(m["Id"]) == missionId);
            int level = (int)Buildings(w).Where(x => S(x["BuildingName"]) == "Bunker").Select(x => L(x["Level"], 1)).DefaultIfEmpty(1).First();
            JsonObject done = w["history"]?[missionId] as JsonObject;
            if (info == null || L(info["Bunker"], 1) > level
                || (done != null && L(done["lastCompletionTime"]) + L(info["CooldownPeriod"]) * 60 > ts))
                return null;
            // The draw is the mission's own: the same for each of its dispatches until it is completed again.
            Random rng = new Random((int)(L(info["Id"]) * 1000 + L(done?["count"])));
            string[] dirs = { "North", "East", "South", "West" };
            JsonObject units = Pick(info["Survivors"] as JsonArray, L(info["SGS"]?[level - 1]?["n"]), rng);
            JsonObject zombies = Pick(info["Zombies"] as JsonArray, L(info["ZombieCount"]?[level - 1]), rng);
            return new JsonObject
            {
                ["MissionId"] = L(info["Id"]), ["MissionState"] = "Dispatched", ["MissionStateStartTime"] = ts, ["IncludesHero"] = true,
                ["Params"] = new JsonObject
                {
                    ["MissionInfo"] = info.DeepClone(), ["phase"] = "dispatched", ["direction"] = dirs[rng.Next(4)],
                    ["cone"] = D(info["Cone"], 45), ["units"] = units, ["zombies"] = zombies,
                    ["jackpot"] = rng.NextDouble() < D(info["JackpotChance"]), ["powerups"] = L(info["Powerups"])
                }
            };
        }

        /// <summary>Draws count names from a list of {Name, Probability} by weight: {name: count}.</summary>
        static JsonObject Pick(JsonArray list, long count, Random rng)
        {
            JsonObject picked = new JsonObject();
            List<JsonNode> entries = (list ?? new JsonArray()).Where(e => D(e["Probability"]) > 0).ToList();
            double total = entries.Sum(e => D(e["Probability"]));
            for (long i = 0; i < count && total > 0; i++)
            {
                double r = rng.NextDouble() * total;
                JsonNode e = entries.First(x => (r -= D(x["Probability"])) < 0 || x == entries.Last());
                Add(picked, S(e["Name"]), 1);
            }
            return picked;
        }

        /// <summary>Adds (sign 1) or takes away (sign -1) {unit: {level: count}} counts.</summary>
        public static void Count(JsonObject into, JsonObject units, int sign)
        {
            foreach (var u in units ?? new JsonObject())
            {
                JsonObject byLevel = Obj(into, u.Key);
                foreach (var lv in u.Value as JsonObject ?? new JsonObject())
                {
                    long n = Math.Max(0, L(byLevel[lv.Key]) + sign * L(lv.Value));
                    if (n > 0) byLevel[lv.Key] = n; else byLevel.Remove(lv.Key);
                }
                if (byLevel.Count == 0) into.Remove(u.Key);
            }
        }

        public static JsonArray Buildings(JsonObject w) { return w["buildings"] as JsonArray ?? (JsonArray)(w["buildings"] = new JsonArray()); }

        static JsonObject Building(JsonObject w, long id)
        {
            return id == 0 ? null : Buildings(w).OfType<JsonObject>().FirstOrDefault(x => L(x["ID"]) == id);
        }

        public static JsonObject Obj(JsonObject o, string key) { return o[key] as JsonObject ?? (JsonObject)(o[key] = new JsonObject()); }

        static JsonObject Hero(JsonObject w, string key)
        {
            JsonObject h = w[key] as JsonObject;
            if (h == null) w[key] = h = new JsonObject { ["level"] = 0, ["xp"] = 0, ["stamina"] = 0, ["timestamp"] = Now, ["boosttimestamp"] = 0, ["boostduration"] = 0 };
            return h;
        }

        public static void Add(JsonObject o, string key, long delta)
        {
            if (delta != 0 || o[key] == null) o[key] = Math.Max(0, L(o[key]) + delta);
        }
    }
}
