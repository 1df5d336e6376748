using System;
using System.Drawing;
using System.Net;

namespace BlipNet
{
    internal static class Helpers
    {
        internal static Image ImageFromUri(Uri uri)
        {
            Image result = null;
            // The cast holds only for http and https addresses; other schemes throw
            // InvalidCastException.
            HttpWebRequest request = (HttpWebRequest) WebRequest.Create(uri);
            // Error status codes throw WebException here instead of returning a response.
            HttpWebResponse response = (HttpWebResponse) request.GetResponse();
            result = new Bitmap(response.GetResponseStream());
            response.Close();
            response = null;
            request = null;
            return result;
        }
    }
}
