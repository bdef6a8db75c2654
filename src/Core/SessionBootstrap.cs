/*
 * Runs the app's flow from launch through sign-in restore, character onboarding, the case catalog
 * and season data, the paid-case paywall, a single case session, its accusation, and the
 * season-wide accusation. Unity hooks (Start, LateUpdate, OnApplicationFocus, OnDestroy) start
 * async chains whose steps are UnityWebRequest calls to the game API, each awaited through Send.
 * One shared _requestInFlight flag serializes these chains: most entry points return at once while
 * it is set, and clear it when their network work ends. Callbacks handed to CaseFlowUI route each
 * screen's buttons back into methods here, and RestartScene reloads the active scene to reset all
 * state.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MurderMystery.Mystery;
using MurderMystery.NPC;
using MurderMystery.UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace MurderMystery.Core
{
    public class SessionBootstrap : MonoBehaviour
    {
        /// <summary>
        /// Latest App Store bridge result from prepare or restore. ShowPaywall reads its product
        /// id, price and environment; it is set to null when linking the account context fails,
        /// which turns Apple checkout off.
        /// </summary>
        private MurderMystery.Mobile.AppleStoreResult _appleStore;
        /// <summary>
        /// User-facing message from the last App Store step, or null. ShowPaywall uses it only when
        /// no explicit message is passed.
        /// </summary>
        private string _appleStoreError;
        /// <summary>
        /// These request and response classes are Serializable so JsonUtility can write and read
        /// them. Their snake_case field names are the JSON keys, and any field missing from a body
        /// keeps its default (false or null).
        /// </summary>
        [Serializable]
        private sealed class AppleContextRequest
        {
            public string signed_app_transaction;
        }
        [Serializable]
        private sealed class ApplePurchaseRequest
        {
            public string signed_transaction;
        }
        [Serializable]
        private sealed class AppleVerificationResponse
        {
            public bool verified;
            public string error;
        }
        /// <summary>
        /// Body for posting a Google Play purchase token. The matching response's purchase_state is
        /// compared with "PENDING" in VerifyGoogleTransactions.
        /// </summary>
        [Serializable]
        private sealed class GooglePurchaseRequest
        {
            public string purchase_token;
        }
        [Serializable]
        private sealed class GoogleVerificationResponse
        {
            public bool verified;
            public string error;
            public string purchase_state;
        }
        /// <summary>
        /// Key used in the season URLs, and the fallback wherever the loaded season detail has a
        /// blank key.
        /// </summary>
        private const string SeasonOneKey = "season_one";

        /// <summary>
        /// Set by BeginCase from the create-session response. RequestAccusation does nothing while
        /// it is null.
        /// </summary>
        public ScenarioDto CurrentScenario { get; private set; }

        private CaseFlowUI _flow;
        private GameState _gameState;
        private StoryEventController _eventController;
        private PrototypeSceneBuilder _sceneBuilder;
        /// <summary>
        /// Starts as an empty array, not null, so the Length check in LoadCatalog and the catalog
        /// screen need no null handling.
        /// </summary>
        private ScenarioSummaryDto[] _catalog = Array.Empty<ScenarioSummaryDto>();
        /// <summary>
        /// Set by SelectCase. BeginCase reads its environment key for the arrival message and as
        /// the fallback when the scenario carries none.
        /// </summary>
        private ScenarioSummaryDto _selectedSummary;
        /// <summary>
        /// Season detail and progress. When the fetch fails, progress may be a placeholder built
        /// locally in LoadSeasonContextSafe or SubmitMetaAccusation.
        /// </summary>
        private SeasonDetailDto _seasonDetail;
        private SeasonProgressDto _seasonProgress;
        /// <summary>
        /// Shared busy flag for every network chain here. Callers that already hold it must clear
        /// it before calling LoadCatalog, which returns silently while it is set.
        /// </summary>
        private bool _requestInFlight;
        /// <summary>
        /// True while an accusation board is on screen. RequestAccusation uses it to refuse a
        /// second board unless the board is moving from optional to mandatory.
        /// </summary>
        private bool _accusationOpen;
        // When the player opens the accusation board at end-of-day the
        // accusation becomes MANDATORY: closing it (cancel) reopens it rather
        // than returning to play, and the board presents no Cancel path.
        private bool _mandatoryAccusationPresented;
        /// <summary>
        /// Once set by ShowResultOnce, later results are ignored, late accusation responses are
        /// dropped, and the season screens' back actions go through RestartScene.
        /// </summary>
        private bool _resultShown;
        /// <summary>
        /// Makes RestartScene load the scene only once, and blocks accusations and exit while the
        /// reload is pending.
        /// </summary>
        private bool _restarting;
        /// <summary>
        /// Cleared by LoadEntitlements before each fetch, so a failed or unparseable fetch reads as
        /// "not owned" everywhere season_one.owned is tested.
        /// </summary>
        private AccountEntitlementsDto _entitlements;
        /// <summary>
        /// Set when browser checkout opens. OnApplicationFocus uses it, together with _paywallOpen,
        /// to refresh access when the player returns.
        /// </summary>
        private bool _checkoutOpen;
        /// <summary>
        /// True while the paywall is shown and cleared by ShowCatalog. Store syncs in LateUpdate
        /// and refreshes on focus run only while it is true.
        /// </summary>
        private bool _paywallOpen;
        private MurderMystery.Mobile.GooglePlayStoreResult _googleStore;
        private string _googleStoreError;

        /// <summary>
        /// Prepares or restores App Store purchases, then links them to the signed-in account. The
        /// signed app transaction is posted first and its response becomes the entitlements; each
        /// signed purchase is then verified. HTTP failures become _appleStoreError, while bridge
        /// exceptions propagate to the callers, which catch them. A non-ok bridge status keeps
        /// _appleStore for the paywall and stops here.
        /// </summary>
        private async Task PrepareAppleStore(bool restore = false)
        {
            if (!MurderMystery.Mobile.AppleStoreBridge.Enabled) return;
            _appleStoreError = null;
            var result = await MurderMystery.Mobile.AppleStoreBridge.Request(
                restore ? "restore" : "prepare");
            _appleStore = result;
            if (_appleStore.status != "ok")
            {
                _appleStoreError = _appleStore.message; return;
            }
            // The app account remains the entitlement authority for partner
            // app stores. Link the Apple-signed app transaction, then the
            // Apple-signed product purchase, then finish only after the server
            // has persisted and verified it.
            using var context = JsonRequest(
                GameManager.Instance.ApiBaseUrl + "/account/apple/context", "POST",
                JsonUtility.ToJson(new AppleContextRequest
                { signed_app_transaction = _appleStore.app_transaction }));
            await Send(context);
            // On failure the store result is dropped. With _appleStore null, ShowPaywall's
            // product-id test fails and Apple checkout is not offered until a later prepare or
            // restore succeeds.
            if (context.result != UnityWebRequest.Result.Success) {
                _appleStoreError = AppleRequestError(context,
                    "Your App Store account could not be verified. Try Restore purchases."); _appleStore = null; return; }
            // The context response doubles as the entitlement snapshot, so the paywall sees the
            // account token before LoadEntitlements runs.
            _entitlements = JsonUtility.FromJson<AccountEntitlementsDto>(
                context.downloadHandler.text);
            await VerifyAppleTransactions(_appleStore.transactions);
            // Cleared only when this method reaches its end. The early returns leave NeedsSync as
            // it was, so LateUpdate can try again while the paywall stays open.
            MurderMystery.Mobile.AppleStoreBridge.NeedsSync = false;
        }

        /// <summary>
        /// Posts each signed transaction in order and tells the bridge to finish it only after the
        /// server reports it verified. The first failure records a message and stops the loop, so
        /// later transactions are neither posted nor finished on this pass. A null array is treated
        /// as empty.
        /// </summary>
        private async Task VerifyAppleTransactions(
            MurderMystery.Mobile.AppleTransactionProof[] transactions)
        {
            foreach (var transaction in transactions ?? Array.Empty<MurderMystery.Mobile.AppleTransactionProof>())
            {
                using var request = JsonRequest(
                    GameManager.Instance.ApiBaseUrl + "/account/apple/transactions", "POST",
                    JsonUtility.ToJson(new ApplePurchaseRequest
                    { signed_transaction = transaction.jws }));
                await Send(request);
                // Success needs both an HTTP success and verified == true. The `is not true` test
                // also treats a null parse result as unverified.
                if (request.result != UnityWebRequest.Result.Success ||
                    JsonUtility.FromJson<AppleVerificationResponse>(request.downloadHandler.text)
                        ?.verified is not true) {
                    _appleStoreError = AppleRequestError(request,
                        "Your purchase is saved with Apple, but the account unlock could not be confirmed. Please try Restore purchases.");
                    break;
                }
                // Finishing comes strictly after server confirmation, so a transaction the server
                // has not accepted is not finished here.
                await MurderMystery.Mobile.AppleStoreBridge.Request("finish", null, transaction.id);
            }
        }

        /// <summary>
        /// async void because it is handed to the paywall as a button action. The account token
        /// links the purchase to this app account and is null when entitlements never loaded.
        /// Status "ok" verifies the returned transactions, "pending" and other failures set a
        /// message, and "cancelled" leaves none.
        /// </summary>
        private async void PurchaseAppleSeason()
        {
            if (_requestInFlight || !MurderMystery.Mobile.AppleStoreBridge.Enabled) return;
            _requestInFlight = true;
            _flow.ShowLoading("Opening the App Store...");
            string message = null;
            try
            {
                _appleStoreError = null;
                var purchase = await MurderMystery.Mobile.AppleStoreBridge.Request(
                    "purchase", _entitlements?.apple_app_account_token);
                if (purchase.status == "ok")
                    await VerifyAppleTransactions(purchase.transactions);
                else if (purchase.status == "pending")
                    message = "Your purchase is waiting for approval. The cases will unlock when Apple confirms it.";
                else if (purchase.status != "cancelled")
                    message = purchase.message;
                // Entitlements are reloaded whatever the status, so the owned test below reflects
                // the server, not the bridge.
                await LoadEntitlements();
                // A verification error takes priority over the status message. For example, status
                // "ok" followed by a failed verification shows the verification text.
                message = _appleStoreError ?? message;
            }
            catch (Exception)
            {
                message = "Your purchase could not be confirmed. Try Restore purchases; Apple keeps completed purchases on your account.";
            }
            finally
            {
                _requestInFlight = false;
            }
            // The view may have been torn down while our awaits were
            // suspended. Never drive a torn-down view.
            if (this == null || _flow == null) return;
            // _requestInFlight was cleared in finally, so LoadCatalog is not refused here.
            if (_entitlements?.season_one?.owned == true) await LoadCatalog();
            else ShowPaywall(message);
        }

        /// <summary>
        /// Wrapper so the restore button can take an Action; the work is in RefreshApplePurchases.
        /// </summary>
        private async void RestoreApplePurchases()
        {
            await RefreshApplePurchases(restore: true);
        }

        /// <summary>
        /// Shared by the restore button, the refresh button and the LateUpdate sync; restore picks
        /// both the bridge action and the texts. It returns at once when busy or when the App Store
        /// bridge is off.
        /// </summary>
        private async Task RefreshApplePurchases(bool restore)
        {
            if (_requestInFlight || !MurderMystery.Mobile.AppleStoreBridge.Enabled) return;
            _requestInFlight = true;
            _flow.ShowLoading(restore
                ? "Restoring your Apple purchases..."
                : "Checking your purchase...");
            try
            {
                await PrepareAppleStore(restore);
                await LoadEntitlements();
            }
            catch (Exception)
            {
                _appleStoreError = "Your purchases could not be checked. Please try again.";
            }
            finally
            {
                _requestInFlight = false;
            }
            if (this == null || _flow == null) return;
            // A restore that ends unowned with no error shows "No completed unlock..."; a plain
            // refresh passes null, so ShowPaywall falls back to _appleStoreError.
            if (_entitlements?.season_one?.owned == true) await LoadCatalog();
            else ShowPaywall(_appleStoreError ?? (restore
                ? "No completed unlock was found for this account." : null));
        }

        /// <summary>
        /// Checks both stores' NeedsSync flags each frame, but acts only while the paywall is open
        /// and nothing is in flight. Each flag is cleared before its refresh starts, so one set
        /// flag causes one refresh. RefreshGooglePurchases sets _requestInFlight before its first
        /// await, so in the same frame the Apple check sees the flag and waits for a later frame.
        /// </summary>
        private void LateUpdate()
        {
            if (MurderMystery.Mobile.GooglePlayStoreBridge.Enabled &&
                MurderMystery.Mobile.GooglePlayStoreBridge.NeedsSync && _paywallOpen && !_requestInFlight)
            {
                MurderMystery.Mobile.GooglePlayStoreBridge.NeedsSync = false;
                _ = RefreshGooglePurchases(restore: false);
            }
            if (!MurderMystery.Mobile.AppleStoreBridge.Enabled ||
                !MurderMystery.Mobile.AppleStoreBridge.NeedsSync ||
                !_paywallOpen || _requestInFlight) return;
            MurderMystery.Mobile.AppleStoreBridge.NeedsSync = false;
            _ = RefreshApplePurchases(false);
        }

        /// <summary>
        /// Prefers the server's "error" field. A body that is not JSON throws and yields the
        /// fallback, and a body without the field also yields the fallback.
        /// </summary>
        private static string AppleRequestError(UnityWebRequest request, string fallback)
        {
            try {
                return JsonUtility.FromJson<AppleVerificationResponse>(
                    request.downloadHandler.text)?.error ?? fallback; }
            catch (Exception) { return fallback; }
        }

        /// <summary>
        /// A per-install id kept in PlayerPrefs. On first read, or when the stored value is blank,
        /// it generates a GUID in "N" format (32 hex digits) and saves it at once, so later reads
        /// and later launches reuse it.
        /// </summary>
        private string DeviceId
        {
            get
            {
                var existing = PlayerPrefs.GetString(
                    "MysteryDeviceId", "");
                if (!string.IsNullOrWhiteSpace(existing)) return existing;
                existing = Guid.NewGuid().ToString("N");
                PlayerPrefs.SetString(
                    "MysteryDeviceId", existing);
                PlayerPrefs.Save();
                return existing;
            }
        }

        /// <summary>
        /// Both CaseFlowUI and GameState are required; without them startup logs an error and
        /// stops. StoryEventController and PrototypeSceneBuilder are optional and used through
        /// null-conditional calls.
        /// </summary>
        private void Start()
        {
            _flow = FindFirstObjectByType<CaseFlowUI>();
            _gameState = GetComponent<GameState>();
            _eventController = GetComponent<StoryEventController>();
            _sceneBuilder = FindFirstObjectByType<PrototypeSceneBuilder>();
            if (_flow == null || _gameState == null)
            {
                Debug.LogError("[SessionBootstrap] CaseFlowUI or GameState is missing.");
                return;
            }
            // Subscribed before any flow starts so a phase change during play can open the
            // accusation board; OnDestroy removes it.
            _gameState.PhaseChanged += OnPhaseChanged;
            _flow.ShowLoading("Opening Mystery...");
            ReleaseUpdate.StartAtLaunch();
            ContinueStartup();
        }

        /// <summary>
        /// Runs the startup gates in order: restore a saved sign-in, show the sign-in form, require
        /// character onboarding, then load the catalog. It is re-entered after a successful sign-in
        /// and as the retry action of a restore error.
        /// </summary>
        private async void ContinueStartup()
        {
            if (!PlaytestConnection.IsAuthenticated)
            {
                _flow.ShowLoading("Restoring your sign-in...");
                String restoreError;
                try { restoreError = await PlaytestConnection.RestoreSession(); }
                catch (Exception) {
                    restoreError = "Your saved sign-in could not be restored. Please try again."; }
                // this == null uses Unity's overloaded equality, which is true once the component
                // has been destroyed during the await.
                if (this == null || _flow == null) return;
                if (restoreError != null) {
                    _flow.ShowError(restoreError, ContinueStartup); return; }
            }
            // A restore can finish with no error yet leave no session, for example when nothing
            // was saved; that case ends on the sign-in form.
            if (!PlaytestConnection.IsAuthenticated)
            {
                _flow.ShowAccountSignIn(SubmitAccount, false);
                return;
            }
            _sceneBuilder?.RefreshPlayerAppearance();
            var character = PlayerCharacterProfile.Load();
            // First-time players go to character setup. CompleteCharacterSetup then saves the
            // profile and continues into LoadCatalog.
            if (!character.OnboardingCompleted)
            {
                _flow.ShowCharacterSetup(character, CompleteCharacterSetup);
                return;
            }
            await LoadCatalog();
        }

        private void OnDestroy()
        {
            // Unsubscribing keeps GameState from calling into a destroyed component.
            if (_gameState != null) _gameState.PhaseChanged -= OnPhaseChanged;
        }

        /// <summary>
        /// Returns silently while another request is in flight, so callers holding the flag must
        /// clear it first. Each store's prepare failure is kept as its own message and the catalog
        /// still loads. An empty or unparseable catalog shows an error with a retry; otherwise
        /// season data and entitlements load before the catalog screen.
        /// </summary>
        private async Task LoadCatalog()
        {
            if (_requestInFlight)
            {
                return;
            }
            if (!PlaytestConnection.IsAuthenticated)
            {
                _flow.ShowAccountSignIn(SubmitAccount, false);
                return;
            }
            _requestInFlight = true;
            _flow.ShowLoading("Opening the case archive...");
            // Each store is wrapped separately so an App Store failure does not skip Google Play,
            // and neither stops the scenario fetch.
            try { await PrepareAppleStore(); }
            catch (Exception) { _appleStoreError = "The App Store could not be reached. Try Restore purchases."; }
            try { await PrepareGooglePlayStore(); }
            catch (Exception) { _googleStoreError = "Google Play could not be reached. Try Restore purchases."; }
            var url = GameManager.Instance.ApiBaseUrl + "/scenarios";
            using var request = UnityWebRequest.Get(url);
            request.timeout = 12;
            await Send(request);
            // Cleared right after the catalog request, so the season and entitlement loads below
            // run without holding the flag.
            _requestInFlight = false;
            if (request.result != UnityWebRequest.Result.Success)
            {
                var message = RequestError(request, "The case archive could not be reached.");
                _flow.ShowError(message, async () => await LoadCatalog());
                return;
            }
            try
            {
                var catalog = JsonUtility.FromJson<ScenarioCatalogResponse>(request.downloadHandler.text);
                // A null response or a null scenarios array both become empty and take the "no
                // mysteries" path below.
                _catalog = catalog?.scenarios ?? Array.Empty<ScenarioSummaryDto>();
            }
            catch (Exception error)
            {
                Debug.LogWarning($"[SessionBootstrap] Could not parse case catalog: {error.Message}");
                _catalog = Array.Empty<ScenarioSummaryDto>();
            }
            if (_catalog.Length == 0)
            {
                _flow.ShowError("No mysteries are currently available in the case archive.",
                    async () => await LoadCatalog());
                return;
            }
            // Season loading only logs its failures, so the catalog still opens without season
            // data; entitlements come last, just before the screen.
            await LoadSeasonContextSafe();
            await LoadEntitlements();
            ShowCatalog();
        }

        /// <summary>
        /// Callback of the sign-in form; register picks account creation or sign-in. A null error
        /// means success. On error the form is shown again in the same mode with the message.
        /// </summary>
        private async void SubmitAccount(string email, string password,
            string confirmation, bool register)
        {
            if (_requestInFlight) return;
            _requestInFlight = true;
            if (MurderMystery.Mobile.IosExperience.Enabled)
                _flow.SetIosAccountSubmitting();
            else
                _flow.ShowLoading(register
                    ? "Creating your account..." : "Signing in...");
            string error;
            try { error = await PlaytestConnection.Authenticate(
                email, password, confirmation, register); }
            catch (Exception) {
                error = "Unable to sign in. Please try again."; }
            // Cleared before ContinueStartup, because the LoadCatalog it may reach would otherwise
            // return early.
            _requestInFlight = false;
            if (error != null) { _flow.ShowAccountSignIn(SubmitAccount, register, error); return; }
            if (MurderMystery.Mobile.IosExperience.Enabled)
                _flow.CompleteIosAccountSignIn();
            ContinueStartup();
        }

        /// <summary>
        /// Logs out, then drops every cached account value (season progress, entitlements, checkout
        /// and paywall flags, player and session ids) so a different account starts clean.
        /// </summary>
        private async void SignOut()
        {
            if (_requestInFlight) return;
            _requestInFlight = true;
            _flow.ShowLoading("Signing out...");
            try { await PlaytestConnection.Logout(); }
            finally { _requestInFlight = false; }
            _seasonProgress = null;
            // Clearing _paywallOpen also stops the LateUpdate store syncs and the focus-triggered
            // refresh.
            _entitlements = null; _checkoutOpen = _paywallOpen = false;
            _sceneBuilder?.RefreshPlayerAppearance();
            GameManager.Instance.PlayerId = null;
            GameManager.Instance.SessionId = null;
            _flow.ShowAccountSignIn(SubmitAccount, false);
        }

        /// <summary>
        /// Public entry to the privacy screen. Back returns to the catalog. The second callback
        /// runs after account deletion: it drops the cached account state and returns to sign-in
        /// with a notice.
        /// </summary>
        public void OpenPrivacySettings()
        {
            _flow.ShowPrivacySettings(
                ShowCatalog,
                () =>
                {
                    _seasonProgress = null;
                    _entitlements = null;
                    GameManager.Instance.SessionId = null;
                    ConversationJournal.EnsureSession(null, null);
                    _sceneBuilder?.RefreshPlayerAppearance();
                    _flow.ShowAccountSignIn(SubmitAccount, false,
                        "Your account has been deleted.");
                },
                null);
        }

        /// <summary>
        /// Hides the paywall state and rebuilds the catalog screen, loading the character profile
        /// fresh each time. The season entry callback is passed only when season detail is loaded,
        /// so without it the screen gets no season action.
        /// </summary>
        private void ShowCatalog()
        {
            _paywallOpen = false;
            _flow.ShowCaseSelection(_catalog, SelectCase, _seasonDetail, _seasonProgress,
                _seasonDetail == null ? null : OpenSeasonMystery, PlayerCharacterProfile.Load(),
                EditCharacter, SignOut);
        }

        /// <summary>
        /// First-time save. After it succeeds, editing: false continues into LoadCatalog.
        /// </summary>
        private async void CompleteCharacterSetup(PlayerCharacterProfile profile)
        {
            await SaveCharacter(profile, editing: false);
        }

        /// <summary>
        /// Edit flow from the catalog; cancelling returns to the catalog screen without saving.
        /// </summary>
        private void EditCharacter()
        {
            _flow.ShowCharacterSetup(PlayerCharacterProfile.Load(),
                async (profile) => await SaveCharacter(profile, editing: true), ShowCatalog);
        }

        /// <summary>
        /// Marks onboarding complete on the profile before saving, so a successful save ends
        /// onboarding. On error the retry reopens setup with the same profile and offers a cancel
        /// action only when editing. A null profile or a busy flag ignores the call.
        /// </summary>
        private async Task SaveCharacter(PlayerCharacterProfile profile, bool editing)
        {
            if (profile == null || _requestInFlight) return;
            _requestInFlight = true;
            profile.OnboardingCompleted = true;
            _flow.ShowLoading("Saving your character...");
            string error;
            try { error = await PlaytestConnection.SaveCharacter(profile); }
            catch (Exception) { error = "Your character could not be saved. Please try again."; }
            finally { _requestInFlight = false; }
            if (this == null || _flow == null) return;
            if (error != null)
            {
                _flow.ShowError(error, () => _flow.ShowCharacterSetup(profile,
                    async (draft) => await SaveCharacter(draft, editing),
                    editing ? ShowCatalog : null));
                return;
            }
            _sceneBuilder?.RefreshPlayerAppearance();
            // Editing returns to the already loaded catalog; a first-time save loads it now.
            if (editing) ShowCatalog(); else await LoadCatalog();
        }

        /// <summary>
        /// Loads season detail and then progress, logging failures instead of showing them. A
        /// failed fetch or parse leaves _seasonDetail as it was. A blank key skips progress
        /// entirely.
        /// </summary>
        private async Task LoadSeasonContextSafe()
        {
            var game = GameManager.Instance;
            if (game == null) return;
            using (var detailRequest = UnityWebRequest.Get(
                game.ApiBaseUrl + "/seasons/" + SeasonOneKey))
            {
                detailRequest.timeout = 12;
                await Send(detailRequest);
                if (detailRequest.result == UnityWebRequest.Result.Success)
                {
                    try { _seasonDetail = JsonUtility.FromJson<SeasonDetailDto>(detailRequest.downloadHandler.text); }
                    catch (Exception error)
                    {
                        Debug.LogWarning(
                            $"[SessionBootstrap] Could not parse season detail: {error.Message}");
                    }
                }
                else Debug.LogWarning(
                    "[SessionBootstrap] Season continuity is unavailable; ordinary cases will remain playable. " +
                    detailRequest.error);
            }
            if (_seasonDetail == null || string.IsNullOrWhiteSpace(_seasonDetail.key)) return;
            await LoadSeasonProgressSafe();
            // When progress could not be fetched, a "not_started" placeholder is built from the
            // detail. For example, expected_episode_count 6 gives episodes_required 6 with
            // episodes_completed left at 0.
            if (_seasonProgress == null)
            {
                _seasonProgress = new SeasonProgressDto
                {
                    season_id = _seasonDetail.id,
                    season_key = _seasonDetail.key,
                    status = "not_started",
                    episodes_required = _seasonDetail.expected_episode_count,
                };
            }
        }

        /// <summary>
        /// Fetches this device's progress for the season. A failed request or parse leaves the
        /// existing _seasonProgress untouched. RecoverSeasonAccusation also calls it to pick up a
        /// verdict the server may hold.
        /// </summary>
        private async Task LoadSeasonProgressSafe()
        {
            var game = GameManager.Instance;
            if (game == null || _seasonDetail == null) return;
            var seasonKey = string.IsNullOrWhiteSpace(_seasonDetail.key)
                ? SeasonOneKey : _seasonDetail.key;
            var url = game.ApiBaseUrl + "/seasons/" + seasonKey + "/progress?device_id=" +
                UnityWebRequest.EscapeURL(DeviceId);
            using var request = UnityWebRequest.Get(url);
            request.timeout = 12;
            await Send(request);
            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarning(
                    $"[SessionBootstrap] Season progress could not be loaded; the case catalog will remain available. {request.error}");
                return;
            }
            try { _seasonProgress = JsonUtility.FromJson<SeasonProgressDto>(request.downloadHandler.text); }
            catch (Exception error)
            {
                Debug.LogWarning(
                    $"[SessionBootstrap] Could not parse season progress: {error.Message}");
            }
        }

        /// <summary>
        /// Without detail it falls back to the catalog. After a case result, back goes through
        /// RestartScene instead of the catalog screen.
        /// </summary>
        private void OpenSeasonMystery()
        {
            if (_seasonDetail == null) { ShowCatalog(); return; }
            Action backAction = _resultShown ? RestartScene : ShowCatalog;
            _flow.ShowSeasonMystery(_seasonDetail, _seasonProgress, backAction,
                RequestMetaAccusation, ReviewMetaVerdict);
        }

        /// <summary>
        /// Shows the season verdict only when it passes IsCompleteMetaResult; otherwise it shows
        /// the season screen.
        /// </summary>
        private void ReviewMetaVerdict()
        {
            if (!IsCompleteMetaResult(_seasonProgress?.meta_accusation)) {
                OpenSeasonMystery(); return;
            }
            _flow.ShowSeasonResult(_seasonProgress.meta_accusation,
                _resultShown ? RestartScene : ShowCatalog);
        }

        /// <summary>
        /// Locked cases go straight to the paywall. Otherwise the environment is prepared from the
        /// summary alone (no NPC list, just the count) and the briefing's start button calls
        /// BeginCase.
        /// </summary>
        private void SelectCase(ScenarioSummaryDto summary)
        {
            if (summary == null) return;
            _selectedSummary = summary;
            if (summary.purchase_required)
            {
                ShowPaywall();
                return;
            }
            _sceneBuilder?.PrepareEnvironment(summary.environment_key, null,
                summary.npc_count);
            _flow.ShowBriefing(summary, () => BeginCase(summary.id), ShowCatalog);
        }

        /// <summary>
        /// Creates the session, stores its ids in GameManager and rebuilds the environment with the
        /// scenario's NPCs. It then maps NPC controllers, starts the session, and only then starts
        /// the local round and enters gameplay. The busy flag covers both requests and is cleared
        /// on either failure, after which the failing method has already shown its screen.
        /// </summary>
        private async void BeginCase(int scenarioId)
        {
            if (_requestInFlight) return;
            _requestInFlight = true;
            var selectedDefinition = EpisodeEnvironmentRegistry.Resolve(
                _selectedSummary?.environment_key);
            _flow.ShowLoading(selectedDefinition.ArrivalMessage);
            var session = await CreateSession(scenarioId);
            if (session == null) { _requestInFlight = false; return; }
            var game = GameManager.Instance;
            game.SessionId = session.session_id.ToString();
            game.PlayerId = session.player_id.ToString();
            game.RoomCode = session.room_code;
            CurrentScenario = session.scenario;
            // Uses the selected summary's environment key when the session scenario has none.
            if (string.IsNullOrWhiteSpace(CurrentScenario.environment_key))
                CurrentScenario.environment_key = _selectedSummary?.environment_key;
            // The builder may not have existed at Start, so it is looked up again here.
            if (_sceneBuilder == null)
                _sceneBuilder = FindFirstObjectByType<PrototypeSceneBuilder>();
            _sceneBuilder?.PrepareEnvironment(CurrentScenario.environment_key,
                CurrentScenario.npcs);
            // Runs after PrepareEnvironment and looks up NPCController objects in the scene as
            // they stand at that moment.
            var mapped = MapNpcs(CurrentScenario);
            Debug.Log($"[SessionBootstrap] Session {game.SessionId} — \"{CurrentScenario.title}\" " +
                      $"(room {game.RoomCode}), {mapped}/{CurrentScenario.npcs.Length} NPCs mapped.");

            var started = await StartSession();
            _requestInFlight = false;
            if (started == null) return;

            // The server duration wins when positive; otherwise the scenario's duration is used
            // with a floor of 60 seconds. For example, a server value of 0 with a scenario value
            // of 45 gives 60, and with 900 gives 900.
            var duration = started.duration_seconds > 0
                ? started.duration_seconds
                : Mathf.Max(60, CurrentScenario.duration_seconds);
            _gameState.StartRound(duration);
            _flow.EnterGameplay(CurrentScenario, _gameState, () => RequestAccusation(false),
                ExitToMainMenu);
            // Synced after StartRound, so the server's remaining time replaces the full local
            // duration.
            _gameState.SyncFromServer(started.status, started.remaining_seconds, false);
            _eventController?.Begin(started);
        }

        /// <summary>
        /// Returns null after showing its own screen on any failure. Status 403 is handled as a
        /// locked case and shows the paywall; other failures and parse errors show an error whose
        /// retry runs BeginCase again.
        /// </summary>
        private async Task<CreateSessionResponse> CreateSession(int scenarioId)
        {
            var game = GameManager.Instance;
            var payload = JsonUtility.ToJson(new CreateSessionRequest
            {
                device_id = DeviceId,
                display_name = PlayerCharacterProfile.Load().DisplayName,
                scenario_id = scenarioId,
            });
            using var request = JsonRequest(game.ApiBaseUrl + "/sessions", "POST", payload);
            await Send(request);
            if (request.result != UnityWebRequest.Result.Success)
            {
                if (request.responseCode == 403)
                {
                    ShowPaywall();
                    return null;
                }
                var message = RequestError(request, "The investigation could not be created.");
                _flow.ShowError(message, () => BeginCase(scenarioId));
                return null;
            }
            try { return JsonUtility.FromJson<CreateSessionResponse>(request.downloadHandler.text); }
            catch (Exception error)
            {
                _flow.ShowError($"The session response was invalid: {error.Message}",
                    () => BeginCase(scenarioId));
                return null;
            }
        }

        /// <summary>
        /// Posts the start request for the current session. On HTTP failure it shows an error whose
        /// only action restarts the scene, and returns null.
        /// </summary>
        private async Task<StartSessionResponse> StartSession()
        {
            var game = GameManager.Instance;
            var payload = JsonUtility.ToJson(new StartSessionRequest { player_id = game.PlayerId });
            using var request = JsonRequest(
                game.ApiBaseUrl + "/sessions/" + game.SessionId + "/start", "POST", payload);
            await Send(request);
            if (request.result != UnityWebRequest.Result.Success)
            {
                var message = RequestError(request, "The investigation could not begin.");
                _flow.ShowError(message, RestartScene);
                return null;
            }
            return JsonUtility.FromJson<StartSessionResponse>(request.downloadHandler.text);
        }

        /// <summary>
        /// Opens the accusation board. It is mandatory when requested, when GameState marks it
        /// mandatory, or when at most 0.05 s remain.
        /// </summary>
        public void RequestAccusation(bool mandatory = false)
        {
            // End-of-day/timeout: the accusation is mandatory — the player
            // must name an NPC to close the day.
            if (_requestInFlight || _resultShown || _restarting || CurrentScenario == null ||
                _gameState.CurrentPhase == GameState.GamePhase.Reveal) return;
            var requiredNow = mandatory || _gameState.AccusationMandatory ||
                _gameState.TimeRemaining <= 0.05f;
            // While a board is open, only an upgrade from optional to mandatory gets through. For
            // example, with an optional board open and the timer at 0, requiredNow is true and
            // nothing mandatory was presented, so the board is shown again without Cancel; a
            // second such call returns here.
            if (_accusationOpen && (!requiredNow || _mandatoryAccusationPresented))
                return;
            _accusationOpen = true;
            _mandatoryAccusationPresented = requiredNow;
            _gameState.BeginAccusation(requiredNow);
            // Passing null for cancel is what removes Cancel from a mandatory board.
            _flow.ShowAccusation(CurrentScenario, SubmitAccusation,
                requiredNow ? null : CancelAccusation);
        }

        /// <summary>
        /// Stops and drains the event poller first so no poll overlaps the pause. It then posts
        /// running=false to the session clock and restarts the scene only after the pause succeeds;
        /// a failure offers retry through this method.
        /// </summary>
        private async void ExitToMainMenu()
        {
            // Freeze the authoritative countdown before leaving so exiting
            // cannot allow free play time.
            if (_requestInFlight || _restarting) return;
            _requestInFlight = true;
            _flow.ShowLoading("Saving your case and time remaining...");
            // Close the poller (and drain it) before the clock pause.
            if (_eventController != null) await _eventController.StopAndDrain();
            var game = GameManager.Instance;
            var payload = JsonUtility.ToJson(new ClockStateRequest
            {
                player_id = game.PlayerId,
                running = false,
            });
            using var request = JsonRequest(
                game.ApiBaseUrl + "/sessions/" + game.SessionId + "/clock", "POST", payload);
            await Send(request);
            _requestInFlight = false;
            // Stops if the component was destroyed during the await.
            if (this == null) return;
            if (request.result != UnityWebRequest.Result.Success)
            {
                _flow.ShowError("Your case could not be paused. Reconnect and try again to save your time remaining.",
                    ExitToMainMenu);
                return;
            }
            RestartScene();
        }

        private void CancelAccusation()
        {
            // A mandatory end-of-day accusation cannot be dismissed — reopen
            // it. (The board hides Cancel in that case, but the invariant is
            // enforced here regardless.)
            if (_gameState.AccusationMandatory) { RequestAccusation(mandatory: true); return; }
            // Optional board only: clears both flags so a later RequestAccusation opens a fresh
            // board, then resumes play.
            _accusationOpen = false;
            _mandatoryAccusationPresented = false;
            _gameState.ResumeInvestigation();
        }

        // The season's final accusation: the player names the culprit
        // behind all of the season's cases.
        private void RequestMetaAccusation()
        {
            // Checks run in order: a finished verdict is reviewed, an unavailable accusation
            // returns to the season screen, and an empty suspect list shows an error. Only then is
            // the board opened.
            if (_requestInFlight || _restarting || _seasonDetail == null) return;
            if (IsCompleteMetaResult(_seasonProgress?.meta_accusation)) {
                ReviewMetaVerdict(); return; }
            if (_seasonProgress == null || !_seasonProgress.meta_accusation_available)
            {
                OpenSeasonMystery();
                return;
            }
            if ((_seasonDetail.meta_suspects ?? Array.Empty<CharacterDto>()).Length == 0)
            {
                _flow.ShowError("The season suspect list is not available yet.",
                    OpenSeasonMystery);
                return;
            }
            _flow.ShowMetaAccusation(_seasonDetail, SubmitMetaAccusation, OpenSeasonMystery);
        }

        /// <summary>
        /// Posts the chosen character with the device id. A transport failure, unparseable body or
        /// incomplete verdict all go to RecoverSeasonAccusation, which refetches progress. A
        /// character id of 0 or less is ignored.
        /// </summary>
        private async void SubmitMetaAccusation(int characterId)
        {
            if (_requestInFlight || characterId <= 0 || _seasonDetail == null) return;
            _requestInFlight = true;
            _flow.ShowLoading("Following the final thread through all six cases...");
            var game = GameManager.Instance;
            var seasonKey = string.IsNullOrWhiteSpace(_seasonDetail.key)
                ? SeasonOneKey : _seasonDetail.key;
            var payload = JsonUtility.ToJson(new MetaAccusationRequest
            {
                device_id = DeviceId,
                character_id = characterId,
            });
            using var request = JsonRequest(
                game.ApiBaseUrl + "/seasons/" + seasonKey + "/accusation", "POST", payload);
            await Send(request);
            _requestInFlight = false;
            if (request.result != UnityWebRequest.Result.Success)
            {
                var error = RequestError(request,
                    "The season accusation could not be submitted.");
                _flow.ShowError(error, RecoverSeasonAccusation);
                return;
            }
            MetaAccusationResultDto result;
            try { result = JsonUtility.FromJson<MetaAccusationResultDto>(request.downloadHandler.text); }
            catch (Exception error)
            {
                _flow.ShowError($"The season verdict was invalid: {error.Message}",
                    RecoverSeasonAccusation);
                return;
            }
            if (!IsCompleteMetaResult(result))
            {
                _flow.ShowError("The season verdict was incomplete. Your progress will be refreshed.",
                    RecoverSeasonAccusation);
                return;
            }
            // Builds minimal progress if none is cached, then marks the season completed and
            // stores the verdict so ReviewMetaVerdict can show it again.
            if (_seasonProgress == null)
                _seasonProgress = new SeasonProgressDto
                {
                    season_id = _seasonDetail.id,
                    season_key = _seasonDetail.key,
                    episodes_required = _seasonDetail.expected_episode_count,
                };
            _seasonProgress.status = "completed";
            _seasonProgress.meta_accusation_available = false;
            _seasonProgress.meta_accusation = result;
            _flow.ShowSeasonResult(result, RestartScene);
        }

        /// <summary>
        /// Refetches progress. If the server holds a complete verdict it is shown; otherwise the
        /// meta accusation flow runs again from its checks.
        /// </summary>
        private async void RecoverSeasonAccusation()
        {
            if (_requestInFlight || _restarting) return;
            _requestInFlight = true;
            await LoadSeasonProgressSafe();
            _requestInFlight = false;
            if (IsCompleteMetaResult(_seasonProgress?.meta_accusation)) {
                _flow.ShowSeasonResult(_seasonProgress.meta_accusation, RestartScene);
                return;
            }
            RequestMetaAccusation();
        }

        /// <summary>
        /// Overload handed to the accusation board, which passes only the NPC id.
        /// </summary>
        private void SubmitAccusation(int npcId) => SubmitAccusation(npcId, false);

        /// <summary>
        /// revealSolution is true when the player chooses to open the solution after a wrong guess;
        /// it changes only the loading text and the request flag. Transport failures retry with the
        /// same arguments, and an unparseable body offers only a restart.
        /// </summary>
        private async void SubmitAccusation(int npcId, bool revealSolution)
        {
            if (_requestInFlight) return;
            _requestInFlight = true;
            _flow.ShowLoading(revealSolution ? "Opening the sealed solution..."
                : "Comparing your accusation with the evidence...");
            var game = GameManager.Instance;
            var payload = JsonUtility.ToJson(new AccusationRequest
            {
                player_id = game.PlayerId,
                npc_id = npcId,
                reveal_solution = revealSolution,
            });
            using var request = JsonRequest(
                game.ApiBaseUrl + "/sessions/" + game.SessionId + "/accusation", "POST", payload);
            await Send(request);
            _requestInFlight = false;
            // An authoritative completion that already arrived owns the
            // screen. Never let a delayed guess response replace a correct
            // reveal or send a solved case back through the normal error path.
            if (_resultShown) return;
            if (request.result != UnityWebRequest.Result.Success)
            {
                var error = RequestError(request, "The accusation could not be submitted.");
                _flow.ShowError(error, () => SubmitAccusation(npcId, revealSolution));
                return;
            }
            AccusationResultDto result;
            try { result = JsonUtility.FromJson<AccusationResultDto>(request.downloadHandler.text); }
            catch (Exception error)
            {
                _flow.ShowError("The final report was invalid: " + error.Message, RestartScene);
                return;
            }
            PresentAccusationResult(result, npcId, revealSolution);
        }

        /// <summary>
        /// Retryable wrong guesses are handled first. Revealing resubmits the same accused id with
        /// revealSolution true. Guessing again clears _accusationOpen, because RequestAccusation
        /// would otherwise return early, then reopens the board with GameState's mandatory flag.
        /// Any other result must pass IsCompleteAccusationResult or it is offered for retry.
        /// </summary>
        private void PresentAccusationResult(AccusationResultDto result, int npcId,
            bool revealSolution)
        {
            if (IsRetryableWrongGuess(result))
            {
                _flow.ShowWrongGuess(result, () =>
                    SubmitAccusation(result.accused.id, revealSolution: true),
                    () =>
                    {
                        _accusationOpen = false;
                        RequestAccusation(_gameState.AccusationMandatory);
                    });
                return;
            }
            if (!IsCompleteAccusationResult(result))
            {
                _flow.ShowError("The final report was incomplete. Please try your accusation again.",
                    () => SubmitAccusation(npcId, revealSolution));
                return;
            }
            ShowResultOnce(result);
        }

        // The state poll can deliver the authoritative result before the
        // accusation response does, so it uses the same guards before
        // showing the reveal.
        public bool HandleSessionState(SessionStateResponse state)
        {
            // Returns true only when a finished, complete result is, or already was, on screen. It
            // returns the current _resultShown, so a result shown earlier also yields true.
            if (state == null ||
                !string.Equals(state.status, "finished",
                    StringComparison.OrdinalIgnoreCase) ||
                !IsCompleteAccusationResult(state.accusation)) return false;
            ShowResultOnce(state.accusation);
            return _resultShown;
        }

        /// <summary>
        /// Complete means positive accused and killer ids, a reveal, and outcome "won" or "lost" in
        /// any case. For example, "Won" passes, while "wrong" fails and goes to the incomplete
        /// path.
        /// </summary>
        private static bool IsCompleteAccusationResult(AccusationResultDto result)
        {
            if (result == null || result.accused == null || result.accused.id <= 0 ||
                result.killer == null || result.killer.id <= 0 || result.reveal == null)
                return false;
            return string.Equals(result.outcome, "won", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(result.outcome, "lost", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// All of these must hold: not correct, a positive accused id, both can_reveal and
        /// can_guess_again, and outcome "wrong".
        /// </summary>
        private static bool IsRetryableWrongGuess(AccusationResultDto result)
        {
            return result != null && !result.correct &&
                   result.accused != null && result.accused.id > 0 &&
                   result.can_reveal && result.can_guess_again &&
                   string.Equals(result.outcome, "wrong", StringComparison.OrdinalIgnoreCase);
        }

        private void ShowResultOnce(AccusationResultDto result)
        {
            // Single-shot: a result can arrive from both the state poll and
            // the accusation response.
            if (_resultShown || result == null || _restarting) return;
            // Merged first so the result passed to the screen carries the cached season progress,
            // including newly found clues.
            MergeSeasonProgress(result);
            _resultShown = true;
            _requestInFlight = false;
            _accusationOpen = false;
            // Closes the accusation state, stops polling and resolves the round before the result
            // screen appears.
            _mandatoryAccusationPresented = true;
            _gameState.ResolveAccusation();
            _eventController?.StopPolling();
            // Reads the merged progress. Continue opens the meta accusation only when it is
            // available and season detail is loaded; otherwise no continue action is passed.
            bool availableNow = result.season_progress?.meta_accusation_available == true;
            Action onContinue = availableNow && _seasonDetail != null
                ? RequestMetaAccusation : null;
            _flow.ShowResult(result, RestartScene, onContinue);
        }

        /// <summary>
        /// Merges a result's season progress into the cache. Ids, key, status and episodes_required
        /// change only when the update carries a value. Completed count, clue count and
        /// availability are always taken from the update. The meta verdict and arrays are kept
        /// unless the update has a complete or non-empty one. Non-meaningful updates return early,
        /// skipping clue merging.
        /// </summary>
        private void MergeSeasonProgress(AccusationResultDto result)
        {
            var update = result?.season_progress;
            if (!IsMeaningfulSeasonProgress(update)) return;
            // With no cache, the update object itself becomes the cache.
            if (_seasonProgress == null) _seasonProgress = update;
            else
            {
                _seasonProgress.season_id = update.season_id > 0 ? update.season_id : _seasonProgress.season_id;
                if (!string.IsNullOrWhiteSpace(update.season_key))
                    _seasonProgress.season_key = update.season_key;
                if (!string.IsNullOrWhiteSpace(update.status))
                    _seasonProgress.status = update.status;
                _seasonProgress.episodes_completed = update.episodes_completed;
                if (update.episodes_required > 0)
                    _seasonProgress.episodes_required = update.episodes_required;
                _seasonProgress.clues_discovered = update.clues_discovered;
                _seasonProgress.meta_accusation_available = update.meta_accusation_available;
                if (IsCompleteMetaResult(update.meta_accusation))
                    _seasonProgress.meta_accusation = update.meta_accusation;
                if (update.completed_episodes != null && update.completed_episodes.Length > 0)
                    _seasonProgress.completed_episodes = update.completed_episodes;
                if (update.clues != null && update.clues.Length > 0)
                    _seasonProgress.clues = update.clues;
            }
            MergeNewSeasonClues(result.new_season_clues);
            // Points the result at the cached object, so the screen and later season views share
            // one progress instance.
            result.season_progress = _seasonProgress;
        }

        /// <summary>
        /// Adds new clues that match no cached clue by positive id or by non-blank key, then sorts
        /// by episode and then id. clues_discovered never decreases. For example, cached ids 1 and
        /// 2 plus new ids 2 and 5 give 1, 2, 5 and a discovered count of at least 3. Null entries
        /// on either side are dropped.
        /// </summary>
        private void MergeNewSeasonClues(SeasonClueDto[] newClues)
        {
            if (_seasonProgress == null || newClues == null || newClues.Length == 0) return;
            var merged = new List<SeasonClueDto>();
            foreach (var clue in _seasonProgress.clues ?? Array.Empty<SeasonClueDto>())
                if (clue != null) merged.Add(clue);
            foreach (var clue in newClues)
            {
                if (clue == null) continue;
                var duplicate = merged.Exists(existing =>
                    (existing.id > 0 && existing.id == clue.id) ||
                    (!string.IsNullOrWhiteSpace(existing.key) && existing.key == clue.key));
                if (!duplicate) merged.Add(clue);
            }
            merged.Sort((left, right) =>
                left.episode_number == right.episode_number
                    ? left.id.CompareTo(right.id)
                    : left.episode_number.CompareTo(right.episode_number));
            _seasonProgress.clues = merged.ToArray();
            _seasonProgress.clues_discovered = Mathf.Max(
                _seasonProgress.clues_discovered, merged.Count);
        }

        /// <summary>
        /// Meaningful means it names a season by positive id or key, or gives a positive episode
        /// count; a default-constructed object fails.
        /// </summary>
        private static bool IsMeaningfulSeasonProgress(SeasonProgressDto progress)
        {
            return progress != null &&
                   (progress.season_id > 0 || !string.IsNullOrWhiteSpace(progress.season_key) ||
                    progress.episodes_required > 0);
        }

        /// <summary>
        /// Same completeness rule as case results, with culprit in place of killer.
        /// </summary>
        private static bool IsCompleteMetaResult(MetaAccusationResultDto result)
        {
            if (result == null || result.accused == null || result.accused.id <= 0 ||
                result.culprit == null || result.culprit.id <= 0 || result.reveal == null)
                return false;
            return string.Equals(result.outcome, "won", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(result.outcome, "lost", StringComparison.OrdinalIgnoreCase);
        }

        private void OnPhaseChanged(GameState.GamePhase phase)
        {
            // When GameState enters the accusation phase on its own (for example on timeout) and
            // no board is open, the board is opened with its mandatory flag.
            if (phase == GameState.GamePhase.Accusation && !_accusationOpen)
                RequestAccusation(_gameState.AccusationMandatory);
        }

        /// <summary>
        /// Places NPC controllers in slots by NpcId - 1, so NpcId 1 fills slot 0 and the slot count
        /// is the highest id. Every controller is deactivated, then only those picked by a scenario
        /// NPC's position_index are given identities and reactivated. With ids 1 to 4,
        /// position_index 4 has no slot and is logged and skipped. Controllers with ids of 0 or
        /// less never get a slot. Returns the number mapped.
        /// </summary>
        private static int MapNpcs(ScenarioDto scenario)
        {
            var nodes = FindObjectsByType<NPCController>(FindObjectsSortMode.None);
            var highest = 0;
            foreach (var node in nodes) highest = Mathf.Max(highest, node.NpcId);
            var slots = new NPCController[highest];
            foreach (var node in nodes)
            {
                var index = node.NpcId - 1;
                if (index >= 0 && index < slots.Length) slots[index] = node;
                node.gameObject.SetActive(false);
            }

            var mapped = 0;
            foreach (var npc in scenario.npcs ?? Array.Empty<NpcDto>())
            {
                if (npc.position_index < 0 || npc.position_index >= slots.Length || slots[npc.position_index] == null)
                {
                    Debug.LogWarning($"[SessionBootstrap] No spawn slot {npc.position_index} for \"{npc.name}\".");
                    continue;
                }
                var controller = slots[npc.position_index];
                controller.AssignServerIdentity(npc.id, npc.name, npc.role, npc.public_bio);
                controller.gameObject.SetActive(true);
                mapped++;
            }
            return mapped;
        }

        /// <summary>
        /// The caller owns the request and disposes it with using. JSON posts get 15 s, while the
        /// plain GETs in this class set 12 s.
        /// </summary>
        private static UnityWebRequest JsonRequest(string url, string method, string json)
        {
            var request = new UnityWebRequest(url, method)
            {
                uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(json)),
                downloadHandler = new DownloadHandlerBuffer(),
            };
            request.SetRequestHeader("Content-Type", "application/json");
            request.timeout = 15;
            return request;
        }

        /// <summary>
        /// Polls isDone, yielding between checks, so the await ends when the request completes
        /// whether it succeeded or not; callers then inspect request.result.
        /// </summary>
        private static async Task Send(UnityWebRequest request)
        {
            var operation = PlaytestConnection.Send(request);
            while (!operation.isDone) await Task.Yield();
        }

        /// <summary>
        /// A 401 clears the stored session and returns a fixed message. Otherwise the response body
        /// is appended after a blank line when it is under 300 characters, and the transport error
        /// text is appended when it is longer or blank.
        /// </summary>
        private static string RequestError(UnityWebRequest request, string fallback)
        {
            if (request.responseCode == 401)
            {
                PlaytestConnection.ClearSession();
                return "Your sign-in session expired. Restart Mystery to sign in again.";
            }
            var detail = request.downloadHandler?.text;
            if (!string.IsNullOrWhiteSpace(detail) && detail.Length < 300)
                return $"{fallback}\n\n{detail}";
            return $"{fallback}\n\n{request.error}";
        }

        /// <summary>
        /// Runs at most once. It stops polling, resets the conversation journal, evidence and
        /// GameManager, then reloads the active scene by name, or by build index clamped to 0 or
        /// more when the name is blank.
        /// </summary>
        private void RestartScene()
        {
            if (_restarting) return;
            _restarting = true;
            _eventController?.StopPolling();
            ConversationJournal.EnsureSession(string.Empty, string.Empty);
            // Clear the case-wide evidence inventory.
            EvidenceInventory.Clear();
            var scene = SceneManager.GetActiveScene();
            var sceneName = scene.name;
            var sceneBuildIndex = scene.buildIndex;
            GameManager.ResetForSceneReload();
            if (!string.IsNullOrWhiteSpace(sceneName)) SceneManager.LoadScene(sceneName);
            else SceneManager.LoadScene(Mathf.Max(0, sceneBuildIndex));
        }

        /// <summary>
        /// Unlike the App Store path, NeedsSync is cleared at the start. On a non-ok status the
        /// bridge message becomes the error. On "ok" the bridge message is also kept, and
        /// verification below may replace it.
        /// </summary>
        private async Task PrepareGooglePlayStore(bool restore = false)
        {
            if (!MurderMystery.Mobile.GooglePlayStoreBridge.Enabled) return;
            _googleStoreError = null;
            MurderMystery.Mobile.GooglePlayStoreBridge.NeedsSync = false;
            var result = await MurderMystery.Mobile.GooglePlayStoreBridge.Request(
                restore ? "restore" : "prepare", null);
            _googleStore = result;
            if (_googleStore.status != "ok")
            {
                _googleStoreError = _googleStore.message; return;
            }
            _googleStoreError = _googleStore.message;
            await VerifyGoogleTransactions(_googleStore.transactions);
        }

        /// <summary>
        /// Pending purchases are skipped with a message and never posted. Each verified response
        /// body is parsed again as the entitlements snapshot. A server purchase_state of "PENDING"
        /// only sets a message and the loop goes on. The first failure records the server's error
        /// or a fallback and stops.
        /// </summary>
        private async Task VerifyGoogleTransactions(
            MurderMystery.Mobile.GooglePlayTransactionProof[] transactions)
        {
            foreach (var transaction in transactions ?? Array.Empty<MurderMystery.Mobile.GooglePlayTransactionProof>())
            {
                if (transaction.pending)
                {
                    _googleStoreError = "Your purchase is waiting for payment approval. The cases will unlock when Google Play confirms it.";
                    continue;
                }
                using var request = JsonRequest(
                    GameManager.Instance.ApiBaseUrl + "/account/google-play/transactions", "POST",
                    JsonUtility.ToJson(new GooglePurchaseRequest
                    { purchase_token = transaction.token }));
                await Send(request);
                GoogleVerificationResponse verification = null;
                // A parse failure leaves verification null, which the check below treats as
                // unverified.
                try { verification = JsonUtility.FromJson<GoogleVerificationResponse>(request.downloadHandler.text); }
                catch (Exception) { }
                if (request.result != UnityWebRequest.Result.Success ||
                    verification == null || !verification.verified)
                {
                    _googleStoreError = verification?.error ??
                        "Your purchase is saved with Google Play, but the account unlock could not be confirmed. Please try Restore purchases.";
                    break;
                }
                _entitlements = JsonUtility.FromJson<AccountEntitlementsDto>(
                    request.downloadHandler.text);
                if (verification.purchase_state == "PENDING")
                    _googleStoreError = "Google Play is still confirming your payment.";
            }
        }

        /// <summary>
        /// Same shape as the App Store purchase, but status messages go straight into
        /// _googleStoreError and there is no separate pending status here. The Google Play account
        /// id from entitlements is passed, or null when they never loaded.
        /// </summary>
        private async void PurchaseGoogleSeason()
        {
            if (_requestInFlight || !MurderMystery.Mobile.GooglePlayStoreBridge.Enabled) return;
            _requestInFlight = true;
            _flow.ShowLoading("Opening Google Play...");
            try
            {
                _googleStoreError = null;
                var purchase = await MurderMystery.Mobile.GooglePlayStoreBridge.Request(
                    "purchase", _entitlements?.google_play_account_id);
                if (purchase.status == "ok")
                    await VerifyGoogleTransactions(purchase.transactions);
                else if (purchase.status != "cancelled")
                    _googleStoreError = purchase.message;
                await LoadEntitlements();
            }
            catch (Exception)
            {
                _googleStoreError = "Your purchase could not be confirmed. Try Restore purchases; Google Play keeps completed purchases on your account.";
            }
            finally
            {
                _requestInFlight = false;
            }
            if (this == null || _flow == null) return;
            if (_entitlements?.season_one?.owned == true) await LoadCatalog();
            else ShowPaywall(_googleStoreError);
        }

        private async void RestoreGooglePurchases()
        {
            await RefreshGooglePurchases(restore: true);
        }

        /// <summary>
        /// Google Play counterpart of RefreshApplePurchases, shared by restore, refresh and the
        /// LateUpdate sync; the restore message rules are the same.
        /// </summary>
        private async Task RefreshGooglePurchases(bool restore)
        {
            if (_requestInFlight || !MurderMystery.Mobile.GooglePlayStoreBridge.Enabled) return;
            _requestInFlight = true;
            _flow.ShowLoading(restore
                ? "Restoring your Google Play purchases..."
                : "Checking your purchase...");
            try
            {
                await PrepareGooglePlayStore(restore);
                await LoadEntitlements();
            }
            catch (Exception)
            {
                _googleStoreError = "Your Google Play purchases could not be checked. Please try again.";
            }
            finally
            {
                _requestInFlight = false;
            }
            if (this == null || _flow == null) return;
            if (_entitlements?.season_one?.owned == true) await LoadCatalog();
            else ShowPaywall(_googleStoreError ?? (restore
                ? "No completed unlock was found for this account." : null));
        }

        /// <summary>
        /// Direct browser checkout is used only in a macOS player, or in the macOS editor when the
        /// iOS experience is off.
        /// </summary>
        private static bool UsesDirectMacCheckout =>
            Application.platform == RuntimePlatform.OSXPlayer ||
            (Application.platform == RuntimePlatform.OSXEditor &&
             !MurderMystery.Mobile.IosExperience.Enabled);

        private async Task LoadEntitlements()
        {
            // Reset first, so a failed request or parse leaves it null, which reads as not owned.
            _entitlements = null;
            using var request = UnityWebRequest.Get(
                GameManager.Instance.ApiBaseUrl + "/account/entitlements");
            request.timeout = 12;
            await Send(request);
            if (request.result != UnityWebRequest.Result.Success) return;
            try { _entitlements = JsonUtility.FromJson<AccountEntitlementsDto>(request.downloadHandler.text); }
            catch (Exception) { }
        }

        /// <summary>
        /// Google Play takes priority, then the App Store, then the server's own unlock
        /// description. For a store, checkout is offered only when the store reports the expected
        /// product with a non-empty price and the account carries its store id or token. An
        /// explicit message wins over the stored store error.
        /// </summary>
        private void ShowPaywall(string message = null)
        {
            _paywallOpen = true;
            if (MurderMystery.Mobile.GooglePlayStoreBridge.Enabled)
            {
                var googleCheckout = _googleStore?.product_id == "com.jalteren.detectivedeco.seasonone" &&
                    !string.IsNullOrEmpty(_googleStore.price) &&
                    _entitlements?.google_play_available == true &&
                    !string.IsNullOrEmpty(_entitlements.google_play_account_id);
                var googleUnlock = new SeasonUnlockDto
                {
                    checkout_available = googleCheckout,
                    price_label = _googleStore?.price,
                    billing_environment = _entitlements?.google_play_environment == "sandbox" ? "sandbox" : "live",
                };
                _flow.ShowSeasonPaywall(googleUnlock, PurchaseGoogleSeason, RefreshAccountAccess, ShowCatalog,
                    message ?? _googleStoreError, RestoreGooglePurchases, _entitlements?.account_email, "Google Play");
                return;
            }
            if (MurderMystery.Mobile.AppleStoreBridge.Enabled)
            {
                var appleCheckout = _appleStore?.product_id == "com.jalteren.detectivedeco.seasonone" &&
                    !string.IsNullOrEmpty(_appleStore.price) &&
                    !string.IsNullOrEmpty(_entitlements?.apple_app_account_token);
                var appleUnlock = new SeasonUnlockDto
                {
                    checkout_available = appleCheckout,
                    price_label = _appleStore?.price,
                    billing_environment = _appleStore?.environment == "Sandbox" ? "sandbox" : "live",
                };
                _flow.ShowSeasonPaywall(appleUnlock, PurchaseAppleSeason, RefreshAccountAccess, ShowCatalog,
                    message ?? _appleStoreError, RestoreApplePurchases, _entitlements?.account_email, "The App Store");
                return;
            }
            // Without a store bridge, the purchase action exists only for direct macOS checkout,
            // and no restore action is passed.
            _flow.ShowSeasonPaywall(_entitlements?.season_one, UsesDirectMacCheckout ? PurchaseSeason : null,
                RefreshAccountAccess, ShowCatalog, message, null, null, "The App Store");
        }

        /// <summary>
        /// Asks the server for a checkout. An owned account reloads the catalog, a pending payment
        /// shows a message, and otherwise the returned URL must be an absolute https address on the
        /// one allowed host. A failed check throws into the catch, which shows a generic error. The
        /// returns inside try still run finally.
        /// </summary>
        private async void PurchaseSeason()
        {
            if (_requestInFlight || !UsesDirectMacCheckout) return;
            _requestInFlight = true;
            _flow.ShowLoading("Opening secure checkout...");
            try
            {
                using var request = JsonRequest(
                    GameManager.Instance.ApiBaseUrl + "/account/checkout", "POST", "{}");
                await Send(request);
                if (request.result != UnityWebRequest.Result.Success)
                {
                    ShowPaywall(RequestError(request, "Checkout could not be opened. Please try again."));
                    return;
                }
                var checkout = JsonUtility.FromJson<CheckoutResponse>(request.downloadHandler.text);
                if (checkout != null && checkout.owned)
                {
                    // Cleared before LoadCatalog, which ignores calls while the flag is set.
                    _requestInFlight = false;
                    await LoadCatalog();
                    return;
                }
                if (checkout != null && checkout.pending)
                {
                    ShowPaywall("Your payment is being confirmed. Refresh account access in a moment.");
                    return;
                }
                if (!Uri.TryCreate(checkout?.checkout_url, UriKind.Absolute, out var checkoutUri) ||
                    checkoutUri.Scheme != "https" || checkoutUri.Host != "checkout.stripe.com")
                    throw new InvalidOperationException("Invalid checkout address.");
                // The paywall is shown before the browser opens, and _checkoutOpen lets
                // OnApplicationFocus refresh access when the player returns.
                _checkoutOpen = true;
                ShowPaywall("Finish checkout in your browser, then return here to refresh account access.");
                Application.OpenURL(checkoutUri.AbsoluteUri);
            }
            catch (Exception)
            {
                ShowPaywall("Checkout could not be opened. Please try again.");
            }
            finally
            {
                _requestInFlight = false;
            }
        }

        /// <summary>
        /// Store builds delegate to their refresh flows. Otherwise it posts an entitlement refresh
        /// and opens the catalog when season one is owned, or shows the paywall with the error or a
        /// "not confirmed yet" message.
        /// </summary>
        private async void RefreshAccountAccess()
        {
            if (MurderMystery.Mobile.GooglePlayStoreBridge.Enabled)
            {
                await RefreshGooglePurchases(restore: false);
                return;
            }
            if (MurderMystery.Mobile.AppleStoreBridge.Enabled)
            {
                await RefreshApplePurchases(restore: false);
                return;
            }
            if (_requestInFlight) return;
            _requestInFlight = true;
            _flow.ShowLoading("Checking your account access...");
            var owned = false;
            string error = null;
            try
            {
                using var request = JsonRequest(
                    GameManager.Instance.ApiBaseUrl + "/account/entitlements/refresh", "POST", "{}");
                await Send(request);
                if (request.result != UnityWebRequest.Result.Success)
                    error = RequestError(request, "Your account could not be checked. Please try again.");
                else
                {
                    _entitlements = JsonUtility.FromJson<AccountEntitlementsDto>(request.downloadHandler.text);
                    owned = _entitlements?.season_one?.owned == true;
                }
            }
            catch (Exception)
            {
                error = "Your account could not be checked. Please try again.";
            }
            finally
            {
                _requestInFlight = false;
            }
            if (this == null || _flow == null) return;
            if (owned)
            {
                // Checkout is over once ownership is confirmed, so focus changes stop triggering
                // refreshes.
                _checkoutOpen = false;
                await LoadCatalog();
            }
            else ShowPaywall(error ??
                "No unlock has been confirmed for this account yet. If you just paid, give it a moment and refresh again.");
        }

        /// <summary>
        /// Regaining focus flags Google Play for a sync, which LateUpdate runs while the paywall is
        /// open. After a desktop checkout it refreshes directly, but only while the paywall is open
        /// and idle.
        /// </summary>
        private void OnApplicationFocus(bool focused)
        {
            if (focused && MurderMystery.Mobile.GooglePlayStoreBridge.Enabled)
                MurderMystery.Mobile.GooglePlayStoreBridge.NeedsSync = true;
            if (focused && _checkoutOpen && _paywallOpen && !_requestInFlight)
                RefreshAccountAccess();
        }

        /// <summary>
        /// Public entry for losing access to a locked case mid-session: stops polling and offers
        /// only a scene restart.
        /// </summary>
        public void HandleCaseAccessLost()
        {
            _eventController?.StopPolling();
            _flow.ShowError("This case needs the Cases 2–6 unlock. Return to the case archive to check your account access.",
                RestartScene);
        }
    }
}
