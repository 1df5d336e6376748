using System;
using System.Drawing;
using System.Net;

namespace BlipNet
{
   internal static class Helpers
   {
      /// <summary>
      /// Any network or decoding failure propagates as an exception.
      /// </summary>
      internal static Image ImageFromUri(Uri uri)
      {
         Image i = null;

         var wr = (HttpWebRequest)WebRequest.Create(uri);
         var hr = (HttpWebResponse)wr.GetResponse();
         // The Bitmap is built from the open response stream before the response is closed.
         using (hr)
            i = new Bitmap(hr.GetResponseStream());
         hr.Close();
         hr = null;
         wr = null;

         return i;
      }
   }
}
