/*
 * Starts GDI+ through a direct call into gdiplus.dll and later shuts it down with the token that
 * startup returned. InitializeGdiplus stores the token in m_gdiToken, and FinalizeGdiplus or
 * Dispose passes it to GdiplusShutdown, so one instance holds one GDI+ session from initialization
 * until disposal.
 */
using System;

namespace Autodesk.AutoCAD.ADMigrator {
    public class GdiplusInitializer : IDisposable
    {
        [System.Runtime.InteropServices.DllImport("gdiplus.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling = true)]
        private static extern int GdiplusStartup(out IntPtr token, ref GdiplusInitializer.GdiplusStartupInput input, out GdiplusInitializer.GdiplusStartupOutput output);
        [System.Runtime.InteropServices.DllImport("gdiplus.dll", SetLastError = true)]
        private static extern void GdiplusShutdown(IntPtr token);
        private struct GdiplusStartupInput
        {
            public int GdiplusVersion;
            public IntPtr DebugEventCallback;
            public bool SuppressBackgroundThread;
            public bool SuppressExternalCodecs;

            /// <summary>
            /// Requests GDI+ version 1 with no debug callback, leaving the background thread and
            /// external codecs enabled.
            /// </summary>
            public static GdiplusInitializer.GdiplusStartupInput Create()
            {
                return new GdiplusInitializer.GdiplusStartupInput
                {
                    GdiplusVersion = 1,
                    DebugEventCallback = System.IntPtr.Zero,
                    SuppressBackgroundThread = false,
                    SuppressExternalCodecs = false
                };
            }

        }
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        private class GdiplusStartupOutput
        {
            public System.IntPtr hook = System.IntPtr.Zero;
            public System.IntPtr unhook = System.IntPtr.Zero;
        }
        [System.Flags]
        private enum Status
        {
            Ok = 0,
            GenericError = 1,
            InvalidParameter = 2,
            OutOfMemory = 3,
            ObjectBusy = 4,
            InsufficientBuffer = 5,
            NotImplemented = 6,
            Win32Error = 7,
            WrongState = 8,
            Aborted = 9,
            FileNotFound = 10,
            ValueOverflow = 11,
            AccessDenied = 12,
            UnknownImageFormat = 13,
            FontFamilyNotFound = 14,
            FontStyleNotFound = 15,
            NotTrueTypeFont = 16,
            UnsupportedGdiplusVersion = 17,
            GdiplusNotInitialized = 18,
            PropertyNotFound = 19,
            PropertyNotSupported = 20,
            ProfileNotFound = 21
        }

        /// <summary>
        /// Returns true only when startup reports Ok (0); any other code, such as 17 for an
        /// unsupported version, gives false.
        /// </summary>
        public bool InitializeGdiplus()
        {
            var startupInput = GdiplusStartupInput.Create();
            GdiplusInitializer.GdiplusStartupOutput startupOutput;
            Status status = (Status)GdiplusInitializer.GdiplusStartup(out m_gdiToken, ref startupInput, out startupOutput);
            if (status == Status.Ok)
            {
                return true;
            }
            return false;
        }

        public void FinalizeGdiplus()
        {
            // A zero token means no session is held, so repeated calls, or Dispose after
            // FinalizeGdiplus, do nothing.
            if (IntPtr.Zero != m_gdiToken)
            {
                GdiplusShutdown(m_gdiToken);
                m_gdiToken = IntPtr.Zero;
            }
        }
        /// <summary>
        /// Set by InitializeGdiplus and reset to zero once shutdown has run.
        /// </summary>
        IntPtr m_gdiToken;

        #region IDisposable Members

        public void Dispose()
        {
            FinalizeGdiplus();
        }

        #endregion
    }


}
