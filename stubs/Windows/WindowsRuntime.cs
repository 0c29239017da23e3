/*
 * Stand-in for the Windows Runtime APIs the program calls: app settings of a packaged app,
 * Windows Hello and the Microsoft Store. It is not the Windows Runtime: the program here runs as a
 * plain desktop app with no Hello device and no Store account, so Hello answers that no device is
 * present and the Store that nothing was bought and nothing can be.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Foundation
{
    public sealed class IAsyncOperation<TResult>
    {
        internal readonly Task<TResult> Task;

        internal IAsyncOperation(TResult result)
        {
            Task = System.Threading.Tasks.Task.FromResult(result);
        }
    }
}

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> operation) => operation.Task;
    }
}

namespace Windows.Storage
{
    /// <summary>Settings of a packaged app; kept in memory, as this program is never packaged here.</summary>
    public sealed class ApplicationData
    {
        public static ApplicationData Current { get; } = new ApplicationData();

        public ApplicationDataContainer LocalSettings { get; } = new ApplicationDataContainer();
    }

    public sealed class ApplicationDataContainer
    {
        public IDictionary<string, object> Values { get; } = new Dictionary<string, object>();
    }
}

namespace Windows.Security.Credentials
{
    public static class KeyCredentialManager
    {
        public static IAsyncOperation<bool> IsSupportedAsync() => new IAsyncOperation<bool>(false);
    }
}

namespace Windows.Security.Credentials.UI
{
    public enum UserConsentVerificationResult
    {
        Verified,
        DeviceNotPresent,
        NotConfiguredForUser,
        DisabledByPolicy,
        DeviceBusy,
        RetriesExhausted,
        Canceled
    }

    public static class UserConsentVerifier
    {
        public static IAsyncOperation<UserConsentVerificationResult> RequestVerificationAsync(string message) =>
            new IAsyncOperation<UserConsentVerificationResult>(UserConsentVerificationResult.DeviceNotPresent);
    }
}

namespace Windows.Services.Store
{
    using System;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Messaging;
    using System.Runtime.Remoting.Proxies;

    /// <summary>
    /// The Store's context. As the Windows Runtime object does, it also takes the cast to a COM
    /// interface such as IInitializeWithWindow: GetDefault hands out a proxy that runs this class's
    /// own members and returns at once from any interface call.
    /// </summary>
    public sealed class StoreContext : MarshalByRefObject
    {
        public static StoreContext GetDefault() => (StoreContext)new ContextProxy(new StoreContext()).GetTransparentProxy();

        private sealed class ContextProxy : RealProxy, IRemotingTypeInfo
        {
            private readonly StoreContext _context;

            public ContextProxy(StoreContext context) : base(typeof(StoreContext))
            {
                _context = context;
            }

            public string TypeName { get; set; }

            public bool CanCastTo(Type fromType, object o) => true;

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                if (call.MethodBase.DeclaringType.IsInstanceOfType(_context))
                {
                    return RemotingServices.ExecuteMessage(_context, call);
                }
                return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
            }
        }

        public IAsyncOperation<StoreAppLicense> GetAppLicenseAsync() =>
            new IAsyncOperation<StoreAppLicense>(new StoreAppLicense());

        public IAsyncOperation<StoreProductQueryResult> GetStoreProductsAsync(IEnumerable<string> productKinds, IEnumerable<string> storeIds) =>
            new IAsyncOperation<StoreProductQueryResult>(new StoreProductQueryResult());

        public IAsyncOperation<StorePurchaseResult> RequestPurchaseAsync(string storeId) =>
            new IAsyncOperation<StorePurchaseResult>(new StorePurchaseResult());
    }

    public sealed class StoreAppLicense
    {
        public IReadOnlyDictionary<string, StoreLicense> AddOnLicenses { get; } = new Dictionary<string, StoreLicense>();
    }

    public sealed class StoreLicense
    {
        public string SkuStoreId { get; internal set; }
        public bool IsActive { get; internal set; }
    }

    public sealed class StoreProductQueryResult
    {
        public IReadOnlyDictionary<string, StoreProduct> Products { get; } = new Dictionary<string, StoreProduct>();
    }

    public sealed class StoreProduct
    {
        public StorePrice Price { get; internal set; }
    }

    public sealed class StorePrice
    {
        public string FormattedPrice { get; internal set; }
    }

    public enum StorePurchaseStatus
    {
        Succeeded,
        AlreadyPurchased,
        NotPurchased,
        NetworkError,
        ServerError
    }

    public sealed class StorePurchaseResult
    {
        public StorePurchaseStatus Status { get; } = StorePurchaseStatus.NotPurchased;
        public System.Exception ExtendedError { get; }
    }
}
