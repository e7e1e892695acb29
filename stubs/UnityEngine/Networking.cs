// Stand-in for the Unity engine's UnityEngine.Networking: real HTTP GETs through System.Net.Http
// and PNG decoding through StbImageSharp, with only the members that src/ calls.
using System.Text;
using StbImageSharp;

namespace UnityEngine
{
    public class AsyncOperation
    {
        internal Task Task;

        public bool isDone => Task.IsCompleted;
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient Client = new HttpClient();
        readonly string _url;

        UnityWebRequest(string url) => _url = url;

        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        public AsyncOperation Send() => new AsyncOperation { Task = Task.Run(Fetch) };

        async Task Fetch()
        {
            try
            {
                using var response = await Client.GetAsync(_url);
                downloadHandler.Data = await response.Content.ReadAsByteArrayAsync();
                isHttpError = (int)response.StatusCode >= 400;
                if (isHttpError)
                {
                    error = $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}";
                }
            }
            catch (HttpRequestException e)
            {
                isNetworkError = true;
                error = e.Message;
            }
        }

        /// <summary>
        /// Releases nothing; Unity's Dispose frees the request's native resources.
        /// </summary>
        public void Dispose() { }
    }

    public class DownloadHandler
    {
        internal byte[] Data;

        public string text => Data == null ? null : Encoding.UTF8.GetString(Data);
    }

    public static class UnityWebRequestTexture
    {
        /// <summary>
        /// Ignores nonReadable, which Unity honours.
        /// </summary>
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) => UnityWebRequest.Get(uri);
    }

    public static class DownloadHandlerTexture
    {
        public static Texture2D GetContent(UnityWebRequest www)
        {
            // Decodes only to learn the size: the texture keeps no pixels, unlike Unity's, which
            // holds the downloaded image.
            var image = ImageResult.FromMemory(www.downloadHandler.Data);
            return new Texture2D(image.Width, image.Height);
        }
    }
}
