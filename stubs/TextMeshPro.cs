// Stand-in for TextMesh Pro's UI text: it holds the text and its alpha, and the engine stand-in's
// screen prints the text once it is readable. No glyph is laid out; the preferred height only grows
// with the text's length.
using UnityEngine.UI;

namespace TMPro
{
    public class TextMeshProUGUI : Graphic
    {
        private string shownText;
        public float alpha = 1;

        public string text
        {
            get { return shownText; }
            set { shownText = value; UnityEngine.Screen.Mark(this); }
        }

        public float preferredHeight { get { return 20 + (shownText ?? "").Length / 2f; } }

        internal override string Shown { get { return shownText; } }
        internal override float Opacity { get { return alpha; } }
    }
}
