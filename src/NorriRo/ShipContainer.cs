/*
 * Holds one ship's save data. It makes a random nine-character ID, prints the ID, owned flag and
 * variant count tab-separated, and copies those same three fields from another container. The
 * locked flag is neither printed nor copied.
 */
using System;
using UnityEngine;

namespace NorriRo
{
    public class ShipContainer : MonoBehaviour
    {
        public string shipID;
        public bool locked;
        public bool owned;

        public int shipVariants;

        private string character = "0123456789abcdefghijklmnopqrstuvwx";

        public void GenerateID()
        {
            string tempStr = string.Empty;
            for (int i = 0; i < 9; i++)
            {
                // Random.Range with integer bounds excludes its maximum, so each character is
                // drawn from all 34 symbols.
                tempStr += character[UnityEngine.Random.Range(0, character.Length)];
            }
            shipID = tempStr;
        }

        public string PrintInfo()
        {
            return shipID + "\t" + owned + "\t" + shipVariants;
        }

        public void CopyContainer(ShipContainer values)
        {
            shipID = values.shipID;
            owned = values.owned;
            shipVariants = values.shipVariants;
        }
    }
}
