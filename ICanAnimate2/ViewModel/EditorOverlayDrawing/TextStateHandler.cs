/*
 * A click on an existing text object starts editing it, with the caret at the index its caret hit
 * test returns. A click anywhere else creates an empty text object at that point and edits it from
 * caret 0. While editing, typed text is inserted at the caret, and Backspace and Delete remove one
 * character. Left, Right, Home and End move the caret within 0 to the text length. Each change
 * returns a new editing state with the updated caret, and any other key leaves the state as it is.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace ICanAnimate2.ViewModel.EditorOverlayDrawing
{
    public class TextStateHandler : StateHandler<DrawingStateText>
    {
        public TextStateHandler(DrawingStateText currentState, StateContext context) : base(currentState, context)
        {
        }

        public override DrawingEditorState MouseDown(Point point)
        {
            var drawingSpacePoint = point * context.screenToDrawing();
            // CaretHitTest returns a pair of whether the point hit and the caret index there.
            // Select is lazy, so FirstOrDefault stops testing at the first hit.
            var hitTests = context.objectsForFrame().OfType<ICanAnimate2.Model.TextObject>().Select(x => new Tuple<ICanAnimate2.Model.TextObject, Tuple<bool, int>>(x, x.CaretHitTest(drawingSpacePoint, context.frame)));
            var hit = hitTests.FirstOrDefault(x => x.Item2.Item1);

            if (hit != null)
            {
                return new DrawingStateTextEditing(hit.Item1, hit.Item2.Item2);
            }
            else
            {
                var text = new ICanAnimate2.Model.TextObject();
                context.commands.SetTemplateValues(context.project, text);
                // The text is cleared after the template values are applied, so template text does
                // not carry into the new object.
                text.Text = "";
                context.commands.AddTextObjectAt(context.project, text, context.track, context.frame, drawingSpacePoint);
                return new DrawingStateTextEditing(text, 0);
            }
        }
    }
    
    public class TextEditingStateHandler : StateHandler<DrawingStateTextEditing>
    {
        public TextEditingStateHandler(DrawingStateTextEditing currentState, StateContext context) : base(currentState, context)
        {
        }

        /// <summary>
        /// This repeats the idle tool's click handling, so clicking while editing moves to another
        /// text object or to a new one.
        /// </summary>
        public override DrawingEditorState MouseDown(Point point)
        {
            var drawingSpacePoint = point * context.screenToDrawing();
            var hitTests = context.objectsForFrame().OfType<ICanAnimate2.Model.TextObject>().Select(x => new Tuple<ICanAnimate2.Model.TextObject, Tuple<bool, int>>(x, x.CaretHitTest(drawingSpacePoint, context.frame)));
            var hit = hitTests.FirstOrDefault(x => x.Item2.Item1);

            if (hit != null)
            {
                return new DrawingStateTextEditing(hit.Item1, hit.Item2.Item2);
            }
            else
            {
                var text = new ICanAnimate2.Model.TextObject();
                context.commands.SetTemplateValues(context.project, text);
                text.Text = "";
                context.commands.AddTextObjectAt(context.project, text, context.track, context.frame, drawingSpacePoint);
                return new DrawingStateTextEditing(text, 0);
            }
        }

        public override DrawingEditorState TextInput(string text)
        {
            // Insert needs the caret to be between 0 and the text length, or it throws. For
            // example, "ab" with caret 1 and input "X" gives "aXb".
            var newText = CurrentState.Shape.Text.Insert(CurrentState.CaretPosition, text);
            context.commands.DrawingSetText(CurrentState.Shape, newText, context.track, context.project);
            // The caret advances by the length of the inserted text, which can be longer than one
            // character.
            return new DrawingStateTextEditing(CurrentState.Shape, CurrentState.CaretPosition + text.Length);
        }

        public override DrawingEditorState KeyDown(Key key)
        {
            if (key == Key.Back)
            {
                if (CurrentState.CaretPosition > 0)
                {
                    // This removes the character before the caret: "abc" with caret 2 becomes
                    // "ac", with caret 1.
                    var newText = CurrentState.Shape.Text.Remove(CurrentState.CaretPosition - 1, 1);
                    context.commands.DrawingSetText(CurrentState.Shape, newText, context.track, context.project);
                    return new DrawingStateTextEditing(CurrentState.Shape, CurrentState.CaretPosition - 1);
                }
                else
                {
                    return new DrawingStateTextEditing(CurrentState.Shape, CurrentState.CaretPosition);
                }
            }
            if (key == Key.Delete)
            {
                // At the end of the text there is nothing after the caret, so the state is
                // returned unchanged.
                if (CurrentState.CaretPosition < CurrentState.Shape.Text.Length)
                {
                    // The character after the caret is removed, so the caret index does not move.
                    var newText = CurrentState.Shape.Text.Remove(CurrentState.CaretPosition, 1);
                    context.commands.DrawingSetText(CurrentState.Shape, newText, context.track, context.project);
                    return new DrawingStateTextEditing(CurrentState.Shape, CurrentState.CaretPosition);
                }
                else
                {
                    return new DrawingStateTextEditing(CurrentState.Shape, CurrentState.CaretPosition);
                }
            }
            if (key == Key.Left)
            {
                // The caret stops at 0 and cannot go below it.
                if (CurrentState.CaretPosition > 0)
                {
                    return new DrawingStateTextEditing(CurrentState.Shape, CurrentState.CaretPosition - 1);
                }
                else
                {
                    return new DrawingStateTextEditing(CurrentState.Shape, CurrentState.CaretPosition);
                }
            }

            if (key == Key.Right)
            {
                // The caret stops at the text length and cannot go past it.
                if (CurrentState.CaretPosition < CurrentState.Shape.Text.Length)
                {
                    return new DrawingStateTextEditing(CurrentState.Shape, CurrentState.CaretPosition + 1);
                }
                else
                {
                    return new DrawingStateTextEditing(CurrentState.Shape, CurrentState.CaretPosition);
                }
            }

            if (key == Key.Home)
            {
                return new DrawingStateTextEditing(CurrentState.Shape, 0);
            }
            if (key == Key.End)
            {
                // A caret equal to the length sits after the last character.
                return new DrawingStateTextEditing(CurrentState.Shape, (CurrentState.Shape.Text.Length));
            }

            // Keys other than these are ignored, and the same state instance is returned.
            return CurrentState;
        }
    }
}
