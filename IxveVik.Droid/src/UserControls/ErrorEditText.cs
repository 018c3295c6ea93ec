/*
 * An edit text that exposes two custom drawable states, error and completed, which a state-list
 * background can style. Both flags start from XML attributes read in InitAttribute and later
 * change through their properties. Each property setter calls RefreshDrawableState, so
 * OnCreateDrawableState merges the flags in again. Typing drives Completed: the first character
 * makes the text bold and sets the flag, and clearing the text resets it.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Java.Lang;
using Xamarin.Essentials;

namespace IxveVik.Droid.UserControls
{
    [Register("ixvevik.droid.usercontrols.ErrorEditText")]

    public class ErrorEditText : EditText
    {
        bool errorEnabled;
        bool completed;

        /// <summary>
        /// Setting the field alone would not restyle the view. RefreshDrawableState makes Android
        /// rebuild the state array through OnCreateDrawableState.
        /// </summary>
        public bool ErrorEnabled
        {
            get => errorEnabled;
            set
            {
                errorEnabled = value;
                RefreshDrawableState();
            }
        }

        public bool Completed
        {
            get => completed;
            set
            {
                completed = value;
                RefreshDrawableState();
            }
        }

        public ErrorEditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitAttribute(context, attrs);
        }

        public ErrorEditText(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            InitAttribute(context, attrs);
        }
        
        protected override void OnTextChanged(ICharSequence text, int start, int lengthBefore, int lengthAfter)
        {
            // For example, typing "a" into an empty field sets bold and Completed once. Later
            // characters skip both branches because Completed is already true. Deleting back to ""
            // clears it.
            if (text.Length() == 0)
            {
                Completed = false;
                SetTypeface(null, TypefaceStyle.Normal);
            }
            else if (!Completed)
            {
                SetTypeface(Typeface, TypefaceStyle.Bold);
                Completed = true;
            }

            base.OnTextChanged(text, start, lengthBefore, lengthAfter);
        }

        protected override int[] OnCreateDrawableState(int extraSpace)
        {
            // Two slots are reserved because at most two custom states are merged below, and
            // MergeDrawableStates writes into that spare room.
            var states = base.OnCreateDrawableState(extraSpace + 2);
            if (ErrorEnabled)
                MergeDrawableStates(states, new[] { Resource.Attribute.state_error_enabled });

            if (Completed)
                MergeDrawableStates(states, new[] {Resource.Attribute.state_completed});
            
            return states;
        }

        void InitAttribute(Context context, IAttributeSet attrs)
        {
            // When an attribute is missing from the XML, each flag keeps its current value, which
            // is false on a new instance.
            var ta = context.ObtainStyledAttributes(attrs, IxveVik.Droid.Resource.Styleable.ErrorEditText);
            errorEnabled = ta.GetBoolean(IxveVik.Droid.Resource.Styleable.ErrorEditText_state_error_enabled,
                errorEnabled);
            completed = ta.GetBoolean(IxveVik.Droid.Resource.Styleable.ErrorEditText_state_completed_enabled,
                completed);
            ta.Recycle();
            // The base constructor built the drawable state before these values were read.
            RefreshDrawableState();
        }
    }
}
