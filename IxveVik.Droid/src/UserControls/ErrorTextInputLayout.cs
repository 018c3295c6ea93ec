/*
 * Text input layout that adds a state_error drawable state while errors are enabled, so state-list
 * drawables and colors can restyle the field.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Google.Android.Material.TextField;

namespace IxveVik.Droid.UserControls;

[Register("ixvevik.droid.usercontrols.ErrorTextInputLayout")]
public class ErrorTextInputLayout : TextInputLayout
{
    public override bool ErrorEnabled 
    { 
        get => errorEnabled; 
        set 
        {  
            errorEnabled = value;
            base.ErrorEnabled = value;
            // Refreshing makes Android call OnCreateDrawableState again, so the error state is
            // added or dropped at once.
            RefreshDrawableState();
        }
    }

    private bool errorEnabled = false;

   public ErrorTextInputLayout(Context context, IAttributeSet attrs) : base(context, attrs)
    {
        SetErrorTextAppearance(Resource.Style.ThemeOverlay_ErrorState);
    }

    protected override int[] OnCreateDrawableState(int extraSpace)
    {
        // One extra slot is reserved for state_error.
        var drawableState = base.OnCreateDrawableState(extraSpace + 1);

        if (ErrorEnabled)
            View.MergeDrawableStates(drawableState, new int[] { Resource.Attribute.state_error });

        return drawableState;
    }
}
