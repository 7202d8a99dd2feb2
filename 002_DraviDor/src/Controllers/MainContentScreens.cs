/*
 * Swaps the main content area whenever the screen type changes. It builds a fresh view and
 * controller for the new screen. Each screen runs under its own cancellation source, which is
 * cancelled before the next screen is built, so the old screen's lifetime ends first.
 */
using System;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using DraviDor.Controllers.DocumentsScreen;
using DraviDor.Controllers.EditorCtrl;
using DraviDor.Controllers.ClipsScreenCtrl;
using DraviDor.Model;
using DraviDor.View;
using DraviDor.View3;
using DraviDor.WpfHelpers;


namespace DraviDor.Controllers
{
	public static class MainContentScreens
	{
		public static void Build(CancellationToken lifetime, MainWindowContent view, ApplicationModel appModel, AppCommands commands, AppQueries queries)
		{
			var curScreenLifetime = new CancellationTokenSource();
			// The lambda captures the variable, not the first source. When the outer lifetime
			// ends, it cancels whichever screen source is current at that moment.
			lifetime.Register(() => curScreenLifetime.Cancel());
			
			appModel.ScreenState.ScreenType.LatestValue(lifetime, a =>
			{
				// The old screen's lifetime must be cancelled before the replacement source is
				// created and the new view is built.
				curScreenLifetime.Cancel();
				curScreenLifetime = new CancellationTokenSource();
				view.contentContainer.Content = ViewForScreen(appModel.ScreenState, curScreenLifetime.Token, appModel, commands, queries);
			});
		}

		private static FrameworkElement ViewForScreen(ScreenState screen, CancellationToken lifetime, ApplicationModel appModel, AppCommands commands, AppQueries queries)
		{
			switch (screen.ScreenType.Current)
			{
				case AppScreenType.Projects:
					DocumentsView docsView = new DocumentsView();
					// Only the view is returned and the controller reference is discarded. The
					// controller is given the screen's lifetime token.
					DocumentsController docsController = new DocumentsController(lifetime, appModel, commands, queries, docsView);
					return docsView;
				case AppScreenType.Clips:
					return BuildClipsView(lifetime, screen.CurrentProject, appModel, commands, queries);
				case AppScreenType.EditClip:
					return BuildEditClipView(lifetime, screen.CurrentProject, screen.CurrentClip, appModel, commands, queries);
				default:
					// An unknown screen type throws rather than leaving the content area empty.
					throw UnexpectedEnumValue.Exception(screen);
			}
		}

		private static FrameworkElement BuildClipsView(CancellationToken lifetime, Project project, ApplicationModel appModel, AppCommands commands, AppQueries queries)
		{
			ProjectClipsView clipsView = new ProjectClipsView();
			ClipsController clipsController = new ClipsController(lifetime, clipsView, project, appModel, commands, queries);
			return clipsView;
		}

		private static FrameworkElement BuildEditClipView(CancellationToken lifetime, Project project, Clip clip, ApplicationModel appModel, AppCommands commands, AppQueries queries)
		{
			ClipView view = new ClipView();
			var ctrlr = new EditorCtrl.EditorScreenController(lifetime, view, project.ProjectId, project, clip, appModel, commands, queries, appModel.ScreenState.ViewState);
			return view;
		}
	}
}
