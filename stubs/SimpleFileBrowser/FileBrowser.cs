// Stand-in for SimpleFileBrowser: a dialog that keeps its callbacks until the host answers it
// with paths or cancels it, as the person at the dialog would.
using System;

namespace SimpleFileBrowser
{
    public class UISkin : UnityEngine.Object { }

    public static class FileBrowser
    {
        public enum PickMode { Files, Folders, FilesAndFolders }
        public delegate void OnSuccess(string[] paths);
        public delegate void OnCancel();

        static OnSuccess success;
        static OnCancel cancel;
        static bool multiSelection;

        public static UISkin Skin { get; set; }
        public static bool IsOpen { get; private set; }
        /// <summary>Whether the open dialog is a save dialog (else a load dialog).</summary>
        public static bool IsSaveDialog { get; private set; }

        public static bool ShowSaveDialog(OnSuccess onSuccess, OnCancel onCancel, PickMode pickMode, bool allowMultiSelection = false,
            string initialPath = null, string initialFilename = null, string title = "Save", string saveButtonText = "Save") =>
            Show(true, onSuccess, onCancel, allowMultiSelection);

        public static bool ShowLoadDialog(OnSuccess onSuccess, OnCancel onCancel, PickMode pickMode, bool allowMultiSelection = false,
            string initialPath = null, string initialFilename = null, string title = "Load", string loadButtonText = "Select") =>
            Show(false, onSuccess, onCancel, allowMultiSelection);

        // Only one dialog is open at a time.
        static bool Show(bool save, OnSuccess onSuccess, OnCancel onCancel, bool allowMultiSelection)
        {
            if (IsOpen) return false;
            IsOpen = true;
            IsSaveDialog = save;
            success = onSuccess;
            cancel = onCancel;
            multiSelection = allowMultiSelection;
            return true;
        }

        /// <summary>Host: confirms the open dialog with these paths.</summary>
        public static void Answer(params string[] paths)
        {
            if (!IsOpen) throw new InvalidOperationException("No file dialog is open");
            if (paths.Length == 0 || (paths.Length > 1 && !multiSelection)) throw new ArgumentException("The dialog takes " + (multiSelection ? "one or more paths" : "one path"));
            var s = success;
            Close();
            s?.Invoke(paths);
        }

        /// <summary>Host: cancels the open dialog.</summary>
        public static void Cancel()
        {
            if (!IsOpen) throw new InvalidOperationException("No file dialog is open");
            var c = cancel;
            Close();
            c?.Invoke();
        }

        static void Close() { IsOpen = false; success = null; cancel = null; }
    }
}
