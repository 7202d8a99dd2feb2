/*
 * Sets up the main window. It puts the main content and its controller into the window, creates
 * the dialog controller, and connects shutdown saving, keyboard shortcuts and a title that follows
 * the current project and clip. It also plays a short capture sound each time a frame is captured.
 */
using System;
using System.Threading;
using System.Windows.Input;
using DraviDor.Audio;
using DraviDor.Model;
using DraviDor.View;
using DraviDor.View2;
using DraviDor.View3;
using DraviDor.ViewControllers;

namespace DraviDor.Controllers
{
	public class MainWindowController
	{
		private MainWindow window;
		private ApplicationModel appModel;
		private AppCommands appCommands;
		private AppQueries appQueries;
		private CancellationToken lifetime;
		private MainContentController mainContentController;
		private DialogController dialogController;

		public MainWindowController(CancellationToken lifetime, MainWindow window, ApplicationModel appModel, AppCommands commands, AppQueries queries)
		{
			this.appModel = appModel;
			this.window = window;
			appCommands = commands;
			appQueries = queries;
			this.lifetime = lifetime;
			ICAKeyBindings keybindings = new ICAKeyBindings(appModel, appCommands);
			MainWindowContent mainContent = new MainWindowContent();

			this.window.mainContent.Content = mainContent;
			this.mainContentController = new MainContentController(lifetime, mainContent, appModel, appCommands, appQueries);
			
			dialogController = new DialogController(lifetime, appModel, mainContent, commands);

			RegisterShutdownHandler();
			RegisterKeyBindings(keybindings);
			RegisterWindowTitle(lifetime);
			
			UIAudioPlayer audioPlayer = new UIAudioPlayer();
			// The capture sound is cut off after 0.4 seconds. This subscription takes no lifetime
			// token.
			appModel.ScreenState.ViewModelMessaging.FrameCaptured.Subscribe(a =>
			{
				audioPlayer.Play("/Audio/Clips/Capture.wav", TimeSpan.FromSeconds(0.4));
			});
		}

		private void RegisterShutdownHandler()
		{
			// On closing, the autosave controller is shut down before the app state is saved.
			// Setting Cancel to false lets the close go ahead.
			EventLifetime.ListenWithDelegate(this.lifetime, window, "Closing", new System.ComponentModel.CancelEventHandler((s, e) =>
			{
				appModel.AutosaveController.Shutdown();
				ApplicationStateIO.SaveAppState(appModel.ScreenState);
				e.Cancel = false;
			}));
		}

		private void RegisterKeyBindings(ICAKeyBindings bindings)
		{
			window.KeyDown += (s, e) =>
			{
				// Keys typed into a TextBox are ignored so that typing does not trigger shortcuts.
				// Global bindings always get the key; editor bindings get it only on the EditClip
				// screen.
				if (!(e.OriginalSource is System.Windows.Controls.TextBox))
				{
					bindings.GlobalBindings.KeyPressed(e.Key, Keyboard.Modifiers);
					if (appModel.ScreenState.ScreenType.Current == AppScreenType.EditClip)
					{
						bindings.EditorScreenBindings.KeyPressed(e.Key, Keyboard.Modifiers);
					}
				}
			};
			window.KeyUp += (s, e) =>
			{
				if (!(e.OriginalSource is System.Windows.Controls.TextBox))
				{
					bindings.GlobalBindings.KeyReleased(e.Key);
					if (appModel.ScreenState.ScreenType.Current == AppScreenType.EditClip)
					{
						bindings.EditorScreenBindings.KeyReleased(e.Key);
					}
				}
			};
		}

		private void RegisterWindowTitle(CancellationToken lifetime)
		{
			ScreenState ss = this.appModel.ScreenState;
			ss.ScreenType.Subscribe(a =>
			{
				// The title is rebuilt only when the screen type changes. The clip name is its
				// value at that moment.
				var projectName = ss.CurrentProject == null ? null : ss.CurrentProject.ProjectName;
				var clipName = ss.CurrentClip == null ? null : ss.CurrentClip.Name.Current;
				window.Title = GetTitleText(projectName, clipName);
			}, lifetime);
		}

		private static string GetTitleText(string projectName, string clipName)
		{
			// For example, project "Trip" and clip "Intro" give the application title followed by
			// " - Trip - Intro". A clip name is ignored when there is no project.
			string title = ApplicationConstants.SkuSettings.ApplicationTitle;
			if (projectName != null)
			{
				title += " - " + projectName;
				if (clipName != null)
				{
					title += " - " + clipName;
				}
			}
			return title;
		}
	}
}
