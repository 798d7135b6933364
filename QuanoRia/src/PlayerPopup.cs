/*
 * Holds a popup's message, three button captions and a type, kept serialized inside Player.Popup.
 */
using System;

namespace QuanoRia
{
    public class PlayerPopup
    {
        public string MessageText { get; set; }
        public string Button1 { get; set; }
        public string Button2 { get; set; }
        public string Button3 { get; set; }
        public string Type { get; set; }
    }
}
