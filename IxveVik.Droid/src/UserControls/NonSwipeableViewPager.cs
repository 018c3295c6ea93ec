/*
 * A ViewPager that ignores user touch, so pages change only from code. A page change through
 * CurrentItem or SetCurrentItem jumps without animation. SetCurrenItemWithAnimation calls the base
 * method directly to get past that override and smooth-scroll.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using AndroidX.ViewPager.Widget;

namespace IxveVik.Droid.UserControls
{
    [Android.Runtime.Register("ixvevik.droid.views.usercontrols.NonSwipeableViewPager")]
    public class NonSwipeableViewPager : ViewPager
    {
        public  override int CurrentItem
        {
            get => base.CurrentItem;
            set => SetCurrentItem(value, false);
        }
        
        public NonSwipeableViewPager(Context context) : base(context)
        {
        }

        public NonSwipeableViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected NonSwipeableViewPager(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(
            javaReference, transfer)
        {
        }

        /// <summary>
        /// Both touch handlers return false, so the pager never intercepts or consumes gestures and
        /// swiping cannot turn pages.
        /// </summary>
        public override bool OnInterceptTouchEvent(MotionEvent? ev) => false;

        public override bool OnTouchEvent(MotionEvent? e) => false;

        public override void SetCurrentItem(int item, bool smoothScroll)
        {
            base.SetCurrentItem(item, false);
        }

        public void SetCurrenItemWithAnimation(int item)
        {
            base.SetCurrentItem(item, true);
        }
    }
}
