/*
 * Wires the main window content to the application model. Menu items open modal dialogs, and the
 * register item is shown only while the app is unregistered. A timer polls for updates and shows
 * an update button. A navigation button moves one screen back. The constructor sets the crossfade
 * transition and registers all handlers before MainContentScreens.Build fills the content area.
 */
using System;
using System.Diagnostics;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DraviDor.Model;
using DraviDor.View;
using DraviDor.View3;
using DraviDor.WpfHelpers;
using Transitionals.Controls;
using XamlTranslate;

namespace DraviDor.Controllers
{
	public class MainContentController
	{
		private CancellationToken lifetime;
		private MainWindowContent view;
		private ApplicationModel appModel;
		private AppCommands commands;
		
		public MainContentController(CancellationToken lifetime, MainWindowContent view, ApplicationModel appModel, AppCommands commands, AppQueries queries)
		{
			this.lifetime = lifetime;
			this.view = view;
			this.appModel = appModel;
			this.commands = commands;

			// Screen swaps made by MainContentScreens through contentContainer.Content crossfade
			// with this transition.
			view.contentContainer.Transition = new CrossfadeTransition();

			RegisterUserActions();
			RegisterUpdates();
			RegisterNavButton();

			MainContentScreens.Build(lifetime, view, appModel, commands, queries);
		}

		private void RegisterUserActions()
		{
			view.manualMenuItem.WhenClicked(lifetime, () =>
			{
				SkuSpecificActions.ShowManual();
			});
			
			view.updatesMenuItem.WhenClicked(lifetime, () =>
			{
				appModel.ScreenState.ShowDialog(ModalDialog.CheckForUpdates, null);
			});
			view.settingsMenuItem.WhenClicked(lifetime, () =>
			{
				appModel.ScreenState.ShowDialog(ModalDialog.UserSettings, null);
			});
			view.aboutMenuItem.WhenClicked(lifetime, () =>
			{
				appModel.ScreenState.ShowDialog(ModalDialog.About, null);
			});
			view.projectSettingsMenuItem.WhenClicked(lifetime, () =>
			{
				appModel.ScreenState.ShowDialog(ModalDialog.ProjectSettings, null);
			});
			view.exportMenuItem.WhenClicked(lifetime, () =>
			{
				// Export is the only dialog here that receives an argument: the project currently
				// shown.
				appModel.ScreenState.ShowDialog(ModalDialog.Export, appModel.ScreenState.CurrentProject);
			});
			view.registerMenuItem.WhenClicked(lifetime, () =>
			{
				// The click re-checks registration, so the dialog does not open once the app is
				// registered.
				if (! appModel.RegistrationConfig.IsRegistered())
				{
					appModel.ScreenState.ShowDialog(ModalDialog.Registration, null);
				}
			});
			// The project menu is visible only on the Clips and EditClip screens, which have a
			// current project.
			appModel.ScreenState.ScreenType.LatestValue(lifetime, screenType =>
			{
				bool screenShowsProject = screenType == AppScreenType.Clips || screenType == AppScreenType.EditClip;
				view.projectMenuItem.Visibility = screenShowsProject ? Visibility.Visible : Visibility.Collapsed;
			});
			this.appModel.RegistrationConfig.CurrentRegistrationState.Listen(lifetime, () =>
			{
				bool showRegister = ! appModel.RegistrationConfig.IsRegistered();
				view.registerMenuItem.Visibility = showRegister ? Visibility.Visible : Visibility.Collapsed;
			});
		}
		
		private void RegisterUpdates()
		{
			// The timer callback and the click handler share this captured variable. It stays null
			// until the first check reports back.
			string updateDownloadUrl = null;

			// Because fireInitial is false, the first check runs about 30 seconds after startup,
			// then every 30 seconds.
			SimpleTimers.Every(lifetime, TimeSpan.FromSeconds(30), fireInitial: false, action: delegate
			{
				UpdateChecker.Check(result =>
				{
					view.updateButton.Visibility = result.Status == UpdateStatus.UpdateAvailable
						? Visibility.Visible
						: Visibility.Collapsed;
					updateDownloadUrl = result.DownloadUrl;
				});
			});
			view.updateButton.WhenClicked(lifetime, () =>
			{
				// Clicks before any check has returned a download URL do nothing.
				if (updateDownloadUrl != null)
				{
					Process.Start(updateDownloadUrl);
				}
			});
		}

		private void RegisterNavButton()
		{
			ScreenState ss = appModel.ScreenState;
			Action refreshNavText = () =>
			{
				view.navButton.Content = GetNavText(ss.ScreenType.Current);
				view.navButton.Visibility = GetNavVisibility(ss.ScreenType.Current);
			};
			
			// The text is translated, so it is rebuilt when the UI language changes as well as
			// when the screen changes.
			ss.ViewState.CurUILanguage.LatestValue(lifetime, a =>
			{
				refreshNavText();
			});
			ss.ScreenType.LatestValue(lifetime, a =>
			{
				refreshNavText();
			});

			view.navButton.Click += (a, b) =>
			{
				// From Clips, the autosave finishes before the projects screen is shown. From
				// EditClip, the user returns to the current project's clips. On Projects the
				// button is hidden and a click does nothing.
				if (ss.ScreenType.Current == AppScreenType.Clips)
				{
					appModel.AutosaveController.DoSave(() =>
					{
						ss.ProjectsScreen();
					});
				}
				else if (ss.ScreenType.Current == AppScreenType.EditClip)
				{
					ss.ClipsScreen(ss.CurrentProject);
				}
			};
		}

		private Visibility GetNavVisibility(AppScreenType screenType)
		{
			switch (screenType)
			{
				case AppScreenType.Projects:
					return Visibility.Collapsed;
				default:
					return Visibility.Visible;
			}
		}

		private string GetNavText(AppScreenType screenType)
		{
			switch (screenType)
			{
				case AppScreenType.Projects:
					return "";
				case AppScreenType.Clips:
					return "< " + TranslationManager.TranslateString("NavigationProjects");
				case AppScreenType.EditClip:
					return "< " + TranslationManager.TranslateString("NavigationClips");
				default:
					// Any screen type without a case here throws instead of showing a blank label.
					throw UnexpectedEnumValue.Exception(screenType);
			}
		}
	}
}
