/*
 * Links two seek bars to MapFiltersViewModel filters by a linear mapping between bar progress and
 * filter value. The busy bar's progress is offset by BusyFilterMin in steps of one, and the height
 * bar's progress is multiplied by HeightStep and offset by HeightFilterMin. On creation, each bar
 * is positioned from the view model's SliderValue using the inverse formula, and later moves are
 * written to TimeSlider or HeightSlider. Handlers are attached in OnCreateView and detached in
 * OnDestroy.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;

using CheeseBind;

using IxveVik.Droid.Views.Base;

using TALNENOR.ViewModels.ViewModels.Common.Modal;

using MvvmCross.Platforms.Android.Presenters.Attributes;
using TALNENOR.ViewModels.ViewModels.Home;

namespace IxveVik.Droid.Views.Modals
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, EnterAnimation = Resource.Animation.right_2_left, ExitAnimation = Resource.Animation.left_2_right)]
    public class MapFiltersFragment : BaseOverlayFragment<MapFiltersViewModel>, IModalFragment
    {
        protected override int LayoutId => Resource.Layout.fragment_filters_on_map;
        [BindView(Resource.Id.maxHeightSeekBar)] private SeekBar maxHeightSeekBar;
        [BindView(Resource.Id.busySeekBar)] private SeekBar busySeekBar;

        /// <summary>
        /// With Max set to 105, busy values run from 15 to 120.
        /// </summary>
        private const int BusyFilterMin = 15;
        private const int BusyFilterMax = 105;
        private const int BusyStep = 1;
        /// <summary>
        /// With Max set to 33, height values run from 170 to 170 + 33 × 10 = 500, in steps of 10.
        /// </summary>
        private const int HeightFilterMin = 170;
        private const int HeightFilterMax = 33;
        private const int HeightStep = 10;

        #region Control Life Cycle
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = base.OnCreateView(inflater, container, savedInstanceState);
            if (busySeekBar != null)
            {
                // The handler is attached before Progress is assigned, so a changed starting
                // position is also written back to TimeSlider.
                busySeekBar.ProgressChanged += SeekBarBusyProgressChanged;
                busySeekBar.Max = BusyFilterMax;
                if (ViewModel != null)
                    busySeekBar.Progress = (ViewModel.BusyFilter.SliderValue - BusyFilterMin) / BusyStep;
            }
            if (maxHeightSeekBar != null)
            {
                maxHeightSeekBar.ProgressChanged += SeekBarHeightProgressChanged;
                maxHeightSeekBar.Max = HeightFilterMax;
                // Integer division truncates, so a SliderValue of 205 puts the bar at progress 3.
                if (ViewModel != null && maxHeightSeekBar != null)
                    maxHeightSeekBar.Progress = (ViewModel.MaxHeightFilter.SliderValue - HeightFilterMin) / HeightStep;
            }
            return view;
        }

        private void SeekBarBusyProgressChanged(object sender, SeekBar.ProgressChangedEventArgs e)
        {
            // Progress 30 gives TimeSlider = 15 + 30 = 45.
            if (ViewModel != null)
                ViewModel.TimeSlider = BusyFilterMin + e.Progress;
        }

        private void SeekBarHeightProgressChanged(object sender, SeekBar.ProgressChangedEventArgs e)
        {
            // Progress 3 gives HeightSlider = 170 + 3 × 10 = 200.
            if (ViewModel != null)
                ViewModel.HeightSlider = HeightFilterMin + e.Progress * HeightStep;
        }

        public override void OnDestroy()
        {
            if (busySeekBar != null)
                busySeekBar.ProgressChanged -= SeekBarBusyProgressChanged;

            if (maxHeightSeekBar != null)
                maxHeightSeekBar.ProgressChanged -= SeekBarHeightProgressChanged;

            base.OnDestroy();
        }
        #endregion
    }
}
