using System;
using ICanAnimate2.ReactiveModel;
using System.Reactive.Linq;

namespace ICanAnimate2.Model
{
	public class TabController
	{
		public IValueRead<TabState> TabState { get { return tabState; } }
		private readonly Value<TabState> tabState = new Value<TabState>(new TabState(EditorTab.Capture, null));

		public TabController()
		{
		}

		public void WhenTabChanges(Action action)
		{
			this.tabState.Select(x => x.SelectedTab).DistinctUntilChanged().Subscribe(x => action());
		}

		public void ChangeTab(EditorTab tab)
		{
			this.tabState.Current = this.tabState.Current.ChangeTab(tab);
		}

		public void ChangeActiveTrack(Track track)
		{
			this.tabState.Current = this.tabState.Current.ChangeActiveTrack(track);
		}
	}

	public class TabState
	{
		public readonly EditorTab SelectedTab;
		public readonly Track ActiveTrack;

		public TabState(EditorTab selectedTab, Track activeTrack)
		{
			this.SelectedTab = selectedTab;
			this.ActiveTrack = activeTrack;
		}

		public TabState ChangeTab(EditorTab newTab)
		{
			if (newTab == EditorTab.Context)
			{
				if (this.ActiveTrack == null)
				{
					return this;
				}
			}
			return new TabState(newTab, this.ActiveTrack);
		}

		public TabState ChangeActiveTrack(Track newActiveTrack)
		{
			return new TabState(TabForTrackChange(newActiveTrack, this.SelectedTab), newActiveTrack);
		}

		private static EditorTab TabForTrackChange(Track activeTrack, EditorTab currentTab)
		{
			if (activeTrack == null)
			{
				switch (currentTab)
				{
				case EditorTab.Timeline:
				case EditorTab.Context:
					return EditorTab.Capture;
				default:
					return currentTab;
				}
			}
			else if (activeTrack is AudioTrack)
			{
				return EditorTab.Audio;
			}
			else if (activeTrack is VideoTrack)
			{
				return EditorTab.Timeline;
			}
			return EditorTab.Context;
		}
	}
}
