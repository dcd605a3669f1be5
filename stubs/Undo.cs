// Stand-in for the host environment: the undo manager that an editor creates for itself.
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Core.Objects
{
    public interface IUndoableAction
    {
        string Description { get; }

        bool Merge(IUndoableAction action);

        object Redo();

        object Undo();
    }

    public interface IUndoManager4
    {
        bool InCompoundAction { get; }

        bool CanUndo { get; }

        bool CanRedo { get; }

        void BeginCompoundAction(string stDescription);

        void EndCompoundAction();

        void AddAction(IUndoableAction action);

        void Undo();

        void Redo();

        void Clear();
    }
}

namespace PELTELOR.ElreVia.UndoManager
{
    /// <summary>
    /// Records the actions that it is given, without running them, in steps: a compound action is
    /// one step. While it undoes or redoes a step, it records nothing that the step's code adds.
    /// </summary>
    [TypeGuid("{D4E5F607-1829-4A4B-B5C6-D7E8F90A1B2C}")]
    public class UndoMgr : IUndoManager4
    {
        private readonly List<List<IUndoableAction>> _liUndoSteps = new List<List<IUndoableAction>>();
        private readonly List<List<IUndoableAction>> _liRedoSteps = new List<List<IUndoableAction>>();
        private List<IUndoableAction> _liCompound;
        private bool _bIsReplaying;

        public bool InCompoundAction
        {
            get { return _liCompound != null; }
        }

        public bool CanUndo
        {
            get { return _liUndoSteps.Count > 0; }
        }

        public bool CanRedo
        {
            get { return _liRedoSteps.Count > 0; }
        }

        public void BeginCompoundAction(string stDescription)
        {
            if (!_bIsReplaying)
            {
                _liCompound = new List<IUndoableAction>();
            }
        }

        public void EndCompoundAction()
        {
            if (_liCompound != null && _liCompound.Count > 0)
            {
                _liUndoSteps.Add(_liCompound);
            }
            _liCompound = null;
        }

        public void AddAction(IUndoableAction action)
        {
            if (_bIsReplaying)
            {
                return;
            }
            _liRedoSteps.Clear();
            if (_liCompound != null)
            {
                _liCompound.Add(action);
            }
            else
            {
                _liUndoSteps.Add(new List<IUndoableAction> { action });
            }
        }

        public void Undo()
        {
            List<IUndoableAction> step = Pop(_liUndoSteps);
            Replay(step, true);
            _liRedoSteps.Add(step);
        }

        public void Redo()
        {
            List<IUndoableAction> step = Pop(_liRedoSteps);
            Replay(step, false);
            _liUndoSteps.Add(step);
        }

        public void Clear()
        {
            _liUndoSteps.Clear();
            _liRedoSteps.Clear();
            _liCompound = null;
        }

        private static List<IUndoableAction> Pop(List<List<IUndoableAction>> liSteps)
        {
            List<IUndoableAction> step = liSteps[liSteps.Count - 1];
            liSteps.RemoveAt(liSteps.Count - 1);
            return step;
        }

        private void Replay(List<IUndoableAction> step, bool bUndo)
        {
            _bIsReplaying = true;
            try
            {
                if (bUndo)
                {
                    for (int i = step.Count - 1; i >= 0; i--)
                    {
                        step[i].Undo();
                    }
                }
                else
                {
                    foreach (IUndoableAction action in step)
                    {
                        action.Redo();
                    }
                }
            }
            finally
            {
                _bIsReplaying = false;
            }
        }
    }
}
