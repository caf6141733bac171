/*
 * Runs the add-in's load and unload work. Initialize refreshes four drawing-standard files from
 * the shared server into the local CAD style and template folders, builds the left-docked palette,
 * then hooks document lock-mode changes. Terminate unhooks that handler and stores each tracked
 * form's screen position in the INI file. Unless the INI's UPDATE key is "0", it also starts a
 * hidden batch that replaces changed add-in DLLs after the host exits. The lock handler keeps
 * ZWTools.IsLocked in step with the running command, records the docked palette width and puts
 * DIMASSOC back to 1 when the flag is clear.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.Windows;
using Application = ZwSoft.ZwCAD.ApplicationServices.Application;

namespace ZW.NET
{
    public static class PrivateTools
    {
        /// <summary>
        /// Created once by AddPalette and dereferenced by the lock handler, so the palette is built
        /// before the handler is attached.
        /// </summary>
        public static PaletteSet palSet;
        /// <summary>
        /// Palette width as text, refreshed by the lock handler only while the palette is docked.
        /// </summary>
        public static string palSetWidth { get; set; }
        public static string palSetDock { get; set; }
        public static void Initialize()
        {
            PathTools.SetAppPath();
            // A failure in any copy skips the remaining copies in this block and is only reported
            // in a message box; the palette and the event hook are still set up afterwards.
            try
            {
                // Each call passes a source under the share root from PathTools.GetServer for the
                // SHARE key, a local destination and the ReadOnly attribute.
                FileTools.UpdateFile(PathTools.GetServer("SHARE", @"\\192.168.0.7\") + @"sap应用\ZW.NET\环境配置\Styles\GB\drwTBlock\编码标题栏.dwg", @"C:\Users\Public\Documents\ZWSoft\ZWCADM\2020\zh-CN\styles\GB\drwTBlock\编码标题栏.dwg", FileAttributes.ReadOnly);
                FileTools.UpdateFile(PathTools.GetServer("SHARE", @"\\192.168.0.7\") + @"sap应用\ZW.NET\环境配置\Template\zwcadiso.dwt", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\ZWSOFT\ZWCADM\2020\zh-CN\Template\zwcadiso.dwt", FileAttributes.ReadOnly);
                FileTools.UpdateFile(PathTools.GetServer("SHARE", @"\\192.168.0.7\") + @"sap应用\ZW.NET\环境配置\Styles\GB\Environment.xml", @"C:\Users\Public\Documents\ZWSoft\ZWCADM\2020\zh-CN\styles\GB\Environment.xml", FileAttributes.ReadOnly);//环境变量
                FileTools.UpdateFile(PathTools.GetServer("SHARE", @"\\192.168.0.7\") + @"sap应用\ZW.NET\环境配置\Styles\GB\dimStyle\gb_dim.xml", @"C:\Users\Public\Documents\ZWSoft\ZWCADM\2020\zh-CN\styles\GB\dimStyle\gb_dim.xml", FileAttributes.ReadOnly);//标注样式
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            AddPalette();

            // Attached last, so the handler, which reads palSet, only fires after AddPalette has
            // run.
            Application.DocumentManager.DocumentLockModeChanged += DocumentManager_DocumentLockModeChanged;
        }
        public static void Terminate()
        {
            // Detached first so no lock-mode event reaches the handler while shutdown work runs.
            Application.DocumentManager.DocumentLockModeChanged -= DocumentManager_DocumentLockModeChanged;
            PathTools.SetAppPath();
            INITools.IniFileName = PathTools.AppPath + @"ZW.NET.ini";
            // Forms with an empty Tag are skipped; a null Tag throws in ToString and the empty
            // catch moves on, so one bad form never stops the others being saved.
            for (int i = 0; i < FormTools.forms.Count; i++)
            {
                try
                {
                    string name = FormTools.forms[i].Tag.ToString();
                    if (name != null && name != "")
                    {
                        // The Tag is the INI section and X/Y the form's top-left screen position,
                        // e.g. a form at (120, 80) tagged "Main" writes X=120 and Y=80 under
                        // [Main].
                        INITools.SetValueOfKey(name, "X", FormTools.forms[i].Location.X.ToString());
                        INITools.SetValueOfKey(name, "Y", FormTools.forms[i].Location.Y.ToString());
                    }
                }
                catch
                {

                }
            }
            INITools.IniFileName = PathTools.AppPath + @"ZW.NET.ini";
            // Any value other than "0" enables the DLL update check.
            if (INITools.GetValueOfKey("UPDATE", "UPDATE") != "0")
            {
                List<CopyFile> cfs = new List<CopyFile>();
                // CopyFile is a struct, so each cfs.Add stores a copy and reusing cf for the next
                // DLL leaves entries already added unchanged.
                CopyFile cf = new CopyFile();
                cf.SourceFileName = PathTools.GetServer("SHARE", @"\\192.168.0.7\") + @"sap应用\ZW.NET\Resource\ZW.NET.dll";
                cf.DestFileName = PathTools.AppPath + @"\ZW.NET.dll";
                cfs.Add(cf);
                cf.SourceFileName = PathTools.GetServer("SHARE", @"\\192.168.0.7\") + @"sap应用\ZW.NET\Resource\ExcelApi.dll";
                cf.DestFileName = PathTools.AppPath + @"\ExcelApi.dll";
                cfs.Add(cf);
                cf.SourceFileName = PathTools.GetServer("SHARE", @"\\192.168.0.7\") + @"sap应用\ZW.NET\Resource\NetOffice.dll";
                cf.DestFileName = PathTools.AppPath + @"\NetOffice.dll";
                cfs.Add(cf);
                cf.SourceFileName = PathTools.GetServer("SHARE", @"\\192.168.0.7\") + @"sap应用\ZW.NET\Resource\OfficeApi.dll";
                cf.DestFileName = PathTools.AppPath + @"\OfficeApi.dll";
                cfs.Add(cf);
                cf.SourceFileName = PathTools.GetServer("SHARE", @"\\192.168.0.7\") + @"sap应用\ZW.NET\Resource\itextsharp.dll";
                cf.DestFileName = PathTools.AppPath + @"\itextsharp.dll";
                cfs.Add(cf);

                List<string> lstBat = new List<string>();
                for (int i = 0; i < cfs.Count; i++)
                {
                    string sourceFileName = cfs[i].SourceFileName;
                    string destFileName = cfs[i].DestFileName;
                    // A DLL missing on the server is left alone; a local file is queued when it is
                    // missing or when its last write time differs in either direction, so the
                    // server copy wins even if it is older.
                    if (File.Exists(sourceFileName))
                    {
                        if (File.Exists(destFileName))
                        {
                            FileInfo sourceFileInfo = new FileInfo(sourceFileName);
                            FileInfo destFileInfo = new FileInfo(destFileName);
                            if (sourceFileInfo.LastWriteTime != destFileInfo.LastWriteTime)
                            {
                                // Both paths are quoted so cmd treats each as one argument even
                                // when it contains spaces.
                                lstBat.Add("copy " + "\"" + sourceFileName + "\"" + " " + "\"" + destFileName + "\"");
                            }
                        }
                        else
                        {
                            lstBat.Add("copy " + "\"" + sourceFileName + "\"" + " " + "\"" + destFileName + "\"");
                        }
                    }
                }
                if (lstBat.Count > 0)
                {
                    //关闭ZW.NET程序后 更新
                    string tempFolder = Path.GetTempPath();
                    // Guarantees a trailing backslash before the file name is appended.
                    if (StringTools.Right(tempFolder, 1) != @"\")
                    {
                        tempFolder = tempFolder + @"\";
                    }
                    // A GUID name keeps separate shutdowns from writing the same batch file.
                    string updatebatName = tempFolder + Guid.NewGuid().ToString() + ".bat";
                    using (StreamWriter sw = new StreamWriter(updatebatName, false, System.Text.Encoding.Default))
                    {
                        // The copies wait because the host still has these DLLs loaded while
                        // Terminate runs, and Windows does not allow a loaded DLL file to be
                        // overwritten.
                        sw.WriteLine("choice /t 10 /d y /n >nul");//延时10秒 等待ZW.NET退出
                        for (int i = 0; i < lstBat.Count; i++)
                        {
                            sw.WriteLine(lstBat[i]);
                        }
                        // %0 expands to the batch file's own path, so the script deletes itself
                        // after copying.
                        sw.WriteLine("Del %0");
                        sw.WriteLine("exit");
                    }
                    if (File.Exists(updatebatName))
                    {
                        // Started hidden and not awaited, so Terminate returns and the host can
                        // exit during the batch's delay.
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo()
                        {
                            FileName = updatebatName,
                            WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                            ErrorDialog = false,
                            CreateNoWindow = true
                        });
                    }
                }
            }
        }
        private static void DocumentManager_DocumentLockModeChanged(object sender, DocumentLockModeChangedEventArgs e)
        {
            // These three names never change the flag; any other name starting with "#" clears it,
            // e.g. "#LINE", any other non-empty name such as "LINE" sets it, and an empty or null
            // name leaves it unchanged.
            if (e.GlobalCommandName != "ORTHO" 
                && e.GlobalCommandName != "#ORTHO" 
                && e.GlobalCommandName != "#LTSCALE")
            {
                if (StringTools.Left(e.GlobalCommandName, 1) == "#")
                {
                    ZWTools.IsLocked = false;
                }
                else if (e.GlobalCommandName != "" && e.GlobalCommandName != null)
                {
                    ZWTools.IsLocked = true;
                }
            }
            // Only a docked palette's width is recorded; while floating, the last docked value is
            // kept.
            if (palSet.Dock != DockSides.None)
            {
                palSetWidth = palSet.Size.Width.ToString();
            }
            // Whenever the flag is clear, DIMASSOC is forced back to 1, undoing any change made to
            // it while a command ran.
            if (!ZWTools.IsLocked && Application.GetSystemVariable("DIMASSOC").ToString() != "1")
            {
                Application.SetSystemVariable("DIMASSOC", 1);
            }
        }
        public static void AddPalette()
        {
            // The first call builds the palette; later calls only re-dock it on the left and show
            // it again.
            if (palSet == null)
            {
                // If the PaletteSet constructor throws, palSet stays null and the next call tries
                // again; any exception is swallowed.
                try
                {
                    palSet = new PaletteSet("ZW.NET");
                    // Style is assigned first and the other flags OR-ed in, combining five
                    // options.
                    palSet.Style = PaletteSetStyles.ShowTabForSingle;
                    palSet.Style |= PaletteSetStyles.NameEditable;
                    palSet.Style |= PaletteSetStyles.ShowAutoHideButton;
                    palSet.Style |= PaletteSetStyles.ShowPropertiesMenu;
                    palSet.Style |= PaletteSetStyles.ShowCloseButton;
                    UserControl myPaletteCotrol = new UserControl3();
                    // Fill makes the hosted control resize with the palette set.
                    myPaletteCotrol.Dock = DockStyle.Fill;
                    palSet.Add("ZW.NET", myPaletteCotrol);
                    // DockEnabled restricts docking to the left edge, matching the side used on
                    // every show.
                    palSet.DockEnabled = DockSides.Left;
                    palSet.Size = new System.Drawing.Size(150, 150);
                    palSet.Visible = true;
                    palSet.Dock = DockSides.Left;
                }
                catch
                {

                }
            }
            else
            {
                palSet.Dock = DockSides.Left;
                palSet.Visible = true;
            }
        }

        /// <summary>
        /// 更新文件的源和目标
        /// </summary>
        public struct CopyFile
        {
            public string SourceFileName;
            public string DestFileName;
        }
    }
}
