using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NorriRo
{
    /// <summary>
    /// Base for every timed ability. Subclasses keep their own per-tier settings and must set
    /// thisAbilityIsActive for the length of AbilityActivationTimer, since other code reads that
    /// flag.
    /// </summary>
    public abstract class Ability : MonoBehaviour
    {
        [HideInInspector]
        public TeirType currentTeir;
        [HideInInspector]
        public int childPos;

        public string abilityName;
        public Sprite mySprite;

        [HideInInspector]
        public bool thisAbilityIsActive;

        /// <summary>
        /// Starts the ability; each subclass decides whether the active flag is set at once or
        /// after a delay.
        /// </summary>
        public abstract void ActivateSkill();
        public abstract void UpdateAbilty();
        /// <summary>
        /// Must be called before ActivateSkill for a tier other than the default to take effect,
        /// because the timers read the cached tier settings.
        /// </summary>
        public abstract void SetTeirType(TeirType type);
        public abstract IEnumerator AbilityActivationTimer(float time);

        // Creates and returns the full name for an ability
        public string GetFullName()
        {
            // Creating a variable to be the type of teir
            string teirType = string.Empty;

            // Checking what teir and assigning the teirType variable
            switch (currentTeir)
            {
                // A tier value not listed here leaves the suffix empty, giving "Name\n()".
                case TeirType.LowTeir:
                    teirType = "Low Teir";
                    break;
                case TeirType.MidTeir:
                    teirType = "Mid Teir";
                    break;
                case TeirType.HighTeir:
                    teirType = "High Teir";
                    break;
            }

            // Returning the ability name with the teir type
            return string.Empty + abilityName + "\n(" + teirType + ")";
        }
    }

    /// <summary>
    /// Ability tier. InputManager casts the tier index straight to this type, so the values must
    /// stay 0, 1 and 2.
    /// </summary>
    public enum TeirType
    {
        LowTeir = 0,
        MidTeir = 1,
        HighTeir = 2
    }
}
