/*
 * A filter row that also carries an integer slider value. Its ToString packs the filter type and
 * that value into one token.
 */
namespace TALNENOR.ViewModels.ViewModels.Parkings.Filters
{
    public class SliderFilterItemDataContext : FilterItemDataContext
    {
        private int sliderValue;
        public int SliderValue
        {
            get => sliderValue;
            set
            {
                SetProperty(ref sliderValue, value);
            }
        }

        public override string ToString()
        {
            // The enum is written as its number followed by the slider value. A FilterType
            // numbered 3 with SliderValue 20 gives "3:20".
            return $"{(int)FilterType}:{SliderValue}";
        }
    }
}
