/*
 * Keeps one UiHeroLabel per hero, drawn from a list that Start seeds with the scene-assigned
 * instances. A label whose CurrentHero is null is treated as free. Show reuses the hero's existing
 * label, or claims a free one, or instantiates the prefab and appends it, so the list only grows.
 * The other methods find the hero's label by reference and forward the call, doing nothing when
 * the hero has none. mHeroLabels is null until Start runs.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TorviVia
{
    public class UiHeroLabelManager : MonoBehaviour
    {
        public enum HeroLabelConfiguration
        {
            NoBars,
            HealthBar,
            StaminaBar,
        }

        public UiHeroLabel[] InitialInstancePool = null;
        public GameObject HeroLabelPrefab = null;

        /// <summary>
        /// Holds every label the manager has ever created or been given, whether bound to a hero or
        /// free.
        /// </summary>
        private List<UiHeroLabel> mHeroLabels = null;

        public void Start()
        {
            mHeroLabels = new List<UiHeroLabel>(InitialInstancePool);
        }

        public void Show(Hero hero)
        {
            // check whether we have a label for this hero already
            foreach (UiHeroLabel label in mHeroLabels)
            {
                // A hero that already has a label is simply shown again, with no call to
                // Initialize, so its current bindings are kept.
                if (label.CurrentHero == hero)
                {
                    label.Show();
                    return;
                }
            }

            // no label found, so we need to create a new one
            UiHeroLabel newLabel = null;

            // first, check whether we have a free one available
            foreach (UiHeroLabel label in mHeroLabels)
            {
                // The first label with no hero is reused before any new object is created.
                if (label.CurrentHero == null)
                {
                    newLabel = label;
                    break;
                }
            }

            // if none is available, we instantiate a new label and add it to the existing list
            if (newLabel == null)
            {
                GameObject newLabelInstance = (GameObject)Instantiate(HeroLabelPrefab, new Vector3(0, 0, 0), Quaternion.identity);
                newLabelInstance.transform.parent = gameObject.transform;
                // The scale is reset after parenting, because assigning the parent changes
                // localScale to preserve the world scale.
                newLabelInstance.transform.localScale = new Vector3(1, 1, 1);

                newLabel = newLabelInstance.GetComponent<UiHeroLabel>();

                mHeroLabels.Add(newLabel);
            }

            // we configure our label and show it
            newLabel.Initialize(hero);
            newLabel.Show();
        }

        /// <summary>
        /// Unlike the bar methods, this keeps looping and hides every label bound to the hero
        /// rather than only the first.
        /// </summary>
        public void Hide(Hero hero)
        {
            // find hero label and hide it
            foreach (UiHeroLabel label in mHeroLabels)
            {
                if (label.CurrentHero == hero)
                {
                    label.Hide();
                }
            }
        }

        public void ShowStamina(Hero hero)
        {
            foreach (UiHeroLabel label in mHeroLabels)
            {
                if (label.CurrentHero == hero)
                {
                    label.ShowStamina();
                    return;
                }
            }
        }

        public void ShowHealth(Hero hero)
        {
            foreach (UiHeroLabel label in mHeroLabels)
            {
                if (label.CurrentHero == hero)
                {
                    label.ShowHealth();
                    return;
                }
            }
        }

        public void HideBars(Hero hero)
        {
            foreach (UiHeroLabel label in mHeroLabels)
            {
                if (label.CurrentHero == hero)
                {
                    label.HideBars();
                    return;
                }
            }
        }

        public void HideAll()
        {
            foreach (UiHeroLabel label in mHeroLabels)
            {
                label.Hide();
            }
        }
        /// <summary>
        /// Resets every label in the list, including ones with no hero.
        /// </summary>
        public void Reset()
        {
            foreach (UiHeroLabel label in mHeroLabels)
            {
                label.Reset();
            }
        }

        /// <summary>
        /// Like Hide, this acts on every label bound to the given hero.
        /// </summary>
        public void Reset(Hero hero)
        {
            foreach (UiHeroLabel label in mHeroLabels)
            {
                if (label.CurrentHero == hero)
                {
                    label.Reset();
                }
            }
        }
    }
}
