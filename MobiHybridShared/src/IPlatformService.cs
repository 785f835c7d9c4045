/*
 * File and cache operations that CacheManager delegates to, each taking explicit paths;
 * CacheManager passes its own CacheDirectory as the directory argument.
 */
namespace MobiHybrid.Shared
{
    public interface IPlatformService
    {
        bool CheckFileExists(string path);
        string RetrieveTextFromFile(string path);
		void SaveTextFile(string path, string content);

		WebUIBinaryResource GetLatestWebUIBinaryResource(string url, string cacheDirectory, string buildVersion);
        void AddResourceToCache(WebUIBinaryResource lastResource, string cacheDirectory);
        void RemoveDir(string cacheDirectory);
        void CreateDir(string cacheDirectory);
    }
}
