/*
 * Holds two effects. The zombie-repellant effect has only a type and a timer. The zombify effect
 * stops the host moving and attacking and fades its base tint from white toward the zombify colour
 * over the duration. When the timer ends on a living host, it spawns a random zombie on the same
 * cell and group, then kills the host.
 */
using UnityEngine;

namespace TorviVia
{
	public class EeZombieRepellant : EntityEffectBase
	{
		public EeZombieRepellant(EntityState hostState, float duration) : base(hostState, EntityEffectType.ZombieRepellant, duration) { }
	}
	
	public class EeZombify : EntityEffectBase
	{
		public int NumStacks { get; set; }
		public int TargetStacks { get; set; }
		
		private static readonly string[] kEligibleZombiesMale = new string[] {"ZombieMale", "JumperZombie", "ExplodingZombie", "HeadlessZombie", "BigZombie"};
		private static readonly string[] kEligibleZombiesFemale = new string[] {"SpeedyZombie", "HippieZombie"};
		
		public EeZombify(EntityState hostState, float duration, int targetStacks)
			: base(hostState, EntityEffectType.Zombify, duration)
		{
			mPreventsAttacking = true;
			mPreventsMovement = true;
			mHostState.AnimationState.IsShocked = true;
			TargetStacks = targetStacks;
		}
		
		#region EntityEffectBase overrides
		
		public override bool Update(float deltaTime)
		{
			bool shouldContinue = base.Update(deltaTime);
			
			// Transform unit to zombie when effect has stopped.
			if (mHostState.IsAlive)
			{
				// This is the fraction of the duration elapsed, clamped to 0..1: at 1.5 seconds of
				// 3, the tint is halfway between white and the zombify colour.
				float t = Mathf.Clamp(mTimer / mDuration, 0f, 1f);
				Color green = UiUtil.Instance().ColorTintZombifyEffect;
				Color tint = new Color(Mathf.Lerp(Color.white.r, green.r, t), Mathf.Lerp(Color.white.g, green.g, t), Mathf.Lerp(Color.white.b, green.b, t), 1f);
				mHostState.Parent.SpriteState.SetTint(SpriteLayer.Base, tint);
				
				if (!shouldContinue)
				{
					// Transform to random zombie unit.
					UnitBase newUnit = SelectRandomZombie();
					newUnit.TeamsAggressiveAgainst = EntityTeam.Town | EntityTeam.Raider;
					
					// Kill unit.
					mHostState.Kill(new EffectSource(), true);
				}
			}
			
			return shouldContinue;
		}
		
		public override void Dispose()
		{
			mHostState.AnimationState.IsShocked = false;
			if (mHostState.IsAlive)
			{	mHostState.Parent.SpriteState.SetTint(SpriteLayer.Base, Color.white);	}
			base.Dispose();
		}
		
		/// <summary>
		/// Refreshing restarts the fade and the countdown and adds one stack.
		/// </summary>
		public override void Refresh()
		{
			base.Refresh();
			NumStacks = NumStacks + 1;
		}
		
		#endregion
		
		private UnitBase SelectRandomZombie()
		{
			string unitName = "ZombieMale";
			// Gender picks the name list; any other gender keeps the ZombieMale default.
			int lvl = mHostState.Parent.EntityDefinition.Level;
			
			switch (mHostState.Parent.EntityDefinition.Gender)
			{
				case Gender.Male:
					unitName = kEligibleZombiesMale[World.Instance.AIEngine.RandomRange(0, kEligibleZombiesMale.Length)];
					break;
				case Gender.Female:
					unitName = kEligibleZombiesFemale[World.Instance.AIEngine.RandomRange(0, kEligibleZombiesFemale.Length)];
					break;
				default:
					break;
			}
			
			UnitTemplate zombieTemplate = UnitTemplateModel.Instance().GetTemplateByName(unitName);
			if (zombieTemplate != null)
			{	lvl = Mathf.Min(lvl, zombieTemplate.GetHighestLevelDefinition().Level);	}
			
			return World.Instance.Horde.AddUnit(unitName, lvl, mHostState.EntityGroup, mHostState.CurrentCell, false, UnitSpawnOptions.None);
		}
	}
}
