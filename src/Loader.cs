/*
 * Offers a lazily created shared instance and a blocking HTTP GET that returns the response body
 * as text.
 */
using UnityEngine;
using System.Net;
using System.IO;



public class Loader
{
    public Loader()
    {
    }


    private static Loader _shared = null;
    public static Loader shared()
    {
        if (_shared == null)
        {
            _shared = new Loader();
        }

        return _shared;
    }

	public static string sendSyncWebRequest(string url) {
		string resText = null;
		// Any exception, including the one GetResponse throws for non-success statuses, yields
		// null, and so does a URL that does not create an HTTP request.
		try {
			HttpWebRequest request = WebRequest.Create (url) as HttpWebRequest;
			if (request != null) {
				request.Method = "GET";

				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				using (Stream stream = response.GetResponseStream())
				using (StreamReader sr = new StreamReader(stream)) {
					resText = sr.ReadToEnd ();
				}
			}
		} catch {
		}
		return resText;
	}
}
