/*
 * Shows the colour presets read from the cache, marks the stored favourite as selected, and lets
 * the user pick and save another favourite. Selection lives in each item's IsSelected flag, while
 * favId holds the Id of the saved favourite. Save is enabled only when the selected preset's Id
 * differs from favId. Closing returns the listed preset whose Id equals favId.
 */
using TALNENOR.Content.Translations;
using TALNENOR.Models.ColorPresets;
using TALNENOR.Models.Enum;
using TALNENOR.ViewModels.Helpers;
using TALNENOR.ViewModels.ViewModels.Base;
using Ikotools.Shared.Mvvm.Extensions;
using MvvmCross.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TALNENOR.ViewModels.ViewModels.Colors
{
    public class ColorPresetsViewModel : BaseViewModel, MvvmCross.ViewModels.IMvxViewModelResult<Preset>
    {
        private List<ColorPresetItemViewModel> presetItems;
        private MvxCommand<ColorPresetItemViewModel> selectItemCommand;
        private MvxAsyncCommand saveCommand;
        private long favId;

        public MvxCommand<ColorPresetItemViewModel> SelectItemCommand =>
            (selectItemCommand ?? (selectItemCommand = new MvxCommand<ColorPresetItemViewModel>(SelectItemCommandExecute)));

        public MvxAsyncCommand SaveCommand =>
            (saveCommand ?? (saveCommand = new MvxAsyncCommand(SaveCommandExecute, SaveCommandCanExecute)));

        public List<ColorPresetItemViewModel> PresetItems
        {
            get => presetItems;
            set => SetProperty(ref presetItems, value);
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            //Get the presets
            PresetsContainer presets = await CacheHandler.Get<PresetsContainer>(CacheKeys.ColorPresets);

            if(presets?.Presets?.Count > 0)
            {
                List<ColorPresetItemViewModel> items = presets.Presets.ToViewModels<Preset, ColorPresetItemViewModel>();
                items?.ForEach(i => i.Parent = this);

                //Get which color is selected
                Preset favorite = await ColorPresetsHandler.GetFavoriteColorPreset();

                // With no stored favourite the method returns here, before PresetItems is
                // assigned.
                if (favorite == null) return;

                favId = favorite.Id;

                ColorPresetItemViewModel selectedItem = items?.FirstOrDefault(i => i.Model.Id == favorite.Id);

                if (selectedItem != null)
                    selectedItem.IsSelected = true;

                PresetItems = items;

                SaveCommand?.RaiseCanExecuteChanged();
            }
        }

        protected override Task CloseViewModelCommandExecute()
        {
            // Returns the preset matching favId, or null when none is listed. Because
            // SaveCommandExecute updates favId, a just-saved choice is what gets returned.
            return NavigationService.Close(this, PresetItems?.FirstOrDefault(p => p?.Model?.Id == favId)?.Model);
        }

        private void SelectItemCommandExecute(ColorPresetItemViewModel selectedItem)
        {
            // Tapping the already selected item does nothing. Otherwise every item is cleared
            // first, so exactly one remains selected.
            if (selectedItem.IsSelected) return;

            PresetItems.ForEach(i => i.IsSelected = false);

            selectedItem.IsSelected = true;

            SaveCommand.RaiseCanExecuteChanged();
        }

        private bool SaveCommandCanExecute()
        {
            long? selectedItemId = PresetItems?.FirstOrDefault(p => p.IsSelected)?.Model?.Id;

            // For example, a selected Id of 3 with favId 3 disables Save, and selecting Id 5
            // enables it. No selection also disables Save.
            return (selectedItemId != null && selectedItemId != favId);
        }

        private async Task SaveCommandExecute()
        {
            Preset selectedPreset = PresetItems?.FirstOrDefault(p => p.IsSelected)?.Model;

            if (selectedPreset == null) return;

            // The favourite is stored for GetFavoriteColorPreset; favId is what
            // CloseViewModelCommandExecute later returns.
            favId = selectedPreset.Id;
            await CacheHandler.Save(CacheKeys.FavoriteColorPreset, selectedPreset);
        }
    }
}
