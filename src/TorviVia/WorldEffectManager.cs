/*
 * Spawns oil slick, rally, dance field and water tower fountain effects from prefabs, parents them
 * under this object and returns them to the caller. Start must run before any Create call, because
 * it builds both lists and fetches the world that converts grid positions. Fountains are tracked
 * in their own list so they can be queried alone, while every other effect shares one list.
 * RemoveEffect and ClearAllEffects dispose each effect and then destroy its game object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TorviVia
{
	public class WorldEffectManager : MonoBehaviour
	{
		/// <summary>
		/// Holds every created effect except fountains, which RemoveEffect and ClearAllEffects look
		/// up separately.
		/// </summary>
		private List<WorldEffectBase> mEffects;
		/// <summary>
		/// Kept apart from mEffects so callers can get fountains alone through
		/// GetWaterTowerFountainEffects.
		/// </summary>
		private List<WeWaterTowerFountain> mWaterTowerFountainEffects;
		private World mWorld;

		public WeOilSlick OilSlickEffectPrefab;
		public WeDanceField DanceFieldEffectPrefab;
		public WeWaterTowerFountain WaterTowerFountainEffectPrefab;
		public WeRally RallyEffectPrefab;

		public void Start()
		{
			mEffects = new List<WorldEffectBase>();
			mWaterTowerFountainEffects = new List<WeWaterTowerFountain>();
			mWorld = World.GetInstance();
		}

		//oilslicks
		public WeOilSlick CreateOilSlickEffect(Vector2 gridPosition, float radius, float moveSpeedMultiplierOilSlow, float slickDuration, float ignitedDuration, float slowDuration, EntityTeam affectedTeams, EntityBase sourceEntity = null)
		{
			var effect = Instantiate(OilSlickEffectPrefab) as WeOilSlick;

			mEffects.Add(effect);
			effect.gameObject.transform.parent = gameObject.transform;
			// The effect is deactivated before Initialize, and this method never reactivates it,
			// so it returns inactive.
			effect.gameObject.SetActive(false);
						
			// The grid position is converted to world coordinates here and also passed unchanged
			// alongside it.
			effect.Initialize(mWorld.GridToWorldPosition(gridPosition), gridPosition, radius, moveSpeedMultiplierOilSlow, slickDuration, ignitedDuration, slowDuration, affectedTeams, sourceEntity);

			return effect;

		}

		//rallies

		public WeRally CreateRallyEffect(Vector2 gridPosition, float radius, float moveSpeedMultiplier, float damageMultiplier, float effectDuration = -1, float lingerDuration = 0.5f, float spriteScaleMultiplier = 1f)
		{
			var effect = Instantiate(RallyEffectPrefab) as WeRally;

			mEffects.Add(effect);
			effect.gameObject.transform.parent = gameObject.transform;
			effect.gameObject.SetActive(false);
						
			effect.Initialize(mWorld.GridToWorldPosition(gridPosition), gridPosition, radius, moveSpeedMultiplier, damageMultiplier, effectDuration, lingerDuration, spriteScaleMultiplier);

			return effect;
		}

		//Overload that attaches it to an entity (Hyassin Sunflower Power 3)

		public WeRally CreateRallyEffect(EntityBase hostEntity, float radius, float moveSpeedMultiplier, float damageMultiplier, bool appliesToHost, float effectDuration = -1, float lingerDuration = 0.5f, float spriteScaleMultiplier = 1f)
		{
			var effect = Instantiate(RallyEffectPrefab) as WeRally;

			mEffects.Add(effect);
			effect.gameObject.transform.parent = gameObject.transform;
			effect.gameObject.SetActive(false);
						
			// Takes a host entity instead of a grid position, so no grid-to-world conversion is
			// done in this overload.
			effect.Initialize(hostEntity, radius, moveSpeedMultiplier, damageMultiplier, appliesToHost, effectDuration, lingerDuration, spriteScaleMultiplier);

			return effect;

		}

		//discoball

		public WeDanceField CreateDanceFieldEffect(Vector2 gridPosition, float radius, float fieldDuration, EntityTeam affectedTeams, DiscoBuilding discoBuilding = null)
		{
			var effect = Instantiate(DanceFieldEffectPrefab) as WeDanceField;

			mEffects.Add(effect);
			effect.gameObject.transform.parent = gameObject.transform;
			effect.gameObject.SetActive(false);

			effect.Initialize(mWorld, gridPosition, radius, fieldDuration, affectedTeams, discoBuilding);
			
			return effect;
		}

		//water tower

		public WeWaterTowerFountain CreateWaterTowerFountainEffect(BuildingBase sourceBuilding, Vector2 gridPosition, float radius, float fieldDuration)
		{

			var effect = Instantiate(WaterTowerFountainEffectPrefab) as WeWaterTowerFountain;

			mWaterTowerFountainEffects.Add(effect);
			effect.gameObject.transform.parent = gameObject.transform;
			effect.gameObject.SetActive(false);

			effect.Initialize(mWorld, sourceBuilding, gridPosition, radius, fieldDuration);
			// Unlike the other Create methods, fountains are activated again once Initialize has
			// run.
			effect.gameObject.SetActive(true);

			return effect;
		}



		public	List<WeWaterTowerFountain> GetWaterTowerFountainEffects()
		{
			// Returns the manager's own list, so changes a caller makes to it change what the
			// manager tracks.
			return mWaterTowerFountainEffects;
		}





		/// <summary>
		/// Removes the effect.
		/// </summary>
		/// <param name="effect">Effect.</param>
		public void RemoveEffect(WorldEffectBase effect)
		{
			// The runtime type picks the list; if the effect is in neither list, Remove does
			// nothing but Dispose and Destroy still run.
			if (effect is WeWaterTowerFountain)
			{
				mWaterTowerFountainEffects.Remove((effect as WeWaterTowerFountain));
			}
			else
			{
				mEffects.Remove(effect);
			}
			
			effect.Dispose();
			
			Destroy(effect.gameObject);
		}

		/// <summary>
		/// Removes all effects.
		/// </summary>
		public void ClearAllEffects()
		{
			foreach (var e in mEffects)
			{
				e.Dispose();
				Destroy(e.gameObject);
			}
			
			// Cleared only after the loop, since changing a list inside its foreach would throw.
			mEffects.Clear();

			foreach (var e in mWaterTowerFountainEffects)
			{
				e.Dispose();
				Destroy(e.gameObject);
			}

			mWaterTowerFountainEffects.Clear();
		}

	
	}
}
