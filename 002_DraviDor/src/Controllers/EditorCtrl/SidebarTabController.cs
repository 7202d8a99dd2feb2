/*
 * Builds the editor sidebar's tab strip and keeps it in two-way sync with the tab state held in
 * the application model. The constructor adds three fixed tab headers and one context tab. Each
 * header is a view model whose DragId carries its EditorTab value. A tab-state subscription
 * selects the matching header, and a selection-changed handler sends the user's choice back
 * through ChangeTab. Header names are translated again when the UI language changes, and the
 * context tab's label and visibility follow the active track.
 */
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using DraviDor.Model;
using DraviDor.ReactiveModel;
using DraviDor.ReactiveModelView;
using DraviDor.View;
using DraviDor.ViewModel;
using System.Reactive.Linq;
using XamlTranslate;
using DraviDor.WpfHelpers;

namespace DraviDor.Controllers.EditorCtrl
{
    public class SidebarTabController
    {
        private CancellationToken lifetime;
        private ClipView view;
        private Project project;
        private Clip clip;
        private ApplicationModel appModel;
        private AppCommands commands;
        private AppQueries queries;

        public SidebarTabController(CancellationToken lifetime, ClipView view, Project project, Clip clip, ApplicationModel appModel, AppCommands commands, AppQueries queries)
        {
            this.lifetime = lifetime;
            this.view = view;
            this.project = project;
            this.clip = clip;
            this.appModel = appModel;
            this.commands = commands;
            this.queries = queries;

            // The headers are added before the subscriptions below are set up, so the first
            // tab-state value already has a header it can match.
            view.tabHeaderContainer.Items.Add(ConstructTabHeader("EditorTabCapture", EditorTab.Capture));
            view.tabHeaderContainer.Items.Add(ConstructTabHeader("EditorTabTimeline", EditorTab.Timeline));
            view.tabHeaderContainer.Items.Add(ConstructTabHeader("EditorTabAudio", EditorTab.Audio));
            view.tabHeaderContainer.Items.Add(ConstructContextTabHeader());

            appModel.ScreenState.TabController.TabState.LatestValue(lifetime, state =>
            {
                // DragId is cast back to EditorTab to find the header. If no header matches,
                // FirstOrDefault yields null and the selection is cleared.
                view.tabHeaderContainer.SelectedItem = view.tabHeaderContainer.Items.Cast<FRPViewModel>().FirstOrDefault(x => (EditorTab)x.DragId == state.SelectedTab);
            });

            WpfEventObserver.SelectionChanged(lifetime, view.tabHeaderContainer, () =>
            {
                // A null selection, which the state handler above sets when no header matches, is
                // skipped rather than cast and sent to ChangeTab.
                if (view.tabHeaderContainer.SelectedItem != null)
                {
                    var tab = (EditorTab)((FRPViewModel)view.tabHeaderContainer.SelectedItem).DragId;
                    appModel.ScreenState.TabController.ChangeTab(tab);
                }
            });
        }

        private object ConstructTabHeader(string textKey, EditorTab tab)
        {
            // The tab passed here becomes DragId, which is the value the selection code reads
            // back.
            var viewmodel = new FRPViewModel(-1, tab);
            // The language value itself is ignored. Each change only triggers a fresh lookup of
            // the same key.
            viewmodel.RegisterOutput<string>("Name", appModel.ScreenState.ViewState.CurUILanguage.Select(x => TranslationManager.TranslateString(textKey)));
            viewmodel.RegisterConstant("Visibility", Visibility.Visible);

            return viewmodel;
        }

        private object ConstructContextTabHeader()
        {
            var shouldApplyLabelChangeRule = Observable.Merge(
                // Trigger a translate on UI language change
                appModel.ScreenState.ViewState.CurUILanguage.Select(x => true),

                // Force a single translate on startup.
                Observable.Repeat(true, 1));

            // CombineLatest emits only once both streams have a value, which is why the one-shot
            // true is merged in above. After that, each tab-state or language change translates
            // the key for the current active track again, and only the state value is kept.
            var newName = appModel.ScreenState.TabController.TabState.CombineLatest(shouldApplyLabelChangeRule, (left, right) => left).Select(x => TranslationManager.TranslateString(ContextTabHeaderKey(x.ActiveTrack)));

            // For example, an active StopMotionTrack shows the tab with the frame label, while an
            // active AudioTrack, a VideoTrack or no track collapses it.
            var visibility = appModel.ScreenState.TabController.TabState.Select(x => x.ActiveTrack != null && !(x.ActiveTrack is AudioTrack) && !(x.ActiveTrack is VideoTrack));

            var viewmodel = new FRPViewModel(-1, EditorTab.Context);
            viewmodel.RegisterOutput("Name", newName);
            viewmodel.RegisterOutput("Visibility", visibility.Select(x => x ? Visibility.Visible : Visibility.Collapsed));

            return viewmodel;
        }

        private static string ContextTabHeaderKey(Track activeTrack)
        {
            if (activeTrack is StopMotionTrack) return "EditorTabFrame";
            if (activeTrack is DrawingTrack) return "EditorTabDrawing";
            if (activeTrack is MyTitlesTrack) return "EditorTabTitles";
            // Null, audio and video tracks land here, but the tab is collapsed for those, so this
            // key is not shown for them.
            return "";
        }
    }
}
