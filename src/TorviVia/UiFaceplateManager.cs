using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TorviVia
{
	/// <summary>
	/// UI faceplate manager.  Manages a pool of health bar and timer bar components that are instantiated,
	/// pooled, and assigned a target EntityBase to display the health or timer of. 
	/// </summary>
	public class UiFaceplateManager : MonoBehaviour 
	{		
		/// <summary>
		/// The health bar prefab.
		/// </summary>
		public GameObject HealthBarPrefab;
		/// <summary>
		/// The initial health bar instance pool.  Assign initial instances here to be loaded into the pool during start.
		/// </summary>
		public GameObject[] InitialHealthBarInstancePool;
		/// <summary>
		/// Keys are the entity ID joined to the secondary id with an underscore, so one entity can
		/// hold several bars, one per secondary id.
		/// </summary>
		private Dictionary<string,GameObject> mAssignedHealthBarInstanceMap;
		/// <summary>
		/// Idle instances waiting for reuse; a bar sits either here or in the assigned map, never
		/// in both.
		/// </summary>
		private Queue<GameObject> mAvailableHealthBarInstancePool;
		
		/// <summary>
		/// The timer bar prefab.
		/// </summary>
		public GameObject TimerBarPrefab;
		/// <summary>
		/// The initial timer bar instance pool.  Assign initial instances here to be loaded into the pool during start.
		/// </summary>
		public GameObject[] InitialTimerBarInstancePool;
		private Dictionary<string,GameObject> mAssignedTimerBarInstanceMap;
		private Queue<GameObject> mAvailableTimerBarInstancePool;

		/// <summary>
		/// Start this instance.
		/// </summary>
		public void Start()
		{
			//Populate the health bar instance pool
			if ( this.mAssignedHealthBarInstanceMap == null ) this.mAssignedHealthBarInstanceMap = new Dictionary<string, GameObject>();
			// Created here, so the register and unregister methods throw if called before Start
			// has run.
			this.mAvailableHealthBarInstancePool = new Queue<GameObject>();
			for ( int i = 0; i < this.InitialHealthBarInstancePool.Length; ++i )
			{
				GameObject instance = this.InitialHealthBarInstancePool[i];
				// Pooled bars are kept inactive until their user shows them; note that Register
				// does not reactivate a dequeued instance.
				instance.SetActive(false);
				this.mAvailableHealthBarInstancePool.Enqueue(instance);
			}
			
			//Populate the timer bar instance pool
			if ( this.mAssignedTimerBarInstanceMap == null ) this.mAssignedTimerBarInstanceMap = new Dictionary<string, GameObject>();
			this.mAvailableTimerBarInstancePool = new Queue<GameObject>();
			for ( int i = 0; i < this.InitialTimerBarInstancePool.Length; ++i )
			{
				GameObject instance = this.InitialTimerBarInstancePool[i];
				instance.SetActive(false);
				this.mAvailableTimerBarInstancePool.Enqueue(instance);
			}
		}
		
		/// <summary>
		/// Registers for health bar.
		/// </summary>
		/// <returns>
		/// The health bar.
		/// </returns>
		/// <param name='entity'>
		/// Entity.
		/// </param>
		/// <param name='secondaryId'>
		/// Secondary identifier.
		/// </param>
		public UiHealthBar RegisterForHealthBar(EntityBase entity, string secondaryId = "")
		{
			// With the default secondary id, entity 42 gets the key "42_". Since IDs and secondary
			// ids are joined without escaping, different pairs can yield the same key if the
			// secondary id contains underscores.
			string registryKey = entity.ID.ToString() + "_" + secondaryId;
			
			// Re-registering the same key returns the old bar to the pool first, so Add below
			// cannot hit a duplicate key; this only works while the object is active, otherwise
			// Add throws.
			if ( this.mAssignedHealthBarInstanceMap.ContainsKey(registryKey) )
			{
				//Just to be safe, dispose of the current assigned instance
				this.UnregisterForHealthBar(entity, secondaryId);
			}
			
			GameObject instance = null;
			//Does our instance pool have health bars left to share?
			if ( this.mAvailableHealthBarInstancePool.Count > 0 )
			{
				instance = this.mAvailableHealthBarInstancePool.Dequeue();
			}
			else //If not, instantiate a new one
			{
				// The pool only grows: new bars are created when it is empty, and unregistered
				// ones are queued for reuse rather than destroyed.
				instance = (GameObject) GameObject.Instantiate(this.HealthBarPrefab, Vector3.zero, Quaternion.identity);
				instance.transform.parent = this.gameObject.transform;
				// Set after parenting because reparenting keeps the world scale, which would leave
				// the local scale distorted under a scaled parent.
				instance.transform.localScale = Vector3.one;
			}
			
			this.mAssignedHealthBarInstanceMap.Add(registryKey, instance);
			return instance.GetComponent<UiHealthBar>();
		}
		
		/// <summary>
		/// Unregisters for health bar.
		/// </summary>
		/// <param name='entity'>
		/// Entity.
		/// </param>
		/// <param name='secondaryId'>
		/// Secondary identifier.
		/// </param>
		public void UnregisterForHealthBar(EntityBase entity, string secondaryId = "")
		{
			//NOTE: sometimes a unregister call will arrive after the hud has been shut down, 
			//which effectively means after the pool has been cleared out, so we need to make
			//sure we're still listening for events before cleaning up.
			if ( this.gameObject.activeSelf )
			{
				// Must be built exactly as in RegisterForHealthBar, or bars will never be returned
				// to the pool.
				string registryKey = entity.ID.ToString() + "_" + secondaryId;
				
				if ( this.mAssignedHealthBarInstanceMap.ContainsKey(registryKey) )
				{
					GameObject instance = this.mAssignedHealthBarInstanceMap[registryKey];
					// The bar is reset before it is pooled so its next user does not start with
					// stale values.
					instance.GetComponent<UiHealthBar>().Reset();
					this.mAvailableHealthBarInstancePool.Enqueue(instance);
					this.mAssignedHealthBarInstanceMap.Remove(registryKey);
				}
			}
		}
		
		/// <summary>
		/// Registers to receieve a UiTimerBar.
		/// </summary>
		/// <returns>
		/// UiTimerBar component instance assigned to given entity.
		/// </returns>
		/// <param name='entity'>
		/// Entity.
		/// </param>
		/// <param name='secondaryId'>
		/// Secondary identifier.
		/// </param>
		public UiTimerBar RegisterForTimerBar(EntityBase entity, string secondaryId = "")
		{
			// Same key scheme as health bars, but stored in a separate map, so an entity can hold
			// a health bar and a timer bar under the same key.
			string registryKey = entity.ID.ToString() + "_" + secondaryId;
			
			if ( this.mAssignedTimerBarInstanceMap.ContainsKey(registryKey) )
			{
				//Just to be safe, dispose of the current assigned instance
				this.UnregisterForTimerBar(entity, secondaryId);
			}
			
			GameObject instance = null;
			//Does our instance pool have timer bars left to share?
			if ( this.mAvailableTimerBarInstancePool.Count > 0 )
			{
				instance = this.mAvailableTimerBarInstancePool.Dequeue();
			}
			else //If not, instantiate a new one
			{
				instance = (GameObject) GameObject.Instantiate(this.TimerBarPrefab, Vector3.zero, Quaternion.identity);
				instance.transform.parent = this.gameObject.transform;
				instance.transform.localScale = Vector3.one;
			}
			
			this.mAssignedTimerBarInstanceMap.Add(registryKey, instance);
			return instance.GetComponent<UiTimerBar>();
		}
		
		/// <summary>
		/// Unregisters the given entity to receive a UiTimerBar.
		/// </summary>
		/// <param name='entity'>
		/// Entity.
		/// </param>
		/// <param name='secondaryId'>
		/// Secondary identifier.
		/// </param>
		public void UnregisterForTimerBar(EntityBase entity, string secondaryId = "")
		{
			//NOTE: sometimes a unregister call will arrive after the hud has been shut down, 
			//which effectively means after the pool has been cleared out, so we need to make
			//sure we're still listening for events before cleaning up.
			if ( this.gameObject.activeSelf )
			{
				// While the manager is inactive, unregistering does nothing and the bar stays in
				// the assigned map.
				string registryKey = entity.ID.ToString() + "_" + secondaryId;
				
				if ( this.mAssignedTimerBarInstanceMap.ContainsKey(registryKey) )
				{
					GameObject instance = this.mAssignedTimerBarInstanceMap[registryKey];
					instance.GetComponent<UiTimerBar>().Reset();
					this.mAvailableTimerBarInstancePool.Enqueue(instance);
					this.mAssignedTimerBarInstanceMap.Remove(registryKey);
				}
			}
		}
	}
}
