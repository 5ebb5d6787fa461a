// Stand-in for WebView2, written for SYRIREL: no browser engine behind it.
// Settings, profile, enums and event-argument types that src/BrowserPanelClass.cs
// (and src/Preference.cs) name.
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Microsoft.Web.WebView2.Core
{
	/// <summary>Why a navigation failed (only the values this stand-in reports or the panel tests).</summary>
	public enum CoreWebView2WebErrorStatus
	{
		Unknown,
		ConnectionAborted,
		CannotConnect,
		OperationCanceled,
	}

	/// <summary>Colour scheme a page is asked to use; Preference.browser_colorscheme holds one.</summary>
	public enum CoreWebView2PreferredColorScheme
	{
		Auto,
		Light,
		Dark,
	}

	public class CoreWebView2Settings
	{
		internal CoreWebView2Settings() { }

		/// <summary>Kept only; this stand-in has no status bar of its own.</summary>
		public bool IsStatusBarEnabled { get; set; } = true;
	}

	/// <summary>An extension added with CoreWebView2Profile.AddBrowserExtensionAsync. It is never run here.</summary>
	public class CoreWebView2BrowserExtension
	{
		internal CoreWebView2BrowserExtension(string id, string name)
		{
			Id = id;
			Name = name;
		}

		public string Id { get; }
		public string Name { get; }
	}

	public class CoreWebView2Profile
	{
		private readonly CoreWebView2 owner;
		private CoreWebView2PreferredColorScheme scheme = CoreWebView2PreferredColorScheme.Auto;

		internal CoreWebView2Profile(CoreWebView2 owner) { this.owner = owner; }

		/// <summary>Dark shows the page text light on dark; Auto and Light show it dark on the background colour.</summary>
		public CoreWebView2PreferredColorScheme PreferredColorScheme
		{
			get => scheme;
			set
			{
				scheme = value;
				owner.OnColorSchemeChanged();
			}
		}

		/// <summary>This stand-in keeps no cookies, cache or storage: there is nothing to clear.</summary>
		public Task ClearBrowsingDataAsync() => Task.FromResult(0);

		/// <summary>
		/// Records the extension folder (its manifest's "name" when it has one); the
		/// extension itself is not run, since there is no engine to run it in.
		/// </summary>
		public Task<CoreWebView2BrowserExtension> AddBrowserExtensionAsync(string extensionFolderPath)
		{
			if (string.IsNullOrEmpty(extensionFolderPath))
				throw new ArgumentException("An extension folder is required.", nameof(extensionFolderPath));

			string id = Path.GetFileName(extensionFolderPath.TrimEnd('/', '\\'));
			string name = id;
			try
			{
				string manifest = Path.Combine(extensionFolderPath, "manifest.json");
				if (File.Exists(manifest))
				{
					Match m = Regex.Match(File.ReadAllText(manifest), "\"name\"\\s*:\\s*\"([^\"]*)\"");
					if (m.Success) name = m.Groups[1].Value;
				}
			}
			catch (IOException) { }
			catch (UnauthorizedAccessException) { }

			return Task.FromResult(new CoreWebView2BrowserExtension(id, name));
		}
	}

	public class CoreWebView2InitializationCompletedEventArgs : EventArgs
	{
		internal CoreWebView2InitializationCompletedEventArgs(bool isSuccess, Exception exception)
		{
			IsSuccess = isSuccess;
			InitializationException = exception;
		}

		public bool IsSuccess { get; }
		public Exception InitializationException { get; }
	}

	public class CoreWebView2NavigationStartingEventArgs : EventArgs
	{
		internal CoreWebView2NavigationStartingEventArgs(string uri) { Uri = uri; }

		public string Uri { get; }
		/// <summary>Set true to stop this navigation before anything is loaded.</summary>
		public bool Cancel { get; set; }
	}

	public class CoreWebView2NavigationCompletedEventArgs : EventArgs
	{
		internal CoreWebView2NavigationCompletedEventArgs(bool isSuccess, CoreWebView2WebErrorStatus status)
		{
			IsSuccess = isSuccess;
			WebErrorStatus = status;
		}

		public bool IsSuccess { get; }
		public CoreWebView2WebErrorStatus WebErrorStatus { get; }
	}

	/// <summary>A page asked for a new window. No page script runs here, so this stand-in never raises it.</summary>
	public class CoreWebView2NewWindowRequestedEventArgs : EventArgs
	{
		internal CoreWebView2NewWindowRequestedEventArgs(string uri, bool isUserInitiated)
		{
			Uri = uri;
			IsUserInitiated = isUserInitiated;
		}

		public string Uri { get; }
		public bool IsUserInitiated { get; }
		public bool Handled { get; set; }
	}

	/// <summary>A page posted a message. No page script runs here, so this stand-in never raises it.</summary>
	public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
	{
		private readonly string message;

		internal CoreWebView2WebMessageReceivedEventArgs(string message) { this.message = message; }

		public string TryGetWebMessageAsString()
		{
			if (message == null) throw new ArgumentException("The message posted is not a string.");
			return message;
		}
	}
}
