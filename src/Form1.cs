using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Net;
using System.Xml; //Nodig voor het parsen van een XML-bestand
using System.Security.Cryptography; //Nodig voor het decrypten van input

namespace Launcher1
{
	public partial class Form1 : System.Windows.Forms.Form
	{		
		public Form1()
		{
			InitializeComponent();
			// Must run after InitializeComponent, because it sets the text and visibility of
			// controls created there.
			bouwGUI();
		}

		private void bouwGUI() {
			//versienummer initialiseren
			string BSLversie = "1.0";
			string SPNscenario = "";
			string BSLscenario = "";
			string SPNversieWeb = "";
			string BSLversieWeb = "";
			string SPNversieLokaal = "";
            
			//zoek lokaal versienummer van SpotLite
			string SPNlocatie = zoekSpotnetLocatie();
			// "nospotnetfound" is an in-band marker from zoekSpotnetLocatie, so a real path with
			// that exact text cannot be told apart.
			if (SPNlocatie != "nospotnetfound") {
				// Start is enabled as soon as a local copy exists, whether or not the online check
				// succeeds.
				startSpotnetButton.Enabled = true;
				SPNversieLokaal = zoekSpotnetVersie(SPNlocatie);
			}
			
			//Haal webversie op
			string versies = "";
			
			//Natuurlijk kan er iets mis gaan tijdens het downloaden.
			WebClient client = new WebClient();
			try {
			byte[] rawData = client.DownloadData("http://spotnet.downloadsite.example/data2");
			versies = System.Text.Encoding.ASCII.GetString(rawData);
			}
			catch (WebException) {
				SPNscenario = "onlineerror";
				BSLscenario = "onlineerror";
			}
			client.Dispose();
			
			// If the download failed, versies stays empty and both scenarios stay "onlineerror".
			// An empty successful response leaves both scenarios empty, so no branch matches and
			// the labels keep "Laden...".
			if (versies.Length > 0) {
				//Mocht je een bestand willen decyrpten... hier is de key en het bijbehorende IV
				String key = "REPLACE_WITH_32_CHARACTER_KEY___";
				String iv = "REPLACE_WITH_32_CHARACTER_IV____";
				
				//Decrypt de versies
				try {
				// Inside the try, so bad base64, a failed decryption or invalid XML all land in
				// the catch below.
				versies = DecryptRJ256(key, iv, versies);
				
				//verwerk de XML-string

				XmlDocument xmlVersies = new XmlDocument();
				xmlVersies.LoadXml(versies);
				// Expects /data/program elements with name and version children. A missing program
				// makes SelectSingleNode return null, and the InnerText access then throws into
				// the catch.
				XmlNode node = xmlVersies.SelectSingleNode("/data/program[name='SpotLite']/version");
				SPNversieWeb = node.InnerText;
				
				node = xmlVersies.SelectSingleNode("/data/program[name='BSLite']/version");
				BSLversieWeb = node.InnerText;
				}
				catch (Exception) {
					//geen base64, niet te ontsleutelen, geen XML of een programma ontbreekt: geen versie
					SPNversieWeb = "";
				}

				//als de versies 0 lang zijn... error
				if (SPNversieWeb.Length == 0 || BSLversieWeb.Length == 0) {
					SPNscenario = "onlineerror";
					BSLscenario = "onlineerror";
				}
				else {
					//SpotLite versie controleren
					if (SPNlocatie == "nospotnetfound") {
						SPNscenario = "nospotnetfound";
					}
					else if (SPNversieLokaal == "localerror") {
						SPNscenario = "localerror";
					}
					else {
						// The comparison is exact text, so "1.0" against "1.00" counts as a new
						// version.
						if (SPNversieLokaal == SPNversieWeb) {
							SPNscenario = "latestversion"; 
						}
						else {
							SPNscenario = "newversion";
						}
					}
					
					//BSL versie controleren
					if (BSLversie == BSLversieWeb) 
						BSLscenario = "latestversion"; 
					else BSLscenario = "newversion";
				}
			}

			//Stel buttons en labels in voor scenario Spotnet
			pasSpotnetGUIaan(SPNscenario);

			//Stel buttons en labels in voor scenario BS-Launcher
			pasBSLGUIaan(BSLscenario);
		}
        
