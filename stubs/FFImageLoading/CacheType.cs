// Stand-in for the FFImageLoading package: which cache a call is about.
namespace FFImageLoading.Cache
{
    public enum CacheType
    {
        Memory,
        All
    }
}
