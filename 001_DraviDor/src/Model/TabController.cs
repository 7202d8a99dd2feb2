using System;
using System.Reactive.Linq;
using DraviDor.ReactiveModel;

namespace DraviDor.Model
{
	/// <summary>
	/// Which editor tab is shown and which track is active; null means no track.
	/// </summary>
	public class TabState
	{
		public EditorTab SelectedTab { get; private set; }
		public Track ActiveTrack { get; private set; }

		public TabState(EditorTab selectedTab, Track activeTrack)
		{
			SelectedTab = selectedTab;
			ActiveTrack = activeTrack;
		}
	}

	public class TabController
	{
		private readonly Value<TabState> tabState = new Value<TabState>(new TabState(EditorTab.Capture, null));

		public IValueRead<TabState> TabState { get { return tabState; } }

		public void ChangeTab(EditorTab tab)
		{
			if (tabState.Current.SelectedTab != tab)
				tabState.Current = new TabState(tab, tabState.Current.ActiveTrack);
		}

		/// <summary>
		/// Publishes even when the track stays the same: a new selection on the active track must
		/// rebuild the context page and the frame editor, which are built from the selection.
		/// </summary>
		public void ChangeActiveTrack(Track track)
		{
			tabState.Current = new TabState(tabState.Current.SelectedTab, track);
		}

		public void WhenTabChanges(Action action)
		{
			tabState.Select(x => x.SelectedTab).DistinctUntilChanged().Skip(1).Subscribe(_ => action());
		}
	}
}
