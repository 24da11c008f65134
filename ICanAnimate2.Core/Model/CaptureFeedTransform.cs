/*
 * Orientation changes that can be applied to the capture feed.
 */
using System;
using System.Windows;
using ICanAnimate2.ReactiveModel;
using Num = System.Single;

namespace ICanAnimate2.Model {
  public enum CaptureFeedTransform {
    None,
    FlipHorizontal,
    FlipVertical,
    Rotate180
  }
}
