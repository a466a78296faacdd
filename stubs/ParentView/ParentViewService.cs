// Stand-in for the ParentView parental-consent web service that AirsideUnityCommonCode's ParentViewManager calls over
// HTTP: a plain HTTP service on this machine (HttpListener) answering generateinitialrequest,
// reminderrequest, deleterequest and updateparent with the JSON ParentViewRequestResult and
// GenerateInitialRequestResult read. Each request is signed as the client signs it (SHA-1 of the URL
// text followed by the key, sent as "&hash="); a wrong hash is answered "fail". The service keeps
// each player's parent e-mail (in a JSON file under Application.persistentDataPath, read at Start and
// written after each request, as a service keeps its records) and the e-mails it would send to
// parents, in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class ParentViewMail
{
    public string To;
    public string PlayerId;
    /// <summary>consent_request, time_left_reminder, new_username or account_deleted.</summary>
    public string Kind;
    public string Text;
}

public static class ParentViewService
{
    private const string HASH_PARAMETER = "&hash=";
    private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

    private class Player
    {
        public string Email;
        public string Username;
    }

    private static readonly object _lock = new object();
    private static readonly Dictionary<string, Player> _players = new Dictionary<string, Player>();
    private static readonly List<ParentViewMail> _sentMails = new List<ParentViewMail>();
    private static HttpListener _listener;
    private static Thread _thread;
    private static string _authority;
    private static string _hashKey;
    private static string _statePath;

    /// <summary>Listens on rootUrl (e.g. "http://localhost:48088/") and checks every request's hash with hashKey.</summary>
    public static void Start(string rootUrl, string hashKey)
    {
        Stop();
        lock (_lock)
        {
            if (_statePath == null)
            {
                _statePath = Path.Combine(UnityEngine.Application.persistentDataPath, "ParentViewService.json");
                if (File.Exists(_statePath))
                {
                    JsonConvert.PopulateObject(File.ReadAllText(_statePath), _players);
                }
            }
        }
        _authority = new Uri(rootUrl).GetLeftPart(UriPartial.Authority);
        _hashKey = hashKey;
        // Kept only once it listens, so a start that fails (the port is taken) leaves nothing to stop.
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(rootUrl);
        listener.Start();
        _listener = listener;
        _thread = new Thread(() => Serve(listener)) { IsBackground = true, Name = "ParentViewService" };
        _thread.Start();
    }

    public static void Stop()
    {
        if (_listener == null)
        {
            return;
        }
        _listener.Close();
        _thread.Join();
        _listener = null;
        _thread = null;
    }

    /// <summary>Forgets every player (and the saved file) and sent e-mail (tests call it between tests).</summary>
    public static void Reset()
    {
        lock (_lock)
        {
            _statePath = Path.Combine(UnityEngine.Application.persistentDataPath, "ParentViewService.json");
            File.Delete(_statePath);
            _players.Clear();
            _sentMails.Clear();
        }
    }

    /// <summary>The e-mails the service has sent to parents, oldest first.</summary>
    public static List<ParentViewMail> SentMails
    {
        get
        {
            lock (_lock)
            {
                return new List<ParentViewMail>(_sentMails);
            }
        }
    }

