/*
 * Builds the bindable state for one clip thumbnail: a rendered image, the frame count, the
 * transition visibility, the name and an inline rename editor. All of it is published through a
 * child FRPViewModel under string keys that the view binds to. The isEditing subject drives two
 * opposite visibilities. StartEditing copies the clip name into the editor buffer and shows the
 * editor. Return or losing focus renames the clip from the buffer, while Escape only hides the
 * editor. A double click asks the screen state to open the clip.
 */
using System;
using System.Linq;
using MvvmLib;
using DraviDor.ReactiveModelView;
using DraviDor.ReactiveModel;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;

namespace DraviDor.ViewModel
{
    public class ClipThumbViewModel : ViewModelBase
    {
        private const int RenderWidth = 320;
        private const int RenderHeight = 200;

        private FRPViewModel tempChildVM = new FRPViewModel();
        public FRPViewModel TempChildVM { get { return tempChildVM; } }

        private Model.Project project;
        private Model.AppQueries queries;

        private Model.Clip clip;
        internal Model.Clip Clip { get { return clip; } }

        /// <summary>
        /// A BehaviorSubject, so the lost-focus filter can read Value synchronously and subscribers
        /// start from false, with the editor hidden.
        /// </summary>
        private BehaviorSubject<bool> isEditing = new BehaviorSubject<bool>(false);
        /// <summary>
        /// Buffer for the text typed in the editor; the clip itself changes only when okEditing
        /// commits it.
        /// </summary>
        private Value<string> editorName = new Value<string>("");

        public ClipThumbViewModel(Model.Clip clip, Model.Project project, Model.AppQueries queries,
            Model.ApplicationModel appModel)
        {
            this.clip = clip;
            this.project = project;
            this.queries = queries;

            // Rendered once at construction and registered as a constant, so later changes to the
            // clip do not re-render this image.
            tempChildVM.RegisterConstant("Image", RenderClipThumbnail(project, clip, queries));
            tempChildVM.RegisterConstant("Duration", clip.GetDurationInFrames().ToString());
            tempChildVM.RegisterOutput<Visibility>("TransitionVisibility", 
                clip.IntroTransition.Select(x => x != Model.TransitionType.None).ToVisibility());

            tempChildVM.RegisterCommand("MouseLeftButtonDown")
                .Subscribe(arg => {
                    // ClickCount separates a double click (2) from a single click, which does
                    // nothing here.
                    var e = ((arg as SCommandArgs).EventArgs as MouseButtonEventArgs);
                    if (e.ClickCount == 2) {
                        appModel.ScreenState.OpenClip(clip);
                    }
                });

            Action okEditing = () =>
            {
                // Commits from the buffer rather than from clip.Name, so the typed text is what
                // gets stored.
                clip.Rename(editorName.Current);
                isEditing.OnNext(false);
            };
            Action cancelEditing = () =>
            {
                isEditing.OnNext(false);
            };
            tempChildVM.RegisterOutput<string>("Name", clip.Name);
            tempChildVM.RegisterOutput<string>("EditorName", editorName);
            tempChildVM.RegisterInput<string>("EditorName")
                .Subscribe(x => {
                    // Every edit from the view lands in the buffer; nothing reaches the model
                    // until commit.
                    editorName.Current = x;
                });
            // Losing focus commits the edit, the same as pressing Return; hiding the editor after
            // Return or Escape also takes its focus, and commits nothing then.
            tempChildVM.RegisterCommand("EditorLostFocus")
                .Where(a => isEditing.Value)
                .Subscribe(a => {
                    okEditing();
                });
            var editorKeyDown =
                tempChildVM.RegisterCommand("EditorKeyDown")
                    .Select(x => (x as EventParameters).EventArgs as KeyEventArgs);
            editorKeyDown
                .Where(x => x.Key == Key.Return)
                .Do(x => {
                    // Marking the key handled stops Return from also reaching other handlers.
                    x.Handled = true;
                })
                .Subscribe(a => {
                    okEditing();
                });
            editorKeyDown
                .Where(x => x.Key == Key.Escape)
                .Do(x => {
                    x.Handled = true;
                })
                .Subscribe(a => {
                    cancelEditing();
                });
            // NameVisibility and EditorVisibility are negations of the same stream, so exactly one
            // of the label and the editor is visible.
            tempChildVM.RegisterOutput<Visibility>("NameVisibility", 
                isEditing.Select(x => !x).ToVisibility());
            tempChildVM.RegisterOutput<Visibility>("EditorVisibility",
                isEditing.ToVisibility());
        }

        private static BitmapSource RenderClipThumbnail(Model.Project project, Model.Clip clip, Model.AppQueries queries)
        {
            // Renders at the fixed 320x200 size, then converts the result to a WPF BitmapSource
            // and disposes the intermediate image.
            var img = queries.RenderClipThumbnail(project, clip, RenderWidth, RenderHeight);
            var bitmapSource = Imaging.BitmapInterop.ToBitmapSource(img);
            img.Dispose();
            return bitmapSource;
        }

        public void StartEditing()
        {
            // Seeding the buffer before showing the editor makes it open with the current name
            // instead of text left from an earlier edit.
            editorName.Current = clip.Name.Current;
            isEditing.OnNext(true);
        }
    }
}
