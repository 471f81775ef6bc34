/*
 * Adds a download button and a list button to the toolbar and hands video downloads to a separate
 * download manager process. The download button first shows a notice at most once a day. It then
 * loads a native parser library, asks it for the file address, title and type of the current page,
 * and sends "title|type|address" to the manager window with WM_COPYDATA. The list button starts
 * the manager if needed and sends it a WM_USER command. All of these find the manager's window
 * through EnumWindows and WindowEnum, which leave the handle in the shared field hDMWindow.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace NordeZo
{
    class Downloader : BaseToolbarItem
    {
        #region Win32 API
        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        static extern IntPtr FindWindow(string _ClassName, string _WindowName);

        [DllImport("user32.dll", SetLastError = false)]
        static extern IntPtr FindWindowEx(IntPtr _hWndParent, IntPtr _hWndChildAfter, string _ClassName, string _WindowName);

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        static extern int SendMessage(IntPtr _hWnd, int _Msg, IntPtr _wParam, ref COPYDATASTRUCT _lParam);

        [DllImport("user32.dll")]
        static extern int SendMessage(IntPtr _hWnd, int _Msg, IntPtr _wParam, IntPtr _lParam);

        [DllImport("user32.dll")]
        static extern int EnumWindows(EnumWindowsProc _lpEnumFunc, int _lParam);

        [DllImport("user32.dll")]
        static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int cch);

        [DllImport("user32.dll")]
        static extern int RegisterWindowMessage(string lpString);
        #endregion

        #region DLL import
        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPStr)]string lpLibFileName);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetProcAddress(IntPtr hModule, [MarshalAs(UnmanagedType.LPStr)]string lpProcName);

        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr hModule);
        #endregion

        /// <summary>
        /// Commands to the manager use WM_USER, with wParam 1000 or 1001 as the command code.
        /// </summary>
        private const int WM_USER = 0x0400;
        /// <summary>
        /// WM_COPYDATA carries the string built by saveDownloadFile to the manager.
        /// </summary>
        private const int WM_COPYDATA = 0x004A;

        internal Downloader(NordeZo engine, string buttonText, string buttonTooltip, Image img, Image listImage)
            : base(engine, img)
        {
            Create(buttonText, buttonTooltip, listImage);
        }

        private ToolStripButton downloadButton;
        private ToolStripButton downloadList;

        /// <summary>
        /// The parser library is loaded on each download click and freed right after its call.
        /// </summary>
        private IntPtr hModule;
        /// <summary>
        /// Written only by WindowEnum. Zero means the manager's window was not found in the last
        /// enumeration.
        /// </summary>
        private IntPtr hDMWindow;

        private IntPtr funcPtrGetVideoDownInfo;

        private GetVideoDownInfo getVideoDownInfo;

        #region 재생목록 프로세스
        /// <summary>
        /// Starts the manager executable from the install folder only when no process with its name
        /// is running. Close releases the Process object and leaves the started process running.
        /// </summary>
        private void CreateDownloadManager()
        {
            if (false == FindDownloadManagerProcess())
            {
                Process p = new Process();
                p.StartInfo.FileName = NordeZo.InstalledPath + "\\SynonoDownloadManager.exe";
                p.Start();
                p.Close();
            }
        }

        /// <summary>
        /// Returns true if no manager window exists or if it disappears after the request. The loop
        /// checks 12 times at one-second intervals, about 12 seconds in all, and returns false if
        /// the window is still there.
        /// </summary>
        internal bool ExitDownloadManager()
        {
            // WindowEnum clears and then sets hDMWindow, so each enumeration refreshes the handle.
            EnumWindows(new EnumWindowsProc(this.WindowEnum), 0);
            if (hDMWindow == IntPtr.Zero) return true;

            // SendMessage is synchronous and returns only after the manager's window procedure has
            // handled the message.
            SendMessage(hDMWindow, WM_USER, new IntPtr(1001), IntPtr.Zero);

            for (int i = 0; i <= 11; i++)
            {
                System.Threading.Thread.Sleep(1000);
                EnumWindows(new EnumWindowsProc(this.WindowEnum), 0);
                if (hDMWindow == IntPtr.Zero) break;
            }

            if (hDMWindow == IntPtr.Zero) return true;
            return false;
        }
        #endregion

        #region 키워드 등록 버튼 생성
        public override ToolbarItemType TypeID
        {
            get { return ToolbarItemType.Downloader; }
        }

        /// <summary>
        /// The download button is added to items before the list button, which fixes their order on
        /// the toolbar.
        /// </summary>
        private void Create(string buttonText, string buttonTooltip, Image listImage)
        {
            Reset();

            downloadButton = new ToolStripButton();
            downloadList = new ToolStripButton();

            downloadButton.ToolTipText = buttonTooltip;
            downloadButton.Image = this.Image;
            downloadButton.ImageAlign = ContentAlignment.MiddleLeft;
            downloadButton.ImageScaling = ToolStripItemImageScaling.None;
            downloadButton.Text = buttonText;
            downloadButton.Click += new EventHandler(downloadButton_Click);

            downloadList.ToolTipText = "다운로드 목록을 볼 수 있습니다.";
            downloadList.Image = listImage;
            downloadList.Text = "목록";
            downloadList.Click += new EventHandler(downloadList_Click);

            items.Add(downloadButton);
            items.Add(downloadList);

            engine.Toolbar.Items.AddRange(items.ToArray());
        }
        #endregion

        #region 구조체
        /// <summary>
        /// lpData is marshalled as an ANSI string pointer, and cbData must count its bytes
        /// including the terminating null.
        /// </summary>
        private struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }

        /// <summary>
        /// Returning non-zero continues the enumeration and returning zero stops it.
        /// </summary>
        private delegate int EnumWindowsProc(IntPtr hwnd, int lParam);
        #endregion

        #region PInvoke
        /// <summary>
        /// Takes wide-string arguments. The three StringBuilders act as output buffers the native
        /// function writes into.
        /// </summary>
        private delegate int GetVideoDownInfo(
                        [param: MarshalAs(UnmanagedType.LPWStr)] string strInputUrl,
                        [param: MarshalAs(UnmanagedType.LPWStr)] StringBuilder strFileUrl,
                        [param: MarshalAs(UnmanagedType.LPWStr)] StringBuilder strTitle,
                        [param: MarshalAs(UnmanagedType.LPWStr)] StringBuilder strFileType);
        #endregion

        /// <summary>
        /// Returns the text between the first beginWith and the next endWith after it. For "x[ab]y"
        /// with "[" and "]", pos1 is 1 and pos2 is 4, giving Substring(2, 2) = "ab".
        /// </summary>
        private string getStringBetween(string source, string beginWith, string endWith)
        {
            int pos1 = source.IndexOf(beginWith);
            int pos2 = source.IndexOf(endWith, pos1 + beginWith.Length);

            if (pos1 >= 0)
                return source.Substring(pos1 + beginWith.Length, pos2 - (pos1 + beginWith.Length));
            return null;
        }

        #region 다운로드 매니저 창 제어
        private int sendWindowsStringMessage(IntPtr hWnd, IntPtr wParam, string strMsg)
        {
            int result = 0;

            // Messages are sent only when the handle is positive; otherwise the method returns 0.
            if (hWnd.ToInt32() > 0)
            {
                // The string is measured in default-encoding bytes, and one is added for the null
                // terminator. For example, "a|b|c" gives cbData 6.
                byte[] sarr = Encoding.Default.GetBytes(strMsg);
                COPYDATASTRUCT cds;
                cds.dwData = (IntPtr)100;
                cds.lpData = strMsg;
                cds.cbData = sarr.Length + 1;

                result = SendMessage(hWnd, WM_COPYDATA, wParam, ref cds);
            }

            return result;
        }

        private void downloadList_Click(object sender, EventArgs e)
        {
            CreateDownloadManager();

            // Waits for the manager to create its window, checking every 100 ms for about 12 seconds.
            int tries = 0;
            do
            {
                // There is no sleep before the first attempt. With 120 attempts there are up to
                // 119 pauses of 100 ms, about 12 seconds.
                if (tries++ > 0) System.Threading.Thread.Sleep(100);
                EnumWindows(new EnumWindowsProc(this.WindowEnum), 0);
            }
            while (hDMWindow == IntPtr.Zero && tries < 120);

            // Command 1000 goes to whatever handle the wait ended with.
            SendMessage(hDMWindow, WM_USER, new IntPtr(1000), IntPtr.Zero);
        }

        /// <summary>
        /// EnumWindows callback. Returning 0 stops the enumeration at the matching window.
        /// hDMWindow is reset for every window visited, so afterwards it is non-zero only if a
        /// match stopped the walk.
        /// </summary>
        private int WindowEnum(IntPtr hWnd, int lParam)
        {
            hDMWindow = IntPtr.Zero;

            // Window titles longer than the 260-character buffer are truncated.
            StringBuilder text = new StringBuilder(260, 260);
            GetWindowText(hWnd, text, text.Capacity);
            // StringTrim cuts the title at the first control character before it is compared.
            string controlText = StringTrim(text.ToString());

            if (controlText == "Synono Download Manager")
            {
                hDMWindow = hWnd;
                return 0;
            }

            return 1;
        }
        #endregion
        private void downloadButton_Click(object sender, EventArgs e)
        {
            // The stored date is compared with today's short date string. An accepted notice saves
            // today, so it is not shown again that day, and declining aborts the download.
            if (engine.LoadString("dateCopyrightNotification") != string.Format("{0:d}", DateTime.Now))
            {
                FormCopyright form = new FormCopyright();
                if (false == form.ShowAndReturn())
                {
                    form.Dispose();
                    return;
                }
                else
                {
                    engine.SaveString("dateCopyrightNotification", string.Format("{0:d}", DateTime.Now));
                    form.Dispose();
                }
            }
            #region 다운로드 DLL호출 용 변수 
            // The address of the page currently shown in the browser is passed to the parser.
            string url = engine.Explorer.LocationURL;
            
            hModule = LoadLibrary(engine.toolbarFolder + "\\TNWebVideoDownParser.dll");
            funcPtrGetVideoDownInfo = GetProcAddress(hModule, "GetVideoDownInfo");
            // If the export is not found, the library is freed and the click ends.
            if (funcPtrGetVideoDownInfo == IntPtr.Zero)
            {
                FreeLibrary(hModule);
                Trace.WriteLine("비디오 정보를 가져오지 못했습니다.");
                return;
            }
            getVideoDownInfo = (GetVideoDownInfo)Marshal.GetDelegateForFunctionPointer(funcPtrGetVideoDownInfo, typeof(GetVideoDownInfo));

            // The parser fills these 512-char buffers, which are copied back after the call.
            StringBuilder fileUrl = new StringBuilder(512);
            StringBuilder title = new StringBuilder(512);
            StringBuilder fileType = new StringBuilder(512);
            #endregion

            // A return of 1 means the buffers hold results. Any other value is only logged.
            int state = getVideoDownInfo(url, fileUrl, title, fileType);

            // Freeing the library here is fine because the results already sit in managed
            // StringBuilders.
            FreeLibrary(hModule);

            if (state == 1)
            {
                saveDownloadFile(title.ToString(), fileType.ToString(), fileUrl.ToString(), url);                
                
                return;                
            }          

            Trace.WriteLine("비디오 정보를 가져오지 못했습니다.");
        }

        /// <summary>
        /// Returns the characters before the first control character. "ab\0cd" gives "ab". An empty
        /// string, or one starting with a control character, gives null, because returnString
        /// starts as null.
        /// </summary>
        private string StringTrim(string value)
        {
            string returnString = null;
            foreach (char ch in value)
            {
                if (Char.IsControl(ch))
                {
                    break;
                }
                returnString += ch.ToString();
            }

            return returnString;            
        }

        /// <summary>
        /// The three fields are trimmed and joined with "|". The manager is started if needed and
        /// its window is awaited as in downloadList_Click. Any exception is caught and logged.
        /// </summary>
        private void saveDownloadFile(string fileName, string fileType, string fileUrl, string oriUrl)
        {
            #region 문자열 Format 에 맞는지 테스트
            string strFileName = StringTrim(fileName);
            string strFileType    = StringTrim(fileType);
            string strFileUrl     = StringTrim(fileUrl);
            #endregion

            try
            {
                #region 다운로드 리스트 창 관련
                CreateDownloadManager();
                #endregion

                int tries = 0;
                do
                {
                    if (tries++ > 0) System.Threading.Thread.Sleep(100);
                    EnumWindows(new EnumWindowsProc(this.WindowEnum), 0);
                }
                while (hDMWindow == IntPtr.Zero && tries < 120);

                #region 포맷에 맞게 문자열 재조합
                StringBuilder sb = new StringBuilder();
                sb.Append(strFileName);
                sb.Append("|");
                sb.Append(strFileType);
                sb.Append("|");
                sb.Append(strFileUrl);
                string strMsg = sb.ToString();
                #endregion

                #region WM 전달 메서드
                // wParam 1001 goes out with the WM_COPYDATA message that carries the joined
                // string.
                sendWindowsStringMessage(hDMWindow, new IntPtr(1001), strMsg);
                #endregion
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
            }
        }

        #region 다운로드 매니저 종료 체크
        public bool FindDownloadManagerProcess()
        {
            Process[] ps = Process.GetProcesses();

            foreach (Process p in ps)
            {
                // Upper-casing makes the process-name comparison case-insensitive.
                if (p.ProcessName.ToUpper() == "SYNONODOWNLOADMANAGER") return true;
            }

            return false;
        }

        public void EnableDownloadButton(bool enable)
        {
            // Only the download button is toggled; the list button stays as it is.
            downloadButton.Enabled = enable;
        }
        #endregion

        ~Downloader()
        {
        }
    }
}
