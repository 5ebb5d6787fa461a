// Stand-in for WebView2, written for SYRIREL: no browser engine behind it.
// The WebView2 control is a plain UserControl holding a read-only, multi-line TextBox
// that shows the text of the page CoreWebView2 has loaded. It has the members
// src/BrowserPanelClass.cs calls and sets (including in its InitializeComponent).
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
	/// <summary>Set (to null) by the panel's designer code; it carries nothing here.</summary>
	public class CoreWebView2CreationProperties
	{
	}

	public class WebView2 : UserControl, ISupportInitialize
	{
		private readonly TextBox view;
		private readonly Font baseFont;
		private CoreWebView2 core;
		private Color background = Color.White;
		private double zoom = 1.0;

		public WebView2()
		{
			baseFont = Font;
			view = new TextBox
			{
				Multiline = true,
				AutoSize = false,
				ReadOnly = true,
				WordWrap = true,
				ScrollBars = ScrollBars.Vertical,
				BorderStyle = BorderStyle.None,
				Dock = DockStyle.Fill,
			};
			// A UserControl, not a bare Control: under Mono a Fill-docked TextBox in a bare
			// Control kept its one-line height until the first resize.
			AutoScaleMode = AutoScaleMode.None;
			Padding = new Padding(4, 2, 0, 0);
			Controls.Add(view);
			ApplyColors();
		}

		/// <summary>Null until EnsureCoreWebView2Async has run.</summary>
		[Browsable(false)]
		public CoreWebView2 CoreWebView2 => core;

		/// <summary>Raised (IsSuccess true) by EnsureCoreWebView2Async, once CoreWebView2 is set.</summary>
		public event EventHandler<CoreWebView2InitializationCompletedEventArgs> CoreWebView2InitializationCompleted;

		/// <summary>
		/// Makes CoreWebView2 and raises CoreWebView2InitializationCompleted before the
		/// returned (already completed) task is seen. Later calls do nothing.
		/// </summary>
		public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
		{
			if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
			if (core != null) return Task.FromResult(0);

			Action init = () =>
			{
				if (core != null) return;
				core = new CoreWebView2(this, environment);
				ApplyColors();
				CoreWebView2InitializationCompleted?.Invoke(this, new CoreWebView2InitializationCompletedEventArgs(true, null));
			};
			// The real WebView2 control starts its browser process and raises
			// CoreWebView2InitializationCompleted later, after this method has returned. This stub
			// raises it at once and returns a task that is already complete.
			if (InvokeRequired) Invoke(init); else init();
			return Task.FromResult(0);
		}

		/// <summary>URI of the page shown (about:blank before the first navigation); null before initialisation.</summary>
		[Browsable(false)]
		public Uri Source => core == null ? null : new Uri(core.Source);

		[Browsable(false)]
		public bool CanGoBack => core != null && core.CanGoBack;

		[Browsable(false)]
		public bool CanGoForward => core != null && core.CanGoForward;

		public void GoBack() => core?.GoBack();
		public void GoForward() => core?.GoForward();
		public void Reload() => core?.Reload();
		public void Stop() => core?.Stop();

		/// <summary>Kept only: dropping files on the page does nothing here.</summary>
		public bool AllowExternalDrop { get; set; } = true;

		/// <summary>Kept only.</summary>
		[Browsable(false)]
		public CoreWebView2CreationProperties CreationProperties { get; set; }

		/// <summary>Background of the text area when the colour scheme is not Dark.</summary>
		public Color DefaultBackgroundColor
		{
			get => background;
			set
			{
				background = value;
				ApplyColors();
			}
		}

		/// <summary>Scales the text's font.</summary>
		public double ZoomFactor
		{
			get => zoom;
			set
			{
				if (!(value > 0)) throw new ArgumentOutOfRangeException(nameof(value));
				zoom = value;
				view.Font = new Font(baseFont.FontFamily, (float)(baseFont.Size * zoom), baseFont.Style, baseFont.Unit);
			}
		}

		void ISupportInitialize.BeginInit() { }
		void ISupportInitialize.EndInit() { }

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			if (view.CanFocus) view.Focus();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				core?.Close();
				core = null;
			}
			base.Dispose(disposing);
		}

		// ---- used by CoreWebView2 ----------------------------------------------

		internal void ShowText(string text)
		{
			view.Text = (text ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", "\r\n");
			view.SelectionStart = 0;
			view.SelectionLength = 0;
		}

		internal void ApplyColors()
		{
			bool dark = core != null && core.Profile.PreferredColorScheme == CoreWebView2PreferredColorScheme.Dark;
			Color back = background.A == 255 ? background : Color.White;   // a TextBox cannot be transparent
			view.BackColor = dark ? Color.FromArgb(32, 32, 32) : back;
			view.ForeColor = dark ? Color.FromArgb(230, 230, 230) : Color.Black;
			BackColor = view.BackColor;
		}

		/// <summary>
		/// Runs <paramref name="action"/> later on the UI thread: through the control's
		/// handle when it has one, else through the WinForms synchronization context;
		/// with neither, at once.
		/// </summary>
		internal void Post(Action action)
		{
			if (IsDisposed) return;
			Action guarded = () => { if (!IsDisposed) action(); };
			if (IsHandleCreated)
				BeginInvoke(guarded);
			else if (SynchronizationContext.Current is WindowsFormsSynchronizationContext ctx)
				ctx.Post(_ => guarded(), null);
			else
				guarded();
		}
	}
}
