/*
 * Commands that double or halve a Slider's value, clamped to the slider's range.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Utils.MVVM;

namespace WPF.Controls
{
    public static class SliderCommands
    {
        /// <summary>
        /// Increases the scale
        /// </summary>
        public static ICommand IncreaseScaleCommand
        {
            get
            {
                // Each read creates a new RelayCommand instance.
                return new RelayCommand<Slider>(IncreaseScale);
            }
        }

        public static void IncreaseScale(object sender)
        {
            Slider slider = sender as Slider;
            // For example, doubling 3 with Maximum 4 gives 6, which is clamped to 4.
            // SetCurrentValue leaves any binding on Value in place.
            double v = slider.Value * 2d;
            if (v > slider.Maximum)
                v = slider.Maximum;
            slider.SetCurrentValue(Slider.ValueProperty, v);
        }

        /// <summary>
        /// Decreases the scale
        /// </summary>
        public static ICommand DecreaseScaleCommand
        {
            get
            {
                return new RelayCommand<Slider>(DecreaseScale);
            }
        }

        public static void DecreaseScale(Slider slider)
        {
            // For example, halving 0.3 with Minimum 0.25 gives 0.15, which is clamped to 0.25.
            double v = slider.Value / 2d;
            if (v < slider.Minimum)
                v = slider.Minimum;
            slider.SetCurrentValue(Slider.ValueProperty, v);
        }
    }
}