		private string zoekSpotnetLocatie()
		{
			//Zoek in settings naar een locatie; als je een locatie vindt, is het genoeg
			string locatie = Properties.Settings.Default.spotLiteLocatie;
			//Zoek het spotnetbestand op de locatie
			if (File.Exists(locatie))
				return locatie;			
			
			//als de standaardlocatie geen SpotLite bevat, ga verder met zoeken
			locatie = FindFile("C:\\Program Files\\SpotLite\\", "SpotLite.exe");
			// Turns FindFile's "niksgevonden" marker into the one bouwGUI checks for.
			if (locatie != "niksgevonden")
				return locatie;
			else 
				return "nospotnetfound";
			
		}
        
        private string zoekSpotnetVersie(string spotnetLocatie) {
        	//de changelog wordt doorzocht naar het versienummer van SpotLite
        	string changelogPad = spotnetLocatie.Replace("SpotLite.exe", "Changelog.txt");
        	
        	try {
        		//lees eerste lijn => versienummer
        		StreamReader tekstbestand = File.OpenText(changelogPad);
        		// Only the first line is read; the changelog must start with the bare version
        		// number.
        		string lokaleversie = tekstbestand.ReadLine();
        		tekstbestand.Close();
        		return lokaleversie;
        	}
        	catch {
        		//onderschep de runtimefout
        		return "localerror";
        	}
		}        
		
		//vindt een bestand in de bestandsstructuur
		private string FindFile(string startDir, string fileName) {
			
			string resultaat = "";
			try {
				// Searches all subfolders. One unreadable folder throws, and the whole search
				// reports nothing found.
				string[] ObjectenDieDeZoektermBevatten = Directory.GetFiles(startDir, fileName, SearchOption.AllDirectories);
				if (ObjectenDieDeZoektermBevatten.Length > 0) {
					// When there are several matches, the last one returned is kept.
					foreach (string Object in ObjectenDieDeZoektermBevatten) {
						resultaat = Object;
					}
					return resultaat;
				}
				else
					return("niksgevonden");
			}
			catch (Exception) {
				return ("niksgevonden");
				}
		}        
		
		
		/// <summary>
		/// All option buttons sit at the same spot, so hide them all first. A rebuild after
		/// localiseer then shows only the current scenario's buttons.
		/// </summary>
		private void pasSpotnetGUIaan(string scenario) {
			
			//Optie weghalen
			meerInformatieSpotnetButton.Visible = false;
			localiseerSpotnetButton.Visible = false;
			downloadSpotnetButton.Visible = false;
			updateSpotnetButton.Visible = false;
			localErrorButton.Visible = false;
			
			//Zet knop op de juiste plaats - set label

			if (scenario == "nospotnetfound") {
				spotnetLabel.Text = "SpotLite kon niet op je computer gevonden worden.";
				localiseerSpotnetButton.Visible = true;
				downloadSpotnetButton.Visible = true;
			}
			
			if (scenario == "newversion") {
				spotnetLabel.Text = "Er is een nieuwe versie van SpotLite beschikbaar!";
				updateSpotnetButton.Visible = true;
			}
			
			if (scenario == "latestversion") {
				spotnetLabel.Text = "Je gebruikt de nieuwste versie van SpotLite.";
			}
				
			if (scenario == "onlineerror") {
				spotnetLabel.Text = "De nieuwste versie kon niet bepaald worden.";
				meerInformatieSpotnetButton.Visible = true;
			}
				
			if (scenario == "localerror") {
				spotnetLabel.Text = "De lokale versie kon niet bepaald worden.";
				localErrorButton.Visible = true;
			}
		}
		
		private void pasBSLGUIaan(string scenario) {
			
			//Optie weghalen
			meerInformatieBSLButton.Visible = false;
			updateBSLButton.Visible = false;
			
			//Zet knop op de juiste plaats - set label

			if (scenario == "newversion") {
				BSLLabel.Text = "Er is een nieuwe versie van SpotLite Launcher beschikbaar!";
				updateBSLButton.Visible = true;
			}

			if (scenario == "latestversion") {
				BSLLabel.Text = "Je gebruikt de nieuwste versie van SpotLite Launcher.";
			}
				
			if (scenario == "onlineerror") {
				BSLLabel.Text = "De nieuwste versie kon niet bepaald worden.";
				meerInformatieBSLButton.Visible = true;
			}		
		}
		
		void helpButton_Click(object sender, System.EventArgs e)
		{	//Open Browser Window met helppagina
			Process.Start("http://www.downloadsite.example/spotlitelauncher/index.php?s=slt&a=h");
		}
        
		void bezoekElmetixButton_Click(object sender, System.EventArgs e)
		{	//Open Browser Window met de website
			Process.Start("http://www.downloadsite.example/index.php?s=slt");
		}

