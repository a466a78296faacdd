/*
 * Builds signed query URLs for a parent-facing web API, sends each with a Unity WWW coroutine, and
 * hands the parsed reply to the caller's callback. Every public request method follows the same
 * path: join the root with a query template, fill it with escaped values, append a SHA-1 hash of
 * the URL plus the API key, then start a coroutine. The coroutine waits for the response, turns it
 * into a result object, logs it, and invokes the callback. The hashing object and the static
 * Instance are both set in Awake, so requests must not be made before this component has awoken.
 */
using TORBENIA.Airside.UnityCommonCode.Model;
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace TORBENIA.Airside.UnityCommonCode.Managers
{
    public class ParentViewManager : MonoBehaviour
    {
        /// <summary>
        /// The member names themselves are written into the reminder_type query value, because
        /// string.Format renders an enum as its name, so renaming a member changes what the server
        /// receives.
        /// </summary>
        private enum ReminderRequestType
        {
            time_left_reminder,
            new_username
        }

        #region Constants

        private const string API_URL_ROOT_FORMAT = "{0}{1}";
        private const string API_REMINDER_REQUEST_FORMAT = "reminderrequest/?player_id={0}&reminder_type={1}&duration_left={2}";
        private const string API_DELETE_REQUEST_FORMAT = "deleterequest/?player_id={0}";
        private const string API_GENERATE_INITIAL_REQUEST_FORMAT = "generateinitialrequest/?email={0}&player_id={1}&username={2}";
        private const string API_UPDATE_PARENT_REQUEST_FORMAT = "updateparent/?player_id={0}&email={1}";
        /// <summary>
        /// The hash is joined with '&amp;', which relies on every template above already containing
        /// a '?' query part.
        /// </summary>
        private const string API_HASH_KEY_FORMAT = "{0}&hash={1}";

        #endregion Constants

        /// <summary>
        /// This is created in Awake and shared by every request; HashUrl throws a
        /// NullReferenceException if it runs first.
        /// </summary>
        private SHA1Managed _sha1;

        /// <summary>
        /// This holds the component whose Awake ran last, and it is null until any Awake has run.
        /// </summary>
        private static ParentViewManager _instance;

        public static ParentViewManager Instance
        {
            get
            {
                return _instance;
            }
        }

        #region Mono 

        private void Awake()
        {
            _sha1 = new SHA1Managed();

            _instance = this;
        }

        #endregion Mono

        #region Public API

        public void GenerateInitialRequest(string apiUrlRoot, string apiKey, string email, string playerId, string username, Action<GenerateInitialRequestResult> callback)
        {
            // The root is joined to the template before placeholders are filled, so apiUrlRoot
            // must not contain '{' or '}'; with root "R/" and email "a b", the result is
            // "R/generateinitialrequest/?email=a%20b&...".
            var generatedUrl = string.Format(GenerateAPIMethodFormatUrl(apiUrlRoot, API_GENERATE_INITIAL_REQUEST_FORMAT), EscapeQueryValue(email), EscapeQueryValue(playerId), EscapeQueryValue(username));
            var hashedUrl = HashUrl(generatedUrl, apiKey);

            StartCoroutine(PerformGenerateInitialRequest(hashedUrl, callback));
        }

        public void DaysLeftReminderRequest(string apiUrlRoot, string apiKey, string playerId, int daysLeft, Action<ParentViewRequestResult> callback)
        {
            // The playerId is escaped, the enum renders as "time_left_reminder", and daysLeft is
            // written as plain digits, for example duration_left=3.
            var generatedUrl = string.Format(GenerateAPIMethodFormatUrl(apiUrlRoot, API_REMINDER_REQUEST_FORMAT), EscapeQueryValue(playerId), ReminderRequestType.time_left_reminder, daysLeft);
            var hashedUrl = HashUrl(generatedUrl, apiKey);

            StartCoroutine(PerformParentViewRequest(hashedUrl, callback));
        }

        public void NewUsernameReminderRequest(string apiUrlRoot, string apiKey, string playerId, Action<ParentViewRequestResult> callback)
        {
            // Username reminders carry no duration, so duration_left is always sent as 0.
            var generatedUrl = string.Format(GenerateAPIMethodFormatUrl(apiUrlRoot, API_REMINDER_REQUEST_FORMAT), EscapeQueryValue(playerId), ReminderRequestType.new_username, 0);
            var hashedUrl = HashUrl(generatedUrl, apiKey);
            StartCoroutine(PerformParentViewRequest(hashedUrl, callback));
        }

        public void DeleteUserRequest(string apiUrlRoot, string apiKey, string playerId, Action<ParentViewRequestResult> callback)
        {
            var generatedUrl = string.Format(GenerateAPIMethodFormatUrl(apiUrlRoot, API_DELETE_REQUEST_FORMAT), EscapeQueryValue(playerId));
            var hashedUrl = HashUrl(generatedUrl, apiKey);
            StartCoroutine(PerformParentViewRequest(hashedUrl, callback));
        }

        public void UpdateParentEmailRequest(string apiUrlRoot, string apiKey, string playerId, string newEmail, Action<ParentViewRequestResult> callback)
        {
            var generatedUrl = string.Format(GenerateAPIMethodFormatUrl(apiUrlRoot, API_UPDATE_PARENT_REQUEST_FORMAT), EscapeQueryValue(playerId), EscapeQueryValue(newEmail));
            var hashedUrl = HashUrl(generatedUrl, apiKey);
            StartCoroutine(PerformParentViewRequest(hashedUrl, callback));
        }

        #endregion Public API

        #region Private methods

        private static string EscapeQueryValue(string value)
        {
            // A null value becomes an empty parameter such as "username=". Reserved characters
            // like '&' and '=' are percent-encoded so they cannot split the query.
            return value == null ? string.Empty : Uri.EscapeDataString(value);
        }

        private string GenerateAPIMethodFormatUrl(string apiUrlRoot, string apiMethodFormat)
        {
            return string.Format(API_URL_ROOT_FORMAT, apiUrlRoot, apiMethodFormat);
        }

        private string HashUrl(string generatedUrl, string apiKey)
        {
            // The URL and key are concatenated with no separator. ASCII encoding turns any
            // non-ASCII character in the root or key into '?' before hashing.
            var key = string.Format(API_URL_ROOT_FORMAT, generatedUrl, apiKey);
            byte[] bytes = Encoding.ASCII.GetBytes(key);
            byte[] sha1Bytes = _sha1.ComputeHash(bytes);

            StringBuilder sb = new StringBuilder();
            foreach (byte b in sha1Bytes)
            {
                // "x2" gives two lowercase hex digits per byte, so the 20-byte SHA-1 becomes a
                // 40-character string.
                sb.Append(b.ToString("x2"));
            }

            var hash = sb.ToString();
            // The result has the form "R/deleterequest/?player_id=7&hash=" followed by 40 hex
            // digits. The hash covers everything before "&hash=" plus the key, and the key itself
            // is never sent.
            return string.Format(API_HASH_KEY_FORMAT, generatedUrl, hash);
        }

        private void LogResponse(bool isSuccessful, string log)
        {
            if (isSuccessful)
            {
                // The log text is written as-is, so braces in a URL or message are logged
                // literally.
                Debug.Log(log);
            }
            else
            {
                Debug.LogError(log);
            }
        }

        private IEnumerator PerformParentViewRequest(string url, Action<ParentViewRequestResult> callback)
        {
            ParentViewRequestResult pvrr = null;
            using (WWW www = new WWW(url))
            {
                // Yielding the WWW object suspends the coroutine until the download finishes or
                // fails.
                yield return www;
                // A null or empty error counts as a transport success, and the body is parsed.
                // Parse failures still produce a "fail" result, so pvrr is never null here.
                pvrr = string.IsNullOrEmpty(www.error) ? ParentViewRequestResult.WWWSuccessRequestResult(www.text) : ParentViewRequestResult.WWWErrorRequestResult(www.error);
            }

            // Debug builds log the full signed URL along with the result; other builds log only
            // the result.
            var log = Debug.isDebugBuild ? string.Format(@"ParentViewManager.PerformParentViewRequest - {0} -> {1}", url, pvrr.ToString()) : string.Format(@"ParentViewManager.PerformParentViewRequest - {0}", pvrr.ToString());
            LogResponse(pvrr.IsSuccessful, log);

            // The callback runs after logging, on the main thread as part of the coroutine, and a
            // null callback throws here.
            callback.Invoke(pvrr);
        }

        private IEnumerator PerformGenerateInitialRequest(string url, Action<GenerateInitialRequestResult> callback)
        {
            GenerateInitialRequestResult pvrr = null;
            using (WWW www = new WWW(url))
            {
                yield return www;
                // The same flow as PerformParentViewRequest, but it parses into the subtype so the
                // email status fields are filled.
                pvrr = string.IsNullOrEmpty(www.error) ? GenerateInitialRequestResult.WWWSuccessRequestResult(www.text) : GenerateInitialRequestResult.WWWErrorRequestResult(www.error);
            }

            var log = Debug.isDebugBuild ? string.Format(@"ParentViewManager.PerformGenerateInitialRequest - {0} -> {1}", url, pvrr.ToString()) : string.Format(@"ParentViewManager.PerformGenerateInitialRequest - {0}", pvrr.ToString());
            LogResponse(pvrr.IsSuccessful, log);

            callback.Invoke(pvrr);
        }

        #endregion Private methods
    }
}
