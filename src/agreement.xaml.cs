/*
 * Shows an agreement dialog and records the user's answer per application and agreement version.
 * AgreementController resolves the language (from the argument or a registry culture name) and the
 * server base path (the first line of a desktop text file, otherwise a default). Confirm loads an
 * index XML for the user's country to get a version and a text file name, then looks up a stored
 * answer under the registry key "<app>__<version>__ANY". A stored answer is returned unless the
 * command is a change-agreement command. Otherwise, when a dialog is allowed, Confirm downloads
 * the text XML, picks a language entry, and shows the Agreement window. An Agreement or
 * Non_Agreement result is stored and reported to a count URL. The window removes its system menu
 * and swallows Alt+F4, so only its buttons close it.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Data;
using System.Windows;

namespace CameraSurveyProgram
{
	public partial class Agreement : System.Windows.Window
	{
		// ウィンドウが閉じられないようにする処理
		private static readonly int WM_SYSKEYDOWN = 0x0104;
		/// <summary>
		/// WM_SYSKEYDOWN with VK_F4 is the Alt+F4 key combination that WndProc swallows.
		/// </summary>
		private static readonly int VK_F4 = 0x73;
		private const int GWL_STYLE = -16;
		/// <summary>
		/// Clearing WS_SYSMENU from the window style removes the title-bar close button and the
		/// system menu.
		/// </summary>
		private const int WS_SYSMENU = 0x00080000;
		// ウィンドウが閉じられないようにする処理

		public AgreeState selectAgreeState;
		protected override void OnSourceInitialized(EventArgs e)
		{
			// The native window handle exists only once the source is initialized, so the style
			// change must come after the base call.
			base.OnSourceInitialized(e);
			// ウィンドウが閉じられないようにする処理
			IntPtr hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
			int style = NativeMethods.GetWindowLong(hwnd, GWL_STYLE);
			style &= ~WS_SYSMENU;
			NativeMethods.SetWindowLong(hwnd, GWL_STYLE, style);
			// ウィンドウが閉じられないようにする処理
		}
		public Agreement()
		{
			InitializeComponent();

			// ウィンドウが閉じられないようにする処理
			this.Loaded += (o, e) =>
			{
				// The hook is attached on Loaded, when the HwndSource for the window is available.
				var src = System.Windows.Interop.HwndSource.FromHwnd(
				new System.Windows.Interop.WindowInteropHelper(this).Handle);
				src.AddHook(WndProc);
			};
			// ウィンドウが閉じられないようにする処理
		}

		/// <summary>
		/// ウィンドウが閉じられないようにする処理
		/// </summary>
		private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			// Only Alt+F4 is marked handled, which keeps the window open; every other message
			// passes through unhandled.
			if (msg == WM_SYSKEYDOWN && wParam.ToInt32() == VK_F4)
				handled = true;
			return IntPtr.Zero;
		}

		public void SetAgreeStrings(AgreeStrings agreeStrings, string country)
		{
			this.Title = agreeStrings.Title;
			this.pre1.Text = agreeStrings.Pre1;
			this.pre2.Text = agreeStrings.Pre2;
			// The detail text is split into runs and hyperlinks instead of being set as plain
			// text.
			TextBlockURLChecker.FillHyperLinks(this.detail, TextBlockURLChecker.CreateHyperLinkList(agreeStrings.Detail));
			this.post.Text = agreeStrings.Post;
			// Only for "KR" is the age checkbox shown and the agree button disabled until the box
			// is checked by cb_ageCheck_Clicked.
			if (country == "KR")
			{
				this.ageCheck.Visibility = System.Windows.Visibility.Visible;
				this.ageCheck.Content = agreeStrings.AgeCheck;
				this.agree.IsEnabled = false;
			}
			this.agree.Content = agreeStrings.Agree;
			this.disagree.Content = agreeStrings.Disagree;
		}
		private void Button_Click_Agree(object sender, System.Windows.RoutedEventArgs e)
		{
			// Only agreeing sets DialogResult; both buttons set selectAgreeState before closing,
			// and ProcessAgreeWindow returns that value.
			this.DialogResult = true;
			this.selectAgreeState = AgreeState.Agreement;
			base.Close();
		}
		private void Button_Click_Disagree(object sender, System.Windows.RoutedEventArgs e)
		{
			this.selectAgreeState = AgreeState.Non_Agreement;
			base.Close();
		}
		private void cb_ageCheck_Clicked(object sender, RoutedEventArgs e)
		{
			// An unchecked or indeterminate (null) state disables the agree button again.
			bool? ischecked = this.ageCheck.IsChecked;
			if (ischecked == true)
			{
				this.agree.IsEnabled = true;
			}
			else
			{
				this.agree.IsEnabled = false;
			}
		}

		private void detail_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
		{
			// Hyperlinks in the detail text are handed to Process.Start by absolute URI.
			System.Diagnostics.Process.Start(e.Uri.AbsoluteUri);
		}
	}
	public class AgreementController
	{
		public AgreementController(string command, string lang = null)
		{
			if (lang == null)
			{
				// With no language given, the registry value is used as a culture name to look up
				// the language code resource for that culture.
				string langName = RegistryAccessor.GetRegistryValue<string>(CommonStrings.REG_CSP_KEYNAME, CommonStrings.LANG, Microsoft.Win32.Registry.LocalMachine);
				this.Lang = Properties.Resources.ResourceManager.GetString(CommonStrings.LANGAGE_CODE, new System.Globalization.CultureInfo(langName));
			}
			else
			{
				this.Lang = lang;
			}
			Logging.WriteLog("    lang " + this.Lang);
			// Every server URL in this class is built by appending a file name to this base path.
			this.RMDSPath = GetRMDSPath();
			this.Command = command;
		}

		readonly string Lang = string.Empty;
		readonly string Command = string.Empty;
		readonly string RMDSPath = string.Empty;
		string Country = string.Empty;

		protected string GetRMDSPath()
		{
			string rmdsPath = GetServerPath(CommonStrings.RMDS_TEST_SERVER_TEXT);
			// An empty or absent first line in the desktop file falls back to the default server
			// URL.
			if (string.IsNullOrEmpty(rmdsPath))
			{
				rmdsPath = CommonStrings.RMDS_SERVER_URL;
			}
			Logging.WriteLog("    RMDS Path " + rmdsPath);
			return rmdsPath;
		}
		protected string GetServerPath(string serverText)
		{
			// Reads only the first line of the named file on the desktop; if the file is missing,
			// the result is empty.
			string serverPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory) + @"\" + serverText;
			string url = string.Empty;
			if (System.IO.File.Exists(serverPath))
			{
				System.IO.StreamReader reader = new System.IO.StreamReader(serverPath);
				url = reader.ReadLine();
				reader.Close();
			}
			return url;
		}


		/// <summary>
		/// インデックスから登録地域に対応するアグリーメントのバージョンとテキスト名を取得する。
		/// </summary>
		/// <param name="shortAppName">アプリケーションのショート名</param>
		/// <returns>取得できればtrue。非対応地域であればfalse</returns>
		private bool ProcessAgreeIndex(string shortAppName, ref string version, ref string fileName)
		{
			// The name is lowercased with en-US casing before being formatted into the index file
			// name.
			string shortAppLowerStrings = shortAppName.ToLower(new System.Globalization.CultureInfo("en-US", false));
			string indexName = string.Format(CommonStrings.AGREE_INDEX_FILE_NAME_FORMAT_AFTERKISA, shortAppLowerStrings);
			string indexURL = this.RMDSPath + indexName;
			var country = CountryInfo.getCountry(shortAppName);
			// Country is kept for ProcessAgreeWindow, where "KR" enables the age check.
			this.Country = country;
			Logging.WriteLog("    country " + country);
			Logging.WriteLog("    indexURL = " + indexURL);

			System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
			try
			{
				xmlDoc.Load(indexURL);
				System.Xml.XmlElement root = xmlDoc.DocumentElement;
				string nodeXPath = "/CSPAgreeIndex/Agreement[@Country=\"" + country + "\"]";
				// Takes the first Agreement element matching the country; if none matches, the
				// null node throws in GetAttribute and the catch below handles it.
				System.Xml.XmlElement setNode = (System.Xml.XmlElement)xmlDoc.SelectNodes(nodeXPath).Item(0);
				version = setNode.GetAttribute("Version");
				Logging.WriteLog("    index version " + version);
				// Version "0000" shows the not-supported-area error and returns false, which
				// Confirm turns into Unconfirmed.
				if (version == "0000")
				{
					ErrorMessage.Show(CommonStrings.ERROR_NOTSUPPORTAREA, 0);
					Logging.WriteLog("        0000 error");
					return false;
				}
				fileName = setNode.GetAttribute("URL");
				Logging.WriteLog("    agree text name " + fileName);
			}
			catch (Exception e)
			{
				// Resets the out values and rethrows after the error message; Confirm catches the
				// exception and returns AgreeError.
				ErrorMessage.Show(CommonStrings.ERROR_NETWORK, 0);
				version = "0000";
				fileName = "";

				// 未回収の例外に対しては処理を継続せずthrow必須
				throw;
			}
			return true;

		}

		private AgreeStrings ProcessAgreeText(string agreeXmlName)
		{
			CSPAgreeText agreeText = null;
			// Stays null on every failure path, which Confirm treats as AgreeError.
			AgreeStrings agreeStrings = null;

			string agreeXmlURL = this.RMDSPath + agreeXmlName;
			Logging.WriteLog("    get agree text");
			try
			{
				System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(agreeXmlURL);
				// DTDs are ignored, and Read advances to the first node before the serializer
				// takes over.
				reader.DtdProcessing = System.Xml.DtdProcessing.Ignore;
				reader.Read();
				System.Xml.Serialization.XmlSerializer ser = new System.Xml.Serialization.XmlSerializer(typeof(CSPAgreeText));
				agreeText = (CSPAgreeText)ser.Deserialize(reader);
			}
			catch (Exception e)
			{
				Logging.WriteLog("        agree text error");
				ErrorMessage.Show(CommonStrings.ERROR_UNKNOWN, CommonStrings.ERROR_AGREE_STRING);
				return agreeStrings;
			}
			Logging.WriteLog("    agree text format " + agreeText.Format);
			// Only format "0001" is accepted; any other format shows an error and returns null.
			if (agreeText.Format != "0001")
			{
				Logging.WriteLog("        agree text format error");
				ErrorMessage.Show(CommonStrings.ERROR_UNKNOWN, CommonStrings.ERROR_AGREE_FORMAT);
				return agreeStrings;
			}
            // An exact language match wins and stops the loop; otherwise the first "en" entry is
            // kept, e.g. Lang "fr" with entries "ja" and "en" yields "en", and no match leaves
            // null.
            foreach (var item in agreeText.AgreeStrings)
            {
				if (item.Lang == this.Lang)
				{
					agreeStrings = item;
					break;
				}
				else if (agreeStrings == null && item.Lang == "en")
				{ // 言語が存在しない場合は英語にフォールバック
					agreeStrings = item;
				}
            }
			// In change-agreement mode the Pre1 text is blanked before display.
			if (AppMode.isChangeAgreement(this.Command) && agreeStrings != null)
			{
				// 変更アグリーメントの場合はいつもの文章を消す。
				Logging.WriteLog("pre1 string clear");
				agreeStrings.Pre1 = "";
			}
			return agreeStrings;
		}

		private AgreeState ProcessAgreeWindow(AgreeStrings agreeStrings, AgreeState currentAgreeState, string versionKeyName)
		{
			Agreement agreement = new Agreement();
            agreement.SetAgreeStrings(agreeStrings, Country);

			// The previous answer decides which button responds to Enter.
			if (currentAgreeState == AgreeState.Agreement)
			{
				agreement.agree.IsDefault = true;
			}
			else if (currentAgreeState == AgreeState.Non_Agreement)
			{
				agreement.disagree.IsDefault = true;
			}

			// Blocks until one of the buttons closes the window.
			agreement.ShowDialog();

			return agreement.selectAgreeState;
		}

		public AgreeState Confirm(string shortAppName, bool isShowDialog)
		{
			// index_csp2.xmlから登録地域と一致するテキストxml名を取得
			string version = string.Empty;
			string agreeXmlName = string.Empty;
			Logging.WriteLog("  [index]");
			try
			{
				// TLS 1.2 is set process-wide before any server request in this flow.
				System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
				if( !ProcessAgreeIndex(shortAppName, ref version, ref agreeXmlName))
				{
					return AgreeState.Unconfirmed;
				}
			}
			catch (Exception e)
			{
				Logging.WriteLog("        agree index error");
				return AgreeState.AgreeError;
			}

			// レジストリから
			string versionKeyName = shortAppName + "__" + version + "__ANY";
			Logging.WriteLog("    " + versionKeyName);

			AgreeState agreeState = (AgreeState)RegistryAccessor.GetRegistryValue<int>(CommonStrings.REG_CSP_AGREE_HISTORY, versionKeyName, Microsoft.Win32.Registry.CurrentUser);
			Logging.WriteLog("    registry agree state " + agreeState.ToString());

			// An existing answer short-circuits the flow unless the command is a change-agreement
			// command.
			if(!AppMode.isChangeAgreement(this.Command) && agreeState != AgreeState.Unconfirmed)
			{
				Logging.WriteLog("    return !ChanteAgree && !Unconfirmed");
				return agreeState;
			}

			// Without a dialog, an unanswered or change case reports Unconfirmed and downloads no
			// text.
			if (!isShowDialog)
			{
				Logging.WriteLog("    return isShowDialog false");
				return AgreeState.Unconfirmed;
			}

			// テキストxmlを取得しフォーマットを確認
			Logging.WriteLog("  [text]");
			AgreeStrings agreeStrings = ProcessAgreeText(agreeXmlName);
			if (agreeStrings == null)
			{
				Logging.WriteLog("        agree text error");
				return AgreeState.AgreeError;
			}

			// アグリーメントウィンドウ
			Logging.WriteLog("  [window]");
			agreeState = ProcessAgreeWindow(agreeStrings, agreeState, versionKeyName);

			// agreeStateが頭に戻っていない段階であればupdateする
			// simpleAppがAgreeState.Allになっていない状態で
			// 選択があると、AgreeState.Agreementになってしまうから
			if(agreeState == AgreeState.Agreement || agreeState == AgreeState.Non_Agreement)
			{
				RegistryAccessor.SetRegistryValue<int>(CommonStrings.REG_CSP_AGREE_HISTORY, versionKeyName, Microsoft.Win32.Registry.CurrentUser, (int)agreeState);

				bool isAgree = (agreeState == AgreeState.Agreement);
				AgreeCountDownload(isAgree, shortAppName);
			}
			

			Logging.WriteLog("    select button " + agreeState.ToString());
			return agreeState;
		}

		private void AgreeCountDownload(bool isAgree, string shortAppName)
		{
			// Builds base path + "csp_<app>_yes.txt" or "_no.txt" and lowercases the whole URL;
			// the body is only logged, and failures are logged and ignored.
			string isAgreeText = isAgree ? "yes" : "no";
			string AgreeCountURL = this.RMDSPath + "csp_" + shortAppName + "_" + isAgreeText + ".txt";
			AgreeCountURL = AgreeCountURL.ToLower();

			try
			{
                System.Net.WebClient wc = new System.Net.WebClient();
				String body = wc.DownloadString(AgreeCountURL);
				Logging.WriteLog("    agree count : " + body);
				wc.Dispose();
			}
			catch (Exception)
			{
				Logging.WriteLog("    agree count : error");
				return;
			}
		}
	}
	/// <summary>
	/// アグリーメント本文クラス
	/// </summary>
	public class AgreeStrings
	{
		/// <summary>
		/// Holds one Text element of the agreement XML; Lang is an attribute and every other field
		/// is a child element.
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("Lang")]
		public string Lang
		{
			get; set;
		}
		[System.Xml.Serialization.XmlElement("Title")]
		public string Title
		{
			get; set;
		}
		[System.Xml.Serialization.XmlElement("Pre1")]
		public string Pre1
		{
			get; set;
		}
		[System.Xml.Serialization.XmlElement("Pre2")]
		public string Pre2
		{
			get; set;
		}
		[System.Xml.Serialization.XmlElement("Detail")]
		public string Detail
		{
			get; set;
		}
		[System.Xml.Serialization.XmlElement("Post")]
		public string Post
		{
			get; set;
		}
		[System.Xml.Serialization.XmlElement("Disagree")]
		public string Disagree
		{
			get; set;
		}
		[System.Xml.Serialization.XmlElement("AgeCheck")]
		public string AgeCheck
		{
			get; set;
		}
		[System.Xml.Serialization.XmlElement("Agree")]
		public string Agree
		{
			get; set;
		}

	}

	/// <summary>
	/// Xmlルートのエレメントを設定
	/// </summary>
	[System.Xml.Serialization.XmlRoot("CSPAgreeText")]
	public class CSPAgreeText
	{
		/// <summary>
		/// Holds every Text element under the CSPAgreeText root; Format must be "0001" for
		/// ProcessAgreeText to accept the file.
		/// </summary>
		[System.Xml.Serialization.XmlElement("Text")]
		public List<AgreeStrings> AgreeStrings
		{
			get; set;
		}
		[System.Xml.Serialization.XmlAttribute("Format")]
		public string Format
		{ get; set; }
	}
}
