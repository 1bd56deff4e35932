/*
 * Counts consecutive hits by single-shot bunker gun projectiles and reports streak events.
 * Construction subscribes to projectile spawns from the bunker's top entity; each projectile is
 * then watched for either dealing damage, which extends the streak, or despawning, which ends it,
 * and both paths unsubscribe that projectile. Reaching the tuned length fires
 * BunkerMaxHitStreakReached and restarts from zero. Dispose drops the spawn subscription.
 */
using System;
using UnityEngine;
using TorviVia;

namespace TorviVia
{
	public class DefenseGameplayStatTracker
	{
		public delegate void StreakEventHandler( int streakValue, Vector3 worldPosition, EventArgs e );
		
		private World mWorld;
		private DefenseGameplayStats mStats;
		/// <summary>
		/// Overwritten in Initialize from the "Hit Streak" tuning variable, which falls back to 5.
		/// </summary>
		private int mMaxHitStreak = 5;
		
		
		public DefenseGameplayStatTracker( World world )
		{
			this.mWorld = world;
			this.Initialize();
		}
		
		
		public event StreakEventHandler BunkerHitStreakIncremented;
		
		public event StreakEventHandler BunkerMaxHitStreakReached;
		
		public event StreakEventHandler BunkerHitStreakLost;
		
		
		public int MaxHitStreak
		{
			get { return this.mMaxHitStreak; }
		}
		
		
		private void Initialize()
		{
			// Clear initial stats
			this.mStats = new DefenseGameplayStats();
			this.mStats.CurrentHitStreak = 0;
			this.mMaxHitStreak = TuningVariables.Instance().GetVariableAsInt( "Hit Streak", 5 );
			
			// The check is made once, at construction: with no top entity or with more than one
			// shot per burst, no streak events ever fire.
			if ( this.mWorld.Bunker.StackTop != null && this.mWorld.Bunker.StackTop.EntityDefinition.ShotsPerBurst == 1 )
			{//	Only single shot for hit streaks
			    this.mWorld.Bunker.StackTop.EntityState.EntitySpawnedProjectile +=
			        new EntityState.EntitySpawnedProjectileEventHandler(
					OnBunkerGunProjectileSpawned );
			}//	END Only single shot for hit streaks
		}
		
		
		private void IncrementBunkerHitStreak( Vector3 worldPosition )
		{
			this.mStats.CurrentHitStreak++;
			if ( this.BunkerHitStreakIncremented != null )
			{
				this.BunkerHitStreakIncremented( this.mStats.CurrentHitStreak, worldPosition, EventArgs.Empty );
			}
			
			// With a length of 5, the fifth hit fires Incremented with 5, then MaxReached with 5,
			// and resets, so the sixth hit starts at 1.
			if ( this.mStats.CurrentHitStreak >= this.mMaxHitStreak )
			{
				if ( this.BunkerMaxHitStreakReached != null )
				{
					this.BunkerMaxHitStreakReached( this.mStats.CurrentHitStreak, worldPosition, EventArgs.Empty );
				}
				
				this.mStats.CurrentHitStreak = 0;
			}
		}
		
		
		private void OnBunkerGunProjectileSpawned( EntityBase bunkerGun, UnitBase projectile, EventArgs e )
		{
		    projectile.EntityState.EntityDamageDealt += OnBunkerProjectileHit;
			
			if ( projectile as UnitBase != null )
			{
				((UnitBase)projectile).DespawnRequested += OnBunkerProjectileDespawned;
			}
		}
		
		
		private void OnBunkerProjectileHit( EntityBase projectile, EntityBase recipient, float amount, EffectSource source, EventArgs e )
		{
		    // Unsubscribing at once means only a projectile's first damage counts, and its later
		    // despawn does not end the streak.
		    projectile.EntityState.EntityDamageDealt -= OnBunkerProjectileHit;
			
			if ( projectile as UnitBase != null )
			{
				((UnitBase)projectile).DespawnRequested -= OnBunkerProjectileDespawned;
			}
			
			this.IncrementBunkerHitStreak( projectile.gameObject.transform.position );
		}
		
		
		private void OnBunkerProjectileDespawned( UnitBase projectile, EventArgs e )
		{
		    // A despawn without a prior hit counts as a miss: listeners get the streak before it
		    // resets.
		    projectile.EntityState.EntityDamageDealt -= OnBunkerProjectileHit;
			projectile.DespawnRequested -= OnBunkerProjectileDespawned;
			
			if ( this.BunkerHitStreakLost != null )
			{
				this.BunkerHitStreakLost( this.mStats.CurrentHitStreak, projectile.gameObject.transform.position, EventArgs.Empty );
			}
			this.mStats.CurrentHitStreak = 0;
		}
		
		
		public void Dispose()
		{
			if ( this.mWorld.Bunker.StackTop != null )
			{//	There is actually a bunker up there
				// A new delegate for the same target and method compares equal, so this removes
				// the subscription made in Initialize.
				this.mWorld.Bunker.StackTop.EntityState.EntitySpawnedProjectile -=
				    new EntityState.EntitySpawnedProjectileEventHandler(
						OnBunkerGunProjectileSpawned );
			}//	END There is actually a bunker up there
		}
	}
}
