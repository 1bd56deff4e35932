/*
 * Tracks the live state of one slotted spell: its cooldown, ammunition and reload timer. Its
 * limits come from the highest level definition that the template offers up to a given building
 * level. UpdateSpell, called each frame, counts both timers down and refills ammunition according
 * to the template's reload type. Cast and Prime consult IsAvailable. A successful cast spends one
 * charge, starts the cooldown, may arm a reload and reports to the World.
 */
using UnityEngine;

namespace TorviVia
{
    public class Spell
    {
        /// <summary>
        /// True only for a limited-ammunition spell that is empty and has reload type None, because
        /// UpdateSpell never refills such a spell.
        /// </summary>
        public bool IsDepleted {
            get { return !mSpellTemplate.IsAmmunitionUnlimited 
                    && CurrentAmmo == 0 
                    && this.SpellTemplate.ReloadingType == SpellDefinition.ReloadType.None; }
        }

        public bool IsPrimed {
            get { return mIsPrimed; }
        }

        public SpellTemplate SpellTemplate {
            get { return mSpellTemplate; }
        }

        public float CooldownTimer {
            get { return mCooldownTimer; }
        }

        public float ReloadTimer {
            get { return mReloadTimer; }
        }

        public int CurrentAmmo {
            get { return mCurrentAmmo; }
        }

        public SpellDefinition HighestAvailableSpellLevelDefinition {
            get { return mHighestAvailableSpellLevelDef; }
        }
        
        public Spell(SpellTemplate spellTemplate, int highestBuildingLevel)
        {
            mSpellTemplate = spellTemplate;
            // This must come before Reset, which reads the magazine size from this definition.
            mHighestAvailableSpellLevelDef = mSpellTemplate.FindHighestLevelDefinitionUpTo(highestBuildingLevel);
            
            Reset();
        }

        public virtual void UpdateSpell()
        {
            // The cooldown is clamped at zero, so the "<= 0" test in IsAvailable passes once it
            // has run out.
            mCooldownTimer = Mathf.Max(mCooldownTimer - World.DeltaTime, 0);

            if (!mSpellTemplate.IsAmmunitionUnlimited) {
                // The reload timer only runs while the magazine is below full. At full, the else
                // branch holds it at zero.
                if (mSpellTemplate.ReloadingType != SpellDefinition.ReloadType.None && mCurrentAmmo < mHighestAvailableSpellLevelDef.AmmunitionMagazineSize) {
                    mReloadTimer -= World.DeltaTime;
                    if (mReloadTimer < 0) {
                        mReloadTimer = 0;
                        
                        // Example with Constant, a magazine of 3, 1 round and a reload time of 2:
                        // when the timer expires ammunition becomes 2, still below 3, so Reload
                        // re-arms 2. The next expiry gives 3 and the timer stops. The Empty types
                        // refill only when ammunition is zero.
                        switch (mSpellTemplate.ReloadingType) {
                            case SpellDefinition.ReloadType.Constant:
                                mCurrentAmmo++;
                                if (mCurrentAmmo < mHighestAvailableSpellLevelDef.AmmunitionMagazineSize) {
                                    Reload();
                                }
                                break;
                            case SpellDefinition.ReloadType.EmptySingle:
                                if (mCurrentAmmo == 0) {
                                    mCurrentAmmo++;
                                }
                                break;
                            case SpellDefinition.ReloadType.EmptyFill:
                                if (mCurrentAmmo == 0) {
                                    mCurrentAmmo = mHighestAvailableSpellLevelDef.AmmunitionMagazineSize;
                                }
                                break;
                        }
                    }
                } else {
                    mReloadTimer = 0;
                }
            }
        }
        
        // returns true if it was successfully primed
        public virtual bool Prime()
        {
            // Priming only records availability at that moment. It spends no ammunition and starts
            // no cooldown.
            mIsPrimed = IsAvailable();
            return mIsPrimed;
        }
        
        public virtual void UnPrime()
        {
            mIsPrimed = false;
        }
        
        /* returns true if it's successfully cast, false if it is unavailable */
        public virtual bool Cast()
        {
            return TriggerSpell();
        }

        public virtual bool Cast(Vector3 worldPosition)
        {
            return TriggerSpell();
        }
        
        public virtual void Reset()
        {
            mCurrentAmmo = mHighestAvailableSpellLevelDef.AmmunitionMagazineSize;
        }

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Returns false without changing any state when the spell is cooling down or out of
        /// ammunition. On success it clears priming, spends a charge, sets the cooldown and
        /// notifies the World.
        /// </summary>
        private bool TriggerSpell()
        {
            if (IsAvailable())
            {
                mIsPrimed = false;
                
                // deduct charge from the ammo so it cannot immediately be used again
                if (!mSpellTemplate.IsAmmunitionUnlimited) {
                    mCurrentAmmo--;
                    ReloadOnCastIfApplicable();
                }
                
                // put this on cooldown
                mCooldownTimer = mHighestAvailableSpellLevelDef.Cooldown;

                World.GetInstance().OnSpellCast(this);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The Empty types arm the timer only when this cast emptied the magazine. Constant arms it
        /// only when the cast dropped the count from full. With a magazine of 3, a cast at 3 leaves
        /// 2 and arms the timer. A cast at 2 leaves 1 and does not touch the timer UpdateSpell is
        /// already running.
        /// </summary>
        private void ReloadOnCastIfApplicable()
        {
            if (mSpellTemplate.ReloadingType == SpellDefinition.ReloadType.EmptyFill || 
                mSpellTemplate.ReloadingType == SpellDefinition.ReloadType.EmptySingle)
            {
                if (mCurrentAmmo <= 0) {
                    Reload();
                }
            } else if (mSpellTemplate.ReloadingType == SpellDefinition.ReloadType.Constant)
            {
                if (mCurrentAmmo == mHighestAvailableSpellLevelDef.AmmunitionMagazineSize - 1)
                {
                    Reload();
                }
            }
        }

        protected bool mIsPrimed = false;
        
        public virtual bool IsAvailable()
        {
            return (mCooldownTimer <= 0f) && (mSpellTemplate.IsAmmunitionUnlimited || mCurrentAmmo > 0);
        }

        public virtual bool CanRestock()
        {
            return true;
        }

        /// <summary>
        /// Only arms the timer. UpdateSpell adds the ammunition when the timer runs out.
        /// </summary>
        private void Reload()
        {
            mReloadTimer = mHighestAvailableSpellLevelDef.ReloadTime;
        }

        protected SpellTemplate mSpellTemplate;
        private float mCooldownTimer = 0f;
        private float mReloadTimer = 0f;
        private int mCurrentAmmo = 0;
        private SpellDefinition mHighestAvailableSpellLevelDef;
    }
}
