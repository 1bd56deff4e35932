/*
 * Decides which defense spells the player can use and runs them during defense.
 * GetAllDefenseSpells checks each defense-mode template against the player's buildings. The chosen
 * definitions are stored in mSpellsToBeSlotted. InitializeForDefense turns them into live Spell
 * objects and shows the HUD, Update ticks them each frame, and InitializeForBuild disposes them
 * and hides the HUD. Button presses and ground taps go through TriggerSpell and OnGroundTapped,
 * with at most one spell held primed at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TorviVia
{
    /// <summary>
    /// Holds the result of checking one defense template: whether a building with the required name
    /// exists, and the matching definition. When the requirement is not met, the definition is the
    /// lowest level one.
    /// </summary>
    public class SpellAvailability
    {
        public bool AreRequirementsMet;
        public SpellDefinition SpellDefinitionForCurrentLevel;
    }
    
    public class SpellManager : ActivatedBehavior
    {
        public bool IsPrimed {
            get { return mPrimedSpell != null; }
        }
        public List<SpellDefinition> SpellsToBeSlotted {
            get { return mSpellsToBeSlotted; }
        }

        /// <summary>
        /// Finds the UI objects by scene name and subscribes to spell button presses. This must run
        /// before InitializeForBuild or InitializeForDefense, since both use mUiNavigator.
        /// OnDeactivated undoes the subscription.
        /// </summary>
        protected override void OnActivated()
        {
            mUiNavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();
            mUiEventProxy = GameObject.Find("UIEventProxy").GetComponent<UiEventProxy>();
            mUiEventProxy.SpellButtonPressed += OnSpellButtonPressed;
            var world = World.GetInstance();
            world.DebugMenu.RegisterDebugMenuItem("Gameplay", "Show Decoys", DEBUG_SlotAllDefenseSpells, true);
        }

        protected override void OnDeactivated()
        {
            mUiEventProxy.SpellButtonPressed -= OnSpellButtonPressed;
            UnPrime();
        }

        /// <summary>
        /// Returns true when a primed spell took the tap. The primed reference is cleared whether
        /// or not the cast succeeds.
        /// </summary>
        public bool OnGroundTapped(Vector3 worldPosition)
        {
            if (mPrimedSpell != null)
            {
                mPrimedSpell.Cast(worldPosition);
                mPrimedSpell = null;

                return true;
            } 

            return false;
        }

        /// <summary>
        /// mSlottedSpells stays null until InitializeForDefense first runs, so until then this does
        /// nothing.
        /// </summary>
        public void Update() {
            if (mSlottedSpells != null) {
                foreach (Spell spell in mSlottedSpells) {
                    spell.UpdateSpell();
                }
            }
        }
        
        /// <summary>
        /// Disposes and empties the live spells but keeps mSpellsToBeSlotted, so the next
        /// InitializeForDefense rebuilds the same selection. It also removes the click handler that
        /// SlotDefenseSpells added.
        /// </summary>
        public void InitializeForBuild()
        {
            mUiNavigator.HideSpellHud();
            
            if (mSlottedSpells != null) {
                foreach (Spell spell in mSlottedSpells) {
                    spell.Dispose();
                }
                mSlottedSpells.Clear();

                if (mUiInputProxy != null) {
                    mUiInputProxy.OnClickEvent -= OnClickForced;
                }
            }
        }
        
        /// <summary>
        /// Queues every unlocked defense spell, in comparer order. Nothing is built until
        /// InitializeForDefense.
        /// </summary>
        public void SlotAllAvailableDefenseSpells()
        {
            List<SpellAvailability> spells = GetAllDefenseSpells(true);
			List<SpellDefinition> spellDefinitions = new List<SpellDefinition>(spells.Count);
			
			foreach (SpellAvailability spell in spells)
			{
				if (spell.AreRequirementsMet)
				{
					spellDefinitions.Add(spell.SpellDefinitionForCurrentLevel);
				}
			}
			
			SetDefenseSpellsToBeSlotted(spellDefinitions);
        }
        
        /// <summary>
        /// Yields one entry per Defense or All template. The required building is searched by name
        /// at any construction state. Its level picks the definition: the exact level match if one
        /// exists, otherwise the highest definition up to that level.
        /// </summary>
        public List<SpellAvailability> GetAllDefenseSpells(bool sort = false)
        {
            List<SpellAvailability> spells = new List<SpellAvailability>();
            
            foreach (KeyValuePair<string, SpellTemplate> purchaseOption in SpellTemplateModel.Instance().Templates)
            {
                if (purchaseOption.Value.AvailableMode == SpellDefinition.ModeAvailability.Defense || purchaseOption.Value.AvailableMode == SpellDefinition.ModeAvailability.All)
                {
                    SpellAvailability availability = new SpellAvailability();
                    
                    BuildingBase buildingToCheck = this.World.BuildingList.FindHighestLevelBuildingWithName(purchaseOption.Value.RequiredBuildingName, ConstructionType.Type_Any);

                    if (buildingToCheck != null)
                    {
						availability.AreRequirementsMet = true;


					    SpellDefinition spellDefinition = purchaseOption.Value.FindDefinitionByLevel(buildingToCheck.EntityDefinition.Level);

						if (spellDefinition != null)
						{
							availability.SpellDefinitionForCurrentLevel = spellDefinition;
							spells.Add(availability);
						}
						else
						{
							availability.SpellDefinitionForCurrentLevel = purchaseOption.Value.FindHighestLevelDefinitionUpTo(buildingToCheck.EntityDefinition.Level);
							spells.Add(availability);
						}
                    }
                    else
                    {
                        availability.AreRequirementsMet = false;
                        availability.SpellDefinitionForCurrentLevel = purchaseOption.Value.FindLowestLevelDefinition();
                        spells.Add(availability);
                    }
                }
            }

            if (sort) {
                spells.Sort(new SpellAvailabilityComparer());
            }

            return spells;
        }

        /// <summary>
        /// Stores the caller's list itself, so later changes to that list change the selection.
        /// </summary>
        public void SetDefenseSpellsToBeSlotted(List<SpellDefinition> spellDefinitionList)
        {
            mSpellsToBeSlotted = spellDefinitionList;
        }

        /// <summary>
        /// Builds the selection in the order of spellNames and keeps only unlocked spells. A name
        /// given twice is added twice, and an unknown name adds nothing.
        /// </summary>
        public void SetDefenseSpellsToBeSlotted(List<string> spellNames)
        {
            List<SpellAvailability> spells = GetAllDefenseSpells();
            List<SpellDefinition> list = new List<SpellDefinition>();
            foreach (string name in spellNames) {
                foreach (SpellAvailability spell in spells) {
                    if (spell.SpellDefinitionForCurrentLevel.Template.Name == name && spell.AreRequirementsMet) {
                        list.Add (spell.SpellDefinitionForCurrentLevel);
                    }
                }
            }
            mSpellsToBeSlotted = list;
        }
        
        /// <summary>
        /// Always starts a new slotted list and drops any priming. The HUD is shown only when
        /// something is queued. SlotNewSpell skips unlisted template names, so button indexes
        /// follow mSlottedSpells, not the queued definitions.
        /// </summary>
        public void InitializeForDefense()
        {
            mSlottedSpells = new List<Spell>();
            
            UnPrime();

            if (mSpellsToBeSlotted != null && mSpellsToBeSlotted.Count > 0) // Only go through the trouble of all this stuff if there are spells in the list
            {
                foreach (SpellDefinition spellDefinition in mSpellsToBeSlotted)
                {
                    SlotNewSpell(spellDefinition, true);
                }
                
                mUiNavigator.ShowSpellHud(mSlottedSpells);
            }
        }

        private void UnPrime()
        {
            if (mPrimedSpell != null)
            {
                mPrimedSpell.UnPrime();
                mPrimedSpell = null;
            }
        }
        
        /// <summary>
        /// Picks the Spell subclass by template name and builds it at the definition's level. An
        /// unlisted name adds nothing.
        /// </summary>
        private void SlotNewSpell(SpellDefinition definition, bool isDefense = false)
        {
            switch(definition.Template.Name)
            {
                case "IceCreamTruck":
                    mSlottedSpells.Add(new ZombieAttractorMobile(this.World, definition.Template, definition.Level));
                    break;
                case "Bait":
                    mSlottedSpells.Add(new ZombieAttractorStationary(this.World, definition.Template, definition.Level));
                    break;
                case "OilSlick":
                    mSlottedSpells.Add(new OilSlick(this.World, definition.Template, definition.Level, isDefense, null));
                    break;
                case "Dance":
                    mSlottedSpells.Add(new DanceSpell(this.World, definition.Template, definition.Level, isDefense, null));
                    break;
                case "Explode":
                    mSlottedSpells.Add(new ExplosionSpell(this.World, definition.Template, definition.Level, isDefense, null));
                    break;
                case "Extinguish":
                    {
                        // In defense, Extinguish targets the Attacker team; otherwise it targets
                        // the Defender team.
                        EntityTeam disableTarget = isDefense ? EntityTeam.Attacker : EntityTeam.Defender;
                        mSlottedSpells.Add(new ExtinguishSpell(this.World, definition.Template, definition.Level, isDefense, disableTarget, null));
                    }
                    break;
                case "Dog":
                    mSlottedSpells.Add(new DogSpell(this.World, definition.Template, definition.Level));
                    break;
                case "Steamroller":
                    mSlottedSpells.Add(new SteamrollerSpell(this.World, definition.Template, definition.Level));
                    break;
                case "Barricade":
                    mSlottedSpells.Add(new BarricadeSpell(this.World, definition.Template, definition.Level));
                    break;
            }
        }

        /// <summary>
        /// Out-of-range indexes are ignored. For a valid index the replay records the press whether
        /// or not the spell was cast or primed.
        /// </summary>
        void OnSpellButtonPressed(int index)
        {
            if (index >= mSlottedSpells.Count || index < 0) 
                return;

            Spell spell = mSlottedSpells[index];
            if (spell != null) {
                TriggerSpell(spell);
                World.MissionReplay.RecordDecoyActivated(spell);
            }
        }
        
        public void TriggerSpell(string spellName)
        {
            Spell spell = GetSlottedSpell(spellName);
            
            if (spell != null) {
                TriggerSpell(spell);
            }
        }
        
        /// <summary>
        /// Acts as a toggle. Pressing the primed spell again only unprimes it. Pressing a different
        /// spell unprimes the old one, then casts the new one at once if it is untargeted, or
        /// primes it for OnGroundTapped. Example: with A primed, pressing A leaves nothing primed,
        /// and pressing B unprimes A and primes B if B is available.
        /// </summary>
        public void TriggerSpell(Spell selectedSpell)
        {
            bool wasSpellPrimedBeforePressed = mPrimedSpell != null;
            bool wasSpellPrimedAndWasSameSpellAsPressed = wasSpellPrimedBeforePressed && mPrimedSpell.Equals(selectedSpell);
            
            if (wasSpellPrimedBeforePressed)
            {
                mPrimedSpell.UnPrime();
                mPrimedSpell = null;
            }

            if (!wasSpellPrimedBeforePressed || !wasSpellPrimedAndWasSameSpellAsPressed)
            {
                if (selectedSpell.IsAvailable())
                {
                    if (selectedSpell.SpellTemplate.TargetingType == SpellDefinition.Targeting.Untargeted)
                    {
                        selectedSpell.Cast();
                    } else {
                        mPrimedSpell = selectedSpell;
                        // Prime re-checks availability, and the reference is dropped when it
                        // fails, so IsPrimed only reports a successfully primed spell.
                        if (!mPrimedSpell.Prime())
                        {
                            mPrimedSpell = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first live spell whose template has this name, or null.
        /// </summary>
        public Spell GetSlottedSpell( string spellName )
        {
            foreach (var spell in mSlottedSpells)
            {
                if (spell.SpellTemplate.Name == spellName)
                {
                    return spell;
                }
            }
            return null;
        }

		/// <summary>
		/// Filters names the same way as the name overload of SetDefenseSpellsToBeSlotted, then
		/// builds the spells at once.
		/// </summary>
		public void SlotDefenseSpells(List<string> spellNames)
		{
			List<SpellAvailability> spells = GetAllDefenseSpells();
			List<SpellDefinition> list = new List<SpellDefinition>();
            foreach (string name in spellNames) {
                foreach (SpellAvailability spell in spells) {
                    if (spell.SpellDefinitionForCurrentLevel.Template.Name == name && spell.AreRequirementsMet) {
                        list.Add (spell.SpellDefinitionForCurrentLevel);
                    }
                }
            }
			
			SlotDefenseSpells(list);
		}

		/// <summary>
		/// Builds the live spells immediately and routes every input-proxy click to OnClickForced
		/// as a ground tap. InitializeForBuild removes that handler.
		/// </summary>
		private void SlotDefenseSpells(List<SpellDefinition> spellList)
		{
			SetDefenseSpellsToBeSlotted(spellList);
			InitializeForDefense();
			
            mUiInputProxy = GameObject.Find("UIInputProxy").GetComponent<UiInputProxy>();
			if (mUiInputProxy != null) {
				mUiInputProxy.OnClickEvent += OnClickForced;
			} 
		}

		/// <summary>
		/// Checks live spells first, then the queued selection, so a spell counts as slotted before
		/// InitializeForDefense has built it.
		/// </summary>
		public bool IsSpellSlotted(string spellName)
		{
            if (mSlottedSpells != null && mSlottedSpells.Count > 0) {
            foreach (Spell spell in mSlottedSpells) {
                if (spell.SpellTemplate.Name == spellName)
                {
                    return true;
                    }
                }
            }

            if (mSpellsToBeSlotted != null && mSpellsToBeSlotted.Count > 0) {
                foreach (SpellDefinition spellDef in mSpellsToBeSlotted) {
                    if (spellDef.Template.Name == spellName) {
                        return true;
                    }
                }
            }
            
			return false;
		}

        /// <summary>
        /// Debug menu action: builds every unlocked defense spell at once, unsorted.
        /// </summary>
        public void DEBUG_SlotAllDefenseSpells(DebugMenuButtonInfo buttonInfo)
        {
			List<SpellAvailability> spells = GetAllDefenseSpells();
			List<SpellDefinition> spellDefinitions = new List<SpellDefinition>(spells.Count);
			
			foreach (SpellAvailability spell in spells)
			{
				if (spell.AreRequirementsMet)
				{
					spellDefinitions.Add(spell.SpellDefinitionForCurrentLevel);
				}
			}

			SlotDefenseSpells(spellDefinitions);
        }

		/// <summary>
		/// Converts the mouse position with the main camera and passes it on as a ground tap.
		/// </summary>
		public void OnClickForced()
		{
			Vector3 worldPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);

			OnGroundTapped(worldPosition);
		}

        /// <summary>
        /// Supplies the building list for GetAllDefenseSpells and is passed to each spell that is
        /// built.
        /// </summary>
        public World World;
        private List<Spell> mSlottedSpells;
        private List<SpellDefinition> mSpellsToBeSlotted;
        private Spell mPrimedSpell;
        private UiNavigator mUiNavigator;
        private UiEventProxy mUiEventProxy;
        private UiInputProxy mUiInputProxy;
    }
    
    /// <summary>
    /// Puts unlocked spells before locked ones, then sorts by ascending
    /// ReqBuildingMinTownHallLevel. For unlocked spells needing 5 and 2, the comparison gives 5 - 2
    /// = 3, so the level 2 spell comes first. List.Sort is unstable, so equal entries may come out
    /// in any order.
    /// </summary>
    public class SpellAvailabilityComparer : IComparer<SpellAvailability>
    {
        public int Compare(SpellAvailability first, SpellAvailability second)
        {
            if (first.AreRequirementsMet && !second.AreRequirementsMet) {
                return -1;
            }
            if (!first.AreRequirementsMet && second.AreRequirementsMet) {
                return 1;
            }

            return first.SpellDefinitionForCurrentLevel.Template.ReqBuildingMinTownHallLevel - second.SpellDefinitionForCurrentLevel.Template.ReqBuildingMinTownHallLevel;
        }
    }
}
