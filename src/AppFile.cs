/*
 * Launches a configured program, or the shell's default handler when its path is empty, on files
 * or on a URL. Execute compiles an optional name filter from exts, Scan flattens the given nodes
 * into full paths, and Start runs the program once with all paths or once per path. Execute
 * returns the number of paths handed over, 0 when there was nothing to do, and -1 when a launch
 * threw.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace SYRIREL
{
	public class AppFile
	{
		public string name, path, exts, options;
		public bool bfolder, burl, bmulti;
		public int iconIndex;

		public AppFile()
		{
			this.name = "既定アプリ";
			this.path = this.exts = this.options = "";
			// An empty path makes Start pass the quoted argument straight to Process.Start.
			this.bfolder = this.burl = true;
			this.bmulti = false;
			this.iconIndex = -1;
		}
		public AppFile( string inName, string inPath )
		{
			this.name = inName;
			this.path = inPath;
			this.exts = this.options = "";
			this.bfolder = this.burl = this.bmulti = false;
			this.iconIndex = -1;
		}
		public AppFile( string inPath )
			: this( System.IO.Path.GetFileNameWithoutExtension( inPath ), inPath )
		{}

		public AppFile Copy()
		{
			return new AppFile()
			{
				name = this.name,
				path = this.path,
				exts = this.exts,
				options = this.options,
				bfolder = this.bfolder,
				burl = this.burl,
				bmulti = this.bmulti,
				iconIndex = this.iconIndex
			};
		}

		public int Execute( FileNode[] inFiles )
		{
			if ( inFiles != null && inFiles.Length > 0 )
			{
				System.Text.RegularExpressions.Regex r = CreateRegex( this.exts );
				List<string> paths = new List<string>();
				foreach ( FileNode n in inFiles )
					AppFile.Scan( paths, n, this.bfolder, r );
				// Start succeeds on an empty list, so input that is entirely filtered out returns
				// 0.
				if ( !AppFile.Start( paths, this.path, this.options, this.bmulti ) )
					return -1;
				return paths.Count;
			}
			return 0;
		}
		public int Execute( string inURL )
		{
			if ( inURL.Length > 0 && inURL != "about:blank" )
			{
				if ( !AppFile.Start( this.path, this.options, inURL ) )
					return -1;
				return 1;
			}
			return 0;
		}

		static Regex CreateRegex( string p )
		{
			if ( p.Length > 0 )
			{
				Regex r = new System.Text.RegularExpressions.Regex(
					@"\[(memo|viewer|browser)\]",
					RegexOptions.IgnoreCase
				);
				// Tokens match case-insensitively, so [Viewer] becomes Preference.viewer_exts and
				// [memo] becomes MemoSetTool.all_memo_exts; an empty exts means no filter.
				return MemoSetTool.CreateRegex(
					r.Replace(
						p,
						(m) =>
						{
							switch ( m.Groups[1].Value.ToLower() )
							{
							case "viewer":
								return Preference.viewer_exts;
							case "browser":
								return Preference.browser_exts;
							default:
								return MemoSetTool.all_memo_exts;
							}
						}
					)
				);
			}
			return null;
		}
		/// <summary>
		/// Only file names are filtered; folders are added whole or recursed into, and nodes that
		/// no longer exist are skipped.
		/// </summary>
		static void Scan( List<string> paths, FileNode inNode, bool bfolder, Regex r )
		{
			if ( inNode.Exists )
			{
				if ( inNode.IsFolder )
				{
					if ( bfolder )
						paths.Add( inNode.FullPath );
					else
						foreach ( FileNode n in inNode.Items )
							AppFile.Scan( paths, n, bfolder, r );
				}
				else if ( r == null || r.IsMatch( inNode.FileName ) )
					paths.Add( inNode.FullPath );
			}
		}
		static bool Start( List<string> paths, string p, string o, bool bmulti )
		{
			if ( paths.Count > 0 )
			{
				if ( bmulti )
					return AppFile.Start( p, o, string.Join( "\" \"", paths.ToArray() ) );
				foreach ( string f in paths )
				{
					// When there are more than two paths, separate launches pause 25 ms; the first
					// failure stops the loop.
					if ( paths.Count > 2 )
						Thread.Sleep( 25 );
					if ( !AppFile.Start( p, o, f ) )
						return false;
				}
			}
			return true;
		}
		static bool Start( string p, string o, string f )
		{
			try
			{
				string a = string.Format( "\"{0}\"", f );
				if ( o.Length > 0 )
					a = o + ' ' + a;
				if ( p.Length > 0 )
					Process.Start( p, a );
				else
					Process.Start( a );
				return true;
			}
			catch {}
			return false;
		}
	}
}
