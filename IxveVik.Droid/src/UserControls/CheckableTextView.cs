/*
 * A TextView that keeps its own checked flag, publishes it and a bold-when-checked flag as custom
 * drawable states, and can switch its typeface to bold while checked. Setting Checked restyles the
 * text and asks Android to rebuild drawable states, and OnCreateDrawableState then merges the
 * custom states. With HandleStateSelected on, the checked flag follows the selected state instead.
 * The three flags are read once from XML attributes in the constructor.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace IxveVik.Droid.UserControls;

[Register("ixvevik.droid.usercontrols.CheckableTextView")]
public class CheckableTextView : TextView
{
    private bool isChecked;
    private bool boldWhenChecked;
    private bool handleStateSelected;

    public new bool Checked
    {
        get => isChecked; set
        {
            isChecked = value;
            UpdateTextStyle();
            RefreshDrawableState();
        }
    }
    public bool BoldWhenChecked
    {
        get => boldWhenChecked;
        // This setter does not restyle the text, so a new value shows in the typeface only at the
        // next restyle.
        set
        {
            boldWhenChecked = value;
            RefreshDrawableState();
        }
    }

    public bool HandleStateSelected
    {
        get => handleStateSelected;
        set
        {
            handleStateSelected = value;
            UpdateTextStyle();
        }
    }

    public CheckableTextView(Context context, IAttributeSet attrs) : base(context, attrs) 
    {
        InitAttribute(context, attrs);
    }

    protected override int[] OnCreateDrawableState(int extraSpace)
    {
        // Reserves two extra slots for the checked and bold-when-checked states.
        var drawableState = base.OnCreateDrawableState(extraSpace + 2);

        if (Checked)
            View.MergeDrawableStates(drawableState, new int[] { Resource.Attribute.state_checked });

        if (BoldWhenChecked)
            View.MergeDrawableStates(drawableState, new int[] { Resource.Attribute.state_bold_when_checked});

        // StateSelected is used here as the selected-state attribute id; when HandleStateSelected is
        // on, checked follows it without going through the Checked setter.
        if (HandleStateSelected && drawableState.Contains(Android.Resource.Attribute.StateSelected)) 
        {
            // The checked state was merged above from the old flag, so a change made here reaches
            // the drawable state only at the next refresh.
            isChecked = true;
            UpdateTextStyle();
        }
        else if (HandleStateSelected)
        {
            isChecked = false;
            UpdateTextStyle();
        }

        return drawableState;
    }

    /// <summary>
    /// With BoldWhenChecked off the typeface is left as it is, so text that is already bold stays
    /// bold.
    /// </summary>
    private void UpdateTextStyle()
    {
        if (BoldWhenChecked)
        {
            if (Checked)
                SetTypeface(null, TypefaceStyle.Bold);
            else
                SetTypeface(null, TypefaceStyle.Normal);
        }
    }

    private void InitAttribute(Context context, IAttributeSet attrs)
    {
        // The TypedArray is recycled once its values are read.
        var attributes = context.ObtainStyledAttributes(attrs, Resource.Styleable.CheckableTextView);
        Checked = attributes.GetBoolean(Resource.Styleable.CheckableTextView_isChecked, false);
        BoldWhenChecked = attributes.GetBoolean(Resource.Styleable.CheckableTextView_boldWhenChecked, false);
        HandleStateSelected = attributes.GetBoolean(Resource.Styleable.CheckableTextView_handleStateSelected, false);
        attributes.Recycle();
        // Needed because Checked was set while BoldWhenChecked was still false, so its restyle did
        // nothing.
        UpdateTextStyle();
    }
}
