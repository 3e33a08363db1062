/*
 * Hands image files from the host to an external program found on disk, as an editing action and
 * as an open-with action. The constructor loads an icon and looks for the program's executable; if
 * none is found, the shared action stays null and neither getter offers it. Editing runs the
 * program, waits for it, and reads the resulting file paths from its standard output. Open-with
 * only launches the program with the files and does not wait. Both paths pass on only files whose
 * extension is in the supported set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Microsoft.Win32;
using PhaseOne.Plugin;

namespace DalteNia {
	public class DalteNia : IOpenWithPlugin, IEditingPlugin, IVariantProcessing, IFileHandlingPlugin {
		/// <summary>
		/// Lowercase extensions without the dot; callers lowercase keys and strip the dot before
		/// lookup.
		/// </summary>
		private static readonly HashSet<string> supportedFormats = new HashSet<string> {"png", "jpg", "jpe", "jpeg", "tif", "tiff"};
		private static readonly char[] trimdot = {'.'};
		/// <summary>
		/// One default char, so it holds '\0', the separator in the editor's output.
		/// </summary>
		private static readonly char[] arrnull = new char[1];

		private readonly System.Windows.Media.Imaging.BitmapImage img;

		private readonly PluginAction aldetorAction;
		private readonly string aldetorPath;

		public DalteNia() {
			// File.Open throws if the icon is absent, so construction fails.
			img = getImage(Environment.CurrentDirectory + "/icon.png");

			aldetorPath = GetAldetorPath();
			// A null path leaves aldetorAction null, which both action getters check.
			if (aldetorPath == null) {
				return;
			}
			
			aldetorAction = new PluginAction("Aldetor", "aldetor");
			aldetorAction.Image = img;
		}

		private System.Windows.Media.Imaging.BitmapImage getImage (string argPath) {
			Stream stream = File.Open(argPath, System.IO.FileMode.Open, FileAccess.Read, FileShare.Read);
			var img = new System.Windows.Media.Imaging.BitmapImage();
			img.BeginInit();
			img.StreamSource = stream;
			// Loaded whole at EndInit, so the file can be closed at once.
			img.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
			img.EndInit();
			stream.Dispose();
			return img;
		}

		/// <summary>
		/// Yields the PathGui value only if it is a string naming an existing file; `as` turns
		/// other value types into null.
		/// </summary>
		private static string GetAldetorPath(RegistryKey k) {
			RegistryKey key = k.OpenSubKey(@"Software\Aldetor");
			if (key == null) {
				return null;
			}
			string str = key.GetValue("PathGui") as string;
			key.Close();
			return !File.Exists(str) ? null : str;
		}

		/// <summary>
		/// Search order is current user, then local machine, then the fixed install location.
		/// </summary>
		private static string GetAldetorPath() {
			string aldetorPath = GetAldetorPath(Registry.CurrentUser);
			if (aldetorPath != null) {
				return aldetorPath;
			}
			aldetorPath = GetAldetorPath(Registry.LocalMachine);
			if (aldetorPath != null) {
				return aldetorPath;
			}
			aldetorPath = @"C:\Program Files\Aldetor\Aldetor.exe";
			return !File.Exists(aldetorPath) ? null : aldetorPath;
		}

		public IEnumerable<PluginAction> GetEditingActions(IDictionary<string, int> argInfo) {
			// Offered for any file mix; unsupported files are filtered out in StartEditingTask.
			return aldetorAction == null ? null : new[]{aldetorAction};
		}

		/// <summary>
		/// Keys are extensions and values are counts, e.g. {".JPG": 2} trims to "jpg" and matches,
		/// while a zero count is ignored.
		/// </summary>
		private static bool haveSupportedFormats(IDictionary<string, int> argInfo) {
			foreach (KeyValuePair<string, int> pair in argInfo) {
				if (pair.Value <= 0) {
					continue;
				}
				if (!supportedFormats.Contains(pair.Key.TrimStart(trimdot).ToLower())) {
					continue;
				}
				return true;
			}
			return false;
		}

		public IEnumerable<PluginAction> GetOpenWithActions(IDictionary<string, int> argInfo, OpenWithPluginRole argRole) {
			// Never offered in the PostProcess role.
			return aldetorAction != null && argRole != OpenWithPluginRole.PostProcess && haveSupportedFormats(argInfo) ? new[] {aldetorAction} : null;
		}

		/// <summary>
		/// Text after the last dot is the extension, so "x.v1/photo.TIFF" yields "tiff"; a name
		/// with no dot is skipped.
		/// </summary>
		private string[] addFileList(IEnumerable<string> files, StringBuilder b) {
			List<string> l = new List<string>();
			foreach (string elem in files) {
				int idx = elem.LastIndexOf('.');
				if (idx < 0) {
					continue;
				}
				if (!supportedFormats.Contains(elem.Substring(idx + 1).ToLower())) {
					continue;
				}
				// append quoted filename
				b.Append(" \"");
				b.Append(elem);
				b.Append('"');
				l.Add(elem);
			}
			return l.ToArray();
		}

		public PluginActionImageResult StartEditingTask(FileHandlingPluginTask argPluginTask, ReportProgress argProgress) {
			// The edit flags come before the quoted file list.
			StringBuilder cmdline = new StringBuilder("--plugin-co --edit");
			string[] lis = addFileList(argPluginTask.Files, cmdline);
			
			// With no supported file the program is not run.
			if (lis.Length <= 0) {
				return null;
			}

			using (Process p = new Process()) {
				p.StartInfo.FileName = aldetorPath;
				p.StartInfo.Arguments = cmdline.ToString();
				p.StartInfo.UseShellExecute = false;
				p.StartInfo.RedirectStandardOutput = true;
				p.StartInfo.StandardOutputEncoding = Encoding.UTF8;
				if (!p.Start()) {
					return null;
				}
				// Output is read fully before WaitForExit so a full pipe cannot stall the child.
				var output = p.StandardOutput.ReadToEnd();
				if (output.Length == 0) {
					lis = new string[0];
				} else {
					// Trailing separators are trimmed first, so "a.tif\0b.tif\0" gives two paths,
					// not a blank third.
					lis = output.TrimEnd(arrnull).Split(arrnull);
				}
				p.WaitForExit();
			}

			PluginActionImageResult res = new PluginActionImageResult(lis);
			if (lis.Length == 0) {
				// No returned paths means nothing was produced, so the host is told not to notify.
				res.SupressNotifications = true;
			}
			return res;
		}

		public PluginActionOpenWithResult StartOpenWithTask(FileHandlingPluginTask argTask, ReportProgress argProgress) {
			StringBuilder cmdline = new StringBuilder();
			string[] lis = addFileList(argTask.Files, cmdline);
			if (lis.Length <= 0) {
				return new PluginActionOpenWithResult(false);
			}

			// Process.Start returns null when no new process starts; the handle is disposed
			// without waiting.
			using (Process p = Process.Start(aldetorPath, cmdline.ToString())) {
				if (p == null) {
					return new PluginActionOpenWithResult(false);
				}
			}


			return new PluginActionOpenWithResult(true);
		}

		public IEnumerable<FileHandlingPluginTask> GetTasks(PluginAction argPluginAction, IEnumerable<string> argFiles) {	
			// All files go into one task under a fresh id.
			return new[] { new FileHandlingPluginTask(Guid.NewGuid(), argPluginAction, argFiles) };
		}

		public ProcessingSettingsVisibility GetProcessingSettingsVisibilityForAction (PluginAction argAction) {
			return ProcessingSettingsVisibility.Collapsed;
		}
	}
}
