/*
 * Contract for actions that can be performed, undone, described as text and flagged to pass
 * through.
 */
using UnityEngine;

public interface Command
{
    void Do();
    void Undo(bool stopHere = false);
    string GetString();
    bool ShouldPassThrough();
}
