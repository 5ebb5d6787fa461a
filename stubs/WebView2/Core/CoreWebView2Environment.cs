// Stand-in for WebView2, written for SYRIREL: no browser engine behind it.
// CoreWebView2Environment and its options, as src/BrowserPanelClass.cs uses them.
using System.Threading.Tasks;

namespace Microsoft.Web.WebView2.Core
{
	/// <summary>Options the panel sets before it creates the environment.</summary>
	public class CoreWebView2EnvironmentOptions
	{
		public bool AreBrowserExtensionsEnabled { get; set; }
	}

	/// <summary>
	/// The environment a WebView2 is started in. There is no browser process here:
	/// CreateAsync only keeps what it was given and returns at once.
	/// </summary>
	public class CoreWebView2Environment
	{
		internal string BrowserExecutableFolder { get; }
		internal string UserDataFolder { get; }
		internal CoreWebView2EnvironmentOptions Options { get; }

		private CoreWebView2Environment(string browserExecutableFolder, string userDataFolder, CoreWebView2EnvironmentOptions options)
		{
			BrowserExecutableFolder = browserExecutableFolder;
			UserDataFolder = userDataFolder;
			Options = options ?? new CoreWebView2EnvironmentOptions();
		}

		public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder = null, string userDataFolder = null, CoreWebView2EnvironmentOptions options = null)
			=> Task.FromResult(new CoreWebView2Environment(browserExecutableFolder, userDataFolder, options));
	}
}
