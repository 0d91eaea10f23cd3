// Stand-in for the Unity modules the game imports: UnityEngine.UI (Graphic, Image, Text),
// UnityEngine.U2D (SpriteAtlas with blank sprites), UnityEngine.SceneManagement (scenes come from
// the host's builders), UnityEngine.Networking (real HTTP through HttpClient, which takes the
// http_proxy setting), UnityEngine.SocialPlatforms, UnityEngine.Purchasing and
// UnityEngine.Advertisements (types only).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        private readonly Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();

        // Missing art: every name gives a blank sprite of that name.
        public Sprite GetSprite(string name)
        {
            // Unity returns null for a name not in the atlas.
            if (!_sprites.TryGetValue(name, out var sprite)) _sprites[name] = sprite = new Sprite { name = name };
            return sprite;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Loaded at the end of the frame through the builder the host registered for the name.
        public static void LoadScene(string sceneName) => Engine.PendingScene = sceneName;
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        private Task<HttpResponseMessage> _task;
        private bool _finished;

        public string url { get; private set; }
        public bool isDone => Finish();
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri };

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // A client per request, so that the http_proxy setting of the moment applies.
            var proxy = Environment.GetEnvironmentVariable("http_proxy") ?? Environment.GetEnvironmentVariable("HTTP_PROXY");
            var handler = new HttpClientHandler { UseProxy = !string.IsNullOrEmpty(proxy) };
            if (handler.UseProxy) handler.Proxy = new WebProxy(proxy);
            // Requests fail after 10 seconds here, while Unity's timeout defaults to 0, meaning
            // none.
            var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(10) };
            _task = client.GetAsync(url);
            return new UnityWebRequestAsyncOperation(this);
        }

        internal void WaitFor(int milliseconds)
        {
            try { _task?.Wait(milliseconds); }
            catch (AggregateException) { }
        }

        private bool Finish()
        {
            if (_finished) return true;
            if (_task == null || !_task.IsCompleted) return false;
            _finished = true;
            if (_task.IsFaulted || _task.IsCanceled)
            {
                isNetworkError = true;
                error = _task.Exception?.InnerExceptions.Select(e => e.GetBaseException().Message).FirstOrDefault() ?? "Request timeout";
                return true;
            }
            var response = _task.Result;
            responseCode = (long)response.StatusCode;
            downloadHandler.text = response.Content.ReadAsStringAsync().Result;
            if (!response.IsSuccessStatusCode)
            {
                isHttpError = true;
                error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
            }
            return true;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private readonly UnityWebRequest _request;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { _request = request; }

        public override bool isDone => _request.isDone;
        internal override void Wait(int milliseconds) => _request.WaitFor(milliseconds);
    }

    public class DownloadHandler
    {
        public string text { get; internal set; } = "";
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string id { get; }
    }

    public interface ILocalUser : IUserProfile { }
}

namespace UnityEngine.Purchasing
{
    public enum PurchaseFailureReason
    {
        UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown,
    }
}

namespace UnityEngine.Advertisements
{
    // Unity Ads is not used by the game's code beyond its import.
    public static class Advertisement
    {
    }
}
