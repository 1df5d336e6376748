/*
 * Takes API_URI, LOGIN, PASSWORD and BODY from the command line, points a BlipService at that
 * address, posts BODY and lists up to 20 statuses.
 */
using System;
using System.Globalization;
using BlipNet;

namespace BlipNet.Example
{
	// Posts a status, then prints the caller's statuses, newest first.
	static class Program
	{
		static int Main (string[] args)
		{
			if (args.Length != 4) {
				Console.Error.WriteLine ("usage: example API_URI LOGIN PASSWORD BODY");
				return 2;
			}
			BlipService service = new BlipService (args[1], args[2]);
			service.ApiUri = args[0];
			service.AddStatus (args[3]);
			// Dates print in a fixed invariant format, so the output does not vary with the
			// machine's culture.
			foreach (Message status in service.GetStatuses (20))
				Console.WriteLine (string.Format (CultureInfo.InvariantCulture, "{0} {1:yyyy-MM-dd HH:mm:ss} {2}", status.Id, status.CreatedAt, status.Body));
			return 0;
		}
	}
}
