// Stand-in for EasyMobile. The ad, billing, sign-in and cloud services are not rebuilt:
// GameServices signs in the user the host names (StandIn.SignedInUser) and fails when none is set;
// scores and achievements are logged; saved games keep their bytes in a folder under
// persistentDataPath; rewarded ads are ready and showing one completes it; InAppPurchasing answers
// unpaid (never DuplicateTransaction) and owns nothing unless a test itself calls
// StandIn.AnswerPurchasesAsPaid; Notifications keep the consent and the scheduled local
// notifications.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SocialPlatforms;

namespace EasyMobile
{
    // What the host and the tests set, and what they can read back.
    public static class StandIn
    {
        private static bool s_paid;

        // A new run of the host: the services forget their state; the signed-in account stays set.
        internal static void Reset()
        {
            s_paid = false;
            GameServices.Forget();
            Notifications.Forget();
            InAppPurchasing.Forget();
        }

        // The account the platform signs in; null or empty makes the sign-in fail.
        public static string SignedInUser { get; set; }

        // Only a test's own call may make the store answer paid.
        public static void AnswerPurchasesAsPaid(bool paid) { s_paid = paid; }
        internal static bool Paid => s_paid;

        public static IReadOnlyList<NotificationContent> ScheduledNotifications => Notifications.Scheduled;
    }

    public static class RuntimeManager
    {
        // Auto-initialized at start, as EasyMobile's default settings do.
        public static bool IsInitialized() => true;
        public static void Init() { }
    }

    internal class LocalUser : ILocalUser
    {
        public string id { get; internal set; }
    }

    public static class GameServices
    {
        private static bool s_initialized;
        private static readonly SavedGameClient s_savedGames = new SavedGameClient();

        public static event Action UserLoginSucceeded;
        public static event Action UserLoginFailed;

        public static ILocalUser LocalUser { get; private set; }
        public static ISavedGameClient SavedGames => s_savedGames;

        internal static void Forget()
        {
            s_initialized = false;
            LocalUser = null;
        }

        public static bool IsInitialized() => s_initialized;

        /// <summary>
        /// Sign-in finishes before Init returns and raises its event at once, whereas EasyMobile
        /// signs in through the platform and reports later.
        /// </summary>
        public static void Init()
        {
            string user = StandIn.SignedInUser;
            if (string.IsNullOrEmpty(user))
            {
                Debug.Log("[GameServices] Sign-in failed: no account");
                UserLoginFailed?.Invoke();
                return;
            }
            s_initialized = true;
            LocalUser = new LocalUser { id = user };
            Debug.Log("[GameServices] Signed in as " + user);
            UserLoginSucceeded?.Invoke();
        }

        public static void SignOut()
        {
            Forget();
            Debug.Log("[GameServices] Signed out");
        }

        /// <summary>
        /// Nothing reaches a leaderboard; the callback only tells whether the user is signed in.
        /// </summary>
        public static void ReportScore(long score, string leaderboardName, Action<bool> callback = null)
        {
            Debug.Log($"[GameServices] ReportScore {score} to {leaderboardName}");
            callback?.Invoke(s_initialized);
        }

        public static void ShowLeaderboardUI() => Debug.Log("[GameServices] ShowLeaderboardUI");
        public static void ShowAchievementsUI() => Debug.Log("[GameServices] ShowAchievementsUI");

        public static void UnlockAchievement(string achievementName, Action<bool> callback = null)
        {
            Debug.Log("[GameServices] UnlockAchievement " + achievementName);
            callback?.Invoke(s_initialized);
        }
    }

