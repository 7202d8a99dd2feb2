/*
 * Lets the user change a project's frame rate and aspect ratio: both lists are refilled, their
 * selections are set from the project's current values, and later selection changes are written
 * straight back to the project.
 */
namespace DraviDor.Controllers.Dialogs
{
    using System.Linq;
    using System.Threading;
    using System.Windows.Controls.Primitives;
    using DraviDor.Model;
    using DraviDor.View3.Dialogs;
    using DraviDor.WpfHelpers;

    public static class ProjectSettingsController
    {
        private static readonly double[] AllowedFps = new[] { 24.0, 25, 30 };

        public static void Build(
            CancellationToken lifetime,
            ProjectSettingsView view,
            ApplicationModel appModel,
            AppCommands commands,
            Project project)
        {
            view.fpsList.Items.Clear();

            foreach (var fps in AllowedFps)
            {
                view.fpsList.Items.Add(fps);
            }

            // The boxed double matches an entry only when the project's rate equals one of the
            // three listed values exactly.
            view.fpsList.SelectedItem = project.Fps.Current;

            // Every value of the AspectRatio enum is listed, each wrapped so it shows translated
            // text.
            var allAspectRatios = (from AspectRatio ratio in
                     System.Enum.GetValues(typeof(AspectRatio))
                                  select new AspectRatioDisplay(ratio));

            view.aspectRatios.Items.Clear();
            foreach (var ratio in allAspectRatios)
            {
                view.aspectRatios.Items.Add(ratio);
            }

            // A new wrapper works here because AspectRatioDisplay compares equal by its ratio.
            view.aspectRatios.SelectedItem = new AspectRatioDisplay(project.AspectRatio.Current);

            view.closeButton.WhenClicked(lifetime, () =>
            {
                appModel.ScreenState.ShowDialog(ModalDialog.None, null);
            });


            // Each change sets the project's value directly, with no separate apply step.
            BindingListener.WhenChanged(lifetime, view.fpsList, Selector.SelectedItemProperty, (double value) =>
            {
                project.Fps.Current = value;
            });

            BindingListener.WhenChanged(lifetime, view.aspectRatios, Selector.SelectedItemProperty, (AspectRatioDisplay value) =>
            {
                project.AspectRatio.Current = value.AspectRatio;

                var size = value.AspectRatio.AsSize();
            });
        }
    }
}
