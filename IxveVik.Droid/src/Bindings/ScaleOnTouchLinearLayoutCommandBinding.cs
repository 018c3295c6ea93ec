/*
 * Lets a ScaleOnTouchLinearLayout take a view-model command through a binding named Command. The
 * factory builds one binding per view, and SetValue hands each new command to the view's Command
 * property.
 */
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Commands;
using IxveVik.Droid.UserControls;

namespace IxveVik.Droid.Bindings;

public class ScaleOnTouchLinearLayoutCommandBinding : MvxTargetBinding<ScaleOnTouchLinearLayout, IMvxCommand>
{
    public const string BindingName = "Command";

    public override MvxBindingMode DefaultMode => MvxBindingMode.Default;

    public static void Register(IMvxTargetBindingFactoryRegistry registry)
    {
        registry.RegisterCustomBindingFactory<ScaleOnTouchLinearLayout>(BindingName, (view) => new ScaleOnTouchLinearLayoutCommandBinding(view));
    }

    public ScaleOnTouchLinearLayoutCommandBinding(ScaleOnTouchLinearLayout view) : base(view)
    {
    }

    protected override void SetValue(IMvxCommand value)
    {
        // A null command is ignored, so the view keeps whatever command it had before; a null
        // Target is skipped the same way.
        if (value is null || Target is null)
        {
            return;
        }

        Target.Command = value;
    }
}
