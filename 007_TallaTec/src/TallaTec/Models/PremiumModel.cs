/*
 * Tracks ownership of the premium Store add-on as a process-wide singleton. The purchased flag
 * starts from saved settings. Check refreshes the flag and the price on a background task, and
 * Purchase refreshes the flag on the calling thread after the store dialog closes. Every change
 * goes through SetPurchased, which saves the flag and raises StateChanged. IsPremium also grants
 * premium without a purchase in the listed regions during one fixed year.
 */
using TallaTec.Support;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Services.Store;
using static TallaTec.Support.NotifyUtils;

namespace TallaTec.Models {
    public class PremiumModel {
        [ComImport]
        [Guid("3E68D4BD-7135-4D10-8018-9FB6D9F33FA1")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IInitializeWithWindow {
            void Initialize(IntPtr hwnd);
        }

        private static readonly Lazy<PremiumModel> lazy = new Lazy<PremiumModel>(() => new PremiumModel());
        public static PremiumModel Instance => lazy.Value;

        private const string PREMIUM_STORE_ID = "9NW0SGGHGZBW";
        /// <summary>
        /// Three-letter ISO region codes, checked against both the user's region setting and the
        /// machine's geographic location.
        /// </summary>
        private static List<string> _freeRegions = new List<string>() { "UKR", "RUS", "BLR" };

        public event Action StateChanged;

        public bool IsPremium => IsPurchased || IsFreeRegion;
        public bool IsPurchased { get; private set; } = false;
        private bool IsFreeRegion => DateTime.Now.Year == 2022 && (_freeRegions.Contains(RegionInfo.CurrentRegion.ThreeLetterISORegionName)
                                                                   || _freeRegions.Contains(RegionUtils.GetMachineCurrentLocation(RegionUtils.SYSGEOTYPE.GEO_ISO3)));
        public string Price { get; private set; }
        
        private PremiumModel() {
            D.Func();

            IsPurchased = Properties.Settings.Default.Premium;
        }

        public void Check() {
            D.Func();

            // Errors from either store call are logged and swallowed. If GetLicense throws,
            // GetPrice is never tried and Price keeps its old value.
            Task.Run(() => {
                try {
                    GetLicense();
                    GetPrice();
                } catch (Exception e) {
                    D.Error(e);
                }
            });
        }

        private void GetLicense() {
            D.Func();

            // Blocks this worker until the store answers. A null license leaves the flag
            // untouched, while a license with no matching add-on clears it.
            StoreAppLicense license = GetStoreContext().GetAppLicenseAsync().AsTask().Result;
            if (license != null) {
                foreach (var addOnLicense in license.AddOnLicenses.Values) {
                    // A prefix match lets any SKU of the premium product count, and the first
                    // match decides the flag.
                    if (addOnLicense.SkuStoreId.StartsWith(PREMIUM_STORE_ID)) {
                        SetPurchased(addOnLicense.IsActive);
                        return;
                    }
                }
                SetPurchased(false);
            }
        }

        private void GetPrice() {
            D.Func();

            List<string> productKinds = new List<string>(new[] { "Durable" });
            List<string> filterList = new List<string>(new[] { PREMIUM_STORE_ID });

            var storeProducts = GetStoreContext().GetStoreProductsAsync(productKinds, filterList);
            if (storeProducts.AsTask().Result.Products.TryGetValue(PREMIUM_STORE_ID, out var storeProduct)) {
                Price = storeProduct.Price.FormattedPrice;
            }
        }

        private void SetPurchased(bool purchased) {
            D.Func(purchased);

            // Skipping unchanged values avoids needless saves and StateChanged notifications.
            if (IsPurchased != purchased) {
                IsPurchased = purchased;
                Properties.Settings.Default.Premium = purchased;
                Properties.Settings.Default.Save();

                Async(StateChanged);
            }
        }

        private StoreContext GetStoreContext() {
            StoreContext context = StoreContext.GetDefault();
            
            // Hack for WPF similar to https://github.com/Microsoft/WindowsTemplateStudio/issues/2554#issuecomment-558719069
            IInitializeWithWindow initWindow = (IInitializeWithWindow)(object) context;
            // A desktop app must bind the store context to an owner window before the context can
            // show store UI. Refresh drops cached process data so MainWindowHandle is current.
            Process pr = Process.GetCurrentProcess();
            pr.Refresh();
            initWindow.Initialize(pr.MainWindowHandle);

            return context;
        }

        public bool Purchase(out string error) {
            D.Func();

            // DelayLockFor is held at 360 while the purchase dialog blocks this thread, then set
            // back to 0.
            LockModel.Instance.DelayLockFor = 360;
            var result = GetStoreContext().RequestPurchaseAsync(PREMIUM_STORE_ID).AsTask().Result;
            LockModel.Instance.DelayLockFor = 0;
            
            error = result.ExtendedError?.Message;
            switch (result.Status) {
                // An add-on the user already owns also counts as success. Any other status returns
                // false and leaves the flag alone.
                case StorePurchaseStatus.Succeeded:
                case StorePurchaseStatus.AlreadyPurchased:
                    SetPurchased(true);
                    return true;
                default:
                    return false;
            }
        }
    }
}
