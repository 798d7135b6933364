/*
 * Forms a tree of named sound effects; SubItems starts empty, so a leaf has no children.
 */
using System.Collections.Generic;

namespace QuanoRia
{
    public class SoundEffect
    {
        public string Name { get; set; }
        public string LoadName { get; set; }
        public List<SoundEffect> SubItems { get; set; }

        public SoundEffect()
        {
            SubItems = new List<SoundEffect>();
        }
    }
}
