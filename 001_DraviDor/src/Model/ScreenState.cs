using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DraviDor.ReactiveModel;

namespace DraviDor.Model
{
	/// <summary>
	/// Which screen shows, with the open project and clip, the editor's tab and track, and the
	/// modal dialog on top.
	/// </summary>
	public class ScreenState
	{
		private readonly ProjectsLibrary library;
		private readonly Value<Tuple<ModalDialog, object>> activeDialog = new Value<Tuple<ModalDialog, object>>(Tuple.Create(ModalDialog.None, (object)null));

		public Value<AppScreenType> ScreenType { get; private set; }
		public Project CurrentProject { get; private set; }
		public Clip CurrentClip { get; private set; }
		public ViewState ViewState { get; private set; }
		public DrawingState DrawingState { get; private set; }
		public TabController TabController { get; private set; }
		public ViewModelMessaging ViewModelMessaging { get; private set; }

		public ScreenState(ProjectsLibrary library, CancellationToken lifetime)
		{
			this.library = library;
			ScreenType = new Value<AppScreenType>(AppScreenType.Projects);
			ViewState = new ViewState();
			DrawingState = new DrawingState();
			TabController = new TabController();
			ViewModelMessaging = new ViewModelMessaging(TabController);
		}

		/// <summary>
		/// Playback of the old screen stops first. Project and clip are set before ScreenType, so
		/// its listeners see the new ones.
		/// </summary>
		private void ChangeScreen(AppScreenType screen, Project project, Clip clip)
		{
			ViewModelMessaging.StopAllPlayback();
			CurrentProject = project;
			CurrentClip = clip;
			TabController.ChangeActiveTrack(null);
			ScreenType.Current = screen;
		}

		public void ProjectsScreen()
		{
			ChangeScreen(AppScreenType.Projects, null, null);
		}

		public void ClipsScreen(Project project)
		{
			ChangeScreen(AppScreenType.Clips, project, null);
		}

		public void OpenClip(Clip clip)
		{
			ChangeScreen(AppScreenType.EditClip, CurrentProject, clip);
		}

		/// <summary>
		/// Opens the project at the clip it was saved on, or on the clips screen; a project that
		/// fails to load shows the open-fail dialog with the reason.
		/// </summary>
		public void OpenProject(ProjectPreview preview)
		{
			Project project;
			Clip activeClip;
			try
			{
				project = library.OpenProject(preview, out activeClip);
			}
			catch (Exception ex)
			{
				ShowDialog(ModalDialog.ProjectOpenFail, ex.Message);
				return;
			}

			if (activeClip != null)
				ChangeScreen(AppScreenType.EditClip, project, activeClip);
			else
				ClipsScreen(project);
		}

		public void ChangeToTab(EditorTab tab)
		{
			TabController.ChangeTab(tab);
		}

		public void ChangeToTrack(Track track, Project project)
		{
			TabController.ChangeActiveTrack(track);
		}

		public void ShowDialog(ModalDialog dialog, object arg = null)
		{
			activeDialog.Current = Tuple.Create(dialog, arg);
		}

		public IValueRead<Tuple<ModalDialog, object>> GetActiveDialog()
		{
			return activeDialog;
		}

		public IObservable<Tuple<ModalDialog, object>> ObserveActiveDialog()
		{
			return activeDialog;
		}

		public void ShowSaveFailDialog()
		{
			ShowDialog(ModalDialog.SaveFail);
		}

		public void DismissSaveFailDialog()
		{
			if (activeDialog.Current.Item1 == ModalDialog.SaveFail)
				ShowDialog(ModalDialog.None);
		}

		public void Undo()
		{
			if (CurrentProject != null)
				CurrentProject.CommandBuffer.Undo();
		}

		public void Redo()
		{
			if (CurrentProject != null)
				CurrentProject.CommandBuffer.Redo();
		}

		/// <summary>
		/// Pastes copied drawing objects into the active drawing track, or copied mask shapes onto
		/// the current frame of the active stop-motion track, at the clip's current position.
		/// </summary>
		public void Paste()
		{
			var project = CurrentProject;
			var clip = CurrentClip;
			if (project == null || clip == null)
				return;
			int frame = clip.GetFrameIndex(clip.ThumbPosition.Current);
			var track = TabController.TabState.Current.ActiveTrack;

			var drawingObjects = AppInternalClipboard.Data as List<DrawingObject>;
			var drawingTrack = track as DrawingTrack;
			if (drawingObjects != null && drawingTrack != null)
			{
				project.CommandBuffer.BeginBlock();
				foreach (var copied in drawingObjects)
				{
					var obj = copied.Copy();
					var pose = obj.GetKeyFrame(obj.KeyFrames.Keys.FirstOrDefault());
					obj.KeyFrames.Clear();
					obj.KeyFrames[frame] = pose;
					obj.StartFrame = frame;
					project.CommandBuffer.AddDrawingObject(obj, drawingTrack, () =>
					{
						for (int i = obj.StartFrame; i < obj.StartFrame + obj.FrameSpan; i++)
							ViewModelMessaging.InvalidateThumb(drawingTrack, i);
					});
				}
				project.CommandBuffer.EndBlock();
			}

			var maskShapes = AppInternalClipboard.Data as List<MaskShape>;
			var stopMotionTrack = track as StopMotionTrack;
			if (maskShapes != null && stopMotionTrack != null && frame < stopMotionTrack.Frames.Count)
			{
				var target = stopMotionTrack.Frames[frame];
				project.CommandBuffer.BeginBlock();
				foreach (var shape in maskShapes.OfType<PolygonMaskShape>())
					project.CommandBuffer.AddPolygonMask(target, (PolygonMaskShape)shape.Clone(), () => ViewModelMessaging.InvalidateThumb(stopMotionTrack, frame));
				project.CommandBuffer.EndBlock();
				ViewModelMessaging.InvalidateThumb(stopMotionTrack, frame);
			}
		}
	}
}
