/*
 * A menu item that carries a key apart from its shown text; a null or empty key falls back to the
 * text, and a click handler is attached only when one is given.
 */
using System;

namespace PocketCoder.VP.VPControls
{
    using System.Windows.Forms;

    public class VPMenuItem : MenuItem
    {
        private string itemKey;

        public VPMenuItem(string itemKey, string text, EventHandler onclick) : base()
        {
            this.itemKey = itemKey == null || itemKey == "" ? text : itemKey;

            this.Text = text;

            if (onclick != null)
            {
                this.Click += onclick;
            }
        }

        public string ItemKey
        {
            get
            {
                return this.itemKey;
            }
        }
    }
}
