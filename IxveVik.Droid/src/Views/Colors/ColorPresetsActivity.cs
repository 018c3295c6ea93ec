/*
 * A color presets screen under a toolbar titled from translated resources, with a black vertical
 * gradient added at the bottom. Back navigation goes to the view model's close command.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using TALNENOR.Content.Translations;
using TALNENOR.ViewModels.ViewModels.Colors;
using IxveVik.Droid.Handlers;
using IxveVik.Droid.Helpers;
using IxveVik.Droid.Views.Base;
using CheeseBind;

namespace IxveVik.Droid.Views.Colors
{
    [Activity]
    public class ColorPresetsActivity : BaseToolBarActivity<ColorPresetsViewModel>
    {
        protected override int LayoutId => Resource.Layout.activity_color_presets;

        protected override string ToolBarTitle => TALNENOR.Content.Translations.Resources.Customization_Title;

        [BindView(Resource.Id.colorPresetsActivity_bottomGradientBackground)]
        protected FrameLayout BottomGradientView { get; set; }
        
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            
            InjectCheese();
            // BottomGradientView is assigned by InjectCheese, so the gradient can only be added
            // after that call. The ?. skips it if no view was bound.
            BottomGradientView?.AddView(AndroidColorPresetHandler.CreateVerticalUnicolorGradient(this, "#000000"));
        }

        public override void OnBackRequested() => ViewModel.CloseViewModelCommand.Execute();
    }
}
