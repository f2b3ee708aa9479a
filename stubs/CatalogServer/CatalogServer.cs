// Stands in for the maker's catalog server (files.catalogserver.example), which CatalogManager downloads
// catalog/google/catalog.xml and the product icons from with WWW. A static file server on 127.0.0.1:
//   dotnet run --project stubs/CatalogServer -- <port> [folder]      (folder defaults to www/ beside it)
// Addresses on the real server named inside the served files (the catalog's icon addresses) are
// answered with this server's own, so the catalog leads back here whatever the port.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

public static class CatalogServer
{
	const string kServerAddress = "http://files.catalogserver.example/";

	public static HttpListener Start(int port, string folder)
	{
		string address = string.Format("http://127.0.0.1:{0}/", port);
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add(address);
		listener.Start();
		new Thread(() => serve(listener, address, Path.GetFullPath(folder))) { IsBackground = true }.Start();
		return listener;
	}

	static void serve(HttpListener listener, string address, string folder)
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try { context = listener.GetContext(); }
			catch (Exception) { return; }   // stopped

			string path = Path.GetFullPath(Path.Combine(folder, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/')));
			if (path.StartsWith(folder + Path.DirectorySeparatorChar) && File.Exists(path))
			{
				byte[] data = File.ReadAllBytes(path);
				if (path.EndsWith(".xml"))
				{
					data = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(data).Replace(kServerAddress, address));
				}
				context.Response.OutputStream.Write(data, 0, data.Length);
			}
			else
			{
				context.Response.StatusCode = 404;
			}
			Console.WriteLine("{0} {1}", context.Response.StatusCode, context.Request.Url.AbsolutePath);
			context.Response.Close();
		}
	}

	static void Main(string[] args)
	{
		int port = int.Parse(args[0]);
		string folder = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "www");
		Start(port, folder);
		Console.WriteLine("Serving {0} on http://127.0.0.1:{1}/ (Ctrl+C to stop)", folder, port);
		Thread.Sleep(Timeout.Infinite);
	}
}
