/*
 * Shows one top-level screen at a time: projects, a project's clips, or the clip editor, chosen by
 * the screen type. On each change, the previous screen's token is cancelled and the new screen's
 * view and controller are built on a fresh token. Only one screen's controllers are live at once,
 * and all of them stop when the outer lifetime ends.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using ICanAnimate2.Audio;
using ICanAnimate2.ReactiveModel;
using ICanAnimate2.Model;
using ICanAnimate2.View;
using ICanAnimate2.View3;
using ICanAnimate2.Controllers.DocumentsScreen;
using ICanAnimate2.Controllers.ClipsScreenCtrl;
using ICanAnimate2.Controllers.EditorCtrl;
using ICanAnimate2.ReactiveModelView;
using ICanAnimate2.ViewModel;
using System.ComponentModel;
using System.Reactive.Linq;

namespace ICanAnimate2.Controllers
{
    public static class MainContentScreens
    {
        public static void Build(CancellationToken lifetime, MainWindowContent view, ApplicationModel appModel, AppCommands commands, AppQueries queries)
        {
            CancellationTokenSource curScreenLifetime = new CancellationTokenSource();
            // The lambda captures the variable, so the outer lifetime cancels whichever screen
            // token is current at that time.
            lifetime.Register(() => curScreenLifetime.Cancel());
            appModel.ScreenState.ScreenType.LatestValue(
                lifetime,
                value =>
                {
                    curScreenLifetime.Cancel();
                    curScreenLifetime = new CancellationTokenSource();
                    // Which screen gets built is read from ScreenType.Current, not from the
                    // delivered value.
                    FrameworkElement content = ViewForScreen(appModel.ScreenState, curScreenLifetime.Token, appModel, commands, queries);
                    view.contentContainer.Content = content;
                }
                );
        }

        /// <summary>
        /// The controllers are built only for their side effects on the view, bound to the screen
        /// token; their references are not kept here. An unlisted screen type throws.
        /// </summary>
        static FrameworkElement ViewForScreen(ScreenState screen, CancellationToken lifetime, ApplicationModel appModel, AppCommands commands, AppQueries queries)
        {
            switch (screen.ScreenType.Current)
            {
                case AppScreenType.Projects:
                    DocumentsView view = new DocumentsView();
                    new DocumentsController(lifetime, appModel, commands, queries, view);
                    return view;
                case AppScreenType.Clips:
                    return BuildClipsView(lifetime, screen.CurrentProject, appModel, commands, queries);
                case AppScreenType.EditClip:
                    return BuildEditClipView(lifetime, screen.CurrentProject, screen.CurrentClip, appModel, commands, queries);
                default:
                    throw UnexpectedEnumValue.Exception(screen);
            }
        }

        static FrameworkElement BuildClipsView(CancellationToken lifetime, Project project, ApplicationModel appModel, AppCommands commands, AppQueries queries)
        {
            ProjectClipsView view = new ProjectClipsView();
            new ClipsController(lifetime, view, project, appModel, commands, queries);
            return view;
        }

        static FrameworkElement BuildEditClipView(CancellationToken lifetime, Project project, Clip clip, ApplicationModel appModel, AppCommands commands, AppQueries queries)
        {
            ClipView view = new ClipView();
            new EditorScreenController(lifetime, view, project.ProjectId, project, clip, appModel, commands, queries, appModel.ScreenState.ViewState);
            return view;
        }
    }
}