    private static void Serve(HttpListener listener)
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                return; // closed by Stop
            }

            int status = 200;
            JObject answer;
            lock (_lock)
            {
                answer = Answer(context.Request.RawUrl, context.Request.QueryString, ref status);
                File.WriteAllText(_statePath, JsonConvert.SerializeObject(_players, Formatting.Indented));
            }
            byte[] body = Encoding.UTF8.GetBytes(answer.ToString(Newtonsoft.Json.Formatting.None));
            try
            {
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = body.Length;
                using (Stream output = context.Response.OutputStream)
                {
                    output.Write(body, 0, body.Length);
                }
            }
            catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
            {
                return; // closed by Stop while answering
            }
        }
    }

    private static JObject Answer(string rawUrl, System.Collections.Specialized.NameValueCollection query, ref int status)
    {
        int hashAt = rawUrl.LastIndexOf(HASH_PARAMETER, StringComparison.Ordinal);
        if (hashAt < 0 || !string.Equals(Sha1Hex(_authority + rawUrl.Substring(0, hashAt) + _hashKey), rawUrl.Substring(hashAt + HASH_PARAMETER.Length), StringComparison.OrdinalIgnoreCase))
        {
            return Fail("1", "invalid hash");
        }

        string method = rawUrl.Substring(0, rawUrl.IndexOf('?') < 0 ? rawUrl.Length : rawUrl.IndexOf('?')).Trim('/');
        method = method.Substring(method.LastIndexOf('/') + 1);
        string playerId = query["player_id"];
        if (string.IsNullOrEmpty(playerId))
        {
            return Fail("4", "player_id missing");
        }

        Player player;
        _players.TryGetValue(playerId, out player);
        switch (method)
        {
            case "generateinitialrequest":
                return GenerateInitialRequest(playerId, query["email"], query["username"]);
            case "reminderrequest":
                return player == null ? Fail("2", "unknown player") : ReminderRequest(playerId, player, query["reminder_type"], query["duration_left"]);
            case "deleterequest":
                if (player == null)
                {
                    return Fail("2", "unknown player");
                }
                _players.Remove(playerId);
                Mail(player.Email, playerId, "account_deleted", string.Format("The account of {0} was deleted.", player.Username));
                return Success();
            case "updateparent":
                if (player == null)
                {
                    return Fail("2", "unknown player");
                }
                if (!IsEmail(query["email"]))
                {
                    return Fail("3", "invalid email");
                }
                player.Email = query["email"];
                Mail(player.Email, playerId, "consent_request", string.Format("{0} asks for your consent to play.", player.Username));
                return Success();
            default:
                status = 404;
                return Fail("5", "no method " + method);
        }
    }

    private static JObject GenerateInitialRequest(string playerId, string email, string username)
    {
        if (!IsEmail(email))
        {
            JObject rejected = Fail("3", "invalid email");
            rejected["email_status"] = "rejected";
            rejected["email_reject_reason"] = "invalid address";
            return rejected;
        }
        if (string.IsNullOrEmpty(username))
        {
            return Fail("4", "username missing");
        }
        _players[playerId] = new Player { Email = email, Username = username };
        Mail(email, playerId, "consent_request", string.Format("{0} asks for your consent to play.", username));
        JObject answer = Success();
        answer["email_status"] = "sent";
        answer["email_reject_reason"] = string.Empty;
        return answer;
    }

    private static JObject ReminderRequest(string playerId, Player player, string reminderType, string durationLeft)
    {
        int days;
        if (!int.TryParse(durationLeft, out days))
        {
            return Fail("4", "duration_left missing");
        }
        switch (reminderType)
        {
            case "time_left_reminder":
                Mail(player.Email, playerId, reminderType, string.Format("{0} still needs your consent: {1} days left.", player.Username, days));
                return Success();
            case "new_username":
                Mail(player.Email, playerId, reminderType, string.Format("{0} has chosen a new username.", player.Username));
                return Success();
            default:
                return Fail("5", "unknown reminder_type " + reminderType);
        }
    }

    private static bool IsEmail(string email)
    {
        return !string.IsNullOrEmpty(email) && EmailPattern.IsMatch(email);
    }

    private static void Mail(string to, string playerId, string kind, string text)
    {
        _sentMails.Add(new ParentViewMail { To = to, PlayerId = playerId, Kind = kind, Text = text });
    }

    private static JObject Success()
    {
        return new JObject { { "ack", "success" }, { "error_code", "0" }, { "error_msg", string.Empty } };
    }

    private static JObject Fail(string code, string message)
    {
        return new JObject { { "ack", "fail" }, { "error_code", code }, { "error_msg", message } };
    }

    private static string Sha1Hex(string text)
    {
        using (SHA1 sha1 = SHA1.Create())
        {
            byte[] hash = sha1.ComputeHash(Encoding.ASCII.GetBytes(text));
            var hex = new StringBuilder();
            foreach (byte b in hash)
            {
                hex.Append(b.ToString("x2"));
            }
            return hex.ToString();
        }
    }
}
