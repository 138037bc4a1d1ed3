using System;
using System.Runtime.InteropServices;

namespace vcdbaPSlib
{
   /// <summary>
   /// Provides access to Win32 functions and constants
   /// that can be used with .NET (P/Invoke)
   /// Ref:http://www.pinvoke.net
   /// </summary>

   public class Win32
   {
      public const int WM_USER = 0x400;
      public const int WM_APP = 0x8000;

      ///=====for windows message=======
      //zentetra application "base"
      public const int MYWM_APP3PAR = WM_APP + 12;

      /*new addresses 4/3/2008*/
      //Console
      public const int MYWM_CONSOLE = WM_USER + 0x080;

      //SQL
      public const int MYWM_SQL     = WM_USER + 0x100;

      //Exchange
      public const int MYWM_EXCHANGE = WM_USER + 0x180;
      
      //MPIO
      public const int MYWM_MPIO     = WM_USER + 0x200;

      ///=====for global return code check=======
      public const int MYWM_DONE       = 1;
      public const int MYWM_INPROCESS  = 2;
      public const int MYWM_FAIL       = 3;
      public const int MYWM_ABORT      = 4;

      ///=====RM specific=======
      public const int MYWM_RMCREATE   = 8;
      public const int MYWM_RMDELETE   = 16;
      public const int MYWM_RMRESTORE  = 17;
      public const int MYWM_RMMOUNT    = 32;

      public const int MYWM_RMUMOUNT    = 33;
      public const int MYWM_RMBACKUP   = 0x60;

      //RemoteCopy specific

      public const int MYWM_RMRC     = 0x80;
      public const int MYWM_RMCREATERC = (MYWM_RMRC+8);
      public const int MYWM_RMCREATEBACKUP = (MYWM_RMBACKUP+MYWM_RMCREATE);
      public const int MYWM_RMDELETEBACKUP = (MYWM_RMBACKUP+MYWM_RMDELETE);

      //RemoteCopy Create and backup event code
      public const int MYWN_CREATERCDONE = (MYWM_RMCREATERC+1);
      public const int MYWN_CREATERCINPROCESS = (MYWM_RMCREATERC+2);
      public const int MYWN_CREATERCFAIL = (MYWM_RMCREATERC+3);
      public const int MYWN_CREATERCABORT = (MYWM_RMCREATERC+4);

      public const int MYWM_RMCREATEBACKUPDONE = (MYWM_RMCREATEBACKUP +1);
      public const int MYWM_RMCREATEBACKUPINPROCESS = (MYWM_RMCREATEBACKUP +2);
      public const int MYWM_RMCREATEBACKUPFAIL = (MYWM_RMCREATEBACKUP +3);
      public const int MYWM_RMCREATEBACKUPABORT = (MYWM_RMCREATEBACKUP +4);

      public const int MYWM_RMBACKUPDONE = (MYWM_RMBACKUP +1);
      public const int MYWM_RMBACKUPINPROCESS = (MYWM_RMBACKUP +2);
      public const int MYWM_RMBACKUPFAIL = (MYWM_RMBACKUP +3);
      public const int MYWM_RMBACKUPABORT = (MYWM_RMBACKUP +4);
      
      ///=====Win32 function entry=======
      #region Exports

      /// <summary>
      /// This function maps a process's address space. The specified module may cause other modules to be loaded.
      /// </summary>
      /// <param name="lpLibFileName">Pointer to a null-terminated string that names the module to load.</param>
      /// <returns>
      /// If the function succeeds, the return value is the module handle.
      /// </returns>
      [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
      public static extern IntPtr LoadLibrary(string lpLibFileName);

      /// <summary>
      /// This function frees a loaded module.
      /// </summary>
      /// <param name="library">Handle to the loaded module to free.</param>
      /// <returns>
      /// If the function succeeds, the return value is nonzero.
      /// </returns>
      [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
      public static extern IntPtr FreeLibrary(IntPtr library);
      
      /// <summary>
      /// Msdn: 
      /// http://msdn.microsoft.com/en-us/library/ms679351.aspx
      /// P/Invoke: 
      /// http://www.pinvoke.net/default.aspx/kernel32.formatmessage
      /// </summary>
      [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
      public static extern uint FormatMessage(uint dwFlags, IntPtr lpSource, uint dwMessageId, uint dwLanguageId,
                                              out IntPtr lpBuffer, uint nSize, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr, SizeParamIndex = 6)] String[] arguments);
      
      /// <summary>
      /// Msdn: 
      /// http://msdn.microsoft.com/en-us/library/ms633499(VS.85).aspx
      /// P/Invoke: 
      /// http://www.pinvoke.net/default.aspx/user32.FindWindow
      /// </summary>
      [DllImport("user32.dll")]
      public static extern int FindWindow (string lpClassName, string lpWindowName);
      
      /// <summary>
      /// Msdn: 
      /// http://msdn.microsoft.com/en-us/library/ms644950.aspx
      /// P/Invoke: 
      /// http://www.pinvoke.net/default.aspx/user32.SendMessage
      /// </summary>
      [DllImport("user32.dll")]
      public static extern int SendMessage(int hWnd, uint Msg, int wParam, int lParam);


      #region Constants
      public const uint FORMAT_MESSAGE_ALLOCATE_BUFFER = 0x00000100;
      public const uint FORMAT_MESSAGE_FROM_HMODULE = 0x00000800;
      public const uint FORMAT_MESSAGE_ARGUMENT_ARRAY = 0x00002000;
      #endregion
      #endregion

      public static bool NotifyRMGUI(int iNotifyCode)
      {
          int hWnd = FindWindow("RMJavaTray", "3PARRMGUI");
          if (hWnd != 0)
          {
              if (SendMessage(hWnd, Win32.MYWM_APP3PAR, Win32.MYWM_EXCHANGE, iNotifyCode) != 0)
              {
                  return true;
              }
          }
          return false;
      }

      /// <summary>
      /// bNotify is false when RmExch was given -nonotify: no notification is wanted, so none
      /// is sent and none has failed.
      /// </summary>
      public static bool NotifyRMGUI(int iNotifyCode, bool bNotify)
      {
          if (!bNotify)
              return true;
          return NotifyRMGUI(iNotifyCode);
      }
   }
}
