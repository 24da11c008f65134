using System;
using System.Linq;
using System.Threading;

namespace ICanAnimate2.ReactiveModel {
  // A reactive property that you can read from
  public interface IValueRead<T> : IObservable<T> {
    T Current { get; }       // The current value of the property. This should always be up-to-date.
    /// <summary>
    /// The handler is removed once the token is cancelled.
    /// </summary>
    void Listen(CancellationToken lifetime, Action handler); // Lifetime-tracked wrapper around Subscribe()
    /// <summary>
    /// The handler receives the current value as well as every later one until cancellation.
    /// </summary>
    void LatestValue(CancellationToken lifetime, Action<T> handler); // Lifetime-tracked, follows the latest value of this property
  }
}
