/*
 * Button subclass whose only addition is a settable callback that receives a string.
 */
using System;
using Xamarin.Forms;

namespace vStock
{
    public class VoiceButton : Button
    {
        public Action<string> OnTextChanged { get; set; }
    }
}
