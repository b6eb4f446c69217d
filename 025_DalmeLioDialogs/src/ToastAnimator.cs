/*
 * Fades a toast element in and out on a single opacity timeline and slides it into place as it
 * appears.
 */
using System.Windows.Media;
using System.Windows.Media.Animation;
using System;
using System.Windows;

internal static class ToastAnimator
{
    private static readonly Duration FadeInDuration = TimeSpan.FromMilliseconds(150);
    private static readonly TimeSpan HoldUntil = TimeSpan.FromMilliseconds(1300); // 1300 ms
    private static readonly TimeSpan FadeOutAt = TimeSpan.FromMilliseconds(1700); // 1700 ms
    
    public static void AnimateIn(UIElement element)
    {
        var animation = new DoubleAnimationUsingKeyFrames();
        // Opacity rises to 1 by 150 ms, holds until 1300 ms, then falls linearly to 0 at 1700 ms,
        // so the element ends invisible.
        animation.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(FadeInDuration.TimeSpan)));
        animation.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(HoldUntil)));
        animation.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(FadeOutAt)));

        element.BeginAnimation(UIElement.OpacityProperty, animation);

        // Slides up from 6 units below its place over the 150 ms fade-in, but only when the
        // element already has a TranslateTransform.
        if (element.RenderTransform is TranslateTransform tr)
            tr.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation(6, 0, FadeInDuration) { EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut } });
    }
}
