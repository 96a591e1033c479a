/*
 * Stand-in for Unity's UI Text label, written from how the plug-in and its host use it: a
 * component whose public virtual text property a settings panel writes.
 */
using System.Runtime.CompilerServices;

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        string _text = "";

        public virtual string text
        {
            get => _text;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => _text = value;
        }
    }
}
