using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Launcher1;
using Launcher1.Properties;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LauncherTests : IDisposable
{
	/// <summary>
	/// Label text expected whenever the online version cannot be determined: with no server at all,
	/// or with an empty or missing BSLite entry.
	/// </summary>
	const string OnlineFout = "De nieuwste versie kon niet bepaald worden.";
	static readonly string Stub = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "spotlite", "SpotLite.exe");
	/// <summary>
	/// Stays null in tests that never call StartServer, which is why Dispose checks it before Kill.
	/// </summary>
	Process server;

	public void Dispose() {
		if (server != null) server.Kill();
		// Puts settings back to their defaults so a spotLiteLocatie set by one test does not leak
		// into the next.
		Settings.Default.Reset();
	}

	static int VrijePoort() {
		// Port 0 lets the OS choose a free port. The listener is stopped at once so the server
		// process can bind that port.
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int poort = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return poort;
	}

	//start de stand-in van de updateserver met deze versies en laat WebClient hem via de proxy bereiken
	void StartServer(params string[] versies) {
		int poort = VrijePoort();
		server = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateServer.exe"), poort + " " + string.Join(" ", versies)) { UseShellExecute = false, RedirectStandardOutput = true });
		// Blocks until the server prints its "Listening on" line, so the form never sends its
		// request before the port is accepted.
		server.StandardOutput.ReadLine();
		WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + poort);
	}

	static Form1 OpenVenster() {
		Form1 venster = new Form1();
		// Showing the form matters because in WinForms a control's Visible reads false while its
		// form is hidden.
		venster.Show();
		return venster;
	}

	static T Zoek<T>(Form venster, string naam) where T : Control {
		// The recursive search also finds controls inside group boxes. Single throws if the name
		// is missing or occurs twice.
		return (T)venster.Controls.Find(naam, true).Single();
	}

	[Fact]
	public void VensterZonderServerToontOnlineFout() {
		// Nothing listens on this free port, so the download fails.
		WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + VrijePoort());
		using (Form1 venster = OpenVenster()) {
			foreach (string naam in new[] { "SpotnetGroupBox", "BSLGroupBox", "startSpotnetButton", "bezoekElmetixButton", "helpButton" })
				Assert.True(Zoek<Control>(venster, naam).Visible, naam);
			Assert.Equal(OnlineFout, Zoek<Label>(venster, "spotnetLabel").Text);
			Assert.Equal(OnlineFout, Zoek<Label>(venster, "BSLLabel").Text);
			Assert.True(Zoek<Button>(venster, "meerInformatieSpotnetButton").Visible);
			Assert.True(Zoek<Button>(venster, "meerInformatieBSLButton").Visible);
			Assert.False(Zoek<Button>(venster, "localiseerSpotnetButton").Visible);
		}
	}

	//de vier scenario's van SpotLite met een bereikbare server; locatie: de stand-in (Changelog 1.4), een lege map, of een map met alleen SpotLite.exe
	[Theory]
	[InlineData("stub", "1.5", "Er is een nieuwe versie van SpotLite beschikbaar!", "updateSpotnetButton")]
	[InlineData("stub", "1.4", "Je gebruikt de nieuwste versie van SpotLite.", "")]
	[InlineData("leeg", "1.4", "SpotLite kon niet op je computer gevonden worden.", "localiseerSpotnetButton downloadSpotnetButton")]
	[InlineData("zonderChangelog", "1.4", "De lokale versie kon niet bepaald worden.", "localErrorButton")]
	public void SpotLiteVersieBepaaltScenario(string locatie, string webVersie, string label, string knoppen) {
		string map = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		Directory.CreateDirectory(map);
		// In the "leeg" case the folder stays empty, so the saved location names a file that does
		// not exist.
		if (locatie == "zonderChangelog") File.WriteAllText(Path.Combine(map, "SpotLite.exe"), "");
		Settings.Default.spotLiteLocatie = locatie == "stub" ? Stub : Path.Combine(map, "SpotLite.exe");
		StartServer("SpotLite=" + webVersie, "BSLite=1.0");
		using (Form1 venster = OpenVenster()) {
			Assert.Equal(label, Zoek<Label>(venster, "spotnetLabel").Text);
			foreach (string knop in new[] { "meerInformatieSpotnetButton", "localiseerSpotnetButton", "downloadSpotnetButton", "updateSpotnetButton", "localErrorButton" })
				Assert.True(Zoek<Button>(venster, knop).Visible == knoppen.Split(' ').Contains(knop), knop);
		}
		Directory.Delete(map, true);
	}

	//eigen versie "1.0" tegen de lijst; een lege of ontbrekende versie in de lijst is een online fout
	[Theory]
	[InlineData("BSLite=1.0", "Je gebruikt de nieuwste versie van SpotLite Launcher.", "")]
	[InlineData("BSLite=1.1", "Er is een nieuwe versie van SpotLite Launcher beschikbaar!", "updateBSLButton")]
	[InlineData("BSLite=", OnlineFout, "meerInformatieBSLButton")]
	[InlineData("", OnlineFout, "meerInformatieBSLButton")]
	public void EigenVersieBepaaltScenario(string webVersie, string label, string knop) {
		// With webVersie "" the argument string only gains a trailing space, so the list has no
		// BSLite entry. With "BSLite=" the entry exists but its version is empty.
		StartServer("SpotLite=1.4", webVersie);
		using (Form1 venster = OpenVenster()) {
			Assert.Equal(label, Zoek<Label>(venster, "BSLLabel").Text);
			Assert.Equal(knop == "updateBSLButton", Zoek<Button>(venster, "updateBSLButton").Visible);
			Assert.Equal(knop == "meerInformatieBSLButton", Zoek<Button>(venster, "meerInformatieBSLButton").Visible);
		}
	}

	//de ontsleutelde lijst eindigt op </data>, zonder de opgevulde nullen (na een regeleinde weigert LoadXml die)
	[Fact]
	public void OntsleuteldeLijstZonderNullen() {
		StartServer("SpotLite=1.4", "BSLite=1.0");
		// The form is never shown here; it only supplies DecryptRJ256.
		using (Form1 venster = new Form1())
		using (WebClient client = new WebClient()) {
			string lijst = client.DownloadString("http://spotnet.downloadsite.example/data2");
			// Zero padding fills the ciphertext up to a 32-byte block. Ordinal comparison is
			// needed because culture-sensitive EndsWith can ignore trailing NUL characters.
			Assert.EndsWith("</data>", venster.DecryptRJ256("REPLACE_WITH_32_CHARACTER_KEY___", "REPLACE_WITH_32_CHARACTER_IV____", lijst), StringComparison.Ordinal);
		}
	}

	//zoals localiseerSpotnetButton_Click: opslaan, dan leest een herstart (Reload) de locatie terug
	[Fact]
	public void GelokaliseerdeSpotLiteWordtOnthouden() {
		Settings.Default.spotLiteLocatie = Stub;
		Settings.Default.Save();
		// Reload rereads the stored value, just as a restarted launcher would.
		Settings.Default.Reload();
		StartServer("SpotLite=1.5", "BSLite=1.0");
		using (Form1 venster = OpenVenster()) {
			Assert.True(Zoek<Button>(venster, "startSpotnetButton").Enabled);
			Assert.Equal("Er is een nieuwe versie van SpotLite beschikbaar!", Zoek<Label>(venster, "spotnetLabel").Text);
		}
	}

	[Fact]
	public void StartKnopStartSpotLite() {
		string log = Path.Combine(Path.GetDirectoryName(Stub), "started.log");
		// Counts the existing log lines so that starts from earlier runs do not affect the result.
		int gestart = File.Exists(log) ? File.ReadAllLines(log).Length : 0;
		Settings.Default.spotLiteLocatie = Stub;
		StartServer("SpotLite=1.4", "BSLite=1.0");
		using (Form1 venster = OpenVenster()) {
			Zoek<Button>(venster, "startSpotnetButton").PerformClick();
			// Polls for at most 100 × 100 ms, that is 10 seconds, for a new line to appear.
			for (int i = 0; i < 100 && (!File.Exists(log) || File.ReadAllLines(log).Length == gestart); i++)
				Thread.Sleep(100);
			Assert.Equal(gestart + 1, File.ReadAllLines(log).Length);
		}
	}
}
