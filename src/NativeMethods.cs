/*
 * Asks the Windows shell to open a folder window with given files selected: each path becomes a
 * shell item ID list, those lists go to SHOpenFolderAndSelectItems, and each list is freed
 * afterwards.
 */
using System;
using System.Runtime.InteropServices;

namespace CalraLix
{
    static class NativeMethods
    {
        [DllImport("shell32.dll", ExactSpelling = true)]
        public static extern int SHOpenFolderAndSelectItems(IntPtr pidlFolder,
          uint cidl, [In, MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl,
          uint dwFlags);

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr ILCreateFromPath([MarshalAs(UnmanagedType.LPTStr)]  string pszPath);

        public static void OpenFolderAndSelectFiles(string folder, params string[] filesToSelect)
        {
            IntPtr dir = ILCreateFromPath(folder);

            // There is one item list per file, so cidl equals the number of paths; with no paths,
            // cidl is 0 and the array is empty.
            IntPtr[] files = new IntPtr[filesToSelect.Length];
            for (int i = 0; i < filesToSelect.Length; ++i)
            {
                files[i] = ILCreateFromPath(filesToSelect[i]);
            }
            int res = SHOpenFolderAndSelectItems(dir, (uint)files.Length, files, 0);
            // The item lists are shell allocations, freed with the COM task allocator.
            Marshal.FreeCoTaskMem(dir);
            Array.ForEach(files, Marshal.FreeCoTaskMem);
        }

    }
}
