/*
 * Tests CatalogManager against a small HTTP server started on a loopback port and serving a folder
 * of sample files. Launch clears CatalogManager's private statics by reflection, so each call
 * behaves like a new start of the app. PointAt then stores the catalog address for a given port,
 * and RunUpdate adds the update controller and runs frames until it is ready, counting how often
 * OnCatalogChanged fires. ServerFolder makes an editable copy of the sample files, so a test can
 * change what the server offers between updates. The final test builds the catalog screen by hand
 * and drives it by taps, including through the kid lock.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using com.galbevex.toolkit.catalog;
using com.galbevex.toolkit.kidlock;

// The catalog downloaded from the catalog server's replacement (stubs/CatalogServer) on loopback, the stored
// catalog and icons, the version rule, the bundled fallback, impressions, and the catalog screen behind the kid lock.
public class CatalogTests
{
	/// <summary>
	/// The sample files sit under "www" beside the test binaries, with the catalog at
	/// catalog/google/catalog.xml and its icons in catalog.
	/// </summary>
	static readonly string kSampleFolder = Path.Combine(AppContext.BaseDirectory, "www");

	// a fresh world, and CatalogManager's statics as a new launch of the app finds them
	static void Launch(bool restart)
	{
		// Restart is used in the middle of a test, where the saved catalog must carry over to the
		// next launch; Reset starts each test.
		if (restart) Host.Restart(); else Host.Reset();
		// GetField returns null for a name that does not match a private static of CatalogManager,
		// and SetValue on that null then throws.
		typeof(CatalogManager).GetField("catalog", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		typeof(CatalogManager).GetField("isDownloading", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		// Handlers that earlier RunUpdate calls added still hold their own counters; dropping them
		// means each run counts only its own changes.
		CatalogManager.OnCatalogChanged = null;
	}

	static int FreePort()
	{
		// Port 0 lets the system pick a free port. The listener is stopped before the port is
		// returned, so the server can bind it; in the no-server test nothing listens on it at all.
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	// the setting that points the catalog's address at the server replacement on this port
	static void PointAt(int port)
	{
		// The path after the port mirrors the served folder's layout, catalog/google/catalog.xml.
		PlayerPrefs.SetString(CatalogManager.kPrefKeyCatalogUrl, "http://127.0.0.1:" + port + "/catalog/google/catalog.xml");
	}

	// the catalog update as the main scene starts it; counts OnCatalogChanged
	static int RunUpdate()
	{
		int changes = 0;
		CatalogManager.OnCatalogChanged += () => changes++;
		CatalogUpdateController update = new GameObject("CatalogUpdate").AddComponent<CatalogUpdateController>();
		// The one-millisecond sleep on each check gives real time to the download and the server
		// thread between frames; a false result means the update never became ready.
		Assert.True(Host.RunUntil(() => { Thread.Sleep(1); return update.IsReady; }));
		Assert.Empty(Host.Errors);
		return changes;
	}

	// the catalog update run against the server replacement serving folder
	static int RunUpdateFrom(string folder)
	{
		int port = FreePort();
		HttpListener server = CatalogServer.Start(port, folder);
		try
		{
			PointAt(port);
			return RunUpdate();
		}
		finally { server.Stop(); }
	}

	static string CatalogFolder { get { return Path.Combine(Application.persistentDataPath, "catalog"); } }

	// a copy of the sample server's files that a test may change
	static string ServerFolder()
	{
		string folder = Path.Combine(Application.persistentDataPath, "server");
		// Copies are made with overwrite off, so the target folder must not hold these files yet.
		// GetRelativePath keeps the subfolders, such as catalog/google.
		foreach (string file in Directory.GetFiles(kSampleFolder, "*", SearchOption.AllDirectories))
		{
			string copy = Path.Combine(folder, Path.GetRelativePath(kSampleFolder, file));
			Directory.CreateDirectory(Path.GetDirectoryName(copy));
			File.Copy(file, copy);
		}
		return folder;
	}

	[Fact]
	public void DownloadsTheCatalogAndIconsFromTheServerAndRotatesImpressions()
	{
		Launch(false);
		// One change: the served version 2 is newer than the bundled version 1 that the fallback
		// test finds.
		Assert.Equal(1, RunUpdateFrom(kSampleFolder));

		Assert.Equal(2, new Catalog(File.ReadAllText(Path.Combine(CatalogFolder, "catalog.xml"))).Version);
		// File names are sorted ordinally because GetFiles returns them in no fixed order; each
		// name ends in the icon's version, here 1.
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
		string folder = ServerFolder();
		string serverCatalog = Path.Combine(folder, "catalog", "google", "catalog.xml");
		string sample = File.ReadAllText(serverCatalog);
		int port = FreePort();
		HttpListener server = CatalogServer.Start(port, folder);
		try
		{
			PointAt(port);
			Assert.Equal(1, RunUpdate());

			// version 3 names a new icon for BugLetters: it replaces the saved one
			File.WriteAllText(serverCatalog, sample.Replace("<version>2<", "<version>3<").Replace("icon-BugLetters-1.png</iconUrl>\n        <iconVersion>1<", "icon-BugLetters-2.png</iconUrl>\n        <iconVersion>2<"));
			// The new iconUrl names icon-BugLetters-2.png, so the file has to exist on the server;
			// it is a copy of the first icon. The Replace above matches only the sample's exact
			// newline and eight-space indent, and a mismatch would leave the catalog at version 3
			// with its old icon.
			File.Copy(Path.Combine(folder, "catalog", "icon-BugLetters-1.png"), Path.Combine(folder, "catalog", "icon-BugLetters-2.png"));
			Launch(true);
			// Launch does not touch HasDownloadedRecently, so it is cleared before each repeated
			// update.
			CatalogManager.HasDownloadedRecently = false;
			Assert.Equal(1, RunUpdate());
			Assert.Equal(3, CatalogManager.Catalog.Version);
			// Only the version 2 icon is left: the saved version 1 file has been removed.
			Assert.Equal(new[] { "icon-BugLetters-2.png" }, Directory.GetFiles(CatalogFolder, "icon-BugLetters-*").Select(Path.GetFileName));

			// a lower version is ignored, and a later start loads the saved catalog
			File.WriteAllText(serverCatalog, sample.Replace("<version>2<", "<version>1<"));
			Launch(true);
			CatalogManager.HasDownloadedRecently = false;
			// No change is counted for version 1, which is below the saved 3.
			Assert.Equal(0, RunUpdate());
			// Launch emptied the catalog held in memory, and this launch runs no update, so
			// version 3 can only come from the saved file.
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

		// A failed download creates no catalog folder; what follows is the bundled catalog,
		// version 1 with four products, and its icon name lacks the version suffix that downloaded
		// icons carry.
		Assert.False(Directory.Exists(CatalogFolder));
		Assert.Equal(1, CatalogManager.Catalog.Version);
		Assert.Equal(4, CatalogManager.Catalog.Products.Count);
		Assert.Equal("icon-BugNumbers", CatalogManager.LoadProductIconTexture("BugNumbers").name);
	}

	// the Catalog scene: header with the product's details, the products, the scroll bar and the kid lock; a newer catalog that arrives while it is open
	[Fact]
	public void TheCatalogScreenListsTheProductsAndMoreOpensTheAddressOnlyAfterTheKidLock()
	{
		Launch(false);
		// The impression product chosen here is the one the header shows, Bug Numbers.
		CatalogManager.ImpressionProductId = "BugNumbers";
		UiScene.MainCamera();

		KidLockController kidLock = UiScene.KidLock();
		GameObject lockRoot = kidLock.gameObject;

		Transform catalogRoot = new GameObject("Catalog").transform;
		// The controllers are added to inactive objects, so Unity runs none of their Awake or
		// OnEnable until every reference is set and the objects are activated below.
		CatalogProductsController products = UiScene.Inactive("Products", catalogRoot).AddComponent<CatalogProductsController>();
		products.transform.position = new Vector3(0f, 700f, 0f);
		products.ProductsCollider = UiScene.Box("Area", products.transform, new Vector3(1024f, -350f, 0f), 700f);
		products.ProductsCollider.transform.localScale = new Vector3(2.9f, 1f, 1f);
		CatalogProductController template = UiScene.Box("Product", products.transform, Vector3.zero, 300f).gameObject.AddComponent<CatalogProductController>();
		template.IconTransform = UiScene.Sprite("Icon", template.transform, Vector3.zero).transform;
		template.TitleText1 = UiScene.Text("Text1", template.transform, new Vector3(0f, -160f, 0f));
		template.TitleText2 = UiScene.Text("Text2", template.transform, new Vector3(0f, -190f, 0f));
		template.BadgeComingSoon = UiScene.Child("BadgeComingSoon", template.transform, Vector3.zero);
		template.BadgeOnSale = UiScene.Child("BadgeOnSale", template.transform, Vector3.zero);
		template.BadgeUpdated = UiScene.Child("BadgeUpdated", template.transform, Vector3.zero);
		template.BadgeNew = UiScene.Child("BadgeNew", template.transform, Vector3.zero);
		// The template is the prefab the products are made from; the lists below count only active
		// product objects.
		products.ProductPrefab = template.gameObject;

		CatalogScrollBarController scrollBar = UiScene.Inactive("ScrollBar", null).AddComponent<CatalogScrollBarController>();
		scrollBar.TopSprite = UiScene.Sprite("Top", scrollBar.transform, Vector3.zero);
		scrollBar.BottomSprite = UiScene.Sprite("Bottom", scrollBar.transform, Vector3.zero);
		scrollBar.DotSprite = UiScene.Sprite("Dot", scrollBar.transform, Vector3.zero);
		scrollBar.DotSprite.gameObject.AddComponent<BoxCollider>();
		scrollBar.BarTransform = UiScene.Child("Bar", scrollBar.transform, Vector3.zero).transform;
		scrollBar.Products = products;

		CatalogHeaderController header = UiScene.Inactive("Header", null).AddComponent<CatalogHeaderController>();
		header.gameObject.AddComponent<AudioSource>();
		header.DetailsTransform = UiScene.Child("ProductDetails", header.transform, new Vector3(1024f, 1100f, 0f)).transform;
		header.IconTransform = UiScene.Sprite("Icon", header.DetailsTransform, new Vector3(-700f, 0f, 0f)).transform;
		header.TitleText = UiScene.Text("ProductTitle", header.DetailsTransform, new Vector3(0f, 200f, 0f));
		header.DescriptionText = UiScene.Text("ProductDescription", header.DetailsTransform, new Vector3(0f, 100f, 0f));
		header.MoreButtonCollider = UiScene.Box("MoreButton", header.DetailsTransform, new Vector3(500f, -200f, 0f));
		header.VideoButtonCollider = UiScene.Box("VideoButton", header.DetailsTransform, new Vector3(200f, -200f, 0f));
		header.CloseButtonCollider = UiScene.Box("CloseButton", header.transform, new Vector3(1950f, 1450f, 0f));
		header.LogoCollider = UiScene.Box("Logo", header.transform, new Vector3(100f, 1450f, 0f));
		header.Video = UiScene.Inactive("Video", null).AddComponent<CatalogVideoController>();
		header.BadgeComingSoon = UiScene.Child("BadgeComingSoon", header.DetailsTransform, Vector3.zero);
		header.BadgeOnSale = UiScene.Child("BadgeOnSale", header.DetailsTransform, Vector3.zero);
		header.BadgeNew = UiScene.Child("BadgeNew", header.DetailsTransform, Vector3.zero);
		header.BadgeUpdated = UiScene.Child("BadgeUpdated", header.DetailsTransform, Vector3.zero);
		header.VersionText = UiScene.Text("Version", header.transform, new Vector3(100f, 1350f, 0f));
		products.ScrollBar = scrollBar;
		products.Header = header;

		CatalogController catalog = UiScene.Inactive("CatalogController", null).AddComponent<CatalogController>();
		header.Catalog = catalog;
		catalog.Header = header;
		catalog.Video = header.Video;
		catalog.ProductsTransform = products.transform;
		catalog.Products = products;
		catalog.ScrollBar = scrollBar;
		catalog.KidLock = kidLock;
		// Everything is wired before anything is activated; the frame that follows lets the
		// controllers lay out the list and the header.
		products.gameObject.SetActive(true);
		scrollBar.gameObject.SetActive(true);
		header.gameObject.SetActive(true);
		catalog.gameObject.SetActive(true);
		Host.Frame();

		// The list keeps the catalog's order and includes this app, which impressions skip.
		Assert.Equal(new[] { "BugMazing", "BugLetters", "BugNumbers", "BugColors" },
			products.GetComponentsInChildren<CatalogProductController>().Where(product => product.gameObject.activeInHierarchy).Select(product => product.Product.Id));
		Assert.Equal("Bug Numbers", header.TitleText.text);
		Assert.True(header.BadgeOnSale.activeInHierarchy);
		// "v1" shows the bundled catalog, since this test has not downloaded anything yet.
		Assert.Equal("v1", header.VersionText.text);

		// "more", then the kid lock closed: nothing opens
		UiScene.Tap(header.MoreButtonCollider);
		// The 0.6 s wait lets the kid lock appear before it is tapped.
		Host.RunFor(0.6f);
		UiScene.Tap(kidLock.CloseCollider);
		Assert.True(Host.RunUntil(() => !lockRoot.activeInHierarchy, 120));
		Assert.Empty(Host.OpenedUrls);

		// "more", then the right answer: the product's address opens
		UiScene.Tap(header.MoreButtonCollider);
		Host.RunFor(0.6f);
		// Subtracting '0' turns each digit character into its index in NumberColliders.
		foreach (char digit in UiScene.KidLockAnswer(kidLock).ToString()) UiScene.Tap(kidLock.NumberColliders[digit - '0']);
		Assert.True(Host.RunUntil(() => Host.OpenedUrls.Count > 0, 240));
		Assert.Equal(new[] { "http://play.google.com/store/apps/details?id=com.galbevex.bugnumbers" }, Host.OpenedUrls);

		// a newer catalog, without Bug Colors, arrives while the screen is open: it replaces the products on it
		string folder = ServerFolder();
		string serverCatalog = Path.Combine(folder, "catalog", "google", "catalog.xml");
		// Singleline lets .*? run across lines, and being lazy it stops at the first </product>,
		// so only the BugColors entry and the whitespace before it are removed.
		File.WriteAllText(serverCatalog, Regex.Replace(File.ReadAllText(serverCatalog), @"\s*<product>\s*<id>BugColors</id>.*?</product>", "", RegexOptions.Singleline));
		Assert.Equal(1, RunUpdateFrom(folder));
		// This frame lets the open screen act on the new catalog before its products are counted.
		Host.Frame();
		Assert.Equal(new[] { "BugMazing", "BugLetters", "BugNumbers" },
			products.GetComponentsInChildren<CatalogProductController>().Where(product => product.gameObject.activeInHierarchy).Select(product => product.Product.Id));
		Assert.False(CatalogManager.IsDownloading);
		Assert.Empty(Host.Errors);
	}
}
