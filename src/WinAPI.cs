/*
 * Provides small platform helpers meant to behave the same on Windows and Mono: a natural-order
 * string comparison, key lock state, sounds that are skipped on Mono without an audio card,
 * associated icons, and an image copy for Mono drawing. Window activation prefers the managed Form
 * and falls back to user32 calls wrapped in try/catch. The running-instance markers are temp files
 * named from a hash of the settings path. Each file holds the process id and a value, so
 * GetPreviousProcess can find another live instance.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Media;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SYRIREL
{
	// Windows API に相当する処理（Windows 以外でも同じ結果になるように）
	public static class WinAPI
	{
		[DllImport( "user32.dll" )]
		private static extern bool ShowWindow( IntPtr hWnd, int nCmdShow );
		[DllImport( "user32.dll", EntryPoint = "SetForegroundWindow" )]
		private static extern bool NativeSetForegroundWindow( IntPtr hWnd );

		// 自然順の比較（数字は値で，大文字小文字は区別しない）
		public static int CompareString( string x, string y )
		{
			// Example: "file9" against "file10". The letters match, then the digit runs "9" and
			// "10" have lengths 1 and 2, so the result is -1 and file9 sorts first.
			int i = 0, j = 0;
			while ( i < x.Length && j < y.Length )
			{
				if ( char.IsDigit( x[i] ) && char.IsDigit( y[j] ) )
				{
					int si = i, sj = j;
					while ( i < x.Length && char.IsDigit( x[i] ) ) i++;
					while ( j < y.Length && char.IsDigit( y[j] ) ) j++;
					// Leading zeros are dropped, so "a01" equals "a1" at this step, and "000"
					// trims to "" and equals "0".
					string nx = x.Substring( si, i - si ).TrimStart( '0' ), ny = y.Substring( sj, j - sj ).TrimStart( '0' );
					// A longer digit run means a larger number. Equal lengths compare digit by
					// digit, so no number is parsed and long runs cannot overflow.
					int c = ( nx.Length != ny.Length ) ? nx.Length - ny.Length : string.CompareOrdinal( nx, ny );
					if ( c != 0 ) return Math.Sign( c );
				}
				else
				{
					// Non-digits compare one character at a time, culture-aware and ignoring case.
					int c = string.Compare( x, i, y, j, 1, StringComparison.CurrentCultureIgnoreCase );
					if ( c != 0 ) return Math.Sign( c );
					i++;
					j++;
				}
			}
			// When one string is a prefix of the other, the one with characters left sorts after,
			// e.g. "ab" against "abc" gives -1.
			return Math.Sign( ( x.Length - i ) - ( y.Length - j ) );
		}

		// キーのロック状態（Mono は CapsLock, NumLock, ScrollLock 以外を扱えないので false）
		public static bool IsKeyLocked( Keys key )
		{
			try
			{
				return Control.IsKeyLocked( key );
			}
			catch ( NotSupportedException )
			{
				// Where a key cannot be queried, it is reported as not locked.
				return false;
			}
		}

		// Mono で動いているか
		private static readonly bool mono = Type.GetType( "Mono.Runtime" ) != null;

		// Mono の SystemSounds は音声デバイスがないとスレッドプールを数秒ふさぐので，その時は鳴らさない
		private static readonly bool sound = !mono || Directory.Exists( "/proc/asound/card0" );

		public static void SoundError()
		{
			if ( sound ) SystemSounds.Beep.Play();
		}

		public static void SoundSuccess()
		{
			if ( sound ) SystemSounds.Asterisk.Play();
		}

		// 関連付けられたアイコン（16x16，取れない時は空白）
		public static Image ExtractAssociatedIcon( string path )
		{
			// On any failure the blank 16x16 bitmap is returned. The caller owns the returned
			// bitmap in either case.
			Bitmap bmp = new Bitmap( 16, 16 );
			try
			{
				using ( Icon icon = Icon.ExtractAssociatedIcon( path ) )
				using ( Graphics g = Graphics.FromImage( bmp ) )
				{
					g.DrawIcon( icon, new Rectangle( 0, 0, 16, 16 ) );
				}
			}
			catch
			{
			}
			return bmp;
		}

		// 画面に描ける画像（Mono の libgdiplus は MIT-SHM のある X サーバーで，アルファのない RGB の画像を等倍だと何も描かないので ARGB の写しにする）
		public static Image DrawableImage( Image image )
		{
			// On Windows, and for alpha or indexed formats, the same image comes back. Otherwise
			// the input is disposed and a copy is returned, so callers must keep only the return
			// value.
			if ( !mono || Image.IsAlphaPixelFormat( image.PixelFormat ) || ( image.PixelFormat & System.Drawing.Imaging.PixelFormat.Indexed ) != 0 )
			{
				return image;
			}
			Bitmap bmp = new Bitmap( image );
			// The source resolution is copied so the copy keeps its physical size.
			if ( image.HorizontalResolution > 0 && image.VerticalResolution > 0 )
			{
				bmp.SetResolution( image.HorizontalResolution, image.VerticalResolution );
			}
			image.Dispose();
			return bmp;
		}

		// ウィンドウを前面に
		public static void SetForegroundWindow( IntPtr hWnd )
		{
			Form f = Control.FromHandle( hWnd ) as Form;
			if ( f != null )
			{
				f.Activate();
				return;
			}
			try
			{
				// Any failure of the native call, such as the library being unavailable, is
				// swallowed.
				NativeSetForegroundWindow( hWnd );
			}
			catch
			{
			}
		}

		// 最小化されていれば元に戻して前面に
		public static void WakeupWindow( IntPtr hWnd )
		{
			Form f = Control.FromHandle( hWnd ) as Form;
			// A minimized managed form is restored first. A form that is not minimized is only
			// brought forward.
			if ( f != null && f.WindowState == FormWindowState.Minimized )
			{
				f.WindowState = FormWindowState.Normal;
			}
			else if ( f == null )
			{
				try
				{
					ShowWindow( hWnd, 9 );	// SW_RESTORE
				}
				catch
				{
				}
			}
			SetForegroundWindow( hWnd );
		}

		#region 起動中のプロセスの印（設定ファイルごとに一つ）

		private static string PropFile( string name )
		{
			// Lowercasing makes the key case-insensitive. X8 writes a negative hash as its
			// eight-digit two's-complement hex.
			return Path.Combine( Path.GetTempPath(), string.Format( "SYRIREL-{0:X8}.run", name.ToLowerInvariant().GetHashCode() ) );
		}

		public static void SetProp( IntPtr hWnd, string name, int value )
		{
			// The file holds two lines: the process id, then the value.
			File.WriteAllText( PropFile( name ), string.Format( "{0}\n{1}", Process.GetCurrentProcess().Id, value ) );
		}

		public static void RemoveProp( IntPtr hWnd, string name )
		{
			File.Delete( PropFile( name ) );
		}

		// 起動中の別の SYRIREL のウィンドウ（same: 同じ設定ファイルのもののみ）
		public static IntPtr GetPreviousProcess( bool same )
		{
			// With same set, only this settings file's marker is checked; otherwise every marker
			// in the temp folder is.
			string[] files = same ? new string[] { PropFile( Preference.path_file_pref ) }
				: Directory.GetFiles( Path.GetTempPath(), "SYRIREL-*.run" );
			foreach ( string file in files )
			{
				try
				{
					string[] s = File.ReadAllText( file ).Split( '\n' );
					int pid = int.Parse( s[0] );
					// The caller's own process and exited processes are skipped. A missing process
					// or an unreadable file throws, which moves on to the next file.
					if ( pid != Process.GetCurrentProcess().Id && !Process.GetProcessById( pid ).HasExited )
					{
						return new IntPtr( long.Parse( s[1] ) );
					}
				}
				catch
				{
				}
			}
			// Returned when no other live instance was found.
			return IntPtr.Zero;
		}

		#endregion
	}
}
