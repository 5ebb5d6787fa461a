using System;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace SYRIREL
{
    /// <summary>
    /// Calls SHFileOperation with the struct layout that matches the process bitness.
    /// </summary>
    public class ShellFile
    {
        /// <summary>
        /// ファイル操作を実行するFlags
        /// </summary>
        public enum FOFlags : ushort
        {
            FOF_MULTIDESTFILES = 0x0001,
            FOF_CONFIRMMOUSE = 0x0002,
            FOF_SILENT = 0x0004, // don't create progress/report
            FOF_RENAMEONCOLLISION = 0x0008,
            FOF_NOCONFIRMATION = 0x0010, // Don't prompt the user.
            FOF_WANTMAPPINGHANDLE = 0x0020, // Fill in SHFILEOPSTRUCT.hNameMappings
                                            // Must be freed using SHFreeNameMappings
            FOF_ALLOWUNDO = 0x0040,
            FOF_FILESONLY = 0x0080, // on *.*, do only files
            FOF_SIMPLEPROGRESS = 0x0100, // means don't show names of files
            FOF_NOCONFIRMMKDIR = 0x0200, // don't confirm making any needed dirs
            FOF_NOERRORUI = 0x0400, // don't put up error UI
            FOF_NOCOPYSECURITYATTRIBS = 0x0800, // don't copy NT file Security Attributes
            FOF_NORECURSION = 0x1000, // don't recurse into directories.
            FOF_NO_CONNECTED_ELEMENTS = 0x2000, // don't operate on connected file elements.
            FOF_WANTNUKEWARNING = 0x4000, // during delete operation, warn if nuking instead of recycling (partially overrides FOF_NOCONFIRMATION)
            FOF_NORECURSEREPARSE = 0x8000 // treat reparse points as objects, not containers
        }

        /// <summary>
        /// ファイル操作の種類
        /// </summary>
        public enum FOFunc : uint
        {
            FO_MOVE = 1,
            /// <summary>
            /// The values must stay 1 to 4 in this order, as the shell expects.
            /// </summary>
            FO_COPY = FO_MOVE + 1,
            FO_DELETE = FO_COPY + 1,
            FO_RENAME = FO_DELETE + 1
        }

        /// <summary>
        /// SHFileOperation関数に渡す情報を格納する構造体
        /// </summary>
        public struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            public FOFunc wFunc;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pFrom;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pTo;
            public FOFlags fFlags;
            /// <summary>
            /// A bool is marshalled as a 4-byte Win32 BOOL by default.
            /// </summary>
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpszProgressTitle;
        }

        /// <summary>
        /// 32ビットのプロセスでの SHFILEOPSTRUCT（shellapi.h は 1 バイト詰め）
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct SHFILEOPSTRUCT32
        {
            /// <summary>
            /// With Pack = 1 no padding goes between fields, which the 32-bit shell layout
            /// requires. On 64-bit the default natural alignment of SHFILEOPSTRUCT is used.
            /// </summary>
            public IntPtr hwnd;
            public FOFunc wFunc;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pFrom;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pTo;
            public FOFlags fFlags;
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpszProgressTitle;
        }

        /// <summary>
        /// ファイル操作を実行する
        /// </summary>
        /// <param name="lpFileOp">操作情報パラメータ</param>
        public static int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp)
        {
            // An IntPtr.Size other than 4 means a 64-bit process, where the public struct is
            // passed directly.
            if (IntPtr.Size != 4)
            {
                return SHFileOperation64(ref lpFileOp);
            }
            // fAnyOperationsAborted is not copied in because the shell only writes it.
            SHFILEOPSTRUCT32 op = new SHFILEOPSTRUCT32
            {
                hwnd = lpFileOp.hwnd, wFunc = lpFileOp.wFunc, pFrom = lpFileOp.pFrom, pTo = lpFileOp.pTo,
                fFlags = lpFileOp.fFlags, hNameMappings = lpFileOp.hNameMappings, lpszProgressTitle = lpFileOp.lpszProgressTitle
            };
            int ret = SHFileOperation32(ref op);
            // Copy the output fields back so the caller sees them just as on 64-bit.
            lpFileOp.fAnyOperationsAborted = op.fAnyOperationsAborted;
            lpFileOp.hNameMappings = op.hNameMappings;
            return ret;
        }

        [DllImport("Shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "SHFileOperation")]
        private static extern int SHFileOperation64(ref SHFILEOPSTRUCT lpFileOp);

        /// <summary>
        /// Same entry point as SHFileOperation64; only the struct layout differs.
        /// </summary>
        [DllImport("Shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "SHFileOperation")]
        private static extern int SHFileOperation32(ref SHFILEOPSTRUCT32 lpFileOp);

    }
}
