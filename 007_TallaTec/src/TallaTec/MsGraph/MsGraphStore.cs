/*
 * Keeps the MSAL token cache in local storage so sign-ins survive restarts. After
 * EnableSerialization, the cache is reloaded from storage before each access and written back
 * after an access that changed it. Clear deletes the stored file.
 */
using Microsoft.Identity.Client;
using TallaTec.Support;
using System;

namespace TallaTec.MsGraph
{
    public static class MsGraphStore
    {
        private const string STORAGE_NAME = "MsGraph";
        private const string STORAGE_KEY = "STORAGE_KEY_PLACEHOLDER";

        public static void Clear()
        {
            D.Func();

            var path = AuthStorageUtils.GetStoragePath(STORAGE_NAME);
            FileUtils.DeleteFile(path);
        }

        public static void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            D.Func();

            var data = AuthStorageUtils.LoadData(STORAGE_NAME, STORAGE_KEY);
            // Whatever is stored replaces the in-memory cache, so every access starts from the
            // saved state.
            args.TokenCache.DeserializeMsalV3(data);
        }


        public static void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            D.Func();

            // Writes only when MSAL reports a change, so plain reads cause no disk write.
            if (args.HasStateChanged)
            {
                var data = args.TokenCache.SerializeMsalV3();
                AuthStorageUtils.SaveData(STORAGE_NAME, STORAGE_KEY, data);
            }
        }

        public static void EnableSerialization(ITokenCache tokenCache)
        {
            D.Func();

            tokenCache.SetBeforeAccess(BeforeAccessNotification);
            tokenCache.SetAfterAccess(AfterAccessNotification);
        }
    }
}
