using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using com.galbevex.toolkit.catalog;

public class CatalogTests
{
	static readonly string kSampleFolder = Path.Combine(AppContext.BaseDirectory, "www");

	// a fresh world, and CatalogManager's statics as a new launch of the app finds them
	static void Launch(bool restart)
	{
		if (restart) Host.Restart(); else Host.Reset();
		typeof(CatalogManager).GetField("catalog", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		typeof(CatalogManager).GetField("isDownloading", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		CatalogManager.OnCatalogChanged = null;
	}

	static int FreePort()
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	// the setting that points the catalog's address at the server replacement on this port
	static void PointAt(int port)
	{
		PlayerPrefs.SetString(CatalogManager.kPrefKeyCatalogUrl, "http://127.0.0.1:" + port + "/catalog/google/catalog.xml");
	}

	// the catalog update as the main scene starts it; counts OnCatalogChanged
	static int RunUpdate()
	{
		int changes = 0;
		CatalogManager.OnCatalogChanged += () => changes++;
		CatalogUpdateController update = new GameObject("CatalogUpdate").AddComponent<CatalogUpdateController>();
		Assert.True(Host.RunUntil(() => { Thread.Sleep(1); return update.IsReady; }));
		Assert.Empty(Host.Errors);
		return changes;
	}

	static string CatalogFolder { get { return Path.Combine(Application.persistentDataPath, "catalog"); } }

	[Fact]
	public void DownloadsTheCatalogAndIconsFromTheServerAndRotatesImpressions()
	{
		Launch(false);
		int port = FreePort();
		HttpListener server = CatalogServer.Start(port, kSampleFolder);
		try
		{
			PointAt(port);
			Assert.Equal(1, RunUpdate());
		}
		finally { server.Stop(); }

		Assert.Equal(2, new Catalog(File.ReadAllText(Path.Combine(CatalogFolder, "catalog.xml"))).Version);
		Assert.Equal(new[] { "icon-BugColors-1.png", "icon-BugLetters-1.png", "icon-BugMazing-1.png", "icon-BugNumbers-1.png" },
			Directory.GetFiles(CatalogFolder, "icon-*").Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal));
		Assert.Equal(2, CatalogManager.Catalog.Version);
		Assert.Equal(3600, CatalogManager.Catalog.FrequencyImpression);
		Assert.Equal("Bug Letters", CatalogManager.Catalog.Products.First(product => product.Id == "BugLetters").Title);

		// impressions skip this app and rotate through the promoted products
		Assert.Equal(new[] { "BugLetters", "BugNumbers", "BugColors", "BugLetters", "BugNumbers", "BugColors" },
			Enumerable.Range(0, 6).Select(i => CatalogManager.NextImpressionProduct("BugMazing").Id));
	}

	[Fact]
	public void AHigherServerVersionReplacesTheSavedCatalogAndALowerOneIsIgnored()
	{
		Launch(false);
		string folder = Path.Combine(Application.persistentDataPath, "server");
		string serverCatalog = Path.Combine(folder, "catalog", "google", "catalog.xml");
		foreach (string file in Directory.GetFiles(kSampleFolder, "*", SearchOption.AllDirectories))
		{
			string copy = Path.Combine(folder, Path.GetRelativePath(kSampleFolder, file));
			Directory.CreateDirectory(Path.GetDirectoryName(copy));
			File.Copy(file, copy);
		}
		string sample = File.ReadAllText(serverCatalog);
		int port = FreePort();
		HttpListener server = CatalogServer.Start(port, folder);
		try
		{
			PointAt(port);
			Assert.Equal(1, RunUpdate());

			// version 3 names a new icon for BugLetters: it replaces the saved one
			File.WriteAllText(serverCatalog, sample.Replace("<version>2<", "<version>3<").Replace("icon-BugLetters-1.png</iconUrl>\n        <iconVersion>1<", "icon-BugLetters-2.png</iconUrl>\n        <iconVersion>2<"));
			File.Copy(Path.Combine(folder, "catalog", "icon-BugLetters-1.png"), Path.Combine(folder, "catalog", "icon-BugLetters-2.png"));
			Launch(true);
			CatalogManager.HasDownloadedRecently = false;
			Assert.Equal(1, RunUpdate());
			Assert.Equal(3, CatalogManager.Catalog.Version);
			Assert.Equal(new[] { "icon-BugLetters-2.png" }, Directory.GetFiles(CatalogFolder, "icon-BugLetters-*").Select(Path.GetFileName));

			// a lower version is ignored, and a later start loads the saved catalog
			File.WriteAllText(serverCatalog, sample.Replace("<version>2<", "<version>1<"));
			Launch(true);
			CatalogManager.HasDownloadedRecently = false;
			Assert.Equal(0, RunUpdate());
			Launch(true);
			Assert.Equal(3, CatalogManager.Catalog.Version);
		}
		finally { server.Stop(); }
	}

	[Fact]
	public void WithNoServerItFallsBackToTheBundledCatalog()
	{
		Launch(false);
		PointAt(FreePort());
		Assert.Equal(0, RunUpdate());

		Assert.False(Directory.Exists(CatalogFolder));
		Assert.Equal(1, CatalogManager.Catalog.Version);
		Assert.Equal(4, CatalogManager.Catalog.Products.Count);
		Assert.Equal("icon-BugNumbers", CatalogManager.LoadProductIconTexture("BugNumbers").name);
	}
}
