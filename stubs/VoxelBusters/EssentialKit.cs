// Stand-in for VoxelBusters Essential Kit and its CoreLibrary: game-services sign-in and the cloud
// key-value store, in memory; EssentialKitStandIn is the host's side (the account and other devices).
using System.Collections.Generic;
using System.Linq;
using VoxelBusters.EssentialKit;

namespace VoxelBusters.CoreLibrary
{
    public delegate void Callback<TResult>(TResult result);
    public delegate void EventCallback<TResult>(TResult result, Error error);
}

namespace VoxelBusters.EssentialKit
{
    using VoxelBusters.CoreLibrary;

    public class Error
    {
        public string Description { get; }
        public Error(string description) { Description = description; }
        public override string ToString() => Description;
    }

    public enum LocalPlayerAuthStatus { NotAvailable, Authenticating, Authenticated }

    public class LocalPlayer
    {
        public string Id { get; }
        public string DisplayName { get; }
        public LocalPlayer(string id, string displayName) { Id = id; DisplayName = displayName; }
        public override string ToString() => DisplayName + " (" + Id + ")";
    }

    public class GameServicesAuthStatusChangeResult
    {
        public LocalPlayerAuthStatus AuthStatus { get; internal set; }
        public LocalPlayer LocalPlayer { get; internal set; }
    }

    public static class GameServices
    {
        public static event EventCallback<GameServicesAuthStatusChangeResult> OnAuthStatusChange;

        /// <summary>Signs in the host's player, or reports the host's sign-in error.</summary>
        public static void Authenticate()
        {
            Error error = EssentialKitStandIn.SignInError;
            var result = new GameServicesAuthStatusChangeResult
            {
                AuthStatus = error == null ? LocalPlayerAuthStatus.Authenticated : LocalPlayerAuthStatus.NotAvailable,
                LocalPlayer = error == null ? EssentialKitStandIn.Player : null,
            };
            OnAuthStatusChange?.Invoke(result, error);
        }
    }

    public class CloudServicesSynchronizeResult
    {
        public bool Success { get; internal set; }
    }

    public class CloudServicesSavedDataChangeResult
    {
        public string[] ChangedKeys { get; internal set; }
    }

    public class CloudServicesUserChangeResult { }

    /// <summary>The device's copy of the cloud store: writes stay local until Synchronize, which
    /// sends them and takes in what other devices sent meanwhile (theirs win).</summary>
    public static class CloudServices
    {
        internal static readonly Dictionary<string, string> local = new Dictionary<string, string>(), cloud = new Dictionary<string, string>();
        internal static readonly HashSet<string> changedHere = new HashSet<string>(), changedElsewhere = new HashSet<string>();

        public static event EventCallback<CloudServicesUserChangeResult> OnUserChange;
        public static event Callback<CloudServicesSavedDataChangeResult> OnSavedDataChange;
        public static event Callback<CloudServicesSynchronizeResult> OnSynchronizeComplete;

        public static void SetString(string key, string value) { local[key] = value; changedHere.Add(key); }
        public static string GetString(string key) => local.TryGetValue(key, out var v) ? v : null;
        public static void Synchronize()
        {
            bool ok = EssentialKitStandIn.SynchronizeSucceeds;
            if (ok)
            {
                string[] taken = changedElsewhere.ToArray();
                foreach (var k in taken) { local[k] = cloud[k]; changedHere.Remove(k); }
                foreach (var k in changedHere) cloud[k] = local[k];
                changedHere.Clear();
                changedElsewhere.Clear();
                if (taken.Length > 0) OnSavedDataChange?.Invoke(new CloudServicesSavedDataChangeResult { ChangedKeys = taken });
            }
            OnSynchronizeComplete?.Invoke(new CloudServicesSynchronizeResult { Success = ok });
        }
    }

    /// <summary>The host's side: the signed-in account and the cloud as other devices see it.</summary>
    public static class EssentialKitStandIn
    {
        public static LocalPlayer Player { get; set; } = new LocalPlayer("local-player", "Player");
        /// <summary>When set, Authenticate fails with this error.</summary>
        public static Error SignInError { get; set; }
        /// <summary>When false, Synchronize fails (as offline) and changes nothing.</summary>
        public static bool SynchronizeSucceeds { get; set; } = true;

        /// <summary>Puts a value in the cloud as another device would; this device sees it after its next Synchronize.</summary>
        public static void PutInCloud(string key, string value) { CloudServices.cloud[key] = value; CloudServices.changedElsewhere.Add(key); }
        /// <summary>What the cloud itself holds for a key (null if nothing).</summary>
        public static string CloudValue(string key) => CloudServices.cloud.TryGetValue(key, out var v) ? v : null;

        public static void Reset()
        {
            CloudServices.local.Clear(); CloudServices.cloud.Clear();
            CloudServices.changedHere.Clear(); CloudServices.changedElsewhere.Clear();
            Player = new LocalPlayer("local-player", "Player");
            SignInError = null;
            SynchronizeSucceeds = true;
        }
    }
}
