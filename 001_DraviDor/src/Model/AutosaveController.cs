/*
 * Saves the open project on a dispatcher timer and switches to a retry mode after a failure. The
 * mode and a pending continuation share one Value, and its subscriber swaps the standard and retry
 * timers and shows or hides the save-fail dialog. A successful retry returns to standard mode and
 * then runs the continuation, which for a failed manual save is the caller's afterSave. Shutdown
 * stops both timers and makes one last save, ignoring errors.
 */
using System;
using System.Windows.Threading;
using DraviDor.ReactiveModel;

namespace DraviDor.Model
{
	public class AutosaveController
	{
		public IValueRead<string> CurrentSaveError { get { return lastSaveError; } }
		public IValueRead<int> NumberOfSaveFails { get { return consecutiveAutosaveFails; } }

		private bool doneFinalSave;

		private readonly DispatcherTimer autoSaveTimer;
		private readonly DispatcherTimer autoSaveRetryTimer;

		private readonly ScreenState screenState;
		private readonly ProjectsLibrary library;

		private enum AutosaveMode
		{
			Standard,
			Retry
		}

		private readonly Value<int> consecutiveAutosaveFails = new Value<int>(0);
		private readonly Value<string> lastSaveError = new Value<string>("");
		/// <summary>
		/// Item2 is what runs once a retry save succeeds; standard mode always carries null here.
		/// </summary>
		private readonly Value<Tuple<AutosaveMode, Func<Unit>>> autosaveModeAndContinuation = new Value<Tuple<AutosaveMode, Func<Unit>>>(new Tuple<AutosaveMode, Func<Unit>>(AutosaveMode.Standard, null));

		public AutosaveController(ScreenState screenState, ProjectsLibrary library)
		{
			this.screenState = screenState;
			this.library = library;

			// Autosave
			autoSaveTimer = new DispatcherTimer();
			autoSaveTimer.Interval = ApplicationConstants.AutosaveInterval;
			autoSaveTimer.Tick += autoSaveTimer_Tick;

			autoSaveRetryTimer = new DispatcherTimer();
			autoSaveRetryTimer.Interval = ApplicationConstants.AutosaveRetryInterval;
			autoSaveRetryTimer.Tick += autoSaveRetryTimer_Tick;

			autoSaveTimer.Start();

			// On each mode change it reports, the Value starts one timer, stops the other and
			// toggles the dialog.
			autosaveModeAndContinuation.Subscribe(x =>
			{
				if (x.Item1 == AutosaveMode.Standard)
				{
					autoSaveRetryTimer.Stop();
					autoSaveTimer.Start();
					screenState.DismissSaveFailDialog();
				}
				else
				{
					autoSaveTimer.Stop();
					autoSaveRetryTimer.Start();
					screenState.ShowSaveFailDialog();
				}
			});
		}

		private void SaveOpenProject()
		{
			// Nothing is saved while the projects screen is shown.
			if (screenState.ScreenType.Current != AppScreenType.Projects)
			{
				Project project = screenState.CurrentProject;
				Clip clip = screenState.CurrentClip;
				library.SaveProject(project, clip);
			}
		}

		void autoSaveRetryTimer_Tick(object sender, EventArgs e)
		{
			DoAutoSave();
		}

		void autoSaveTimer_Tick(object sender, EventArgs e)
		{
			DoAutoSave();
		}

		private void DoAutoSave()
		{
			try
			{
				SaveOpenProject();

				// Standard mode is restored before the continuation runs. If the continuation
				// throws, the catch below counts it as a first failure and enters retry again with
				// a no-op continuation.
				consecutiveAutosaveFails.Current = 0;
				if (autosaveModeAndContinuation.Current.Item1 == AutosaveMode.Retry)
				{
					Func<Unit> continuation = autosaveModeAndContinuation.Current.Item2;
					autosaveModeAndContinuation.Current = new Tuple<AutosaveMode, Func<Unit>>(AutosaveMode.Standard, null);
					continuation();// this is probably an evil re-entrant point.... definitely might throw an exception.
				}
			}
			catch (Exception ex)
			{
				consecutiveAutosaveFails.Current++;
				lastSaveError.Current = ex.Message;

				// Only a first failure in standard mode enters retry; later failures while
				// retrying just raise the count and update the message.
				if (consecutiveAutosaveFails.Current == 1 && autosaveModeAndContinuation.Current.Item1 == AutosaveMode.Standard)
				{
					autosaveModeAndContinuation.Current = new Tuple<AutosaveMode, Func<Unit>>(AutosaveMode.Retry, () => { return Unit.unit; });
				}
			}
		}

		public void DoSave(Action afterSave)
		{
			try
			{
				SaveOpenProject();
			}
			catch (Exception ex)
			{
				// A failed manual save holds afterSave back until a retry save succeeds; a
				// successful save runs it at once.
				consecutiveAutosaveFails.Current = 1;
				lastSaveError.Current = ex.Message;
				autosaveModeAndContinuation.Current = new Tuple<AutosaveMode, Func<Unit>>(AutosaveMode.Retry, () =>
				{
					afterSave();
					return Unit.unit;
				});
				return;
			}
			afterSave();
		}

		public void DiskIOError()
		{
			// Only the count changes; the mode and timers stay as they are.
			consecutiveAutosaveFails.Current = 3;
		}

		public void Shutdown()
		{
			// After the first call, later Shutdown calls do nothing.
			if (doneFinalSave)
			{
				return;
			}

			autoSaveTimer.Stop();
			autoSaveRetryTimer.Stop();
			doneFinalSave = true;

			try
			{
				SaveOpenProject();
			}
			catch
			{
			}
		}
	}
}
