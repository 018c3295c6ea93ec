/*
 * Wraps a color preset as a list item that tracks its selection state and passes taps to the
 * owning presets view model's select command.
 */
using TALNENOR.Models.ColorPresets;
using TALNENOR.ViewModels.ViewModels.Base;
using MvvmCross.Commands;

namespace TALNENOR.ViewModels.ViewModels.Colors
{
    /// <summary>
    /// Color preset item view model.
    /// </summary>
    public class ColorPresetItemViewModel : BaseEntityViewModel<Preset>
    {
        private bool isSelected;

        /// <summary>
        /// Created on the first read of NotifyItemSelectionCommand and reused afterwards.
        /// </summary>
        IMvxCommand notifyItemSelectionCommand;

        /// <summary>
        /// Gets the item selection command.
        /// </summary>
        /// <value>The item selection command.</value>
        public IMvxCommand NotifyItemSelectionCommand => notifyItemSelectionCommand ?? (notifyItemSelectionCommand = new MvxCommand(NotifyItemSelectionCommandExecute));

        public bool IsSelected
        {
            get => isSelected;
            set => SetProperty(ref isSelected, value);
        }

        public ColorPresetsViewModel Parent { get; set; }

        void NotifyItemSelectionCommandExecute()
        {
            // Does nothing while Parent is unset, and does not change IsSelected itself.
            Parent?.SelectItemCommand.Execute(this);
        }
    }
}
