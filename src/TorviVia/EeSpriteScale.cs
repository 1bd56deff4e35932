/*
 * Registers a sprite scale multiplier on the host under its source id for the effect's lifetime,
 * and removes that entry by the same id on dispose.
 */
namespace TorviVia
{
	public class EeSpriteScale : EntityEffectBase
	{
		private string mSourceId;
		
		public EeSpriteScale(EntityState hostState, string sourceId, float duration, float scaleMultiplier)
			: base(hostState, EntityEffectType.Scale, duration)
		{
			mSourceId = sourceId;
			hostState.AddSpriteScaleMultiplier(sourceId, scaleMultiplier);
		}
		
		#region EntityEffectBase overrides
		
		public override void Dispose()
		{
			base.Dispose();
			mHostState.RemoveSpriteScaleMultiplier(mSourceId);
		}
		
		#endregion
	}
}
