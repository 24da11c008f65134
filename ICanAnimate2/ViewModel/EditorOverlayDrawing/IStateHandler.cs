/*
 * Handles editor mouse, key and text input; every method takes one input value and returns a
 * DrawingEditorState.
 */
using System.Windows;
using System.Windows.Input;

namespace ICanAnimate2.ViewModel.EditorOverlayDrawing
{
    public interface IStateHandler
    {
        DrawingEditorState MouseDown (Point point);
        DrawingEditorState MouseUp(Point point);
        DrawingEditorState MouseMove(Point point);
        DrawingEditorState KeyDown(Key key);
        DrawingEditorState TextInput(string text);
    }
}
