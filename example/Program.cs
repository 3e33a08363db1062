/*
 * Runs the plug-in from the command line: the first argument picks opening or editing, and the
 * rest are image paths. It counts files per extension, asks the plug-in for actions in that mode,
 * keeps the first one, then starts every task it gets for all the files, with no progress
 * callback. Exit code is 2 for bad arguments, 1 when no action comes back, else 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PhaseOne.Plugin;

namespace Example {
	// Does the host's part: creates the plug-in, asks it for its action and runs its tasks.
	public static class Program {
		public static int Main(string[] args) {
			if (args.Length < 2 || (args[0] != "open" && args[0] != "edit")) {
				Console.Error.WriteLine("usage: Example open|edit <image>...");
				return 2;
			}
			bool edit = args[0] == "edit";
			string[] files = args.Skip(1).ToArray();

			// The host hands in each extension with the number of files that have it.
			Dictionary<string, int> info = new Dictionary<string, int>();
			foreach (string file in files) {
				string ext = Path.GetExtension(file);
				int count;
				// A missing key leaves count at 0, so a.jpg, b.jpg and c.TIF give .jpg 2 and .TIF
				// 1; the default comparer keeps case apart.
				info.TryGetValue(ext, out count);
				info[ext] = count + 1;
			}

			DalteNia.DalteNia plugin = new DalteNia.DalteNia();
			IEnumerable<PluginAction> actions = edit ? plugin.GetEditingActions(info) : plugin.GetOpenWithActions(info, OpenWithPluginRole.OpenWith);
			// Both a null sequence and an empty one end at exit code 1.
			PluginAction action = actions == null ? null : actions.FirstOrDefault();
			if (action == null) {
				Console.WriteLine("No action: no supported file, or Aldetor was not found.");
				return 1;
			}
			Console.WriteLine("Processing settings: " + plugin.GetProcessingSettingsVisibilityForAction(action));

			foreach (FileHandlingPluginTask task in plugin.GetTasks(action, files)) {
				if (!edit) {
					Console.WriteLine("Opened: " + plugin.StartOpenWithTask(task, null).Success);
					continue;
				}
				PluginActionImageResult res = plugin.StartEditingTask(task, null);
				// A null result only skips this task.
				if (res == null) {
					Console.WriteLine("Nothing was edited.");
					continue;
				}
				foreach (string file in res.Files) {
					Console.WriteLine("Edited: " + file);
				}
				Console.WriteLine("Notifications suppressed: " + res.SupressNotifications);
			}
			return 0;
		}
	}
}
