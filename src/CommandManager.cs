/*
 * Keeps an undo/redo history of Command objects, where index counts the commands currently applied
 * and entries at or after index can be redone. showCommands mirrors each command's string for
 * display and is rebuilt after every change.
 */
using System.Collections.Generic;
using UnityEngine;

public class CommandManager : Singleton<CommandManager>
{
    public List<Command> commandList = new List<Command>();
    public List<string> showCommands = new List<string>();

    public int index = 0;

    public void AddCommand(Command cmd)
    {
        // A new command discards the redo tail; e.g. with 5 commands and index 3, entries 3 and 4
        // are removed before the append.
        commandList.RemoveRange(index, commandList.Count - index);
        commandList.Add(cmd);
        UpdateList();

        index++;
    }

    public void UndoCommand(bool shouldStop = false)
    {
        if (index > 0)
        {
            index--;
            // A command that reports pass-through is undone together with the one before it, by
            // recursion, so one call can step back several entries.
            bool passThrough = commandList[index].ShouldPassThrough();
            commandList[index].Undo(shouldStop && !passThrough);

            if (passThrough)
                UndoCommand(shouldStop);
        }

        UpdateList();
    }

    public void RedoCommand()
    {
        if (index < commandList.Count)
        {
            commandList[index].Do();
            index++;
        }

        UpdateList();
    }

    public void Reset()
    {
        // Only the final step, at index 1, passes shouldStop as true.
        while (index > 0)
        {
            if (index == 1)
            {
                UndoCommand(true);
            }
            else
            {
                UndoCommand();
            }
        }
        index = 0;
    }

    private void UpdateList()
    {
        showCommands.Clear();

        for (int i = 0; i < commandList.Count; i++)
        {
            showCommands.Add(commandList[i].GetString());
        }
    }
}
