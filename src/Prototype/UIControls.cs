/*
 * Connects brush sliders and dropdowns to a PaintCanvas. Start pushes the widgets' current values
 * into the canvas so the brush matches the UI, and later widget events call the same setters.
 * Dropdown indices pick entries from lists of brush presets and colours set in the Inspector; an
 * index outside a list changes nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Prototype
{
    public class UIControls : MonoBehaviour
    {
        [SerializeField]
        private PaintCanvas _paintCanvas;

        [SerializeField]
        private Slider _sizeSlider;

        [SerializeField]
        private Slider _spacingSlider;

        [SerializeField]
        private Dropdown _brushDropdown;

        [SerializeField]
        private Dropdown _colorDropdown;

        [SerializeField]
        private List<BrushSettings> _brushPatterns;

        [SerializeField]
        private List<Color> _brushColors;

        /// <summary>
        /// One brush preset: a tip, a pattern with its UV scale and alpha, and taper settings.
        /// Alpha defaults to fully opaque.
        /// </summary>
        [System.Serializable]
        private class BrushSettings
        {
            public Texture BrushTip;
            public Texture Pattern;
            public float Scale;
            public float TaperLength;
            public Red.EaseType TaperEaseType;
            public float Alpha = 1f;
        }

        /// <summary>
        /// Relies on PaintCanvas.Start having already created its material copy, because the brush
        /// and colour setters write to it.
        /// </summary>
        private void Start()
        {
            _paintCanvas.SetBrushSize(_sizeSlider.value);
            _paintCanvas.SetBrushSpacing(_spacingSlider.value);
            OnBrushDropdownChanged(_brushDropdown.value);
            OnColorDropdownChanged(_colorDropdown.value);
        }

        public void OnBrushSizeChanged(float size)
        {
            _paintCanvas.SetBrushSize(size);
        }

        public void OnBrushSpacingChanged(float spacing)
        {
            _paintCanvas.SetBrushSpacing(spacing);
        }

        public void OnClearButtonClicked()
        {
            _paintCanvas.ClearCanvas();
        }

        public void OnBrushDropdownChanged(int value)
        {
            BrushSettings currentBrushSettings = null;
            if (value >= 0 && value < _brushPatterns.Count)
            {
                currentBrushSettings = _brushPatterns[value];
            }

            if (currentBrushSettings == null)
                return;

            _paintCanvas.SetBrushTip(currentBrushSettings.BrushTip);
            _paintCanvas.SetBrushPattern(currentBrushSettings.Pattern, currentBrushSettings.Scale, currentBrushSettings.Alpha);
            _paintCanvas.SetBrushTapering(currentBrushSettings.TaperLength, currentBrushSettings.TaperEaseType);
        }

        public void OnColorDropdownChanged(int value)
        {
            if (value >= 0 && value < _brushColors.Count)
            {
                Color c = _brushColors[value];
                _paintCanvas.SetBrushColor(c);
            }
        }

        /// <summary>
        /// Clears the painting before handing control back to DemoGame.
        /// </summary>
        public void ReturnToMain()
        {
            OnClearButtonClicked();
            DemoGame.Inst.ReturnToMain();
        }

    }
}
