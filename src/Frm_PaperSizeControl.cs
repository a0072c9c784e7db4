/*
 * Lets the user view, add or replace, and delete named paper forms on one printer, with sizes
 * entered in millimetres. The constructors fix the printer name. The Load handler fills the list
 * from the .NET printer settings. The Add and Delete buttons validate input, then call the public
 * helpers, which open the printer through the Windows spooler API and add or remove the form. Each
 * change is followed by a full reload of the list. Every public helper and handler catches its own
 * exceptions and reports them in a message box, so errors do not reach the caller.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Printing;

using System.Text;
using System.Runtime.InteropServices;
using System.Security;
using System.Collections.Generic;   

namespace CustomPaperSize
{
    public class Frm_PaperSizeControl : System.Windows.Forms.Form
    {
        #region *** API Definition ***

        /// <summary>
        /// Opens the printer with the access requested in structPrinterDefaults. SetLastError lets
        /// callers read the failure code with Marshal.GetLastWin32Error right after a false result.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "OpenPrinter", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = false, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
        internal static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPTStr)] string printerName, out IntPtr phPrinter, ref structPrinterDefaults pd);

        [DllImport("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = false, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
        internal static extern bool ClosePrinter(IntPtr phPrinter);

        [DllImport("winspool.Drv", EntryPoint = "EnumFormsA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
        internal static extern long EnumForms(IntPtr phPrinter, [In, MarshalAs(UnmanagedType.I4)] int level, byte[] form, int cbBuf, out int pcbNeeded, out int pcReturned);

        /// <summary>
        /// Bound to the wide entry point so it matches the Unicode FormInfo1 layout, whose pName is
        /// marshalled as a UTF-16 pointer.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "AddFormW", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
        internal static extern bool AddForm(IntPtr phPrinter, [In, MarshalAs(UnmanagedType.I4)] int level, ref FormInfo1 form);

        /// <summary>
        /// Returns false when no form of that name exists; both callers ignore the result, so
        /// removing a missing name is silent.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "DeleteForm", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = false, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
        internal static extern bool DeleteForm(IntPtr phPrinter, [MarshalAs(UnmanagedType.LPTStr)] string pName);

        /// <summary>
        /// CreateDC and ResetDC are only reached in the non-NT branch of AddCustomPaperSize, where
        /// the paper size is applied through a device context instead of a spooler form.
        /// </summary>
        [DllImport("GDI32.dll", EntryPoint = "CreateDC", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = false, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
        internal static extern IntPtr CreateDC([MarshalAs(UnmanagedType.LPTStr)] string pDrive, [MarshalAs(UnmanagedType.LPTStr)] string pName, [MarshalAs(UnmanagedType.LPTStr)] string pOutput, ref structDevMode pDevMode);

        [DllImport("GDI32.dll", EntryPoint = "ResetDC", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = false, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
        internal static extern IntPtr ResetDC(IntPtr hDC, ref structDevMode pDevMode);

        [DllImport("GDI32.dll", EntryPoint = "DeleteDC", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = false, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
        internal static extern bool DeleteDC(IntPtr hDC);

        [DllImport("winspool.Drv", EntryPoint = "SetPrinterA", SetLastError = true, CharSet = CharSet.Auto, ExactSpelling = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
        internal static extern bool SetPrinter(IntPtr hPrinter, [In, MarshalAs(UnmanagedType.I4)] int level, IntPtr pPrinter, [In, MarshalAs(UnmanagedType.I4)] int command);

        [DllImport("winspool.Drv", EntryPoint = "DocumentPropertiesA", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        internal static extern int DocumentProperties(IntPtr hwnd, IntPtr hPrinter, [MarshalAs(UnmanagedType.LPStr)] string pDeviceName, IntPtr pDevModeOutput, IntPtr pDevModeInput, int fMode);

        [DllImport("winspool.Drv", EntryPoint = "GetPrinterA", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        internal static extern bool GetPrinter(IntPtr hPrinter, Int32 dwLevel, IntPtr pPrinter, int dwBuf, out int dwNeeded);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct PRINTER_INFO_9
        {
            public IntPtr pDevMode;
        }

        [DllImport("User32.dll", SetLastError = true, PreserveSig = true
            , CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        internal static extern IntPtr SendMessageTimeout(
                                      IntPtr windowHandle,
                                      /* HWND */
                                      uint Msg,         /* in message */
                                      IntPtr wParam,    /* in message (message-specific) */
                                      IntPtr lParam,    /* in message (message-specific) */
                                      SendMessageTimeoutFlags flags, /* in flags uint fuFlags */
                                      uint timeout,
                                      out IntPtr result /* out, can be null */);

        #endregion

        #region --- Definition ---

        /// <summary>
        /// Laid out in FORM_INFO_1 order (flags, name pointer, size, imageable rectangle) because
        /// AddForm at level 1 reads it by position.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct FormInfo1
        {
            [MarshalAs(UnmanagedType.I4)]
            public UInt32 Flags;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pName;
            /// <summary>
            /// Width and height in thousandths of a millimetre.
            /// </summary>
            public structSize Size;
            /// <summary>
            /// Bounds of the printable area in the same units as Size.
            /// </summary>
            public structRect ImageableArea;
        }

        /// <summary>
        /// Mirrors PRINTER_DEFAULTS; only DesiredAccess is set to a non-empty value by the callers
        /// here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct structPrinterDefaults
        {
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pDatatype;
            public IntPtr pDevMode;
            [MarshalAs(UnmanagedType.I4)]
            public Int32 DesiredAccess;
        }
        /// <summary>
        /// The field order mirrors DEVMODE, which CreateDC and ResetDC read by position. Like those
        /// calls it is Unicode, so each name field takes 32 characters (64 bytes).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct structDevMode
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;
            [MarshalAs(UnmanagedType.U2)]
            public short dmSpecVersion;
            [MarshalAs(UnmanagedType.U2)]
            public short dmDriverVersion;
            [MarshalAs(UnmanagedType.U2)]
            public short dmSize;
            [MarshalAs(UnmanagedType.U2)]
            public short dmDriverExtra;
            [MarshalAs(UnmanagedType.U4)]
            public int dmFields;
            [MarshalAs(UnmanagedType.I2)]
            public short dmOrientation;              // 1
            [MarshalAs(UnmanagedType.I2)]
            public short dmPaperSize;                // 2
            [MarshalAs(UnmanagedType.I2)]
            public short dmPaperLength;              // 3
            [MarshalAs(UnmanagedType.I2)]
            public short dmPaperWidth;               // 4
            [MarshalAs(UnmanagedType.I2)]
            public short dmScale;                    // 5
            [MarshalAs(UnmanagedType.I2)]
            public short dmCopies;                   // 6
            [MarshalAs(UnmanagedType.I2)]
            public short dmDefaultSource;            // 7
            [MarshalAs(UnmanagedType.I2)]
            public short dmPrintQuality;             // 8
            [MarshalAs(UnmanagedType.I2)]
            public short dmColor;                    // 9
            [MarshalAs(UnmanagedType.I2)]
            public short dmDuplex;                   // 10
            [MarshalAs(UnmanagedType.I2)]
            public short dmYResolution;              // 11
            [MarshalAs(UnmanagedType.I2)]
            public short dmTTOption;                 // 12
            [MarshalAs(UnmanagedType.I2)]
            public short dmCollate;                  // 13
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;
            [MarshalAs(UnmanagedType.U2)]
            public short dmLogPixels;
            [MarshalAs(UnmanagedType.U4)]
            public int dmBitsPerPel;
            [MarshalAs(UnmanagedType.U4)]
            public int dmPelsWidth;
            [MarshalAs(UnmanagedType.U4)]
            public int dmPelsHeight;
            [MarshalAs(UnmanagedType.U4)]
            public int dmNup;
            [MarshalAs(UnmanagedType.U4)]
            public int dmDisplayFrequency;
            [MarshalAs(UnmanagedType.U4)]
            public int dmICMMethod;
            [MarshalAs(UnmanagedType.U4)]
            public int dmICMIntent;
            [MarshalAs(UnmanagedType.U4)]
            public int dmMediaType;
            [MarshalAs(UnmanagedType.U4)]
            public int dmDitherType;
            [MarshalAs(UnmanagedType.U4)]
            public int dmReserved1;
            [MarshalAs(UnmanagedType.U4)]
            public int dmReserved2;
        }
        /// <summary>
        /// Matches a Win32 SIZEL: two 32-bit integers, width then height.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct structSize
        {
            public Int32 width;
            public Int32 height;
        }
        /// <summary>
        /// Matches a Win32 RECTL: four 32-bit edges in left, top, right, bottom order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct structRect
        {
            public Int32 left;
            public Int32 top;
            public Int32 right;
            public Int32 bottom;
        }

        [Flags]
        public enum SendMessageTimeoutFlags : uint
        {
            SMTO_NORMAL = 0x0,
            SMTO_BLOCK = 0x1,
            SMTO_ABORTIFHUNG = 0x2,
            SMTO_NOTIMEOUTIFNOTHUNG = 0x8
        }

        private const int WM_SETTINGCHANGE = 0x1a;
        private const int HWND_BROADCAST = 0xffff;

        #endregion

        #region --- Constants ---
        /// <summary>
        /// Tells the driver that dmPaperWidth and dmPaperLength give the size, instead of a
        /// predefined paper code.
        /// </summary>
        private const int DMPAPER_USER = 256;

        private const int DM_PAPERSIZE = 0x00000002;
        private const int DM_PAPERLENGTH = 0x00000004;
        private const int DM_PAPERWIDTH = 0x00000008;

        /// <summary>
        /// ADMINISTER (0x04) combined with USE (0x08) gives 0x0C. Opening with administer access
        /// can fail for accounts without those rights, which sends the add and delete paths to
        /// their "Failed to open" error.
        /// </summary>
        private const int PRINTER_ACCESS_ADMINISTER = 0x00000004;
        private const int PRINTER_ACCESS_USE = 0x00000008;

        #endregion

        #region ---Sub and RoutineFunction ---

        /// <summary>
        /// Set only by a constructor and used by the Load handler and both buttons, so the whole
        /// form works against one printer.
        /// </summary>
        private string NameOfPrinter = String.Empty;


        /// <summary>
        /// Inclusive millimetre limits checked by btn_AddPaper_Click and written into the range
        /// labels on Load. For example, a width of 51 is accepted and 50.9 is rejected. The height
        /// limit of 3276.5 mm becomes 32765 tenths, which still fits the short DEVMODE fields.
        /// </summary>
        private double MinWidth = 51;
        private double MaxWidth = 72.2;
        private double MinHeight = 40;
        private double MaxHeight = 3276.5;

        //--------------------
        private void GetListOfPaper()
        {
            try
            {
                // GetPaperList handles its own errors and returns whatever entries it collected,
                // so this loop may get a partial or empty dictionary.
                Dictionary<string, string> list = GetPaperList(NameOfPrinter);
                // Clearing first lets the same method reload after an add or delete without
                // duplicating rows.
                lv_PaperSize.Items.Clear();

                foreach (string s in list.Keys)
                {
                    // Values come from GetPaperList as "width*height" in whole millimetres, for
                    // example "210*297", so index 0 is the width and index 1 is the height.
                    string[] splWidthHeight = list[s].Split('*');
                    string[] row = { s, splWidthHeight[0], splWidthHeight[1] };
                    lv_PaperSize.Items.Add(new ListViewItem(row));
                }
            }
            catch (Exception errMsg)
            {
                MessageBox.Show(errMsg.Message, "GetListOfPaper");
            }
        }

        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lbl_ListOfPaper;
        private System.Windows.Forms.ListView lv_PaperSize;
        private System.Windows.Forms.ColumnHeader ch_PaperName;
        private System.Windows.Forms.ColumnHeader ch_Width;
        private System.Windows.Forms.ColumnHeader ch_Height;
        private System.Windows.Forms.Button btn_AddPaper;
        private System.Windows.Forms.Button btn_DeletePaper;
        private System.Windows.Forms.GroupBox gb_PaperProperties;
        private System.Windows.Forms.TextBox txt_FormName;
        private System.Windows.Forms.Label lbl_FormName;
        private System.Windows.Forms.Label lbl_FormHeightRange;
        private System.Windows.Forms.Label lbl_FormWidthRange;
        private System.Windows.Forms.GroupBox gb_PaperSize;
        private System.Windows.Forms.Label lbl_mm2;
        private System.Windows.Forms.Label lbl_mm1;
        private System.Windows.Forms.Label lbl_FormHeight;
        private System.Windows.Forms.TextBox txt_FormHeight;
        private System.Windows.Forms.Label lbl_FormWidth;
        private System.Windows.Forms.TextBox txt_FormWidth;
        private System.Windows.Forms.Panel pn_Wait;
        private System.Windows.Forms.Label lbl_Wait;
        private System.Windows.Forms.PictureBox pb_Wait;
        /// <summary>
        /// Designer layout. pn_Wait is added to Controls first, which puts it at the front of the
        /// z-order. It starts hidden and sits over both buttons, so showing it covers them during a
        /// change. The list allows a single selection and sorts rows by name, so row order does not
        /// follow dictionary order.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CustomPaperSize.Frm_PaperSizeControl));
            this.lbl_ListOfPaper = new System.Windows.Forms.Label();
            this.lv_PaperSize = new System.Windows.Forms.ListView();
            this.ch_PaperName = new System.Windows.Forms.ColumnHeader();
            this.ch_Width = new System.Windows.Forms.ColumnHeader();
            this.ch_Height = new System.Windows.Forms.ColumnHeader();
            this.btn_AddPaper = new System.Windows.Forms.Button();
            this.btn_DeletePaper = new System.Windows.Forms.Button();
            this.gb_PaperProperties = new System.Windows.Forms.GroupBox();
            this.lbl_FormHeightRange = new System.Windows.Forms.Label();
            this.lbl_FormWidthRange = new System.Windows.Forms.Label();
            this.gb_PaperSize = new System.Windows.Forms.GroupBox();
            this.lbl_mm2 = new System.Windows.Forms.Label();
            this.lbl_mm1 = new System.Windows.Forms.Label();
            this.lbl_FormHeight = new System.Windows.Forms.Label();
            this.txt_FormHeight = new System.Windows.Forms.TextBox();
            this.lbl_FormWidth = new System.Windows.Forms.Label();
            this.txt_FormWidth = new System.Windows.Forms.TextBox();
            this.lbl_FormName = new System.Windows.Forms.Label();
            this.txt_FormName = new System.Windows.Forms.TextBox();
            this.pn_Wait = new System.Windows.Forms.Panel();
            this.lbl_Wait = new System.Windows.Forms.Label();
            this.pb_Wait = new System.Windows.Forms.PictureBox();
            this.gb_PaperProperties.SuspendLayout();
            this.gb_PaperSize.SuspendLayout();
            this.pn_Wait.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pb_Wait)).BeginInit();
            this.SuspendLayout();
            // 
            // lbl_ListOfPaper
            // 
            this.lbl_ListOfPaper.Location = new System.Drawing.Point(16, 15);
            this.lbl_ListOfPaper.Name = "lbl_ListOfPaper";
            this.lbl_ListOfPaper.Size = new System.Drawing.Size(345, 30);
            this.lbl_ListOfPaper.TabIndex = 1;
            this.lbl_ListOfPaper.Text = "List of Paper Size";
            // 
            // lv_PaperSize
            // 
            this.lv_PaperSize.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.ch_PaperName,
            this.ch_Width,
            this.ch_Height});
            this.lv_PaperSize.Font = new System.Drawing.Font("굴림", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.lv_PaperSize.FullRowSelect = true;
            this.lv_PaperSize.GridLines = true;
            this.lv_PaperSize.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lv_PaperSize.Location = new System.Drawing.Point(18, 42);
            this.lv_PaperSize.MultiSelect = false;
            this.lv_PaperSize.Name = "lv_PaperSize";
            this.lv_PaperSize.Size = new System.Drawing.Size(343, 191);
            this.lv_PaperSize.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lv_PaperSize.TabIndex = 2;
            this.lv_PaperSize.UseCompatibleStateImageBehavior = false;
            this.lv_PaperSize.View = System.Windows.Forms.View.Details;
            this.lv_PaperSize.SelectedIndexChanged += new System.EventHandler(this.lv_PaperSize_SelectedIndexChanged);
            // 
            // ch_PaperName
            // 
            this.ch_PaperName.Text = "Paper Name";
            this.ch_PaperName.Width = 177;
            // 
            // ch_Width
            // 
            this.ch_Width.Text = "Width";
            this.ch_Width.Width = 70;
            // 
            // ch_Height
            // 
            this.ch_Height.Text = "Height";
            this.ch_Height.Width = 70;
            // 
            // btn_AddPaper
            // 
            this.btn_AddPaper.Location = new System.Drawing.Point(18, 239);
            this.btn_AddPaper.Name = "btn_AddPaper";
            this.btn_AddPaper.Size = new System.Drawing.Size(195, 31);
            this.btn_AddPaper.TabIndex = 3;
            this.btn_AddPaper.Text = "Add/Modify Paper Form";
            this.btn_AddPaper.UseVisualStyleBackColor = true;
            this.btn_AddPaper.Click += new System.EventHandler(this.btn_AddPaper_Click);
            // 
            // btn_DeletePaper
            // 
            this.btn_DeletePaper.Location = new System.Drawing.Point(219, 239);
            this.btn_DeletePaper.Name = "btn_DeletePaper";
            this.btn_DeletePaper.Size = new System.Drawing.Size(142, 31);
            this.btn_DeletePaper.TabIndex = 4;
            this.btn_DeletePaper.Text = "Delete Paper Form";
            this.btn_DeletePaper.UseVisualStyleBackColor = true;
            this.btn_DeletePaper.Click += new System.EventHandler(this.btn_DeletePaper_Click);
            // 
            // gb_PaperProperties
            // 
            this.gb_PaperProperties.Controls.Add(this.lbl_FormHeightRange);
            this.gb_PaperProperties.Controls.Add(this.lbl_FormWidthRange);
            this.gb_PaperProperties.Controls.Add(this.gb_PaperSize);
            this.gb_PaperProperties.Controls.Add(this.lbl_FormName);
            this.gb_PaperProperties.Controls.Add(this.txt_FormName);
            this.gb_PaperProperties.Location = new System.Drawing.Point(18, 279);
            this.gb_PaperProperties.Name = "gb_PaperProperties";
            this.gb_PaperProperties.Size = new System.Drawing.Size(343, 198);
            this.gb_PaperProperties.TabIndex = 6;
            this.gb_PaperProperties.TabStop = false;
            this.gb_PaperProperties.Text = "Paper Properties";
            // 
            // lbl_FormHeightRange
            // 
            this.lbl_FormHeightRange.AutoSize = true;
            this.lbl_FormHeightRange.Location = new System.Drawing.Point(33, 177);
            this.lbl_FormHeightRange.Name = "lbl_FormHeightRange";
            this.lbl_FormHeightRange.Size = new System.Drawing.Size(280, 12);
            this.lbl_FormHeightRange.TabIndex = 7;
            this.lbl_FormHeightRange.Text = "Range of Paper Height   :  40.0 mm ~ 3276.5 mm";
            // 
            // lbl_FormWidthRange
            // 
            this.lbl_FormWidthRange.AutoSize = true;
            this.lbl_FormWidthRange.Location = new System.Drawing.Point(33, 159);
            this.lbl_FormWidthRange.Name = "lbl_FormWidthRange";
            this.lbl_FormWidthRange.Size = new System.Drawing.Size(267, 12);
            this.lbl_FormWidthRange.TabIndex = 6;
            this.lbl_FormWidthRange.Text = "Range of Paper Width    :  49.3 mm ~ 72.2 mm";
            // 
            // gb_PaperSize
            // 
            this.gb_PaperSize.Controls.Add(this.lbl_mm2);
            this.gb_PaperSize.Controls.Add(this.lbl_mm1);
            this.gb_PaperSize.Controls.Add(this.lbl_FormHeight);
            this.gb_PaperSize.Controls.Add(this.txt_FormHeight);
            this.gb_PaperSize.Controls.Add(this.lbl_FormWidth);
            this.gb_PaperSize.Controls.Add(this.txt_FormWidth);
            this.gb_PaperSize.Location = new System.Drawing.Point(18, 60);
            this.gb_PaperSize.Name = "gb_PaperSize";
            this.gb_PaperSize.Size = new System.Drawing.Size(304, 89);
            this.gb_PaperSize.TabIndex = 2;
            this.gb_PaperSize.TabStop = false;
            this.gb_PaperSize.Text = "Paper Size";
            // 
            // lbl_mm2
            // 
            this.lbl_mm2.AutoSize = true;
            this.lbl_mm2.Location = new System.Drawing.Point(217, 58);
            this.lbl_mm2.Name = "lbl_mm2";
            this.lbl_mm2.Size = new System.Drawing.Size(27, 12);
            this.lbl_mm2.TabIndex = 7;
            this.lbl_mm2.Text = "mm";
            // 
            // lbl_mm1
            // 
            this.lbl_mm1.AutoSize = true;
            this.lbl_mm1.Location = new System.Drawing.Point(217, 26);
            this.lbl_mm1.Name = "lbl_mm1";
            this.lbl_mm1.Size = new System.Drawing.Size(27, 12);
            this.lbl_mm1.TabIndex = 6;
            this.lbl_mm1.Text = "mm";
            // 
            // lbl_FormHeight
            // 
            this.lbl_FormHeight.AutoSize = true;
            this.lbl_FormHeight.Location = new System.Drawing.Point(20, 58);
            this.lbl_FormHeight.Name = "lbl_FormHeight";
            this.lbl_FormHeight.Size = new System.Drawing.Size(56, 12);
            this.lbl_FormHeight.TabIndex = 5;
            this.lbl_FormHeight.Text = "Height   :";
            // 
            // txt_FormHeight
            // 
            this.txt_FormHeight.Location = new System.Drawing.Point(79, 54);
            this.txt_FormHeight.Name = "txt_FormHeight";
            this.txt_FormHeight.Size = new System.Drawing.Size(132, 21);
            this.txt_FormHeight.TabIndex = 4;
            // 
            // lbl_FormWidth
            // 
            this.lbl_FormWidth.AutoSize = true;
            this.lbl_FormWidth.Location = new System.Drawing.Point(20, 26);
            this.lbl_FormWidth.Name = "lbl_FormWidth";
            this.lbl_FormWidth.Size = new System.Drawing.Size(55, 12);
            this.lbl_FormWidth.TabIndex = 3;
            this.lbl_FormWidth.Text = "Width    :";
            // 
            // txt_FormWidth
            // 
            this.txt_FormWidth.Location = new System.Drawing.Point(79, 21);
            this.txt_FormWidth.Name = "txt_FormWidth";
            this.txt_FormWidth.Size = new System.Drawing.Size(132, 21);
            this.txt_FormWidth.TabIndex = 2;
            // 
            // lbl_FormName
            // 
            this.lbl_FormName.AutoSize = true;
            this.lbl_FormName.Location = new System.Drawing.Point(14, 27);
            this.lbl_FormName.Name = "lbl_FormName";
            this.lbl_FormName.Size = new System.Drawing.Size(80, 12);
            this.lbl_FormName.TabIndex = 1;
            this.lbl_FormName.Text = "Form Name :";
            // 
            // txt_FormName
            // 
            this.txt_FormName.Location = new System.Drawing.Point(97, 22);
            this.txt_FormName.Name = "txt_FormName";
            this.txt_FormName.Size = new System.Drawing.Size(225, 21);
            this.txt_FormName.TabIndex = 0;
            // 
            // pn_Wait
            // 
            this.pn_Wait.BackColor = System.Drawing.Color.White;
            this.pn_Wait.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pn_Wait.Controls.Add(this.lbl_Wait);
            this.pn_Wait.Controls.Add(this.pb_Wait);
            this.pn_Wait.Location = new System.Drawing.Point(18, 229);
            this.pn_Wait.Name = "pn_Wait";
            this.pn_Wait.Size = new System.Drawing.Size(343, 47);
            this.pn_Wait.TabIndex = 7;
            this.pn_Wait.Visible = false;
            // 
            // lbl_Wait
            // 
            this.lbl_Wait.AutoSize = true;
            this.lbl_Wait.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_Wait.Location = new System.Drawing.Point(131, 14);
            this.lbl_Wait.Name = "lbl_Wait";
            this.lbl_Wait.Size = new System.Drawing.Size(134, 18);
            this.lbl_Wait.TabIndex = 1;
            this.lbl_Wait.Text = "APPLY CHANGES";
            // 
            // pb_Wait
            // 
            this.pb_Wait.Image = ((System.Drawing.Image)(global::CustomPaperSize.Properties.Resources.Wait01));
            this.pb_Wait.Location = new System.Drawing.Point(55, -18);
            this.pb_Wait.Name = "pb_Wait";
            this.pb_Wait.Size = new System.Drawing.Size(105, 83);
            this.pb_Wait.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pb_Wait.TabIndex = 0;
            this.pb_Wait.TabStop = false;
            // 
            // Frm_PaperSizeControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(382, 493);
            this.Controls.Add(this.pn_Wait);
            this.Controls.Add(this.gb_PaperProperties);
            this.Controls.Add(this.btn_DeletePaper);
            this.Controls.Add(this.btn_AddPaper);
            this.Controls.Add(this.lv_PaperSize);
            this.Controls.Add(this.lbl_ListOfPaper);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Frm_PaperSizeControl";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Custom Paper Size";
            this.Load += new System.EventHandler(this.Frm_PaperSizeControl_Load);
            this.gb_PaperProperties.ResumeLayout(false);
            this.gb_PaperProperties.PerformLayout();
            this.gb_PaperSize.ResumeLayout(false);
            this.gb_PaperSize.PerformLayout();
            this.pn_Wait.ResumeLayout(false);
            this.pn_Wait.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pb_Wait)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Standard designer disposal: releases the component container, if any, then the form
        /// itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        public Frm_PaperSizeControl()
        {
            // A new PrintDocument's settings name the system default printer, so this constructor
            // targets that printer.
            PrintDocument pd = new PrintDocument();
            NameOfPrinter = pd.PrinterSettings.PrinterName;

            StringBuilder strMsg = new StringBuilder();
            strMsg.AppendFormat("Start Paper Size 1 {0}", NameOfPrinter);

            MessageBox.Show(strMsg.ToString(), "01");

            // Runs after NameOfPrinter is set; the Load handler later reads that name.
            InitializeComponent();
        }

        public Frm_PaperSizeControl(string printerName)
        {          
            // The printer name is used as given for every printer call on this form.
            NameOfPrinter = printerName;

            StringBuilder strMsg = new StringBuilder();
            strMsg.AppendFormat("Start Paper Size 2 {0}", NameOfPrinter);

            MessageBox.Show(strMsg.ToString(), "02");

            InitializeComponent();
        }

        /// <summary>
        /// Replaces the designer label texts with the printer name and the numeric limits, so the
        /// designer range strings are never shown. For example, with a printer named P1 the heading
        /// becomes "[ 'P1' List of Paper Size]" and the width range reads "51 mm ~ 72.2 mm".
        /// </summary>
        private void Frm_PaperSizeControl_Load(object sender, System.EventArgs e)
        {
            try
            {
                lbl_ListOfPaper.Text = "[ '" + NameOfPrinter + "' " + lbl_ListOfPaper.Text + "]";

                lbl_FormWidthRange.Text = "Range of Paper Width    :  " + MinWidth.ToString() + " mm ~ " + MaxWidth.ToString() + " mm";
                lbl_FormHeightRange.Text = "Range of Paper Height   :  " + MinHeight.ToString() + " mm ~ " + MaxHeight.ToString() + " mm";

                GetListOfPaper();
            }
            catch (Exception errMsg)
            {
                MessageBox.Show(errMsg.Message, "Frm_PaperSizeControl_Load");
            }
        }

        /// <summary>
        /// Also fires when the selection is cleared. SelectedItems[0] then throws, the empty catch
        /// ignores it, and the text boxes keep their last values.
        /// </summary>
        private void lv_PaperSize_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                txt_FormName.Text = lv_PaperSize.SelectedItems[0].Text;
                txt_FormWidth.Text = lv_PaperSize.SelectedItems[0].SubItems[1].Text;
                txt_FormHeight.Text = lv_PaperSize.SelectedItems[0].SubItems[2].Text;
            }
            catch
            {
            }
        }
        private void btn_AddPaper_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (txt_FormName.Text.Trim() == string.Empty)
                {
                    MessageBox.Show("Please fill the Form Name", "ERROR");
                    return;
                }

                if (Convert.ToDouble(txt_FormWidth.Text) < MinWidth || MaxWidth < Convert.ToDouble(txt_FormWidth.Text))
                {
                    MessageBox.Show("Width is out of range", "ERROR");
                    return;
                }

                if (Convert.ToDouble(txt_FormHeight.Text) < MinHeight || MaxHeight < Convert.ToDouble(txt_FormHeight.Text))
                {
                    MessageBox.Show("Height is out of range", "ERROR");
                    return;
                }

                // Refresh paints the panel right away, because the spooler calls that follow run
                // on the UI thread and block repainting until they finish.
                pn_Wait.Visible = true;
                this.Refresh();

                // AddCustomPaperSize reports its own errors, so the list is reloaded even when the
                // form was not added.
                AddCustomPaperSize(NameOfPrinter, txt_FormName.Text, (float)Convert.ToDouble(txt_FormWidth.Text), (float)Convert.ToDouble(txt_FormHeight.Text));
                GetListOfPaper();
            }
            catch (Exception errMsg)
            {
                MessageBox.Show(errMsg.Message, "btn_AddPaper_Click");
            }
            finally
            {
                pn_Wait.Visible = false;
            }
        }

        /// <summary>
        /// When no row is selected, SelectedItems[0] throws and the catch shows the selection
        /// prompt; this also happens when the list is empty.
        /// </summary>
        private void btn_DeletePaper_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Refuses to delete when only one form is listed, so the list is never emptied
                // from here.
                if (lv_PaperSize.Items.Count == 1)
                {
                    MessageBox.Show("At least, paper size must be existed");
                    return;
                }

                // The name comes from the selected row rather than txt_FormName, so edits in the
                // text box do not change which form is deleted.
                if (MessageBox.Show("Are you sure to delete selected form?\nSelected Form: " + lv_PaperSize.SelectedItems[0].Text, "Warning", MessageBoxButtons.OKCancel) == DialogResult.OK)
                {
                    pn_Wait.Visible = true;
                    this.Refresh();
                    DeleteCustomPaperSize(NameOfPrinter, lv_PaperSize.SelectedItems[0].Text);
                    GetListOfPaper();
                }
            }
            catch
            {
                MessageBox.Show("Please Select a Paper Size");
            }
            finally
            {
                pn_Wait.Visible = false;
            }
        }
        //-----------------------------------------------------
        //PUBLIC METHOD
        public Dictionary<string, string> GetPaperList(string printerName)
        {
            var list = new Dictionary<string, string>();

            try
            {
                var pDoc = new PrintDocument();
                pDoc.PrinterSettings.PrinterName = printerName;
                var sizes = pDoc.PrinterSettings.PaperSizes;

                for (int i = 0; i < sizes.Count; i++)
                {
                    // Multiplies by 25.4 and divides by 100. For example, 827 becomes 210.058,
                    // which Convert.ToInt32 rounds to 210, and 1169 becomes 296.926, which rounds
                    // to 297. Selecting a row therefore fills in whole millimetres.
                    list.Add(sizes[i].PaperName,
                             Convert.ToString(Convert.ToInt32( (sizes[i].Width * 25.4 ) / 100 ) ) + 
                             "*" + Convert.ToString( Convert.ToInt32 ((sizes[i].Height* 25.4) / 100)) );
                }

            }
            catch ( Exception errMsg)
            {
                MessageBox.Show(errMsg.Message, "GetPaperList");
            }
            return list;
        }

        /// <summary>
        /// Resolves the default printer the same way the parameterless constructor does, then
        /// delegates. Errors from the lookup itself are shown under this method's caption.
        /// </summary>
        public void AddCustomPaperSizeToDefaultPrinter(string paperName, float widthMm, float heightMm)
        {
            try
            {
                var pd = new PrintDocument();
                var printerName = pd.PrinterSettings.PrinterName;
                AddCustomPaperSize(printerName, paperName, widthMm, heightMm);

            }
            catch ( Exception errMsg)
            {
                MessageBox.Show(errMsg.Message, "AddCustomPaperSizeToDefaultPrinter");
            }
        }

        /// <summary>
        /// Chooses the spooler form path on NT-family platforms, which covers current Windows, and
        /// the device-context path otherwise. Every exception, including the ApplicationException
        /// thrown on a failed open or add, is caught here and shown, so callers cannot tell whether
        /// the form was created.
        /// </summary>
        public void AddCustomPaperSize(string printerName, string paperName, float widthMm, float heightMm)
        {
            try
            {
                if (System.Environment.OSVersion.Platform == System.PlatformID.Win32NT)
                {
                    // Windows NT, Windows 2000, or Windows XP 
                    structPrinterDefaults defaultprinterSetting = new structPrinterDefaults();
                    defaultprinterSetting.pDatatype = null;
                    defaultprinterSetting.pDevMode = System.IntPtr.Zero;
                    defaultprinterSetting.DesiredAccess = PRINTER_ACCESS_ADMINISTER | PRINTER_ACCESS_USE;

                    IntPtr hPrinter = IntPtr.Zero;

                    // The try/finally below closes the handle after a successful open, even when
                    // AddForm fails and throws.
                    if (OpenPrinter(printerName, out hPrinter, ref defaultprinterSetting))
                    {
                        try
                        {
                            // Delete the form (in case if already exists)
                            DeleteForm(hPrinter, paperName);

                            // Add the custom form
                            FormInfo1 customPaperInfo = new FormInfo1();
                            // Zero is FORM_USER, marking a user-defined form rather than a
                            // built-in or printer-supplied one.
                            customPaperInfo.Flags = 0;  // to indicate the creation of a custom user-defined form
                            customPaperInfo.pName = paperName;    // the name of the custom form

                            // FORM_INFO_1 sizes are in thousandths of a millimetre, so 72.2 mm
                            // becomes 72200 and 3276.5 mm becomes 3276500. Rounding keeps a float
                            // such as 72.2 (72.19999...) from being cut to 72199.
                            customPaperInfo.Size.width = (int)Math.Round(widthMm * 1000.0);   // Size of the paper, converted to micrometers
                            customPaperInfo.Size.height = (int)Math.Round(heightMm * 1000.0); // Size of the paper, converted to micrometers

                            // Setting the imageable rectangle to the full size means no margins
                            // are declared for this form.
                            customPaperInfo.ImageableArea.left = 0;                      // Entire paper is printable
                            customPaperInfo.ImageableArea.right = customPaperInfo.Size.width; // Entire paper is printable
                            customPaperInfo.ImageableArea.top = 0;                       // Entire paper is printable
                            customPaperInfo.ImageableArea.bottom = customPaperInfo.Size.height;  // Entire paper is printable
                            // The error number is read immediately after the failed call, before
                            // any other API call can overwrite the thread's last-error value.
                            if (!AddForm(hPrinter, 1, ref customPaperInfo))
                            {
                                StringBuilder strMsg = new StringBuilder();
                                strMsg.AppendFormat("Failed to add the custom paper size {0} to the printer {1}, System error number: {2}",
                                                     paperName, printerName, Marshal.GetLastWin32Error());
                                throw new ApplicationException(strMsg.ToString());
                            }
                        }
                        finally
                        {
                            ClosePrinter(hPrinter);
                        }
                    }
                    else
                    {
                        StringBuilder strMsg = new StringBuilder();
                        strMsg.AppendFormat("Failed to open the {0} printer, System error number: {1}", printerName, Marshal.GetLastWin32Error());
                        throw new ApplicationException(strMsg.ToString());
                    }
                }
                else
                {
                    // Windows 95/98/ME

                    structDevMode devMode = new structDevMode();
                    // Passes a DEVMODE with every field zeroed to CreateDC. The paper fields are
                    // filled in only after a device context is obtained.
                    IntPtr hDC = CreateDC(null, printerName, null, ref devMode);

                    // A zero handle means no device context was created; this branch then does
                    // nothing and reports no error.
                    if (hDC != IntPtr.Zero)
                    {
                        devMode.dmFields = DM_PAPERSIZE | DM_PAPERWIDTH | DM_PAPERLENGTH;  //setting targets 14
                        devMode.dmPaperSize = DMPAPER_USER; // 256
                        // DEVMODE counts in tenths of a millimetre: 3276.5 mm is 32765.
                        devMode.dmPaperWidth = (short)Math.Round(widthMm * 10.0);
                        devMode.dmPaperLength = (short)Math.Round(heightMm * 10.0);

                        // ResetDC applies the changed DEVMODE to this device context only, and the
                        // context is deleted right after.
                        ResetDC(hDC, ref devMode);
                        DeleteDC(hDC);
                    }
                }
            }
            catch ( Exception errMsg)
            {
                MessageBox.Show(errMsg.Message, "AddCustomPaperSize");
            }
        }

        /// <summary>
        /// On NT-family platforms, opens the printer with administer and use access and removes the
        /// named form; on other platforms it does nothing. A failed open throws an
        /// ApplicationException that the catch here shows. DeleteForm's result is not checked, so a
        /// name that is not present produces no message.
        /// </summary>
        public void DeleteCustomPaperSize(string printerName, string paperName)
        {
            try
            {
                if (System.Environment.OSVersion.Platform == System.PlatformID.Win32NT)
                {
                    structPrinterDefaults defaultprinterSetting = new structPrinterDefaults();
                    defaultprinterSetting.pDatatype = null;
                    defaultprinterSetting.pDevMode = System.IntPtr.Zero;
                    defaultprinterSetting.DesiredAccess = PRINTER_ACCESS_ADMINISTER | PRINTER_ACCESS_USE;

                    IntPtr hPrinter = IntPtr.Zero;

                   
                    // The finally block closes the handle after a successful open, whatever
                    // DeleteForm does.
                    if (OpenPrinter(printerName, out hPrinter, ref defaultprinterSetting))
                    {
                        try
                        {
                            DeleteForm(hPrinter, paperName);
                        }
                        finally
                        {
                            ClosePrinter(hPrinter);
                        }
                    }
                    else
                    {
                        StringBuilder strMsg = new StringBuilder();
                        strMsg.AppendFormat("Failed to open the {0} printer, System error number: {1}", printerName, Marshal.GetLastWin32Error());
                        throw new ApplicationException(strMsg.ToString());
                    }
                }
            }
            catch ( Exception errMsg)
            {
                MessageBox.Show(errMsg.Message, "DeleteCustomPaperSize");
            }
          
        }

    }
}
