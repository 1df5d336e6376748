/*
 * Downloads an image with a blocking web request and decodes the response body into a Bitmap.
 */
using System;
using System.Drawing;
using System.Net;

namespace BlipNet
{
   internal static class Helpers
   {
      internal static Image ImageFromUri(Uri uri)
      {
         // The cast requires an http or https URI.
         var request = (HttpWebRequest)WebRequest.Create(uri);
         using (var response = (HttpWebResponse)request.GetResponse())
            return new Bitmap(response.GetResponseStream());
      }
   }
}
