/*
 * Keeps label JSON snapshots as a current one plus undo and redo stacks, with Reset seeding the
 * current one. Commit pushes the previous snapshot unless the edit merges, then clears redo. Undo
 * and Redo move snapshots between the stacks and rebuild the label, and each state change raises
 * Changed.
 */
using System.Collections.Generic;
using System.Linq;
using SelnoVex.Core.Model;

namespace SelnoVex.App.Designer;

/// <summary>
/// Compact snapshot undo/redo: every edit stores the previous label JSON.
/// Consecutive ops with the same key within 1.5 s merge into one step, so a
/// drag or a slider scrub becomes a single undoable action.
/// </summary>
public sealed class UndoManager
{
    const int Limit = 200;

    readonly Stack<string> _undo = new();
    readonly Stack<string> _redo = new();

    string?   _current;
    string?   _lastKey;
    System.DateTime _lastTime;

    public bool CanUndo => _undo.Count > 0;
    public bool CanRedo => _redo.Count > 0;

    public event System.EventHandler? Changed;

    public void Reset(LabelDocument doc)
    {
        _undo.Clear();
        _redo.Clear();
        _current  = doc.ToJson();
        _lastKey  = null;
        Changed?.Invoke(this, System.EventArgs.Empty);
    }

    /// <summary>Call AFTER a mutation - value is captured, no pass-in clone tax.</summary>
    public void Commit(LabelDocument doc, string? key = null)
    {
        string snap = doc.ToJson();
        // An unchanged label adds no step and leaves the merge key and time as they were.
        if (snap == _current) return;

        // A merge skips the push, so two "move" commits 0.4 s apart undo together back to the
        // state before the first one.
        bool merge = key is not null && key == _lastKey
                     && System.DateTime.Now - _lastTime < System.TimeSpan.FromSeconds(1.5)
                     && _undo.Count > 0;             // never "merge" into the saved initial state
        if (!merge)
        {
            _undo.Push(_current!);
            if (_undo.Count > Limit) Trim();
        }
        _current  = snap;
        _redo.Clear();
        _lastKey  = key;
        _lastTime = System.DateTime.Now;
        Changed?.Invoke(this, System.EventArgs.Empty);
    }

    public LabelDocument? Undo()
    {
        if (!CanUndo) return null;
        _redo.Push(_current!);
        _current = _undo.Pop();
        // Clearing the key stops the next edit from merging into the earlier run.
        _lastKey = null;
        Changed?.Invoke(this, System.EventArgs.Empty);
        return LabelDocument.FromJson(_current)!;
    }

    public LabelDocument? Redo()
    {
        if (!CanRedo) return null;
        _undo.Push(_current!);
        _current = _redo.Pop();
        _lastKey = null;
        Changed?.Invoke(this, System.EventArgs.Empty);
        return LabelDocument.FromJson(_current)!;
    }

    void Trim()
    {
        // The stack enumerates newest first, so this keeps the newest 200 snapshots in their
        // original order and drops the oldest.
        var keep = _undo.Take(Limit).Reverse().ToList();
        _undo.Clear();
        foreach (var s in keep) _undo.Push(s);
    }
}
