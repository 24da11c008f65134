/*
 * Builds two key binding sets. The global set holds paste, undo and redo on the screen state. The
 * editor set holds the onion skin override, frame capture counts, tab switching and frame
 * duplication. Each handler reads the screen state when the key is pressed, so the bindings follow
 * the current project, clip and tab as they change.
 */
using System.Windows.Input;
using ICanAnimate2.Model;

namespace ICanAnimate2.View2
{
    public class ICAKeyBindings
    {
        public readonly KeyBindingSet GlobalBindings = new KeyBindingSet();
        public readonly KeyBindingSet EditorScreenBindings = new KeyBindingSet();

        public ICAKeyBindings(ApplicationModel appModel, AppCommands appCommands)
        {
            var ss = appModel.ScreenState;
            GlobalBindings.Add(Key.V, ModifierKeys.Control, () => ss.Paste());
            GlobalBindings.Add(Key.Z, ModifierKeys.Control, () => ss.Undo());
            GlobalBindings.Add(Key.Y, ModifierKeys.Control, () => ss.Redo());

            // Q is a held key: the onion skin override becomes true on press and false on release.
            EditorScreenBindings.AddStateKey(Key.Q, state => ss.ViewState.OnionSkinOverride.Current = state);
            
            for (int count = 1; count <= 9; count++)
            {
                // The copy gives each lambda its own count; the single for-loop variable would
                // read 10 in every handler by the time a key is pressed.
                int numFrames = count;
                // D1..D9 and NumPad1..NumPad9 are consecutive enum values, so Key.D0 + 3 is
                // Key.D3. Both rows capture that many frames, and only on the Capture tab.
                EditorScreenBindings.Add(Key.D0 + numFrames, () => CaptureFrames(appModel, appCommands, numFrames), 
                    () => ss.TabController.TabState.Current.SelectedTab == EditorTab.Capture);

                EditorScreenBindings.Add(Key.NumPad0 + numFrames, () => CaptureFrames(appModel, appCommands, numFrames),
                    () => ss.TabController.TabState.Current.SelectedTab == EditorTab.Capture);
            }

            EditorScreenBindings.Add(Key.F1, () => appModel.ScreenState.ChangeToTab(EditorTab.Capture));
            EditorScreenBindings.Add(Key.F2, () => appModel.ScreenState.ChangeToTab(EditorTab.Audio));
            EditorScreenBindings.Add(Key.F3, () => appModel.ScreenState.ChangeToTab(EditorTab.Context));
            EditorScreenBindings.Add(Key.F4, () => appModel.ScreenState.ChangeToTab(EditorTab.Timeline));

            // Duplicates only while a clip is being edited; elsewhere the key still counts as
            // handled because the guard always allows it.
            EditorScreenBindings.Add(Key.D, ModifierKeys.Control, () =>
            {
                if (appModel.ScreenState.ScreenType.Current == AppScreenType.EditClip)
                {
                    appCommands.DuplicateSelectedFramesAfterSelection(appModel.ScreenState.CurrentProject, appModel.ScreenState.CurrentClip);
                }
            });
        }

        /// <summary>
        /// Capture runs only on the clip editing screen; on other screens the key is still reported
        /// as handled.
        /// </summary>
        void CaptureFrames(ApplicationModel appModel, AppCommands commands, int count)
        {
            var ss = appModel.ScreenState;
            if (ss.ScreenType.Current == AppScreenType.EditClip)
            {
                commands.CaptureFrames(ss.CurrentProject, ss.CurrentClip, count);
            }
        }
    }
}
