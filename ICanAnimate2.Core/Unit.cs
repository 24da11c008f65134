/*
 * Single-member enum used where a value carries no information.
 */
namespace ICanAnimate2 {
  public enum Unit {
    unit
  }
}
