using System;
using System.IO;
using System.Linq;
using System.Threading;
using DraviDor.Model;

namespace DraviDor.NewExporting
{
	/// <summary>
	/// Exports each clip of the project into its own video file in one folder, one clip after the
	/// other. Call on the UI thread, as for SingleVideoExporter.
	/// </summary>
	public class ClipsExporter
	{
		private ApplicationModel model;

		public ClipsExporter(ApplicationModel model)
		{
			this.model = model;
		}

		/// <summary>
		/// Files are named by clip number and clip name, for example "1 Clip 1.wmv". Progress runs
		/// from 0 to 1 over all clips; complete gets the first clip's file and is not called after
		/// the export was cancelled.
		/// </summary>
		public void ExportClips(CancellationToken cancel, Project project, string folder, int width, int height, ExportVideoFormat format, Action<double> progress, Action<string> complete)
		{
			var renderController = model.MediaRendering.RenderController;
			bool showWatermark = !model.RegistrationConfig.IsRegistered();
			string extension = format == ExportVideoFormat.Asf ? ".wmv" : ".avi";

			var clips = project.Clips.ToList();
			var files = clips.Select((clip, index) =>
				Path.Combine(folder, string.Concat(((index + 1) + " " + clip.Name.Current).Split(Path.GetInvalidFileNameChars())) + extension)).ToList();

			Action<int> exportClip = null;
			exportClip = index =>
			{
				if (index == clips.Count)
				{
					complete(files.FirstOrDefault());
					return;
				}

				Clip clip = clips[index];
				SingleVideoExporter.Encode(cancel, files[index], width, height, format, project.Fps.Current, clip.Duration(),
					AudioPlayback.GetClipAudioStream16(project, clip),
					(target, offset) => renderController.RenderClipFrame(target, project, clip, clip.GetFrameIndex(offset), showWatermark),
					x => progress((index + x) / clips.Count),
					() => exportClip(index + 1));
			};
			exportClip(0);
		}
	}
}
