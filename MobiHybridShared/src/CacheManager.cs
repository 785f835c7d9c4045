/*
 * Keeps a cache directory in step with a web build version and stores or looks up web UI resources
 * in it, handing every file operation to the IPlatformService given to Init. Init must run first,
 * since the other methods use CacheDirectory and PlatformService. DeleteNonCurrentUrls compares
 * the version saved in versionator.txt with the one passed in, while Add and the lookup report
 * caught exceptions to App Center Crashes and the logger instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.AppCenter.Crashes;

namespace MobiHybrid.Shared
{
    public class CacheManager
    {
        /// <summary>
        /// Property key under which the error type tag is sent with each tracked crash.
        /// </summary>
        public string errorTypeNameKey = "errorType";
        public string CacheDirectory { get; private set; }
        public IPlatformService PlatformService { get; private set; }

        public void Init(string cacheDirPath, IPlatformService platformService)
        {
            CacheDirectory = cacheDirPath;
            PlatformService = platformService;
        }

        public void DeleteNonCurrentUrls(string webBuildVersion)
        {
            try
            {
                // Null counts as empty, so with no saved version file a null or empty version
                // leaves the cache as is.
                webBuildVersion = webBuildVersion ?? "";
                string cachedWebUIBuildVersion = string.Empty;
                string webBuildVersionPath = Path.Combine(CacheDirectory, "versionator.txt");
                if (PlatformService.CheckFileExists(webBuildVersionPath))
                {
                    cachedWebUIBuildVersion = PlatformService.RetrieveTextFromFile(webBuildVersionPath);
                }
                if (cachedWebUIBuildVersion != webBuildVersion)
                {
                    // On a mismatch, e.g. saved "5" and given "6", the directory is deleted and
                    // recreated and "6" is written, which restores the version file removed with
                    // it.
                    PlatformService.RemoveDir(CacheDirectory);
                    PlatformService.CreateDir(CacheDirectory);
                    PlatformService.SaveTextFile(webBuildVersionPath, webBuildVersion);
                }
            }
            catch (Exception e)
            {
                // Failures here are only logged, not tracked through Crashes.
                AppContext.Logger.Error("Error in CacheManager::DeleteNonCurrentUrls", e.StackTrace);
            }
        }

        internal void Add(WebUIBinaryResource lastResource)
        {
            try
            {
                PlatformService.CreateDir(CacheDirectory);
                PlatformService.AddResourceToCache(lastResource, CacheDirectory);
            }
            catch (Exception e)
            {
                var properties = new Dictionary<string, string> { { errorTypeNameKey, "CacheManager_Add_failed" } };
                Crashes.TrackError(e, properties);
                AppContext.Logger.Error("Error in CacheManager::Add(WebUIBinaryResource lastResource)", e.StackTrace);
            }
        }

        public WebUIBinaryResource GetLatestWebUIBinaryResource(string url, string webBuildVersion)
        {
            try
            {
                return PlatformService.GetLatestWebUIBinaryResource(url, CacheDirectory, webBuildVersion);
            }
            catch (Exception e)
            {

                var properties = new Dictionary<string, string> { { errorTypeNameKey, "CacheManager_GetLatestWebUIBinaryResource_failed" } };
                Crashes.TrackError(e, properties);
                AppContext.Logger.Error("Error in CacheManager::GetLatestWebUIBinaryResource", e.StackTrace);
                // Null means the lookup failed; callers must check for it.
                return null;
            }
        }
    }
}
