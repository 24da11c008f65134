/*
 * Fills the editor's tab strip with Capture, Timeline, Audio and a context tab, and keeps its
 * selection in step with the tab controller in both directions. Each header is a view model whose
 * drag id is its EditorTab, and that id is how selections and tab states are matched. Header names
 * follow the UI language. The context header is renamed after the active track's type, and it is
 * hidden when no track is active or the active track is audio or video.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using ICanAnimate2.ReactiveModel;
using ICanAnimate2.Model;
using ICanAnimate2.View;
using ICanAnimate2.ReactiveModelView;
using ICanAnimate2.ViewModel;
using ICanAnimate2.ViewModel.Pages;
using XamlTranslate;
using System.Reactive.Linq;
using ICanAnimate2.WpfHelpers;

namespace ICanAnimate2.Controllers.EditorCtrl
{
    public class SidebarTabController
    {
        CancellationToken lifetime;
        ClipView view;
        Project project;
        Clip clip;
        ApplicationModel appModel;
        AppCommands commands;
        AppQueries queries;

        public SidebarTabController(CancellationToken lifetime, ClipView view, Project project, Clip clip, ApplicationModel appModel,
                                    AppCommands commands, AppQueries queries)
        {
            this.lifetime = lifetime;
            this.view = view;
            this.project = project;
            this.clip = clip;
            this.appModel = appModel;
            this.commands = commands;
            this.queries = queries;

            view.tabHeaderContainer.Items.Add(ConstructTabHeader("EditorTabCapture", EditorTab.Capture));
            view.tabHeaderContainer.Items.Add(ConstructTabHeader("EditorTabTimeline", EditorTab.Timeline));
            view.tabHeaderContainer.Items.Add(ConstructTabHeader("EditorTabAudio", EditorTab.Audio));
            view.tabHeaderContainer.Items.Add(ConstructContextTabHeader());
            
            appModel.ScreenState.TabController.TabState.LatestValue(lifetime, state =>
            {
                // Finds the header whose drag id equals the selected tab; if none matches, the
                // selection becomes null.
                var newSel = view.tabHeaderContainer.Items.Cast<FRPViewModel>().FirstOrDefault(x => (EditorTab)x.DragId == state.SelectedTab);
                view.tabHeaderContainer.SelectedItem = newSel;
            });
            
            // User clicks become tab changes; a null selection, such as the one set above when no
            // header matches, is ignored.
            WpfEventObserver.SelectionChanged(lifetime, view.tabHeaderContainer, () =>
            {
                if (view.tabHeaderContainer.SelectedItem != null)
                {
                    var selTab = (EditorTab)((FRPViewModel)view.tabHeaderContainer.SelectedItem).DragId;
                    appModel.ScreenState.TabController.ChangeTab(selTab);
                }
            });
        }

        object ConstructTabHeader(string textKey, EditorTab tab)
        {
            var rv = new FRPViewModel(-1, tab);
            // The header text is looked up again by key on every language change, so it follows
            // the current UI language.
            rv.RegisterOutput("Name", appModel.ScreenState.ViewState.CurUILanguage.Select(x => TranslationManager.TranslateString(textKey)));
            rv.RegisterConstant("Visibility", Visibility.Visible);
            return rv;
        }

        object ConstructContextTabHeader()
        {
            // The single extra true lets CombineLatest produce a name from the first tab state
            // without waiting for a language change.
            IObservable<bool> languageChange = Observable.Merge(appModel.ScreenState.ViewState.CurUILanguage.Select(x => true),
                Observable.Repeat(true, 1));
            
            var name = appModel.ScreenState.TabController.TabState.CombineLatest(languageChange, (left, right) => left)
                .Select(x => TranslationManager.TranslateString(ContextTabHeaderKey(x.ActiveTrack)));

            // Audio and video tracks have no context page, so the header collapses for them and
            // when no track is active.
            var enabled = appModel.ScreenState.TabController.TabState.Select(x => x.ActiveTrack != null && !(x.ActiveTrack is AudioTrack) && !(x.ActiveTrack is VideoTrack));

            var rv = new FRPViewModel(-1, EditorTab.Context);
            rv.RegisterOutput("Name", name);
            rv.RegisterOutput("Visibility", enabled.Select(x => x ? Visibility.Visible : Visibility.Collapsed));
            return rv;
        }

        /// <summary>
        /// Tracks of any other type fall back to an empty key.
        /// </summary>
        static string ContextTabHeaderKey(Track activeTrack)
        {
            if (activeTrack is StopMotionTrack)
            {
                return "EditorTabFrame";
            }
            else if (activeTrack is DrawingTrack)
            {
                return "EditorTabDrawing";
            }
            else if (activeTrack is MyTitlesTrack)
            {
                return "EditorTabTitles";
            }
            else
            {
                return "";
            }
        }

    }
}
