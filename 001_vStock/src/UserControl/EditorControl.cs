/*
 * Caps the text an editor holds, at 4096 characters by default or whatever MaxLength is set to, by
 * trimming the text inside its own TextChanged handler whenever it grows too long.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace vStock.UserControl
{
    class EditorControl : Xamarin.Forms.Editor
    {
        private int _maxLength;

        public EditorControl()
        {
            this.TextChanged += TextBoxControl_TextChanged;
            this.Keyboard = Xamarin.Forms.Keyboard.Text;
            _maxLength = 4096;

        }

        public int MaxLength
        {
            get { return this._maxLength; }
            set { this._maxLength = value; }
        }

        private void TextBoxControl_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            Xamarin.Forms.Editor txt = sender as Xamarin.Forms.Editor;
            string recensione = txt.Text;
            if (recensione != null && recensione.Length > _maxLength)
            {
                // Only the last character is dropped here. Setting Text below raises TextChanged
                // again, so the text shrinks one character per pass until it fits: a
                // 4100-character paste at the default cap takes four passes.
                recensione = recensione.Remove(recensione.Length - 1);
                txt.Text = recensione;
            }
        }

    }
}
