// Plain stand-in for TextMeshPro (TMPro): a UI text graphic that keeps its text and colour.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TextMeshProUGUI : Graphic
    {
        [field: SerializeField] public string text { get; set; }

        public float alpha
        {
            get => color.a;
            set
            {
                var c = color;
                c.a = value;
                color = c;
            }
        }
    }
}