    public class SavedGame
    {
        public string Name { get; internal set; }
        public bool IsOpen { get; internal set; }
    }

    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string name, Action<SavedGame, string> callback);
        void WriteSavedGameData(SavedGame savedGame, byte[] data, Action<SavedGame, string> callback);
        void ReadSavedGameData(SavedGame savedGame, Action<SavedGame, byte[], string> callback);
    }

    // The signed-in account's saved games, one file each in a folder under persistentDataPath.
    internal class SavedGameClient : ISavedGameClient
    {
        private static string PathOf(SavedGame savedGame) =>
            Path.Combine(Application.persistentDataPath, "CloudSaves", GameServices.LocalUser.id, savedGame.Name);

        public void OpenWithAutomaticConflictResolution(string name, Action<SavedGame, string> callback)
        {
            bool signedIn = GameServices.IsInitialized();
            callback(new SavedGame { Name = name, IsOpen = signedIn }, signedIn ? null : "Not signed in");
        }

        public void WriteSavedGameData(SavedGame savedGame, byte[] data, Action<SavedGame, string> callback)
        {
            if (!savedGame.IsOpen || !GameServices.IsInitialized()) { callback(savedGame, "Saved game is not open"); return; }
            Directory.CreateDirectory(Path.GetDirectoryName(PathOf(savedGame)));
            File.WriteAllBytes(PathOf(savedGame), data);
            callback(savedGame, null);
        }

        public void ReadSavedGameData(SavedGame savedGame, Action<SavedGame, byte[], string> callback)
        {
            if (!savedGame.IsOpen || !GameServices.IsInitialized()) { callback(savedGame, null, "Saved game is not open"); return; }
            string path = PathOf(savedGame);
            callback(savedGame, File.Exists(path) ? File.ReadAllBytes(path) : new byte[0], null);
        }
    }

    public enum RewardedAdNetwork { AdMob, UnityAds }

    public sealed class AdPlacement
    {
        public string Name { get; }
        private AdPlacement(string name) { Name = name; }

        public static readonly AdPlacement GameOver = new AdPlacement("GameOver");
    }

    public static class Advertising
    {
        public static event Action<RewardedAdNetwork, AdPlacement> RewardedAdCompleted;
        public static event Action<RewardedAdNetwork, AdPlacement> RewardedAdSkipped;

        /// <summary>
        /// Always true here, whereas EasyMobile reports ready only after the network has loaded an
        /// ad.
        /// </summary>
        public static bool IsRewardedAdReady(RewardedAdNetwork adNetwork, AdPlacement placement) => true;

        // The ad is watched to the end at once.
        public static void ShowRewardedAd(RewardedAdNetwork adNetwork, AdPlacement placement)
        {
            Debug.Log($"[Advertising] Rewarded ad {adNetwork} {placement.Name} completed");
            RewardedAdCompleted?.Invoke(adNetwork, placement);
        }
    }

    public class IAPProduct
    {
        public string Name { get; internal set; }
        public string Price { get; internal set; }
    }

    public static class InAppPurchasing
    {
        private static readonly HashSet<string> s_owned = new HashSet<string>();

        public static event Action<IAPProduct> PurchaseCompleted;
        public static event Action<IAPProduct, PurchaseFailureReason> PurchaseFailedWithReason;

        internal static void Forget() => s_owned.Clear();

        public static bool IsInitialized() => true;
        /// <summary>
        /// Any name gives a product with a fixed price, whereas EasyMobile gives null for a name
        /// that is not among its configured products.
        /// </summary>
        public static IAPProduct GetIAPProductByName(string productName) => new IAPProduct { Name = productName, Price = "$0.99" };
        public static bool IsProductOwned(string productName) => s_owned.Contains(productName);

        public static void Purchase(string productName)
        {
            var product = GetIAPProductByName(productName);
            if (StandIn.Paid)
            {
                s_owned.Add(productName);
                Debug.Log("[InAppPurchasing] Purchase completed " + productName);
                PurchaseCompleted?.Invoke(product);
            }
            else
            {
                Debug.Log("[InAppPurchasing] Purchase failed " + productName + ": payment declined");
                PurchaseFailedWithReason?.Invoke(product, PurchaseFailureReason.PaymentDeclined);
            }
        }
    }

    public enum ConsentStatus { Unknown, Granted, Revoked }

    public class NotificationContent
    {
        public string title;
        public string subtitle;
        public string body;
    }

    public static class Notifications
    {
        private const string ConsentKey = "EM_NOTIFICATIONS_CONSENT";
        internal static readonly List<NotificationContent> Scheduled = new List<NotificationContent>();

        public static event Action<ConsentStatus> DataPrivacyConsentUpdated;

        internal static void Forget() => Scheduled.Clear();

        public static ConsentStatus DataPrivacyConsent => (ConsentStatus)PlayerPrefs.GetInt(ConsentKey, (int)ConsentStatus.Unknown);

        public static void GrantDataPrivacyConsent() => SetConsent(ConsentStatus.Granted);
        public static void RevokeDataPrivacyConsent() => SetConsent(ConsentStatus.Revoked);

        private static void SetConsent(ConsentStatus status)
        {
            PlayerPrefs.SetInt(ConsentKey, (int)status);
            PlayerPrefs.Save();
            DataPrivacyConsentUpdated?.Invoke(status);
        }

        /// <summary>
        /// Nothing is ever delivered, and the delay only reaches the log; the id counts from the
        /// list size, so after CancelAllPendingLocalNotifications the next id is notification-1
        /// again.
        /// </summary>
        public static string ScheduleLocalNotification(TimeSpan delay, NotificationContent content)
        {
            Scheduled.Add(content);
            Debug.Log($"[Notifications] Scheduled in {delay}: {content.title}");
            return "notification-" + Scheduled.Count;
        }

        public static void CancelAllPendingLocalNotifications()
        {
            Scheduled.Clear();
            Debug.Log("[Notifications] Cancelled all pending local notifications");
        }
    }
}
