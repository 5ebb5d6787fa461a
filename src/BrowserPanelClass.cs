/*
 * Hosts a WebView2 browser under a toolbar of navigation buttons and an address box, and ties
 * browsing to a FileNode. Navigate(FileNode) opens the file's saved URL or its home URL, the page
 * keeps writing scroll offsets into the file's AuxFile, and SaveFile writes back the current URL.
 * InitializeWebView2Async must run first. Its completion handler wires the CoreWebView2 events and
 * injects a script that posts focus, blur, scroll and mouse messages back to OnWebMessageReceived.
 * Navigation start and completion toggle the busy state through EnableControls. Status text,
 * titles and errors go to the host through the string events.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Web;

using Microsoft.Web.WebView2.Core;

namespace SYRIREL
{
	public class BrowserPanelClass : UserControl
	{
		public event StringEventHandler DispMessage;
		public event StringEventHandler DispError;
		public event StringEventHandler DispTitle;
		public event RetBooleanEventHandler EnableFocus;
		public event NoArgEventHandler SetAutoFocus;
		public event NoArgEventHandler ResetAutoFocus;
		public event String2EventHandler NewFavorite;
		public event EventHandler DocumentGotFocus;
		public event NoArgEventHandler BrowserMouseDown;

		private FileNode mFile;
		private ToolStripTextBox AddressBox;


		private bool isFocused = false;
		/// <summary>
		/// True until the first navigation completes after construction or after
		/// Navigate(FileNode). Only that navigation restores the saved scroll position, so later
		/// in-page navigations don't jump.
		/// </summary>
		private bool first_navigation;
		/// <summary>
		/// Set only by EnableControls. While true, the reload button acts as Stop.
		/// </summary>
		private bool browser_busy;
		private System.ComponentModel.IContainer components;
		public Microsoft.Web.WebView2.WinForms.WebView2 Browser2;
		private System.Windows.Forms.ToolStrip CmdBar;

		public bool IsFocused => isFocused;
		public string CurrentUrl => AddressBox.Text;
		public string HomeUrl => GetHomeUrl();
		/// <summary>
		/// Casts the current file's aux data. With no file set through Navigate(FileNode), mFile is
		/// null and this throws NullReferenceException, so callers check mFile first.
		/// </summary>
		public AuxFile Aux => (AuxFile)mFile.aux;


		public BrowserPanelClass()
		{
			InitializeComponent();
			UpdateSkin();
			EventHandler handler = new EventHandler(OnCommandClick);

			ToolStripItemCollection items = CmdBar.Items;
			// Buttons draw from the shared icon list, and OnCommandClick and EnableControls read
			// each button's Tag as its CommandType.
			CmdBar.ImageScalingSize = ToolStripTool.IconList.ImageSize;
			CmdBar.ImageList = ToolStripTool.IconList;
			// The reload button starts without an icon. EnableControls later assigns it the Stop
			// or Refresh icon.
			items.Add(ToolStripTool.NewToolStripButton(CommandType.ReloadBrowser, IconType24.NULL, handler));
			items.Add(ToolStripTool.NewToolStripSeparator());
			items.Add(ToolStripTool.NewToolStripSeparator());
			items.Add(ToolStripTool.NewToolStripButton(CommandType.PrevPage, IconType24.GoBack, handler));
			items.Add(ToolStripTool.NewToolStripButton(CommandType.NextPage, IconType24.GoForward, handler));
			items.Add(ToolStripTool.NewToolStripButton(CommandType.HomePage, IconType24.Home, handler));
			items.Add(ToolStripTool.NewToolStripSeparator());
			items.Add(ToolStripTool.NewToolStripButton(CommandType.AddFavorite, IconType24.Favorite, handler));
			items.Add(ToolStripTool.NewToolStripSeparator());
			// Kept as a field because Navigate() reads its text and UpdateAddressBox writes it.
			items.Add(AddressBox = ToolStripTool.NewToolStripTextBox());
			items.Add(ToolStripTool.NewToolStripButton(CommandType.NavigateBrowser, IconType24.Navigate, handler));

			AddressBox.MouseUp += OnAddressBoxMouseUp;
			AddressBox.KeyPress += OnAddressBoxKeyPress;

			first_navigation = true;
		}

		/// <summary>
		/// Hooks the completion handler before EnsureCoreWebView2Async so the handler runs for this
		/// initialization. The environment uses the cache folder as its user data folder.
		/// </summary>
		public async Task InitializeWebView2Async()
		{
			Browser2.CoreWebView2InitializationCompleted += OnCoreWebView2InitializationCompleted;

			CoreWebView2EnvironmentOptions options = new CoreWebView2EnvironmentOptions();
			string[] ext = Directory.GetDirectories(Preference.path_dir_webview2_extensions);
			// Extensions are enabled only when the extensions folder has at least one subfolder.
			// The same folder is scanned again after initialization to load them.
			if (0 < ext.Length) options.AreBrowserExtensionsEnabled = true;

			// A null browser folder makes WebView2 use the installed runtime.
			CoreWebView2Environment env = await CoreWebView2Environment.CreateAsync(null, Preference.path_dir_webview2_cache, options);
			DispMessage("WebView2を初期化中");
			await Browser2.EnsureCoreWebView2Async(env);
		}

		private async void OnCoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
		{
			Browser2.CoreWebView2.Settings.IsStatusBarEnabled = false;
			ChangePreferredColorScheme();

			Browser2.CoreWebView2.NewWindowRequested += OnNewWindowRequested;
			Browser2.CoreWebView2.NavigationStarting += OnNavigationStarting;
			Browser2.CoreWebView2.NavigationCompleted += OnNavigationCompleted;
			Browser2.CoreWebView2.StatusBarTextChanged += OnStatusBarTextChanged;
			Browser2.CoreWebView2.WebMessageReceived += OnWebMessageReceived;

			// Runs in every document before the page's own scripts. Each message is a plain
			// string. Scroll sends 'scroll,x,y', which OnWebMessageReceived splits on commas.
			string script = @"window.addEventListener('focus', function (event)
			{
				window.chrome.webview.postMessage('focus');
			});
			window.addEventListener('blur', function (event)
			{
				window.chrome.webview.postMessage('blur');
			});
			window.addEventListener('scroll', function (event)
			{
				window.chrome.webview.postMessage('scroll,' + window.pageXOffset + ',' + window.pageYOffset);
			});
			document.addEventListener('mousedown', function (event)
			{
				window.chrome.webview.postMessage('mousedown');
			});
			document.addEventListener('mouseup', function (event)
			{
				window.chrome.webview.postMessage('mouseup');
			});
			document.addEventListener('mouseenter', function (event)
			{
				window.chrome.webview.postMessage('mouseenter');
			});";
			await Browser2.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(script);

			// Clears the busy state and sets the back and forward buttons from the current
			// history.
			EnableControls(false);

			string[] ext = Directory.GetDirectories(Preference.path_dir_webview2_extensions);
			if (0 < ext.Length)
			{
				foreach (string path_dir_ext in ext)
				{
					string[] ext_ver = Directory.GetDirectories(path_dir_ext);
					// Each extension folder's last listed subfolder is loaded, and an extension
					// folder with no subfolders is skipped.
					if (0 < ext_ver.Length) await Browser2.CoreWebView2.Profile.AddBrowserExtensionAsync(ext_ver[ext_ver.Length - 1]);
				}
			}
		}

		public void ChangePreferredColorScheme() => Browser2.CoreWebView2.Profile.PreferredColorScheme = Preference.browser_colorscheme;

		public async Task ClearAllBrowserDataAsync()
		{
			// Clears only when WinAPI.GetPreviousProcess(false) returns IntPtr.Zero. Otherwise it
			// reports through DispError, and the last-clear time stays unchanged.
			if (WinAPI.GetPreviousProcess(false) == IntPtr.Zero)
			{
				DispMessage("ブラウザデータをクリア中");
				await Browser2.CoreWebView2.Profile.ClearBrowsingDataAsync();
				DispMessage("ブラウザデータのクリア完了");
				// Recorded only after the clear has finished.
				Preference.browser_clear_last = DateTime.Now;
			}
			else DispError("他にTMNが起動中なので，今はクリアできません");
		}

		public void DisposeBrowser()
		{
			Browser2.Dispose();
			// After this, any member that touches Browser2 throws NullReferenceException.
			Browser2 = null;
		}

		public void UpdateSkin() => Preference.UpdateSkin(CmdBar);


		private void OnCommandClick(object sender, EventArgs e)
		{
			ToolStripItem item = (ToolStripItem)sender;
			if (item.Tag != null)
			{
				switch ((CommandType)item.Tag)
				{
					case CommandType.PrevPage: Browser2.GoBack(); break;
					case CommandType.NextPage: Browser2.GoForward(); break;
					case CommandType.HomePage: Navigate(HomeUrl); break;
					case CommandType.ReloadBrowser:
						// The same button stops a load in progress, or reloads when idle.
						if (browser_busy)
						{
							Browser2.Stop();
							EnableControls(false);
						}
						else Browser2.Reload();
						break;
					case CommandType.AddFavorite:
						// For file URLs, the favorite stores a local path: the unescaped
						// AbsolutePath with '/' replaced by the platform separator. Other URLs are
						// stored as AbsoluteUri.
						string url = Browser2.Source.IsFile ?
							Uri.UnescapeDataString(Browser2.Source.AbsolutePath).Replace('/', Path.DirectorySeparatorChar) : Browser2.Source.AbsoluteUri;
						NewFavorite(GetFavoriteFileTitle(), url);
						break;
					case CommandType.NavigateBrowser: Navigate(); break;
				}
			}
		}

		private void OnNewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
		{
			// A new window never opens. The request is marked handled, and the URL loads in this
			// same view when popups are allowed in preferences or the user started it; otherwise
			// it is dropped.
			e.Handled = true;
			if (Preference.browser_popup || e.IsUserInitiated)
				Browser2.CoreWebView2.Navigate(e.Uri);
		}

		private void OnNavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
		{
			EnableControls(true);
		}

		private void OnNavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
		{

			// A successful load restores the saved scroll only on the first navigation. A failure
			// other than ConnectionAborted stops the load.
			if (e.IsSuccess)
			{
				if (first_navigation) ScrollTo();
			}
			else if (e.WebErrorStatus != CoreWebView2WebErrorStatus.ConnectionAborted) Browser2.Stop();

			// Cleared on every completion, successful or not, so a failed first load won't restore
			// scroll later.
			first_navigation = false;
			DoFocus();
			// An empty title leaves the host's title unchanged.
			if (0 < Browser2.CoreWebView2.DocumentTitle.Length)
				DispTitle(Browser2.CoreWebView2.DocumentTitle);
			UpdateAddressBox();
			EnableControls(false);
		}

		private void OnStatusBarTextChanged(object sender, object e)
		{
			DispMessage(Browser2.CoreWebView2.StatusBarText);
		}

		private void OnWebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
		{
			string[] arg = e.TryGetWebMessageAsString().Split(',');
			switch (arg[0])
			{
				case "focus":
					isFocused = true;
					if (DocumentGotFocus != null) DocumentGotFocus(sender, e);
					break;
				case "blur": isFocused = false; break;
				case "scroll":
					// Offsets are stored only while a file is set. pageXOffset can be fractional,
					// so it is parsed as a double with the invariant culture and truncated, e.g.
					// "120.5" becomes 120.
					if (mFile == null) return;
					Aux.browser_scroll_x = (int)double.Parse(arg[1], CultureInfo.InvariantCulture);
					Aux.browser_scroll_y = (int)double.Parse(arg[2], CultureInfo.InvariantCulture);
					break;
				case "mousedown":
					if (BrowserMouseDown != null) BrowserMouseDown();
					break;

				// A click inside the page turns auto focus back on. Address box input turns it off
				// through ResetAutoFocus.
				case "mouseup": SetAutoFocus(); break;

				case "mouseenter": DoFocus(); break;
			}
		}

		private void DoFocus()
		{
			// Focuses the view only when the host allows it through EnableFocus and the page
			// hasn't already reported focus.
			if (EnableFocus() && !IsFocused)
				Browser2.Focus();
		}

		private void OnAddressBoxMouseUp(object sender, MouseEventArgs e)
		{
			// Selects the whole address only when focus is allowed, and turns off auto focus in
			// every case.
			if (EnableFocus())
				AddressBox.SelectAll();
			ResetAutoFocus();
		}

		private void OnAddressBoxKeyPress(object sender, KeyPressEventArgs e)
		{
			switch (e.KeyChar)
			{
				case '\r':
				case '\n':
					// Enter navigates to the typed address and is marked handled, so the text box
					// does no further processing of the key.
					e.Handled = true;
					Navigate();
					break;

				default:
					if (ResetAutoFocus != null) ResetAutoFocus();
					break;
			}
		}

		public async void ScrollTo()
		{
			// Skips blank pages, a missing file and an uninitialized core. A saved position of
			// (0,0) is skipped as well, since a page already starts there.
			if (Browser2.Source.AbsoluteUri != "about:blank" && mFile != null && Browser2.CoreWebView2 != null)
				if (Aux.browser_scroll_x != 0 || Aux.browser_scroll_y != 0)
					await Browser2.CoreWebView2.ExecuteScriptAsync(string.Format("window.scrollTo({0},{1});", Aux.browser_scroll_x, Aux.browser_scroll_y));
		}


		private void UpdateAddressBox()
		{
			string uri = Browser2.Source.AbsoluteUri;
			// The case-insensitive compare leaves the box untouched when only letter case differs.
			if (!uri.Equals(AddressBox.Text, StringComparison.InvariantCultureIgnoreCase))
				AddressBox.Text = uri;
		}

		/// <summary>
		/// With busy true, Home, Add Favorite and Go are disabled and reload becomes Stop. Back and
		/// forward always follow the view's history.
		/// </summary>
		private void EnableControls(bool busy)
		{
			browser_busy = busy;
			foreach (ToolStripItem item in CmdBar.Items)
			{
				if (item.Tag != null)
				{
					switch ((CommandType)item.Tag)
					{
						case CommandType.PrevPage: item.Enabled = Browser2.CanGoBack; break;
						case CommandType.NextPage: item.Enabled = Browser2.CanGoForward; break;
						case CommandType.HomePage: item.Enabled = !busy; break;
						case CommandType.ReloadBrowser:
							item.ImageIndex = (int)(busy ? IconType24.Stop : IconType24.Refresh);
							item.ToolTipText = busy ? "中止" : "更新";
							break;
						case CommandType.AddFavorite: item.Enabled = !busy; break;
						case CommandType.NavigateBrowser: item.Enabled = !busy; break;
					}
				}
			}
		}

		private string GetHomeUrl()
		{
			string fullpath = mFile.FullPath;
			// .url and .website files are read as shortcuts. Any other path, such as
			// C:\a\page.html, is navigated to directly.
			if (Regex.IsMatch(fullpath, @"\.(url|website)$", RegexOptions.IgnoreCase))
				return LoadFavoriteFile(fullpath);
			else return fullpath;
		}

		/// <summary>
		/// Returns the URL= value from the [InternetShortcut] section, or "NoData" when none is
		/// found. URL= keys in other sections are ignored, and the first match wins.
		/// </summary>
		private string LoadFavoriteFile(string inPath)
		{
			string strURL = "NoData";

			string blockTitle = string.Empty;
			using (StreamReader reader = new StreamReader(inPath))
			{
				string buff;
				while ((buff = reader.ReadLine()) != null) //最後の行まで読み取る
				{
					buff = buff.Trim();
					// Lines are trimmed first, and any line starting with '[' begins a new
					// section.
					if (buff.StartsWith("[")) blockTitle = buff;
					else if (buff.StartsWith("URL="))
					{
						if (blockTitle == "[InternetShortcut]")
						{
							strURL = buff.Substring("URL=".Length);
							break;
						}
					}
				}
			}

			return strURL;
		}

		private string GetFavoriteFileTitle()
		{
			string name = Browser2.CoreWebView2.DocumentTitle;
			// Cuts titles to 55 characters, then turns characters not allowed in file names, plus
			// comma and semicolon, into spaces and trims the ends. For example, "A/B: C" becomes
			// "A B  C".
			if (name.Length == 0) name = "UNTITLED";
			else if (55 < name.Length) name = name.Substring(0, 55);

			name = Regex.Replace(name, "[\\\\/:,;*?\"<>|]", " ");
			return name.Trim();
		}

		private void Navigate() => Navigate(AddressBox.Text);

		/// <summary>
		/// Any exception from CoreWebView2.Navigate, such as one for a malformed URL, is caught:
		/// the busy state is cleared and an inline page showing the URL is displayed.
		/// </summary>
		public void Navigate(string inURL)
		{
			try
			{
				EnableControls(true);
				Browser2.CoreWebView2.Navigate(inURL);
			}
			catch
			{
				EnableControls(false);
				Browser2.CoreWebView2.NavigateToString("不正なURLです<br>" + inURL);
			}
		}

		public void Navigate(FileNode inFile)
		{
			// Setting first_navigation lets the new file's saved scroll be restored. A saved
			// previous URL takes precedence over the home URL.
			mFile = inFile;
			first_navigation = true;
			Navigate(Aux.browser_prev_url.Length > 0 ? Aux.browser_prev_url : HomeUrl);
		}

		public void SaveFile()
		{
			// Saves an empty string when the view is on the home URL, so the next
			// Navigate(FileNode) falls back to HomeUrl.
			if (mFile != null && Browser2.CoreWebView2 != null)
				Aux.browser_prev_url = IsSameUri(new Uri(HomeUrl)) ? "" : Browser2.Source.AbsoluteUri;
		}

		private bool IsSameUri(Uri inUri)
		{
			// Both sides are URL-decoded before comparing, so %20 and a space count as equal. The
			// comparison is otherwise ordinal and case-sensitive.
			return HttpUtility.UrlDecode(inUri.AbsoluteUri) == HttpUtility.UrlDecode(Browser2.Source.AbsoluteUri);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.CmdBar = new System.Windows.Forms.ToolStrip();
			this.Browser2 = new Microsoft.Web.WebView2.WinForms.WebView2();
			((System.ComponentModel.ISupportInitialize)(this.Browser2)).BeginInit();
			this.SuspendLayout();
			// 
			// CmdBar
			// 
			this.CmdBar.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.CmdBar.Location = new System.Drawing.Point(0, 0);
			this.CmdBar.Name = "CmdBar";
			this.CmdBar.Padding = new System.Windows.Forms.Padding(5, 2, 5, 2);
			this.CmdBar.Size = new System.Drawing.Size(150, 25);
			this.CmdBar.Stretch = true;
			this.CmdBar.TabIndex = 0;
			//
			// Browser2
			//
			this.Browser2.AllowExternalDrop = true;
			this.Browser2.CreationProperties = null;
			this.Browser2.DefaultBackgroundColor = System.Drawing.Color.White;
			this.Browser2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Browser2.Location = new System.Drawing.Point(0, 25);
			this.Browser2.Name = "Browser2";
			this.Browser2.Size = new System.Drawing.Size(150, 125);
			this.Browser2.TabIndex = 1;
			this.Browser2.ZoomFactor = 1D;
			// 
			// BrowserPanelClass
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.Controls.Add(this.Browser2);
			this.Controls.Add(this.CmdBar);
			this.Name = "BrowserPanelClass";
			((System.ComponentModel.ISupportInitialize)(this.Browser2)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
