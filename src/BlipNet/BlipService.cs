/*
 * Wraps a JSON web API in blocking calls. Each API method formats a relative path from its
 * arguments and hands it to one request helper. That helper goes through CreateRequest, which
 * prefixes apiUri and adds the JSON Accept header, the user agent and, when login and password are
 * both set, a Basic Authorization header. GET helpers read the whole response and turn it into one
 * object or an array with Json.NET, while DELETE, PUT, POST and upload helpers only close the
 * response. Uploads assemble a multipart body in memory and then stream it out with optional
 * progress callbacks.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Globalization;
using Newtonsoft.Json;
namespace BlipNet
{
	/// <summary>
	/// Instances carry no state beyond credentials, base address and agent name, and every call
	/// opens its own request, so calls are independent of one another.
	/// </summary>
	public class BlipService
	{
		/// <summary>
		/// Every query begins with "/", so a replacement base address set through ApiUri must not
		/// end with a slash or the path gets a double one.
		/// </summary>
		const string DefaultApiUri = "https://api.blip.pl";
		const string DefaultApplicationName = "BlipNet";
		
		/// <summary>
		/// Credentials are read only by CreateRequest; leaving either empty sends requests without
		/// an Authorization header.
		/// </summary>
		string login;
		string password;
		
		/// <summary>
		/// Without credentials only endpoints that accept anonymous requests will succeed.
		/// </summary>
		public BlipService () {}
		
		public BlipService (string login, string password) : this ()
		{
			this.login = login;
			this.password = password;
		}
		
		/// <summary>
		/// Sent as the User-Agent header of every request.
		/// </summary>
		string applicationName = DefaultApplicationName;
		
		public string ApplicationName {
			get { return applicationName; }
			set { applicationName = value; }
		}
		
		string apiUri = DefaultApiUri;
		
		public string ApiUri {
			get { return apiUri; }
			set { apiUri = value; }
		}
		
		#region Json deserializers
		
		/// <summary>
		/// Parses a single JSON object into T; JSON properties with no matching member are skipped
		/// instead of raising an error, so extra fields from the server are harmless.
		/// </summary>
		static T Deserialize<T> (string s) where T : class
		{
			using (StringReader reader = new StringReader (s)) {
				JsonSerializer js = new JsonSerializer ();
				js.MissingMemberHandling = MissingMemberHandling.Ignore;
				return (T)js.Deserialize (reader, typeof (T));
			}
		}
		
		/// <summary>
		/// Same as Deserialize but the JSON text must be an array at the top level, since it is
		/// read as T[].
		/// </summary>
		static T[] DeserializeMany<T> (string s) where T : class
		{
			using (StringReader reader = new StringReader (s)) {
				JsonSerializer js = new JsonSerializer ();
				js.MissingMemberHandling = MissingMemberHandling.Ignore;

				return (T[])js.Deserialize (reader, typeof (T[]));
			}
		}

		#endregion
		
		#region Request helpers
		
		/// <summary>
		/// Reads the whole body as text with the reader's default encoding detection, then closes
		/// the response so the connection is released even though only the string is kept.
		/// </summary>
		static string ReadResponse (HttpWebResponse response)
		{
			string result = string.Empty;
			using (StreamReader reader = new StreamReader (response.GetResponseStream ())) {
				result = reader.ReadToEnd ();
			}
			response.Close ();
			return result;
		}
		
		/// <summary>
		/// GetResponse throws a WebException for error status codes, so callers see failures as
		/// exceptions rather than as a null result.
		/// </summary>
		T RequestGet<T> (string query) where T : class
		{
			HttpWebRequest request = CreateRequest (query, "GET");
			HttpWebResponse response = (HttpWebResponse)request.GetResponse ();
			return Deserialize<T> (ReadResponse (response));
		}
		
		/// <summary>
		/// Used by every list endpoint; an empty JSON array yields an empty array.
		/// </summary>
		T[] RequestGetMany<T> (string query) where T : class
		{
			HttpWebRequest request = CreateRequest (query, "GET");
			HttpWebResponse response = (HttpWebResponse)request.GetResponse ();
			return DeserializeMany<T> (ReadResponse (response));
		}
		
		/// <summary>
		/// The response body is discarded; only success or a thrown exception tells the caller the
		/// outcome.
		/// </summary>
		void RequestDelete (string query)
		{
			HttpWebRequest request = CreateRequest (query, "DELETE");
			request.GetResponse ().Close ();
		}
		
		/// <summary>
		/// Used with parameters carried in the query string, so the request has no body.
		/// </summary>
		void RequestPut (string query)
		{
			HttpWebRequest request = CreateRequest (query, "PUT");
			// An explicit zero length is needed for a body-less PUT so the request is sent with a
			// Content-Length header.
			request.ContentLength = 0;
			request.GetResponse ().Close ();
		}
		
		/// <summary>
		/// data holds alternating names and values, so its length must be even; each is
		/// percent-escaped and pairs are joined with "&amp;", for example ("status[body]", "a b")
		/// gives the value part "a%20b".
		/// </summary>
		void RequestPost (string query, params string[] data)
		{
			// The separator is empty before the first pair and "&" afterwards, so no leading or
			// trailing "&" is produced.
			string separator = string.Empty;
			StringBuilder parameters = new StringBuilder ();
			for (int i = 0; i < data.Length; i+=2) {
				parameters.Append (separator);
				parameters.Append (Uri.EscapeDataString (data[i]));
				parameters.Append ("=");
				parameters.Append (Uri.EscapeDataString (data[i+1]));
				separator = "&";
			}
			// The length must be known before the request stream is opened, hence the body is
			// encoded to bytes first.
			byte[] payload = Encoding.UTF8.GetBytes (parameters.ToString ());

			HttpWebRequest request = CreateRequest (query, "POST");
			request.ContentType = "application/x-www-form-urlencoded";
			// ContentLength must match the byte count written below exactly, which is why it is
			// taken from the encoded payload and not from the string length.
			request.ContentLength = payload.Length;
			
			using Stream stream = request.GetRequestStream ();
			stream.Write (payload, 0, payload.Length);
			stream.Close ();

			// The response is only closed, never read.
			request.GetResponse ().Close ();
		}
		
		/// <summary>
		/// The method takes ownership of stream and disposes it. The optional data pairs become
		/// plain form fields before the file part, and progress, when set, gets the total and
		/// cumulative byte counts.
		/// </summary>
		void RequestUpload (string query, string name, string fileName, Stream stream, UploadProgress progress, params string[] data)
		{
			// Running total of every byte written to memStream, used later as ContentLength and as
			// the total passed to progress.
			long length = 0;

			using Stream input = stream;
			using MemoryStream memStream = new MemoryStream ();
			// The boundary is the dashes plus the first 12 hex digits of the current tick count,
			// so it varies between calls.
			string boundary = "---------------------" + DateTime.Now.Ticks.ToString ("x", CultureInfo.InvariantCulture).Substring (0, 12);
			byte[] boundarybytes = Encoding.ASCII.GetBytes("--" + boundary + "\r\n");
			
			// Each extra field is written as its own part, opening with "--boundary", then its
			// Content-Disposition line, a blank line and the value.
			if (data != null) {
				for (int i = 0; i < data.Length; i += 2) {
					byte[] formitembytes = Encoding.UTF8.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + data[i] + "\"\r\n\r\n" + data[i + 1].ToString (CultureInfo.InvariantCulture) + "\r\n");
					memStream.Write (formitembytes, 0, formitembytes.Length);
					length += formitembytes.Length;
				}
			}
			
			// This delimiter opens the file part, which follows the optional form fields.
			memStream.Write(boundarybytes, 0, boundarybytes.Length);
			length += boundarybytes.Length;

			// The file part is always labelled image/jpeg whatever the stream actually holds.
			string header = "Content-Disposition: form-data; name=\"" + name + "\"; filename=\"" + fileName + "\"\r\nContent-Type: image/jpeg\r\n\r\n";
			byte[] headerbytes = Encoding.UTF8.GetBytes (header);

			memStream.Write (headerbytes, 0, headerbytes.Length);
			length += headerbytes.Length;
				
			byte[] buffer = new byte[4096];
			int bytesRead = 0;

			// The whole input is copied into memory first so the exact body length is known before
			// the request is created.
			while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0) 
			{
				memStream.Write(buffer, 0, bytesRead); 
				length += bytesRead;
			}
			
			// The closing delimiter ends with "--" and marks the end of the multipart body.
			boundarybytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--");
			memStream.Write(boundarybytes, 0, boundarybytes.Length);
			length += boundarybytes.Length;
			
			// With two fields, the body is two field parts, one file part and the closing
			// delimiter, and length is the sum of all of their bytes.
			HttpWebRequest request = CreateRequest (query, "POST");
			request.ContentType = "multipart/form-data; boundary=" + boundary;
			// This overrides the KeepAlive = false set by CreateRequest for this request only.
			request.KeepAlive = true;
			// Must equal the bytes written below; a mismatch makes the request fail.
			request.ContentLength = length;

			using Stream requestStream = request.GetRequestStream();
			// Counts bytes sent so far so progress can report cumulative figures.
			int progressBytes = 0;

			// The memory stream is rewound because writing left its position at the end.
			memStream.Seek (0, SeekOrigin.Begin);
			while ((bytesRead = memStream.Read(buffer, 0, buffer.Length)) > 0) 
			{
				requestStream.Write(buffer, 0, bytesRead); 
				if (progress != null) {
					progressBytes += bytesRead;
					// progress is called after each chunk of up to 4096 bytes with the total and
					// the bytes sent so far; with 10000 bytes it sees (10000, 4096), (10000,
					// 8192), (10000, 10000).
					progress ((int)length, progressBytes);
				}
			}
			
			stream.Close ();
			requestStream.Close();
			memStream.Close ();
			
			// The request is only sent once the body is complete, and the response is closed
			// without being read.
			request.GetResponse ().Close ();
		}

		/// <summary>
		/// Every request helper goes through here, so headers common to all calls belong in this
		/// method.
		/// </summary>
		HttpWebRequest CreateRequest (string query, string method)
		{
			// The query is appended as given, so login and tag values inserted into paths by
			// callers are not escaped here.
			HttpWebRequest result = (HttpWebRequest)WebRequest.Create (apiUri + query);
			result.Method = method;
			result.Accept = "application/json";
			result.UserAgent = applicationName;
			result.Headers.Add ("X-Blip-API", "0.02");
			// Both values must be non-empty. The header is "Basic " plus base64 of
			// "login:password" in ASCII, so login "ab" and password "cd" give "Basic YWI6Y2Q=".
			if (!string.IsNullOrEmpty (login) && !string.IsNullOrEmpty (password))
				result.Headers.Add ("Authorization", string.Format (CultureInfo.InvariantCulture, "Basic {0}", Convert.ToBase64String (Encoding.ASCII.GetBytes (string.Format (CultureInfo.InvariantCulture, "{0}:{1}", login, password)))));
			// Each request closes its connection afterwards unless a caller changes this, as the
			// upload does.
			result.KeepAlive = false;
			// Buffering lets the framework hold written body data in memory before sending.
			result.AllowWriteStreamBuffering = true;
			return result;
		}
		#endregion
		
		#region Statuses

		/// <summary>
		/// limit is placed in the query string as an invariant-culture integer, so it never gets
		/// group separators.
		/// </summary>
		public Message[] GetStatuses (int limit)
		{
			return RequestGetMany<Message>(string.Format (CultureInfo.InvariantCulture, "/statuses?limit={0}", limit));
		}
		
		public Message[] GetStatusesSince (int id)
		{
			return RequestGetMany<Message>(string.Format (CultureInfo.InvariantCulture, "/statuses/{0}/since", id));
		}
		
		public Message[] GetAllStatuses (int limit)
		{
			return RequestGetMany<Message>(string.Format (CultureInfo.InvariantCulture, "/statuses/all?limit={0}", limit));
		}

		/// <summary>
		/// The format lists id before limit in the path, so limit 20 and id 5 give
		/// "/statuses/5/all_since?limit=20".
		/// </summary>
		public Message[] GetAllStatusesSince (int limit, int id)
		{
			return RequestGetMany<Message>(string.Format (CultureInfo.InvariantCulture, "/statuses/{1}/all_since?limit={0}", limit, id));
		}
		
		public Message[] GetUserStatuses (string login, int limit)
		{
			return RequestGetMany<Message>(string.Format (CultureInfo.InvariantCulture, "/users/{0}/statuses?limit={1}", login, limit));
		}
		
		public Message[] GetUserStatusesSince (string login, int id)
		{
			return RequestGetMany<Message>(string.Format (CultureInfo.InvariantCulture, "/users/{0}/statuses/{1}/since", login, id));
		}
		
		public Message GetStatus (int id)
		{
			return RequestGet<Message> (string.Format (CultureInfo.InvariantCulture, "/statuses/{0}", id));
		}
		
		/// <summary>
		/// Sends one form field named status[body] with the text.
		/// </summary>
		public void AddStatus (string body)
		{
			RequestPost ("/statuses", "status[body]", body);
		}

		/// <summary>
		/// The picture is sent as "picture.jpg" with the text as a form field; the stream is
		/// disposed by the upload.
		/// </summary>
		public void AddStatus (string body, Stream picture, UploadProgress progress)
		{
			RequestUpload ("/statuses", "status[picture]", "picture.jpg", picture, progress,
				"status[body]", body);
		}

		/// <summary>
		/// Deletes the status with the given id by sending DELETE to its path.
		/// </summary>
		public void Deletetatus (int id)
		{
			RequestDelete (string.Format (CultureInfo.InvariantCulture, "/statuses/{0}", id));
		}
		
		public Message[] GetTagStatuses (string tag, int limit)
		{
			return RequestGetMany<Message>(string.Format (CultureInfo.InvariantCulture, "/tags/{0}?limit={1}", tag, limit));
		}
		
		/// <summary>
		/// offset adds a second query parameter to the same path as the two-argument overload.
		/// </summary>
		public Message[] GetTagStatuses (string tag, int limit, int offset)
		{
			return RequestGetMany<Message>(string.Format (CultureInfo.InvariantCulture, "/tags/{0}?limit={1}&offset={2}", tag, limit, offset));
		}

		public Message[] GetTagStatusesSince (string tag, int id)
		{
			return RequestGetMany<Message>(string.Format (CultureInfo.InvariantCulture, "/tags/{0}/since/{1}", tag, id));
		}
		
		public Message[] GetBliposphere ()
		{
			return RequestGetMany<Message>("/bliposphere");
		}
		
		#endregion
		
		#region Updates
		
		/// <summary>
		/// Returns one user object parsed from the single JSON object the endpoint sends.
		/// </summary>
		public User GetUser (string login)
		{
			return RequestGet<User> (string.Format (CultureInfo.InvariantCulture, "/users/{0}", login));
		}
		
		public Message[] GetUpdates (int limit)
		{
			return RequestGetMany<Message>(string.Format (CultureInfo.InvariantCulture, "/updates?limit={0}", limit));
		}
		
		public Message[] GetUpdates (int limit, int offset)
		{
			return RequestGetMany<Message>(string.Format (CultureInfo.InvariantCulture, "/updates?limit={0}&offset={1}", limit, offset));
		}
		
		public Message[] GetUpdatesSince (int id)
		{
			return RequestGetMany<Message>(string.Format (CultureInfo.InvariantCulture, "/updates/{0}/since", id));
		}
		
		public Message[] GetAllUpdates (int limit)
		{
			return RequestGetMany<Message>(string.Format (CultureInfo.InvariantCulture, "/updates/all?limit={0}", limit));
		}
		
		public Message[] GetAllUpdates (int limit, int offset)
		{
			return RequestGetMany<Message>(string.Format (CultureInfo.InvariantCulture, "/updates/all?limit={0}&offset={1}", limit, offset));
		}

		/// <summary>
		/// Like the status variant, id goes into the path and limit into the query.
		/// </summary>
		public Message[] GetAllUpdatesSince (int limit, int id)
		{
			return RequestGetMany<Message>(string.Format (CultureInfo.InvariantCulture, "/updates/{1}/all_since?limit={0}", limit, id));
		}
		
		public Message[] GetUserUpdates (string login, int limit)
		{
			return RequestGetMany<Message>(string.Format (CultureInfo.InvariantCulture, "/users/{0}/updates?limit={1}", login, limit));
		}
		
		public Message[] GetUserUpdatesSince (string login, int id)
		{
			return RequestGetMany<Message>(string.Format (CultureInfo.InvariantCulture, "/users/{0}/updates/{1}/since", login, id));
		}
		
		public Message GetUpdate (int id)
		{
			return RequestGet<Message> (string.Format (CultureInfo.InvariantCulture, "/updates/{0}", id));
		}
		
		public void AddUpdate (string body)
		{
			RequestPost ("/updates", "update[body]", body);
		}

		public void AddUpdate (string body, Stream picture, UploadProgress progress)
		{
			RequestUpload ("/updates", "update[picture]", "picture.jpg", picture, progress,
				"update[body]", body);
		}

		public void RemoveUpdate (int id)
		{
			RequestDelete (string.Format (CultureInfo.InvariantCulture, "/updates/{0}", id));
		}
		
		/// <summary>
		/// Recording, Picture and Movie results are parsed from the same update path with different
		/// suffixes.
		/// </summary>
		public Recording GetUpdateRecording (int updateId)
		{
			return RequestGet<Recording> (string.Format (CultureInfo.InvariantCulture, "/updates/{0}/recording", updateId));
		}
		
		public Picture[] GetUpdatePictures (int updateId)
		{
			return RequestGetMany<Picture> (string.Format (CultureInfo.InvariantCulture, "/updates/{0}/pictures", updateId));
		}
		
		public Movie GetUpdateMovie (int updateId)
		{
			return RequestGet<Movie> (string.Format (CultureInfo.InvariantCulture, "/updates/{0}/movie", updateId));
		}
				
		#endregion

		#region User Avatars

		public Avatar GetUserAvatar (string login)
		{
			return RequestGet<Avatar> (string.Format (CultureInfo.InvariantCulture, "/users/{0}/avatar", login));
		}
		
		public void UpdateAvatar (Stream avatar, UploadProgress progress)
		{
 			// Sent with no extra form fields, so the multipart body holds only the file part and
 			// the delimiters.
 			RequestUpload ("/avatar", "avatar[file]", "avatar.jpg", avatar, progress);
		}

		public void RemoveAvatar ()
		{
			RequestDelete ("/avatar");
		}
		
		#endregion

		#region Subscriptions
		/// <summary>
		/// Subscription lists use no limit or offset parameters.
		/// </summary>
		public Subscription[] GetSubscriptions ()
		{
			return RequestGetMany<Subscription> ("/subscriptions");
		}
		
		public Subscription[] GetSubscriptionsFrom ()
		{
			return RequestGetMany<Subscription> ("/subscriptions/from");
		}

		public Subscription[] GetSubscriptionsTo ()
		{
			return RequestGetMany<Subscription> ("/subscriptions/to");
		}
		
		public Subscription[] GetUserSubscriptions (string login)
		{
			return RequestGetMany<Subscription> (string.Format (CultureInfo.InvariantCulture, "/users/{0}/subscriptions", login));
		}

		public Subscription[] GetUserSubscriptionsFrom (string login)
		{
			return RequestGetMany<Subscription> (string.Format (CultureInfo.InvariantCulture, "/users/{0}/subscriptions/from", login));
		}

		public Subscription[] GetUserSubscriptionsTo (string login)
		{
			return RequestGetMany<Subscription> (string.Format (CultureInfo.InvariantCulture, "/users/{0}/subscriptions/to", login));
		}

		public void AddSubscription (string login, bool www, bool im)
		{
			// The flags are sent as 1 or 0, so www true and im false give
			// "?subscription[www]=1&subscription[im]=0" with an empty PUT body.
			RequestPut (string.Format (CultureInfo.InvariantCulture, "/subscriptions/{0}?subscription[www]={1}&subscription[im]={2}", login, www ? 1 : 0, im ? 1 : 0));
		}
		
		public void DeleteSubscription (string login)
		{
			RequestDelete (string.Format (CultureInfo.InvariantCulture, "/subscriptions/{0}", login));
		}
		
		#endregion
		
		#region Background

		public Background GetUserBackground (string login)
		{
			return RequestGet<Background> (string.Format (CultureInfo.InvariantCulture, "/users/{0}/background", login));
		}
		
		public void UpdateBackground (Stream stream, UploadProgress progress)
		{
			// The caller's stream is disposed by the upload once the request is sent.
			RequestUpload ("/background", "background[file]", "background.jpg", stream, progress);			
		}
		
		public void RemoveBackground ()
		{
			RequestDelete ("/background");
		}
		
		#endregion
		
		#region Private Messages (PM)
				
		public Message[] GetPrivateMessages (int limit)
		{
			return RequestGetMany<Message> (string.Format (CultureInfo.InvariantCulture, "/private_messages?limit={0}", limit));
		}

		public Message[] GetPrivateMessagesSince (int id)
		{
			return RequestGetMany<Message> (string.Format (CultureInfo.InvariantCulture, "/private_messages/since/{0}", id));
		}
		
		public Message GetPrivateMessage (int id)
		{
			return RequestGet<Message> (string.Format (CultureInfo.InvariantCulture, "/private_messages/{0}", id));
		}
		
		/// <summary>
		/// Recipient and body are sent as two URL-encoded form pairs in that order.
		/// </summary>
		public void AddPrivateMessage (string login, string body)
		{
			RequestPost ("/private_messages",
				"private_message[recipient]", login,
				"private_message[body]", body);
		}

		/// <summary>
		/// The recipient and body become form fields written before the picture part.
		/// </summary>
		public void AddPrivateMessage (string login, string body, Stream picture, UploadProgress progress)
		{
			RequestUpload ("/private_messages", "private_message[picture]", "picture.jpg", picture, progress,
				"private_message[recipient]", login,
				"private_message[body]", body);
		}

		public void DeletePrivateMessage (int id)
		{
			RequestDelete (string.Format (CultureInfo.InvariantCulture, "/private_messages/{0}", id));
		}				

		#endregion

		#region Notifications

		public Message GetNotice(int id)
		{
			return RequestGet<Message> (string.Format (CultureInfo.InvariantCulture, "/notices/{0}", id));
			
		}
		
		public Message[] GetNotices(int limit)
		{
			return RequestGetMany<Message> (string.Format (CultureInfo.InvariantCulture, "/notices?limit={0}", limit));
		}
		
		public Message[] GetNoticesSince(int id)
		{
			return RequestGetMany<Message> (string.Format (CultureInfo.InvariantCulture, "/notices/since/{0}", id));
		}
		
		public Message[] GetAllNotices(int limit)
		{
			return RequestGetMany<Message> (string.Format (CultureInfo.InvariantCulture, "/notices/all?limit={0}", limit));
		}

		/// <summary>
		/// id is placed before limit in the path, giving for instance "/notices/5/all?limit=20" for
		/// limit 20 and id 5.
		/// </summary>
		public Message[] GetAllNotices(int limit, int id)
		{
			return RequestGetMany<Message> (string.Format (CultureInfo.InvariantCulture, "/notices/{1}/all?limit={0}", limit, id));
		}

		public Message[] GetUserNotices(string login, int limit)
		{
			return RequestGetMany<Message> (string.Format (CultureInfo.InvariantCulture, "/users/{0}/notices?limit={1}", login, limit));
		}
		
		public Message[] GetUserNoticesSince(string login, int id)
		{
			return RequestGetMany<Message> (string.Format (CultureInfo.InvariantCulture, "/users/{0}/notices/{1}/since", login, id));
		}

		#endregion
		
		#region Shortlinks

		public Shortlink[] GetAllShortlinks(int limit)
		{
			return RequestGetMany<Shortlink> (string.Format (CultureInfo.InvariantCulture, "/shortlinks/all?limit={0}", limit));
		}

		/// <summary>
		/// Follows the same path pattern as the other all_since calls, with id in the path and
		/// limit in the query.
		/// </summary>
		public Shortlink[] GetAllShortlinksSince(int limit, int id)
		{
			return RequestGetMany<Shortlink> (string.Format (CultureInfo.InvariantCulture, "/shortlinks/{1}/all_since?limit={0}", limit, id));
		}

		#endregion
		
		#region Dashboard

		/// <summary>
		/// Without parameters the server's default paging applies.
		/// </summary>
		public Message[] GetDashboard()
		{
			return RequestGetMany<Message> ("/dashboard");
		}
	
		public Message[] GetDashboard(int limit, int offset)
		{
			return RequestGetMany<Message> (string.Format (CultureInfo.InvariantCulture, "/dashboard?limit={0}&offset={1}", limit, offset));
		}
		
		public Message[] GetDashboardSince(int id)
		{
			return RequestGetMany<Message> (string.Format (CultureInfo.InvariantCulture, "/dashboard/since/{0}", id));
		}

		public Message[] GetUserDashboard(string login)
		{
			return RequestGetMany<Message> (string.Format (CultureInfo.InvariantCulture, "/users/{0}/dashboard", login));
		}
		
		/// <summary>
		/// login, limit and offset fill the path and query in that order.
		/// </summary>
		public Message[] GetUserDashboard(string login, int limit, int offset)
		{
			return RequestGetMany<Message> (string.Format (CultureInfo.InvariantCulture, "/users/{0}/dashboard?limit={1}&offset={2}", login, limit, offset));
		}
		
		public Message[] GetUserDashboardSince(string login, int id)
		{
			return RequestGetMany<Message> (string.Format (CultureInfo.InvariantCulture, "/users/{0}/dashboard/since/{1}", login, id));
		}

		#endregion

		#region Images

		/// <summary>
		/// Returns picture records parsed from a JSON array.
		/// </summary>
		public Picture[] GetAllPictures(int limit)
		{
			return RequestGetMany<Picture> (string.Format (CultureInfo.InvariantCulture, "/pictures/all?limit={0}", limit));
		}
				
		public Picture[] GetAllPicturesSince(int limit, int id)
		{
			return RequestGetMany<Picture> (string.Format (CultureInfo.InvariantCulture, "/pictures/{1}/all_since?limit={0}", limit, id));
		}

		#endregion
		
		#region  Directed Messages (DM)
		
		public Message[] GetDirectedMessages (int limit)
		{
			return RequestGetMany<Message> (string.Format (CultureInfo.InvariantCulture, "/directed_messages?limit={0}", limit));
		}
		
		public Message[] GetDirectedMessagesSince (int id)
		{
			return RequestGetMany<Message> (string.Format (CultureInfo.InvariantCulture, "/directed_messages/{0}/since", id));
		}	
		
		public Message[] GetAllDirectedMessages (int limit)
		{
			return RequestGetMany<Message> (string.Format (CultureInfo.InvariantCulture, "/directed_messages/all?limit={0}", limit));
		}	
		
		/// <summary>
		/// id goes into the path and limit into the query, as with the other all_since calls.
		/// </summary>
		public Message[] GetAllDirectedMessagesSince (int limit, int id)
		{
			return RequestGetMany<Message> (string.Format (CultureInfo.InvariantCulture, "/directed_messages/{1}/all_since?limit={0}", limit, id));
		}		
		
		public Message[] GetUserDirectedMessages (string login, int limit)
		{
			return RequestGetMany<Message> (string.Format (CultureInfo.InvariantCulture, "/users/{0}/directed_messages?limit={1}", login, limit));
		}

		public Message[] GetUserDirectedMessagesSince (string login, int id)
		{
			return RequestGetMany<Message> (string.Format (CultureInfo.InvariantCulture, "/users/{0}/directed_messages/{1}/since", login, id));
		}		

		public Message GetDirectedMessage (int id)
		{
			return RequestGet<Message> (string.Format (CultureInfo.InvariantCulture, "/directed_messages/{0}", id));
		}

		/// <summary>
		/// Field order differs from private messages but form pairs are independent of order.
		/// </summary>
		public void AddDirectedMessage (string login, string body)
		{
			RequestPost ("/directed_messages",
				"directed_message[body]", body,
				"directed_message[recipient]", login);
		}

		public void AddDirectedMessage (string login, string body, Stream picture, UploadProgress progress)
		{
			RequestUpload ("/directed_messages", "directed_message[picture]", "picture.jpg", picture, progress,
				"directed_message[body]", body,
				"directed_message[recipient]", login);
		}

		/// <summary>
		/// Only success or an exception signals the outcome.
		/// </summary>
		public void DeleteDirectedMessage (int id)
		{
			RequestDelete (string.Format (CultureInfo.InvariantCulture, "/directed_messages/{0}", id));
		}				

		#endregion
	}
}
