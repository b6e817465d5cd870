// Stand-in for the SixThreeZero UI assets: UI_ColorPicker and RadialSlider values and events; nothing is drawn.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SixThreeZero.UI
{
    /// <summary>
    /// Choosing a colour (SetSelectedColor) raises OnHexColourSelected with its "RRGGBB" hex text.
    /// </summary>
    public class UI_ColorPicker : MonoBehaviour
    {
        public event Action<string> OnHexColourSelected;
        public UnityEvent SelectionCanceled = new UnityEvent();

        Color32 selected;

        public void SetSelectedColor(Color32 color)
        {
            selected = color;
            Action<string> handler = OnHexColourSelected;
            if (handler != null)
            {
                handler(color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2"));
            }
        }
    }

    /// <summary>Value runs from 0 to 1 (clamped); Value100 is the same in percent; RadialImage's fill shows Value.</summary>
    public class RadialSlider : MonoBehaviour
    {
        public Image RadialImage;
        float value;

        public float Value
        {
            get { return value; }
            set
            {
                this.value = Math.Max(0f, Math.Min(1f, value));
                if (RadialImage != null) RadialImage.fillAmount = this.value;
            }
        }

        public float Value100 { get { return value * 100f; } }
    }
}
