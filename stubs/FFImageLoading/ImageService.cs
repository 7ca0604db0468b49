// Stand-in for the FFImageLoading package: the image service whose cache calls complete at once, as there is no cache.
using System.Threading.Tasks;
using FFImageLoading.Cache;

namespace FFImageLoading
{
    public interface IImageService
    {
        Task InvalidateCacheAsync(CacheType cacheType);

        Task InvalidateCacheEntryAsync(string key, CacheType cacheType, bool removeSimilar = false);
    }

    public static class ImageService
    {
        public static IImageService Instance { get; } = new NoCacheImageService();

        class NoCacheImageService : IImageService
        {
            public Task InvalidateCacheAsync(CacheType cacheType)
            {
                return Task.CompletedTask;
            }

            public Task InvalidateCacheEntryAsync(string key, CacheType cacheType, bool removeSimilar = false)
            {
                return Task.CompletedTask;
            }
        }
    }
}
