/*
 * Binds one entry of the documents list to a ProjectPreview: it shows the project name, an info
 * line that is rebuilt whenever the UI language changes, and the preview frames as bitmaps. The
 * name can be edited in place. Clicking the name of an item that was already selected, or calling
 * StartRename, opens the editor. Enter or losing focus passes the edited text to the library's
 * Rename, and Escape discards it. The isEditing value decides whether the label or the editor is
 * shown, and every subscription is registered with the lifetime token passed in.
 */
namespace DraviDor.Controllers.DocumentsScreen
{
	using DraviDor.Model;
	using DraviDor.View3;
	using System.Drawing;
	using System.Linq;
	using System.Threading;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media.Imaging;
	using System.Windows.Input;
	using DraviDor.ReactiveModel;
	using DraviDor.WpfHelpers;
    using DraviDor.Imaging;

    public class DocumentItemController
	{
		public ProjectPreview ProjectPreview { get; private set; }

		private CancellationToken lifetime;

		/// <summary>
		/// True only while the inline editor is shown; the LostFocus handler reads it so that an
		/// editor hidden by Enter or Escape does not commit again.
		/// </summary>
		private Value<bool> isEditing = new Value<bool>(false);

		private DocumentItemView view;

        public DocumentItemController(CancellationToken lifetime, ProjectPreview preview, ListViewItem itemContainer, 
            DocumentItemView view, ApplicationModel appModel, AppQueries queries)
		{
			this.lifetime = lifetime;
			this.view = view;
			this.ProjectPreview = preview;

			view.projectName.Text = preview.ProjectName;
            appModel.ScreenState.ViewState.CurUILanguage.LatestValue(lifetime, _ =>
                {
                    view.info.Text = InfoForProject(preview);
                });

            // Select is lazy, so the frames are fetched and converted only when the loop below
            // enumerates them; null entries stay null items, and each Bitmap is disposed as soon
            // as ToBitmapSource returns.
            var previewFrames = preview.PreviewFrames.Select(x =>
            {
                if (x == null)
                    return null;

                using (Bitmap bm = queries.GetProjectPreviewFrame(x, preview))
                {
                    return bm.ToBitmapSource();
                }
            });

			foreach (var x in previewFrames)
			{
				view.previewFrames.Items.Add(x);
			}

			IValueRead<bool> isSelected = BindingListener.TrackAsValue<bool>(lifetime, itemContainer, ListBoxItem.IsSelectedProperty);
            // The selection is recorded at mouse down because by mouse up the same click may
            // already have selected the item; only a click on an item that was selected beforehand
            // starts a rename.
            bool wasSelectedAtMouseDown = false;
            WpfEventObserver.MouseLeftButtonDown(lifetime, view.projectName, () => 
            {
                wasSelectedAtMouseDown = isSelected.Current;
            });
            WpfEventObserver.MouseLeftButtonUp(lifetime, view.projectName, () =>
            {
                if (wasSelectedAtMouseDown)
                {
                    this.StartRename();
                }
            });
            // Leaving the editor commits the name, just as Enter does; hiding it after Enter or
            // Escape also takes its focus, and commits nothing then.
            WpfEventObserver.LostFocus(lifetime, view.editorName, () =>
            {
                if (!this.isEditing.Current)
                    return;
                OkEditing(appModel, preview, view);
                this.isEditing.Current = false;
            });
            WpfEventObserver.KeyDown(lifetime, view.editorName, (KeyEventArgs args) =>
                {
                    if (args.Key == Key.Return)
                    {
                        args.Handled = true;

                        OkEditing(appModel, preview, view);
                        this.isEditing.Current = false;
                    }
                    else if (args.Key == Key.Escape)
                    {
                        args.Handled = true;

                        this.isEditing.Current = false;
                    }
                });
           
            // Exactly one of the label and the editor is visible at a time; Hidden rather than
            // Collapsed keeps both in the layout.
            isEditing.LatestValue(lifetime, (value) => 
			{
				view.projectName.Visibility = value ? Visibility.Hidden : Visibility.Visible;
				view.editorName.Visibility = !value ? Visibility.Hidden : Visibility.Visible;
			});
		}

		private static void OkEditing(ApplicationModel appModel, ProjectPreview preview, DocumentItemView view)
		{
			var newName = view.editorName.Text;

			appModel.Library.Rename(preview, newName);
		}

		private static string InfoForProject(ProjectPreview document)
		{
            // For example, 1 gives "1 frame", while 12 gives "12 " followed by the translated
            // "ProjectsFrames" text.
            string framesText = document.TotalFrames == 1 ? "1 frame" :
                                     document.TotalFrames.ToString() + " " + XamlTranslate.TranslationManager.TranslateString("ProjectsFrames");
            return string.Format("{0}\n" + 
                                 "{1}: {2}", 
                framesText,
                XamlTranslate.TranslationManager.TranslateString("ProjectsLastModified"),
                document.LastModifiedUtc.ToString("dd MMM yyyy"));
		}

		public void StartRename()
		{
			// The editor is reset to the current name, so text left over from an abandoned edit
			// never reappears.
			this.view.editorName.Text = this.ProjectPreview.ProjectName;
			this.isEditing.Current = true;
		}
	}
}