		void updateBSLButton_Click(object sender, System.EventArgs e)
		{
			//Open Browser Window met - link voor de update
			Process.Start("http://www.downloadsite.example/spotlitelauncher/index.php?s=slt&a=u");
		}

		void updateSpotnetButton_Click(object sender, System.EventArgs e)
		{
			//Open Browser Window met - link voor de update
			Process.Start("http://www.downloadsite.example/spotlite/index.php?s=slt&a=u");
		}

		void meerInformatieBSLButton_Click(object sender, System.EventArgs e)
		{
			Process.Start("http://www.downloadsite.example/spotlitelauncher/index.php?s=slt&a=e");
		}

		void meerInformatieSpotnetButton_Click(object sender, System.EventArgs e)
		{
			Process.Start("http://www.downloadsite.example/spotlitelauncher/index.php?s=slt&a=e");
		}

		void downloadSpotnetButton_Click(object sender, System.EventArgs e)
		{
			Process.Start("http://www.downloadsite.example/spotlite/index.php?s=slt&a=d");
		}

		void localErrorButton_Click(object sender, System.EventArgs e)
		{
			Process.Start("http://www.downloadsite.example/spotlitelauncher/index.php?s=slt&a=le");
		}

		void localiseerSpotnetButton_Click(object sender, System.EventArgs e)
		{
			//String aanmaken waarin de locatie wordt opgeslagen
			string spotlitelocatie = "";
			
			//bezoek schijf... als gebruiker iets selecteert, zal de dialog stoppen met lopen.
			if (openFileDialog.ShowDialog() == DialogResult.OK) {
				// Stored in user settings, so the next start finds it first, then the whole check
				// reruns.
				spotlitelocatie = openFileDialog.FileName;
				//zorg dat in Settings bij "spotlitelocatie" deze locatie netjes wordt opgeslagen;
				Launcher1.Properties.Settings.Default.spotLiteLocatie = spotlitelocatie;
				//sluit de settings netjes af (opslaan...)
				Launcher1.Properties.Settings.Default.Save();
				//Pas de GUI aan voor deze situatie
				
				bouwGUI();
			}
		}
		
		void startSpotnetButton_Click(object sender, System.EventArgs e)
		{
			string spotlitelocatie = zoekSpotnetLocatie();
			// Looks the location up again at click time, so a file picked through localiseer is
			// used.
			Process.Start(spotlitelocatie);
		}
		 
		public string DecryptRJ256(string prm_key, string prm_iv, string prm_text_to_decrypt)
		{
			//defining decryptor specifics
			RijndaelManaged myRijndael = new RijndaelManaged();
			// Zero padding is removed by trimming trailing NULs on return, so plaintext cannot end
			// in '\0'.
			myRijndael.Padding = PaddingMode.Zeros; //Groter dan 2^n - kolommen opvullen
			myRijndael.Mode = CipherMode.CBC;
			// Key and block size are both 256 bits, so the key and IV strings must each be exactly
			// 32 ASCII characters.
			myRijndael.KeySize = 256; //256 bits - standaard is 128 bits IIRC
			myRijndael.BlockSize = 256; //256 bits - standaard is 128 bits IIRC
			
			//defining vital byte arrays
			byte[] key = null;
			byte[] IV = null;
			
			//converteer wachtwoord naar bytestring 
			key = System.Text.Encoding.ASCII.GetBytes(prm_key);
			//converteer initialisatievector naar bytestring
			IV = System.Text.Encoding.ASCII.GetBytes(prm_iv);
			//initialiseer decryptor: creatdecryptor
			ICryptoTransform decryptor = myRijndael.CreateDecryptor(key, IV);
			//Converteer de input (base64) naar een bytestring
			byte[] DE = Convert.FromBase64String(prm_text_to_decrypt);
			//Initialiseer een array van bytes die de output gaat bevatten
			byte[] DE_byte = new byte[DE.Length];
			//Initialiseer een memory stream die gevuld wordt met de input
			MemoryStream msDecrypt = new MemoryStream(DE);
			//Aanmaken crypto-stream met de input en de transformatiespecificaties
			CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read);
			//Uitlezen bytestring in de array DE_byte (decrypted bytes)
			csDecrypt.Read(DE_byte, 0, DE_byte.Length);
			// Closing the stream first finishes the transform before the decryptor and algorithm
			// are released.
			csDecrypt.Close();
			decryptor.Dispose();
			myRijndael.Clear();
			//converteren  bytestring naar ascii, zonder de opgevulde nullen
			return System.Text.Encoding.ASCII.GetString(DE_byte).TrimEnd('\0');
		}
	}
}
