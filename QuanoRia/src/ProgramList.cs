/*
 * Node in a tree of program lists, stored by Id in SQLite, whose flags decide how it is
 * highlighted.
 */
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Xamarin.Forms;

namespace QuanoRia
{
    public class ProgramList
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Name { get; set; }
        public string LoadName { get; set; }
        public bool Color { get; set; }

        /// <summary>
        /// Counts as loaded when this node or any direct child has Color set; grandchildren are not
        /// checked. Example: a parent with Color false and one child with Color true gives true, so
        /// the background turns orange.
        /// </summary>
        public bool IsLoaded
        {
            get
            {
                return Color || SubItems.Any(x => x.Color);
            }
        }

        [Ignore]
        public Color BackgroundColor
        {
            get
            {
                return IsLoaded ? Colors.BaseOrangeLight : Xamarin.Forms.Color.White;
            }
        }

        [Ignore]
        public bool IsProgramList
        {
            get
            {
                return !string.IsNullOrEmpty(LoadName);
            }
        }

        public List<ProgramList> SubItems { get; set; }

        public ProgramList()
        {
            SubItems = new List<ProgramList>();
        }
    }
}
