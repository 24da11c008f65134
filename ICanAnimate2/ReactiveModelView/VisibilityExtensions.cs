/*
 * Maps a boolean stream to visibility: true becomes Visible, and false becomes Collapsed rather
 * than Hidden.
 */
using System;
using System.Reactive.Linq;
using System.Windows;

namespace ICanAnimate2.ReactiveModelView
{
    public static class VisibilityExtensions
    {
        public static IObservable<Visibility> ToVisibility(this IObservable<bool> source)
        {
            return source.Select(x => x ? Visibility.Visible : Visibility.Collapsed);
        }
    }
}
