/*
 * Defines the contract each storage backend implements: sign-in, user info, revision lookup,
 * download, upload with or without a revision check, listing and deletion. A driver holds its
 * owning Cloud and reads settings through that cloud's Config. Drivers report sign-in outcomes
 * back to the Cloud through the three Notify helpers, which skip the callback when no Cloud is
 * attached.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using TallaTec.Database;
using TallaTec.Support;

namespace TallaTec.Clouds
{
    public abstract class CloudDriver
    {
        public abstract void Authenticate(Window window);
        public abstract void Prepare();
        public abstract void Reset();
        public abstract bool TryGetUserInfo(out string userName, out string userEmail);
        public abstract string GetFileRevision(string fileName);
        public abstract byte[] DownloadFile(string fileName);
        public abstract string UploadFile(string fileName, byte[] data, string revision);
        public abstract string OverwriteFile(string fileName, byte[] data);
        public abstract List<string> ListDatabases();
        public abstract void DeleteFile(string fileName);

        protected abstract void Migrate();

        public Cloud Cloud { get; private set; }
        public DatabaseConfig Config => Cloud.Config;

        /// <summary>
        /// Defaults to a fresh Authenticate; drivers that can start from their existing settings
        /// override this.
        /// </summary>
        public virtual void Reauthenticate(Window window)
        {
            Authenticate(window);
        }

        protected CloudDriver(Cloud cloud, bool shouldMigrate)
        {
            // Cloud is assigned before Migrate runs because migration code reads and writes
            // Config, which goes through Cloud.
            Cloud = cloud;
            // Migrate is called from this base constructor, so it runs before the derived
            // constructor's body; any exception it raises is caught, so a failed migration never
            // stops the driver from being built.
            if (shouldMigrate)
            {
                try
                {
                    Migrate();
                }
                catch (Exception e)
                {
                    D.Error(e);
                }
            }
        }

        protected void NotifyAuthenticationCompleted()
        {
            D.Func();
            // The null check lets a driver built without an owning cloud call this without
            // failing; the same guard appears in the other two Notify helpers.
            if (Cloud != null)
            {
                AsyncUtils.Call(() => Cloud.OnDriverAuthenticationCompleted());
            }
        }

        protected void NotifyAuthenticationFailed(Exception ex)
        {
            D.Func();
            if (Cloud != null)
            {
                AsyncUtils.Call(() => Cloud.OnDriverAuthenticationFailed(ex));
            }
        }

        protected void NotifyAuthenticationReset()
        {
            D.Func();
            if (Cloud != null)
            {
                AsyncUtils.Call(() => Cloud.OnDriverAuthenticationReset());
            }
        }
    }
}
