// Stand-in for the Twitter client library and service (Twitter): PIN sign-in and posting a photo, answered through coroutine callbacks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Twitter
{
    public class RequestTokenResponse
    {
        public string Token;
        public string TokenSecret;
    }

    public class AccessTokenResponse
    {
        public string Token;
        public string TokenSecret;
        public string UserId;
        public string ScreenName;
    }

    public static class API
    {
        // The PIN that the authorization page shows for each request token issued.
        static readonly Dictionary<string, string> pins = new Dictionary<string, string>();
        static readonly System.Random random = new System.Random();

        static string Hex(int bytes)
        {
            var data = new byte[bytes];
            random.NextBytes(data);
            return BitConverter.ToString(data).Replace("-", "").ToLowerInvariant();
        }

        /// <summary>
        /// The library asks the service for tokens; this stub makes them up locally and answers
        /// after one frame.
        /// </summary>
        public static IEnumerator GetRequestToken(string consumerKey, string consumerSecret, Action<bool, RequestTokenResponse> callback)
        {
            yield return null;
            if (string.IsNullOrEmpty(consumerKey) || string.IsNullOrEmpty(consumerSecret))
            {
                callback(false, null);
                yield break;
            }
            var response = new RequestTokenResponse { Token = Hex(16), TokenSecret = Hex(16) };
            pins[response.Token] = random.Next(1000000, 10000000).ToString();
            callback(true, response);
        }

        public static void OpenAuthorizationPage(string requestToken)
        {
            // The library opens the page in a browser; this stub only logs the token and its PIN,
            // and a token it never issued throws from the dictionary lookup.
            Debug.Log("Twitter: authorize the app in a browser for request token " + requestToken + "; the page shows the PIN " + pins[requestToken]);
        }

        public static IEnumerator GetAccessToken(string consumerKey, string consumerSecret, string requestToken, string pin, Action<bool, AccessTokenResponse> callback)
        {
            yield return null;
            if (requestToken == null || !pins.TryGetValue(requestToken, out string expected) || expected != pin || string.IsNullOrEmpty(consumerKey))
            {
                callback(false, null);
                yield break;
            }
            pins.Remove(requestToken);
            string userId = random.Next(100000000, 1000000000).ToString();
            callback(true, new AccessTokenResponse { Token = userId + "-" + Hex(16), TokenSecret = Hex(20), UserId = userId, ScreenName = "user" + userId });
        }

        /// <summary>Reads the photo and prints the post as the service records it; fails on a missing file or an empty credential.</summary>
        public static IEnumerator PostTweetWithMedia(string text, string imagePath, string consumerKey, string consumerSecret, AccessTokenResponse response, Action<bool> callback)
        {
            yield return null;
            bool signed = !string.IsNullOrEmpty(consumerKey) && !string.IsNullOrEmpty(consumerSecret) && response != null &&
                !string.IsNullOrEmpty(response.Token) && !string.IsNullOrEmpty(response.TokenSecret);
            if (!signed || !File.Exists(imagePath))
            {
                callback(false);
                yield break;
            }
            byte[] media = File.ReadAllBytes(imagePath);
            Debug.Log("Twitter: posted by @" + response.ScreenName + ": " + text + " [media " + Path.GetFileName(imagePath.Replace('\\', '/')) + ", " + media.Length + " bytes]");
            callback(true);
        }
    }
}
