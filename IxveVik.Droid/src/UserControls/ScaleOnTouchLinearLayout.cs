/*
 * A layout that shrinks to 90% around its center when pressed, grows back on release or cancel,
 * and runs Command. A press starts a 70 ms background delay, and the currentState field decides
 * afterwards whether the command fires. Only a Cancel that arrives within that window stops it; an
 * Up does not.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using MvvmCross.Commands;

namespace IxveVik.Droid.UserControls
{
    [Android.Runtime.Register("ixvevik.droid.views.usercontrols.ScaleOnTouchLinearLayout")]
    public class ScaleOnTouchLinearLayout : LinearLayout
    {
        public IMvxCommand Command { get; set; }

        PressState currentState = PressState.Unpressed;

        public ScaleOnTouchLinearLayout(Context context) : base(context)
        {
        }

        public ScaleOnTouchLinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            Console.WriteLine(e.Action);

            if (e.Action == MotionEventActions.Down)
            {
                var scaleDown = new ScaleAnimation(1f, 0.9f, 1f, 0.9f, Dimension.RelativeToSelf, 0.5f,
                    Dimension.RelativeToSelf, 0.5f);
                scaleDown.Duration = 200;
                scaleDown.FillAfter = true;
                StartAnimation(scaleDown);
                // This is set before the delayed task starts, so a Cancel during the 70 ms delay
                // can overwrite it in time.
                currentState = PressState.Pressed;

                Task.Run(async () =>
                {
                    await Task.Delay(70);
                    if (currentState != PressState.Canceled)
                    {
                        Console.WriteLine("Select");
                        // This runs on a thread-pool thread through Task.Run, not on the UI
                        // thread.
                        Command?.Execute();
                    }
                });

                // Consuming Down is what lets this view receive the following Up or Cancel.
                return true;
            }

            if (e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Cancel)
            {
                Animate().Cancel();
                // Up maps to Unpressed, which still lets the pending command fire. Only Canceled
                // suppresses it.
                currentState = e.Action == MotionEventActions.Up ? PressState.Unpressed : PressState.Canceled;

                var scaleUp = new ScaleAnimation(0.9f, 1f, 0.9f, 1f, Dimension.RelativeToSelf, 0.5f,
                    Dimension.RelativeToSelf, 0.5f);
                scaleUp.Duration = 200;
                // FillAfter keeps the final scale once the animation ends instead of snapping
                // back.
                scaleUp.FillAfter = true;
                StartAnimation(scaleUp);

                return true;
            }

            return false;
        }

        enum PressState
        {
            Pressed,
            Unpressed,
            Canceled
        }
    }
}
