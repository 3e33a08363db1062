// Stand-in for the host program's plug-in SDK (namespace PhaseOne.Plugin), which no registry
// serves. It has only the types and members that DalteNia and the example use, and holds what
// it is given.
using System;
using System.Collections.Generic;

namespace PhaseOne.Plugin {
	public delegate void ReportProgress(double argProgress);

	public enum OpenWithPluginRole { OpenWith, PostProcess }

	public enum ProcessingSettingsVisibility { Collapsed }

	public interface IFileHandlingPlugin {
		IEnumerable<FileHandlingPluginTask> GetTasks(PluginAction argPluginAction, IEnumerable<string> argFiles);
	}

	public interface IOpenWithPlugin {
		IEnumerable<PluginAction> GetOpenWithActions(IDictionary<string, int> argInfo, OpenWithPluginRole argRole);
		PluginActionOpenWithResult StartOpenWithTask(FileHandlingPluginTask argTask, ReportProgress argProgress);
	}

	public interface IEditingPlugin {
		IEnumerable<PluginAction> GetEditingActions(IDictionary<string, int> argInfo);
		PluginActionImageResult StartEditingTask(FileHandlingPluginTask argPluginTask, ReportProgress argProgress);
	}

	public interface IVariantProcessing {
		ProcessingSettingsVisibility GetProcessingSettingsVisibilityForAction(PluginAction argAction);
	}

	public class PluginAction {
		public string Name { get; }
		public string Id { get; }
		public object Image { get; set; }

		public PluginAction(string argName, string argId) {
			Name = argName;
			Id = argId;
		}
	}

	public class FileHandlingPluginTask {
		public Guid Id { get; }
		public PluginAction Action { get; }
		public IEnumerable<string> Files { get; }

		public FileHandlingPluginTask(Guid argId, PluginAction argAction, IEnumerable<string> argFiles) {
			Id = argId;
			Action = argAction;
			Files = argFiles;
		}
	}

	public class PluginActionImageResult {
		public string[] Files { get; }
		public bool SupressNotifications { get; set; }

		public PluginActionImageResult(string[] argFiles) {
			Files = argFiles;
		}
	}

	public class PluginActionOpenWithResult {
		public bool Success { get; }

		public PluginActionOpenWithResult(bool argSuccess) {
			Success = argSuccess;
		}
	}
}
