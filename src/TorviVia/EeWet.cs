/*
 * Marks the host as wet and tints its base sprite for a duration, with optional smoke particles
 * shown only on buildings. While the host is alive the smoke is depth-sorted each frame, and a
 * dead host loses its smoke early. Dispose clears the flag, the smoke and the tint.
 */
using UnityEngine;

namespace TorviVia
{
	public class EeWet : EntityEffectBase
	{
		private const float DEPTH_OFFSET = 0.2f;
		
		private GameObject mSmokeVFX;
		private SetParticleLayer mVFXLayerSetter;
		
		public EeWet(EntityState hostState, float duration, bool showSmoke)
			: base(hostState, EntityEffectType.Wet, duration)
		{
			hostState.IsWet = true;
			if (showSmoke && hostState.Parent is BuildingBase)
			{
				mSmokeVFX = World.GetInstance().VFX.CreateBuildingSmoke();
				mSmokeVFX.transform.parent = hostState.Parent.gameObject.transform;
				// The smoke is parented to the building and placed at its definition's fire
				// offset.
				mSmokeVFX.transform.localPosition = hostState.Parent.EntityDefinition.FireOffset;
				mSmokeVFX.gameObject.SetActive(true);
				mVFXLayerSetter = mSmokeVFX.GetComponentInChildren<SetParticleLayer>();
			}
			
			// Set color tint of the unit.
			hostState.Parent.SpriteState.SetTint(SpriteLayer.Base, UiUtil.Instance().ColorTintWetEffect);
		}
		
		#region EntityEffectBase overrides
		
		public override bool Update(float deltaTime)
		{
			bool shouldContinue = base.Update(deltaTime);
			
			if (shouldContinue)
			{
				if (mHostState.IsAlive)
				{
					if (mVFXLayerSetter != null)
					{
						mVFXLayerSetter.Depth = (int)((mHostState.CurrentCell.x + mHostState.RenderOffset.x + mHostState.CurrentCell.y + mHostState.RenderOffset.y - mHostState.Altitude - DEPTH_OFFSET) * -100f);
					}
				}
				else
				{
					// The effect keeps running after death, but the smoke is destroyed at once.
					RemoveSmokeVFX();
				}
			}

			return shouldContinue;
		}
		
		public override void Dispose()
		{
			base.Dispose();
			RemoveSmokeVFX();
			mHostState.IsWet = false;
			// Remove the color tint applied on the unit.
			mHostState.Parent.SpriteState.SetTint(SpriteLayer.Base, Color.white);
		}
		
		#endregion
		
		private void RemoveSmokeVFX()
		{
			if (null != mSmokeVFX)
			{	Object.Destroy(mSmokeVFX);	}
		}
	}
}
