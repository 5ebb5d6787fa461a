// Stand-in for WebView2, written for SYRIREL: no browser engine behind it.
// CoreWebView2 keeps the navigation state (source, title, back/forward history)
// and raises the navigation events src/BrowserPanelClass.cs subscribes to.
// Pages are read by PageLoader; scripts are recorded but never run.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WebView2Control = Microsoft.Web.WebView2.WinForms.WebView2;

namespace Microsoft.Web.WebView2.Core
{
	public class CoreWebView2
	{
		private sealed class Entry
		{
			public string Uri;
			public string Html;   // set for a NavigateToString page: reloading shows it again
			public Page Page;
		}

		private enum Kind { New, History, Reload }

		private sealed class Request
		{
			public Kind Kind;
			public string Uri;
			public string Html;
			public int Target;
			public bool Started;
		}

		private readonly WebView2Control owner;
		private readonly List<Entry> history = new List<Entry>();
		private readonly List<string> documentCreatedScripts = new List<string>();
		private int index = -1;
		private Request pending;

		internal CoreWebView2(WebView2Control owner, CoreWebView2Environment environment)
		{
			this.owner = owner;
			Environment = environment;
			Settings = new CoreWebView2Settings();
			Profile = new CoreWebView2Profile(this);
		}

		internal CoreWebView2Environment Environment { get; }
		internal IList<string> DocumentCreatedScripts => documentCreatedScripts.AsReadOnly();

		public CoreWebView2Settings Settings { get; }
		public CoreWebView2Profile Profile { get; }

		/// <summary>URI of the page shown; "about:blank" before the first navigation.</summary>
		public string Source => index >= 0 ? history[index].Uri : "about:blank";

		/// <summary>The page's &lt;title&gt;, else its URI; empty before the first navigation.</summary>
		public string DocumentTitle => index >= 0 ? history[index].Page.Title : string.Empty;

		/// <summary>No page runs here, so no link is ever hovered: always empty.</summary>
		public string StatusBarText => string.Empty;

		public bool CanGoBack => index > 0;
		public bool CanGoForward => index >= 0 && index < history.Count - 1;

		public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;
		public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;
#pragma warning disable CS0067 // declared for the panel to subscribe to; never raised here
		/// <summary>Never raised: there is no page script to open a window.</summary>
		public event EventHandler<CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested;
		/// <summary>Never raised: there is no status bar text.</summary>
		public event EventHandler<object> StatusBarTextChanged;
		/// <summary>Never raised: there is no page script to post a message.</summary>
		public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;
#pragma warning restore CS0067

		/// <summary>
		/// Starts loading <paramref name="uri"/>: an absolute URI or a rooted local path.
		/// Anything else throws ArgumentException, as the panel expects for a bad address.
		/// The events follow on the UI thread.
		/// </summary>
		public void Navigate(string uri)
		{
			Uri parsed = PageLoader.ParseUri(uri);
			if (parsed == null) throw new ArgumentException("The URI is not valid: " + uri, nameof(uri));
			Start(new Request { Kind = Kind.New, Uri = parsed.AbsoluteUri });
		}

		/// <summary>Shows <paramref name="htmlContent"/> (its text, tags removed) as a new page at about:blank.</summary>
		public void NavigateToString(string htmlContent)
		{
			if (htmlContent == null) throw new ArgumentNullException(nameof(htmlContent));
			Start(new Request { Kind = Kind.New, Uri = "about:blank", Html = htmlContent });
		}

		public void GoBack()
		{
			if (CanGoBack) Start(new Request { Kind = Kind.History, Target = index - 1 });
		}

		public void GoForward()
		{
			if (CanGoForward) Start(new Request { Kind = Kind.History, Target = index + 1 });
		}

		public void Reload()
		{
			if (index >= 0) Start(new Request { Kind = Kind.Reload, Target = index });
		}

		/// <summary>
		/// Stops a navigation that has not finished yet; one that had already raised
		/// NavigationStarting ends with NavigationCompleted (IsSuccess false, ConnectionAborted).
		/// Does nothing when no navigation is under way.
		/// </summary>
		public void Stop()
		{
			Request r = pending;
			if (r == null) return;
			pending = null;
			if (r.Started) owner.Post(() => RaiseCompleted(false, CoreWebView2WebErrorStatus.ConnectionAborted));
		}

		/// <summary>Kept, never run: there is no script engine. Returns an id for the script.</summary>
		public Task<string> AddScriptToExecuteOnDocumentCreatedAsync(string javaScript)
		{
			documentCreatedScripts.Add(javaScript);
			return Task.FromResult(documentCreatedScripts.Count.ToString());
		}

		/// <summary>Not run: there is no script engine. Returns the JSON text "null".</summary>
		public Task<string> ExecuteScriptAsync(string javaScript) => Task.FromResult("null");

		internal void OnColorSchemeChanged() => owner.ApplyColors();

		internal void Close() => pending = null;

		private void Start(Request r)
		{
			Stop();            // a new navigation replaces one under way
			pending = r;
			owner.Post(() => Begin(r));
		}

		private void Begin(Request r)
		{
			if (pending != r || owner.IsDisposed) return;

			string uri = r.Kind == Kind.New ? r.Uri : history[r.Target].Uri;
			var args = new CoreWebView2NavigationStartingEventArgs(uri);
			r.Started = true;
			NavigationStarting?.Invoke(this, args);
			if (pending != r) return;   // stopped or replaced from inside the handler

			if (args.Cancel)
			{
				pending = null;
				RaiseCompleted(false, CoreWebView2WebErrorStatus.OperationCanceled);
				return;
			}
			owner.Post(() => Finish(r));
		}

		private void Finish(Request r)
		{
			if (pending != r || owner.IsDisposed) return;
			pending = null;

			Entry entry;
			switch (r.Kind)
			{
				case Kind.New:
					entry = new Entry { Uri = r.Uri, Html = r.Html };
					if (index + 1 < history.Count) history.RemoveRange(index + 1, history.Count - index - 1);
					history.Add(entry);
					index = history.Count - 1;
					break;
				default:
					index = r.Target;
					entry = history[index];
					break;
			}

			entry.Page = entry.Html != null ? PageLoader.FromHtml(entry.Html, entry.Uri) : PageLoader.Load(entry.Uri);
			owner.ShowText(entry.Page.Text);
			RaiseCompleted(entry.Page.IsSuccess, entry.Page.ErrorStatus);
		}

		private void RaiseCompleted(bool success, CoreWebView2WebErrorStatus status)
		{
			if (owner.IsDisposed) return;
			NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(success, status));
		}
	}
}
