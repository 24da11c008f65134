using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;

namespace ICanAnimate2.Model
{
    public abstract class Command
    {
        public abstract void Apply();
        public abstract void Undo();
    }

    public class DelegateCommand : Command
    {
        private Action applyAction;
        private Action undoAction;

        public int HashTag { get; set; }
        public string StringTag { get; private set; }

        public DelegateCommand(Action applyAction, Action undoAction)
            : this(applyAction, undoAction, "")
        {
        }

        public DelegateCommand(Action applyAction, Action undoAction, string stringTag)
        {
            this.applyAction = applyAction;
            this.undoAction = undoAction;
            StringTag = stringTag;
        }

        public override void Apply()
        {
            if (this.applyAction != null) this.applyAction();
        }

        public override void Undo()
        {
            if (undoAction != null) undoAction();
        }
    }

    public class CommandBuffer
    {
        private Stack<CommandBlock> undoBuffer = new Stack<CommandBlock>();
        private Stack<CommandBlock> redoBuffer = new Stack<CommandBlock>();
        private Subject<Unit> bufferChanged = new Subject<Unit>();

        private CommandBlock currentBlock;

        public IObservable<Unit> BufferChanged { get { return bufferChanged; } }

        // apply an action and create a new undoable command from them
        public void Apply(Action applyAction, Action undoAction)
        {
            Apply(new DelegateCommand(applyAction, undoAction));
        }

        public void ForceBlockBreak()
        {
            AppendBlock();
            Apply(() => { }, () => { });
            EndBlock();
        }

        public void ApplyAppended(Action applyAction, Action undoAction, string tag)
        {
            ApplyAppended(applyAction, undoAction, tag, false);
        }
        
        public void ApplyAppended(Action applyAction, Action undoAction, string tag, bool forceAppend)
        {
            var shouldAppend = (Peek() is DelegateCommand && ((DelegateCommand)Peek()).StringTag == tag) || forceAppend;
            if (shouldAppend)
            {
                AppendBlock();
            }
            Apply(new DelegateCommand(applyAction, undoAction, tag));
            if (shouldAppend)
            {
                EndBlock();
            }
        }

        public bool CanUndo { get { return undoBuffer.Count > 0; } }
        public bool CanRedo { get { return redoBuffer.Count > 0; } }

        public void Clear()
        {
            undoBuffer.Clear();
            redoBuffer.Clear();
            bufferChanged.OnNext(Unit.unit);
        }

        public Command Peek()
        {
            if (undoBuffer.Count == 0) return null;
            CommandBlock top = undoBuffer.Peek();
            if (top.SubCommands.Count == 0) return null;
            return top.SubCommands[top.SubCommands.Count - 1];
        }

        // Add commands to blocks to promote chunking of un-dos together
        // this function starts a block and it will stay open until you call EndBlock()
        public void BeginBlock(int hashTag)
        {
            if (undoBuffer.Count > 0 && undoBuffer.Peek().HashTag == hashTag)
            {
                AppendBlock();
                return;
            }

            currentBlock = new CommandBlock();
            currentBlock.HashTag = hashTag;
            undoBuffer.Push(currentBlock);
        }

        public void BeginBlock()
        {
            currentBlock = new CommandBlock();
            undoBuffer.Push(currentBlock);
        }

        public void AppendBlock()
        {
            if (undoBuffer.Count == 0) BeginBlock();
            else currentBlock = undoBuffer.Peek();
        }

        // Call this function when you want to dump everything into undo buffer as a big chunk, or if you never called AppendBlock or BeginBlock.
        public void EndBlock()
        {
            currentBlock = null;
        }

        // internal function, for do/undo functionality, use Apply() or ApplyAppended() instead
        public void Apply(Command command)
        {
            redoBuffer.Clear();
            command.Apply();
            if (currentBlock == null)
            {
                var newBlock = new CommandBlock();
                newBlock.SubCommands.Add(command);
                undoBuffer.Push(newBlock);
            }
            else
            {
                currentBlock.SubCommands.Add(command);
            }
            bufferChanged.OnNext(Unit.unit);
        }

        public void Undo()
        {
            if (!CanUndo) return;
            EndBlock();
            var topBlock = undoBuffer.Pop();
            topBlock.UndoAll();
            redoBuffer.Push(topBlock);
            bufferChanged.OnNext(Unit.unit);
        }

        public void Redo()
        {
            if (!CanRedo) return;
            EndBlock();
            var topBlock = redoBuffer.Pop();
            topBlock.ApplyAll();
            undoBuffer.Push(topBlock);
            bufferChanged.OnNext(Unit.unit);
        }

        // The CommandBlock is used to chunk together a string of commands into 1.
        // This may be useful for things such as timing, indeterminate actions.  
        // Most likely however, we will use it to break things that need to be done per action into chunks by interaction.
        // Chunking actions together in this way will promote usability by making actions undo-able at a more palpable granularity.
        private class CommandBlock
        {
            public int HashTag { get; set; }

            public CommandBlock()
            {
            }

            private List<Command> subCommands = new List<Command>();
            public IList<Command> SubCommands { get { return subCommands; } }

            public void ApplyAll()
            {
                foreach (var command in subCommands)
                {
                    command.Apply();
                }
            }

            public void UndoAll()
            {
                for (var i = subCommands.Count - 1; i >= 0; i--)
                {
                    subCommands[i].Undo();
                }
            }
        }
    }
}
