/*
 * Byte capacities for caches and pools, for example 128 * 1024 * 1024 = 134,217,728 bytes. Also
 * declares delegates for filling a cache and costing items.
 */
namespace ICanAnimate2.Model {
  public static class CacheSettings {
    public const long DrawingRendererImageCacheCapacity = 128L * 1024 * 1024;
    public const long AppBitmapPoolCapacity = 50L * 1024 * 1024;
    public const long RenderTargetPoolCapacity = 10L * 1024 * 1024;
    public const long BitmapPoolCapacity = 10L * 1024 * 1024;
  }

  public delegate V FillCacheDelegate<K, V>(K key);

  public delegate long ItemCostDelegate<K, V>(K key, V value);
}
