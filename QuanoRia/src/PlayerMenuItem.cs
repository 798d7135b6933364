/*
 * Describes one menu entry of a player, kept as JSON inside Player.Menu; entries nest through
 * SubItems to form a tree.
 */
using System;
using System.Collections.Generic;

namespace QuanoRia
{
    public class PlayerMenuItem
    {
        public string DisplayName { get; set; }
        public int DesignType { get; set; }
        public string Type { get; set; }
        public bool ValueType1 { get; set; }
        public int ValueType2 { get; set; }
        public string ValueType3 { get; set; }
        public string ValueType4 { get; set; }
        public Dictionary<string, int> ValueType7 { get; set; }
        public Dictionary<string, int> ValueType8 { get; set; }
        public string ValueText { get; set; }
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        public string MinText { get; set; }
        public string MaxText { get; set; }
        public string Icon { get; set; }
        public List<PlayerMenuItem> SubItems { get; set; }

        /// <summary>
        /// SubItems starts empty, so code walking the tree can loop over children without a null
        /// check.
        /// </summary>
        public PlayerMenuItem()
        {
            SubItems = new List<PlayerMenuItem>();
        }
    }
}
