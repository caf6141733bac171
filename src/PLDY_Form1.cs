/*
 * Exports CAD drawing frames to PDF in three ways, all driven from this dialog: frames picked in
 * the open drawing, every DWG in a folder merged into one PDF, or every DWG in a folder written
 * out one PDF per drawing. Each flow first saves the checkBoxHD state to the INI file, refuses to
 * start while a plot is already running, and then plots each frame's extents through
 * PlotTools.PrintFrame to its own PDF file. The two merging flows then join the single-page PDFs
 * with iTextSharp, one page per frame, delete the per-frame files and open the result. The
 * checkbox decides the paper size used for each frame.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.PlottingServices;
using Application = ZwSoft.ZwCAD.ApplicationServices.Application;
using Document = ZwSoft.ZwCAD.ApplicationServices.Document;

namespace ZW.NET
{
    public partial class PLDY_Form1 : Form
    {
        #region 构造函数
        /// <summary>
        /// The designer-built controls and the Load handler hook are wired in InitializeComponent,
        /// so PLDY_Form1_Load runs only because of that call.
        /// </summary>
        public PLDY_Form1()
        {
            InitializeComponent();
        }

        private void PLDY_Form1_Load(object sender, EventArgs e)
        {
            // Every reader and writer of the INI file sets IniFileName itself before the call,
            // because INITools keeps the file name as shared static state that other forms may
            // change.
            INITools.IniFileName = PathTools.AppPath + "ZW.NET.ini";
            // Only the exact value "1" ticks the box; "0", any other text, or a missing key leaves
            // it unticked, so a first run starts unticked.
            if (INITools.GetValueOfKey("PLDY", "HD") == "1")
            {
                this.checkBoxHD.Checked = true;
            }
            else
            {
                this.checkBoxHD.Checked = false;
            }

        }
        #endregion

        #region 控件事件
        //选择图框打印
        private void buttonFrame_Click(object sender, EventArgs e)
        {
            // The checkbox state is written back before any dialog appears, so it is kept even
            // when the user then cancels the selection or the save dialog.
            if (this.checkBoxHD.Checked == true)
            {
                INITools.IniFileName = PathTools.AppPath + "ZW.NET.ini";
                INITools.SetValueOfKey(INITools.IniFileName, "PLDY", "HD", "1");
            }
            else
            {
                INITools.IniFileName = PathTools.AppPath + "ZW.NET.ini";
                INITools.SetValueOfKey(INITools.IniFileName, "PLDY", "HD", "0");
            }
            // Works on the active drawing, and unlike the two folder flows it does not lock the
            // document.
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            // Any state other than NotPlotting means the plot engine is busy, and starting a
            // second engine is not attempted.
            if (PlotFactory.ProcessPlotState != ProcessPlotState.NotPlotting)
            {
                MessageBox.Show("CAD正在打印中,请稍等", this.Text);
                return;
            }
            // A selection made before the button was pressed is used first; only if there is none
            // is the user asked to select, and cancelling that prompt ends the method quietly.
            PromptSelectionResult psr = ed.SelectImplied();
            if (psr.Status != PromptStatus.OK)
            {
                psr = ed.GetSelection();
                if (psr.Status != PromptStatus.OK)
                {
                    return;
                }
            }
            // The transaction stays open across plotting and merging; the early returns inside it
            // dispose it without the Commit at the end of the block.
            using (Transaction acTrans = db.TransactionManager.StartTransaction())
            {
                // GetFrame receives the selection set and returns one Extents2d per frame it
                // found; the list order becomes the page order of the merged PDF.
                List<ZwSoft.ZwCAD.DatabaseServices.Extents2d> outline = PlotTools.GetFrame(db, psr.Value);
                if (outline.Count > 0)
                {
                    if (MessageBox.Show("已选择 " + outline.Count() + " 个图框,开始打印?", "批量打印", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        SaveFileDialog save = new SaveFileDialog();
                        save.Filter = "PDF文件(*.pdf)|*.pdf";
                        save.Title = this.Text;
                        // From here on, declining the question or cancelling the save dialog
                        // leaves nothing on disk.
                        if (save.ShowDialog() == DialogResult.OK)
                        {
                            string pdfFile = save.FileName;
                            //判断文件是否占用
                            //如果已经占用，则提示重新选择或关闭进程
                            if (System.IO.File.Exists(pdfFile))
                            {
                                // Deleting the target first checks that no other program holds the
                                // file open; if the delete throws, the user is warned and nothing
                                // is plotted, which avoids losing all plotting work at the final
                                // write.
                                try
                                {
                                    System.IO.File.Delete(pdfFile);
                                }
                                catch
                                {
                                    MessageBox.Show("文件“" + pdfFile + "”正由另一进程使用，因此该进程无法访问此文件", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    return;
                                }
                            }
                            // The device at index 1 of the validator's list is made the current
                            // plot configuration before the engine exists; the device and paper
                            // passed to each PrintFrame call are given separately.
                            PlotSettingsValidator psve = PlotSettingsValidator.Current;
                            //选择打印设备
                            string device = psve.GetPlotDeviceList()[1];
                            PlotConfigManager.SetCurrentConfig(device);
                            PlotSettings ps = new PlotSettings(true);
                            psve.SetPlotConfigurationName(ps, device, null);
                            // Background plotting is switched off before the publish engine is
                            // created, so each PrintFrame call runs as part of this click.
                            Application.SetSystemVariable("BACKGROUNDPLOT", 0);
                            // One engine serves every frame in this flow: BeginPlot is called once
                            // here, EndPlot and Destroy once after the loop, whether the loop
                            // succeeded or not.
                            PlotEngine pe = PlotFactory.CreatePublishEngine();
                            pe.BeginPlot(null, null);
                            // The per-frame PDFs go into a new GUID-named folder under the temp
                            // path, so two runs never share file names; the trailing backslash is
                            // added only when GetTempPath lacks it.
                            string root_dir = System.IO.Path.GetTempPath();
                            if (StringTools.Right(root_dir, 1) != "\\")
                            {
                                root_dir = root_dir + "\\";
                            }
                            root_dir = root_dir + Guid.NewGuid() + "\\";
                            System.IO.Directory.CreateDirectory(root_dir);
                            List<string> pdfList = new List<string>();
                            // The try covers the whole loop, so the first frame that fails stops
                            // plotting of all later frames in this flow.
                            try
                            {
                                for (int i = 0; i < outline.Count; i++)
                                {
                                    // Temp names follow the frame index, for example 0.pdf, 1.pdf
                                    // and 2.pdf for three frames, and each name is added before
                                    // plotting so a partial file from a failed frame is still
                                    // cleaned up.
                                    string file = root_dir + i + ".pdf";
                                    pdfList.Add(file);
                                    // A frame wider than it is tall counts as landscape; for
                                    // example an 841 by 594 frame gives 841 > 594 and takes the A3
                                    // sheet, or A1 when checkBoxHD is ticked, while a square frame
                                    // falls to the portrait branch.
                                    if (outline[i].MaxPoint.X - outline[i].MinPoint.X > outline[i].MaxPoint.Y - outline[i].MinPoint.Y)
                                    {
                                        // All four paper names belong to the same PDF device and
                                        // every frame is plotted unrotated, so only the sheet size
                                        // follows the frame's orientation.
                                        if (this.checkBoxHD.Checked == true)
                                        {
                                            PlotTools.PrintFrame(pe, "DWG to PDF.pc5", "ISO full bleed A1 (841.00 x 594.00 毫米)", outline[i], PlotRotation.Degrees000, file);
                                        }
                                        else
                                        {
                                            PlotTools.PrintFrame(pe, "DWG to PDF.pc5", "ISO full bleed A3 (420.00 x 297.00 毫米)", outline[i], PlotRotation.Degrees000, file);
                                        }
                                    }
                                    else
                                    {
                                        if (this.checkBoxHD.Checked == true)
                                        {
                                            PlotTools.PrintFrame(pe, "DWG to PDF.pc5", "ISO full bleed A2 (420.00 x 594.00 毫米)", outline[i], PlotRotation.Degrees000, file);
                                        }
                                        else
                                        {
                                            PlotTools.PrintFrame(pe, "DWG to PDF.pc5", "ISO full bleed A4 (210.00 x 297.00 毫米)", outline[i], PlotRotation.Degrees000, file);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // On failure the error text is shown, the temp files and folder
                                // are removed, and the list is emptied so no merged PDF is
                                // written.
                                MessageBox.Show(ex.Message);
                                try
                                {
                                    for (int i = 0; i < pdfList.Count; i++)
                                    {
                                        if (System.IO.File.Exists(pdfList[i]))
                                        {
                                            System.IO.File.Delete(pdfList[i]);
                                        }
                                    }
                                    // Directory.Delete without the recursive flag only succeeds on
                                    // an empty folder; any failure here is swallowed and the
                                    // folder stays in the temp path.
                                    System.IO.Directory.Delete(root_dir);
                                }
                                catch
                                {
                                }
                                // An empty list is what turns the merge step below off after a
                                // failure.
                                pdfList = new List<string>();
                            }
                            // EndPlot and Destroy sit outside the try, so the engine is ended and
                            // released on both the success and the failure path before the PDFs
                            // are read.
                            pe.EndPlot(null);
                            pe.Destroy();
                            // Nothing is written to the chosen target, and nothing is opened,
                            // unless at least one frame was plotted without error.
                            if (pdfList.Count > 0)
                            {
                                //合并到一个PDF文件
                                //每个PDF文件都放在一个页面里
                                iTextSharp.text.Document document = new iTextSharp.text.Document();
                                // FileMode.Create makes or truncates the target; the iText
                                // document is closed inside this using so its last bytes reach the
                                // stream before the stream is disposed.
                                using (System.IO.FileStream stream = new System.IO.FileStream(pdfFile, System.IO.FileMode.Create))
                                {
                                    PdfWriter writer = PdfWriter.GetInstance(document, stream);
                                    document.Open();
                                    PdfContentByte cb = writer.DirectContent;

                                    for (int i = 0; i < pdfList.Count; i++)
                                    {
                                        // Each temp PDF is read fully into memory and its stream
                                        // closed right away, so the delete loop after the merge
                                        // can remove it.
                                        System.IO.FileStream fs = new System.IO.FileStream(pdfList[i], System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                                        byte[] mData = new byte[fs.Length];
                                        fs.Read(mData, 0, mData.Length);
                                        fs.Close();
                                        // Only page 1 of each temp PDF is used, because each
                                        // PrintFrame call produces one frame's sheet.
                                        PdfReader reader = new PdfReader(mData);
                                        PdfDictionary pdfDict = reader.GetPageN(1);
                                        Rectangle pageSize = PdfReader.GetPageSize(pdfDict);
                                        // SetPageSize only affects the next page, so it must come
                                        // before NewPage to give that page the size of the
                                        // imported sheet, for example A3 landscape for a wide
                                        // frame.
                                        document.SetPageSize(pageSize);
                                        document.NewPage();
                                        // The imported page is drawn at the origin on a page of
                                        // the same size, so it fills the page without scaling.
                                        PdfImportedPage npage = writer.GetImportedPage(reader, 1);
                                        cb.AddTemplate(npage, 0, 0);
                                        mData = new byte[] { };
                                    }
                                    // Close writes out the merged PDF; calling it while the
                                    // FileStream is still open is needed for the file to be
                                    // complete.
                                    document.Close();
                                    document.Dispose();
                                }
                                // Temp cleanup runs only after the merged file exists, and a
                                // failure here is ignored because the merged result is already
                                // written.
                                try
                                {
                                    for (int i = 0; i < pdfList.Count; i++)
                                    {
                                        if (System.IO.File.Exists(pdfList[i]))
                                        {
                                            System.IO.File.Delete(pdfList[i]);
                                        }
                                    }
                                    System.IO.Directory.Delete(root_dir);
                                }
                                catch
                                {
                                }
                                // The merged PDF is opened with whatever program the system
                                // associates with PDF files.
                                System.Diagnostics.Process.Start(pdfFile);
                            }
                        }
                    }
                }
                // Commit is reached after any successful run, including when the user declined the
                // question or no frames were found.
                acTrans.Commit();
            }
        }
        //选择文档打印
        private void buttonDocument_Click(object sender, EventArgs e)
        {
            // Same INI write as in the frame flow, done before any dialog so the checkbox state is
            // saved even on cancel.
            if (this.checkBoxHD.Checked == true)
            {
                INITools.IniFileName = PathTools.AppPath + "ZW.NET.ini";
                INITools.SetValueOfKey(INITools.IniFileName, "PLDY", "HD", "1");
            }
            else
            {
                INITools.IniFileName = PathTools.AppPath + "ZW.NET.ini";
                INITools.SetValueOfKey(INITools.IniFileName, "PLDY", "HD", "0");
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            // The active document is locked for the whole run, during which each folder drawing is
            // opened, plotted and closed in turn.
            using (DocumentLock docLock = doc.LockDocument())
            {
                if (PlotFactory.ProcessPlotState != ProcessPlotState.NotPlotting)
                {
                    MessageBox.Show("已经有打印进程正在运行", this.Text);
                    return;
                }
                FolderBrowserDialog folder = new FolderBrowserDialog();
                if (folder.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    //确定文件数量不超过1000个
                    int fl_n = 1000;
                    // FileTools.GetFiles is given the limit of 1000; a result longer than that
                    // makes the user pick again, before any filtering by type.
                    List<string> folder_files = FileTools.GetFiles(folder.SelectedPath, fl_n);
                    if (folder_files.Count > fl_n)
                    {
                        Application.ShowAlertDialog("文件个数超过1000个,请重新选择");
                        return;
                    }
                    //只筛选DWG格式
                    List<string> _dwg_files = new List<string>();
                    // Files are kept when their last four characters equal ".DWG" ignoring case,
                    // so "a.Dwg" is kept and "a.dwgx" is not.
                    for (int i = 0; i < folder_files.Count; i++)
                    {
                        if (StringTools.Right(folder_files[i], 4).ToUpper() == ".DWG")
                        {
                            _dwg_files.Add(folder_files[i]);
                        }
                    }
                    folder_files.Clear();
                    folder_files = _dwg_files;
                    // The 500 limit applies after filtering, so a folder with 800 files of which
                    // 600 are drawings passes the first check and fails this one.
                    if (folder_files.Count() == 0)
                    {
                        MessageBox.Show("未找到可打印的DWG文件", this.Text);
                        return;
                    }
                    else if (folder_files.Count() > 500)
                    {
                        MessageBox.Show("DWG文件个数超过500,请重新选择", this.Text);
                        return;
                    }
                    if (MessageBox.Show("已选择 " + folder_files.Count() + " 个DWG文件,开始打印?", "批量打印", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        SaveFileDialog save = new SaveFileDialog();
                        save.Filter = "PDF文件(*.pdf)|*.pdf";
                        save.Title = this.Text;
                        if (save.ShowDialog() == DialogResult.OK)
                        {
                            // Same check as in the frame flow: an existing target that cannot be
                            // deleted stops the run before any drawing is opened.
                            string pdfFile = save.FileName;
                            //判断文件是否占用
                            //如果已经占用，则提示重新选择或关闭进程
                            if (System.IO.File.Exists(pdfFile))
                            {
                                try
                                {
                                    System.IO.File.Delete(pdfFile);
                                }
                                catch
                                {
                                    MessageBox.Show("文件“" + pdfFile + "”正由另一进程使用，因此该进程无法访问此文件", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    return;
                                }
                            }
                            //进度计数器
                            int progress = 0;
                            string root_dir = System.IO.Path.GetTempPath();
                            if (StringTools.Right(root_dir, 1) != "\\")
                            {
                                root_dir = root_dir + "\\";
                            }
                            root_dir = root_dir + Guid.NewGuid() + "\\";
                            System.IO.Directory.CreateDirectory(root_dir);
                            // PDF_File pairs each temp PDF with the bookmark text shown for its
                            // page in the merged file.
                            List<PDF_File> pdfList = new List<PDF_File>();
                            // A drawing lands in ErrFiles only when it yields no frames, and that
                            // includes any drawing whose opening or plotting threw before GetFrame
                            // returned.
                            List<string> ErrFiles = new List<string>();
                            for (int i = 0; i < folder_files.Count; i++)
                            {
                                // The list is reset for each drawing, so a drawing that throws
                                // early leaves it empty and is reported as failed.
                                List<ZwSoft.ZwCAD.DatabaseServices.Extents2d> outline = new List<ZwSoft.ZwCAD.DatabaseServices.Extents2d>();
                                try
                                {
                                    // Each drawing is opened as its own document with its own lock
                                    // and transaction, separate from the active one locked above.
                                    Document docTemplate = ZWTools.LoadTemplate(folder_files[i], true);
                                    Database dbTemplate = docTemplate.Database;
                                    using (DocumentLock docLockTemplate = docTemplate.LockDocument())
                                    {
                                        using (Transaction acTrans = dbTemplate.TransactionManager.StartTransaction())
                                        {
                                            // Background plotting is switched off again before
                                            // each drawing's engine; every drawing gets its own
                                            // engine, begun here and ended after its frames.
                                            Application.SetSystemVariable("BACKGROUNDPLOT", 0);
                                            PlotEngine pe = PlotFactory.CreatePublishEngine();
                                            pe.BeginPlot(null, null);
                                            // The one-argument GetFrame overload takes the whole
                                            // database rather than a selection, so every frame it
                                            // finds in the drawing is plotted.
                                            outline = PlotTools.GetFrame(dbTemplate);
                                            for (int j = 0; j < outline.Count; j++)
                                            {
                                                // A frame that fails is skipped without a message
                                                // and the loop goes on to the drawing's next frame.
                                                try
                                                {
                                                    // progress counts every frame plotted across all
                                                    // drawings and rises only on success, so names run
                                                    // 0.pdf, 1.pdf and on through the run, and a failed
                                                    // frame's name is reused by the next frame.
                                                    string file = root_dir + progress + ".pdf";
                                                    // Orientation and paper choice work the same way as
                                                    // in the frame flow: wider than tall gives A3, or A1
                                                    // with checkBoxHD, otherwise A4, or A2.
                                                    if (outline[j].MaxPoint.X - outline[j].MinPoint.X > outline[j].MaxPoint.Y - outline[j].MinPoint.Y)
                                                    {
                                                        if (this.checkBoxHD.Checked == true)
                                                        {
                                                            PlotTools.PrintFrame(pe, "DWG to PDF.pc5", "ISO full bleed A1 (841.00 x 594.00 毫米)", outline[j], PlotRotation.Degrees000, file);
                                                        }
                                                        else
                                                        {
                                                            PlotTools.PrintFrame(pe, "DWG to PDF.pc5", "ISO full bleed A3 (420.00 x 297.00 毫米)", outline[j], PlotRotation.Degrees000, file);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (this.checkBoxHD.Checked == true)
                                                        {
                                                            PlotTools.PrintFrame(pe, "DWG to PDF.pc5", "ISO full bleed A2 (420.00 x 594.00 毫米)", outline[j], PlotRotation.Degrees000, file);
                                                        }
                                                        else
                                                        {
                                                            PlotTools.PrintFrame(pe, "DWG to PDF.pc5", "ISO full bleed A4 (210.00 x 297.00 毫米)", outline[j], PlotRotation.Degrees000, file);
                                                        }
                                                    }
                                                    //处理因为打印而生成的PDF文件
                                                    PDF_File file_pdf = new PDF_File();
                                                    file_pdf.FileName = file;
                                                    // The bookmark text is the drawing's name from
                                                    // GetMainName, so a drawing with three frames gives
                                                    // three bookmarks with the same text.
                                                    file_pdf.Outline = StringTools.GetMainName(folder_files[i]);
                                                    pdfList.Add(file_pdf);
                                                    // The increment comes after the entry is added, so a
                                                    // frame that throws in PrintFrame neither enters the
                                                    // merge list nor uses up a number.
                                                    progress++;
                                                }
                                                catch
                                                {
                                                }
                                            }
                                            // EndPlot and Destroy are reached only when GetFrame
                                            // and the frame loop finish; if GetFrame throws, the
                                            // outer empty catch skips them and the closing of the
                                            // drawing.
                                            pe.EndPlot(null);
                                            pe.Destroy();
                                            acTrans.Commit();
                                        }
                                    }
                                    // Two copies of the character that StringTools.Chr(27) returns
                                    // are queued to the drawing before it is closed.
                                    string pres_key = StringTools.Chr(27);
                                    docTemplate.SendStringToExecute(pres_key + pres_key, true, false, false);
                                    // CloseAndDiscard closes the drawing without saving, so
                                    // nothing done while plotting is written back to the DWG.
                                    docTemplate.CloseAndDiscard();
                                    docTemplate.Dispose();
                                }
                                catch
                                {
                                }
                                // This test runs even when the try above threw, which is why an
                                // unopenable drawing is still listed.
                                if (outline.Count == 0)
                                {
                                    ErrFiles.Add(folder_files[i]);
                                }
                            }
                            // Both the failure list and the opening of the result sit inside this
                            // branch, so they appear only when at least one frame from the whole
                            // folder was plotted.
                            if (pdfList.Count > 0)
                            {
                                //合并到一个PDF文件
                                //每个PDF文件都放在一个页面里
                                iTextSharp.text.Document document = new iTextSharp.text.Document();
                                using (System.IO.FileStream stream = new System.IO.FileStream(pdfFile, System.IO.FileMode.Create))
                                {
                                    PdfWriter writer = PdfWriter.GetInstance(document, stream);
                                    document.Open();
                                    PdfContentByte cb = writer.DirectContent;
                                    // Bookmarks are attached to the writer's root outline so the
                                    // merged PDF shows one entry per page.
                                    PdfOutline root = writer.RootOutline;
                                    for (int i = 0; i < pdfList.Count; i++)
                                    {
                                        System.IO.FileStream fs = new System.IO.FileStream(pdfList[i].FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                                        byte[] mData = new byte[fs.Length];
                                        fs.Read(mData, 0, mData.Length);
                                        fs.Close();
                                        PdfReader reader = new PdfReader(mData);
                                        PdfDictionary pdfDict = reader.GetPageN(1);
                                        Rectangle pageSize = PdfReader.GetPageSize(pdfDict);
                                        document.SetPageSize(pageSize);
                                        document.NewPage();
                                        PdfImportedPage npage = writer.GetImportedPage(reader, 1);
                                        cb.AddTemplate(npage, 0, 0);
                                        mData = new byte[] { };


                                        //实现大纲功能
                                        PdfAction action = PdfAction.GotoLocalPage(i + 1, new PdfDestination(PdfDestination.FIT), writer);
                                        // GotoLocalPage counts pages from 1 while i counts from 0,
                                        // so the bookmark for list entry 0 points at page 1; FIT
                                        // shows the whole page, and the new outline attaches
                                        // itself to root when constructed.
                                        new PdfOutline(root, action, pdfList[i].Outline);

                                    }
                                    document.Close();
                                    document.Dispose();
                                }
                                //删除临时文件
                                try
                                {
                                    // Cleanup is the same as in the frame flow: files first, then
                                    // the folder, which Directory.Delete removes only when empty,
                                    // with all errors ignored.
                                    for (int i = 0; i < pdfList.Count; i++)
                                    {
                                        if (System.IO.File.Exists(pdfList[i].FileName))
                                        {
                                            System.IO.File.Delete(pdfList[i].FileName);
                                        }
                                    }
                                    System.IO.Directory.Delete(root_dir);
                                }
                                catch
                                {
                                }
                                //提示失败的文件
                                if (ErrFiles.Count > 0)
                                {
                                    // The failed paths are joined one per line into a single
                                    // message shown after the merge.
                                    string errFilesStr = "";
                                    for (int i = 0; i < ErrFiles.Count; i++)
                                    {
                                        errFilesStr += ErrFiles[i] + "\n";
                                    }
                                    MessageBox.Show("以下文件未能正常打印:\n\n" + errFilesStr, this.Text);
                                }
                                // The merged file is opened after the failure list is dismissed,
                                // because MessageBox.Show blocks until then.
                                System.Diagnostics.Process.Start(pdfFile);
                            }
                        }
                    }
                }
            }
        }
        //批量转换
        private void buttonBatch_Click(object sender, EventArgs e)
        {
            // Same INI write as in the other flows, done before the folder is chosen.
            if (this.checkBoxHD.Checked == true)
            {
                INITools.IniFileName = PathTools.AppPath + "ZW.NET.ini";
                INITools.SetValueOfKey(INITools.IniFileName, "PLDY", "HD", "1");
            }
            else
            {
                INITools.IniFileName = PathTools.AppPath + "ZW.NET.ini";
                INITools.SetValueOfKey(INITools.IniFileName, "PLDY", "HD", "0");
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            // Same lock, busy-plot check, 1000-file limit, DWG filter and 500-drawing limit as the
            // merged folder flow; only the output handling after the question differs.
            using (DocumentLock docLock = doc.LockDocument())
            {
                if (PlotFactory.ProcessPlotState != ProcessPlotState.NotPlotting)
                {
                    MessageBox.Show("已经有打印进程正在运行", this.Text);
                    return;
                }
                FolderBrowserDialog folder = new FolderBrowserDialog();
                if (folder.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    //确定文件数量不超过1000个
                    int fl_n = 1000;
                    List<string> folder_files = FileTools.GetFiles(folder.SelectedPath, fl_n);
                    if (folder_files.Count > fl_n)
                    {
                        Application.ShowAlertDialog("文件个数超过1000个,请重新选择");
                        return;
                    }
                    //只筛选DWG格式
                    List<string> _dwg_files = new List<string>();
                    for (int i = 0; i < folder_files.Count; i++)
                    {
                        if (StringTools.Right(folder_files[i], 4).ToUpper() == ".DWG")
                        {
                            _dwg_files.Add(folder_files[i]);
                        }
                    }
                    folder_files.Clear();
                    folder_files = _dwg_files;
                    if (folder_files.Count() == 0)
                    {
                        MessageBox.Show("未找到可打印的DWG文件", this.Text);
                        return;
                    }
                    else if (folder_files.Count() > 500)
                    {
                        MessageBox.Show("DWG文件个数超过500,请重新选择", this.Text);
                        return;
                    }
                    if (MessageBox.Show("已选择 " + folder_files.Count() + " 个DWG文件,开始打印?", "批量打印", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        // The output goes beside the drawings, into a new subfolder of the chosen
                        // folder named from the current time, with hyphens in the time because
                        // file names cannot contain colons.
                        string pdf_dir = folder.SelectedPath;

                        if (StringTools.Right(pdf_dir, 1) != "\\")
                        {
                            pdf_dir = pdf_dir + "\\";
                        }
                        //时间造型
                        pdf_dir = pdf_dir + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + "\\";
                        // This outer try reports any error that escapes the per-drawing handling,
                        // such as a failed CreateDirectory, in a plain message box.
                        try
                        {
                            System.IO.Directory.CreateDirectory(pdf_dir);
                            // Here a drawing is listed when its opening, plotting or merging
                            // throws; a drawing that opens fine but has no frames writes nothing
                            // and is not listed.
                            List<string> ErrFiles = new List<string>();
                            for (int i = 0; i < folder_files.Count; i++)
                            {
                                // pdfList is reset per drawing, because each drawing's frames are
                                // merged, or left as is, before the next drawing.
                                List<PDF_File> pdfList = new List<PDF_File>();
                                List<ZwSoft.ZwCAD.DatabaseServices.Extents2d> outline = new List<ZwSoft.ZwCAD.DatabaseServices.Extents2d>();
                                try
                                {
                                    // Each drawing is opened, locked and given its own transaction
                                    // and engine in the same way as in the merged folder flow.
                                    Document docTemplate = ZWTools.LoadTemplate(folder_files[i], true);
                                    Database dbTemplate = docTemplate.Database;
                                    // This finally closes the drawing without saving whether
                                    // plotting succeeded or threw; the exception then reaches the
                                    // catch below, which records the drawing.
                                    try
                                    {
                                        using (DocumentLock docLockTemplate = docTemplate.LockDocument())
                                        {
                                            using (Transaction acTrans = dbTemplate.TransactionManager.StartTransaction())
                                            {
                                                Application.SetSystemVariable("BACKGROUNDPLOT", 0);
                                                PlotEngine pe = PlotFactory.CreatePublishEngine();
                                                pe.BeginPlot(null, null);
                                                // The finally after the frame loop ends and destroys
                                                // the engine even when GetFrame or PrintFrame
                                                // throws, which must happen before the drawing is
                                                // closed.
                                                try
                                                {
                                                    outline = PlotTools.GetFrame(dbTemplate);
                                                    for (int j = 0; j < outline.Count; j++)
                                                    {

                                                        // With one frame the PDF takes the drawing's own
                                                        // name, for example B.pdf for B.dwg; with three
                                                        // frames the names become B_0.pdf, B_1.pdf and
                                                        // B_2.pdf.
                                                        string file = pdf_dir + StringTools.GetMainName(folder_files[i]) + ".pdf";
                                                        if (outline.Count > 1)
                                                        {
                                                            file = pdf_dir + StringTools.GetMainName(folder_files[i]) + "_" + j + ".pdf";
                                                        }

                                                        // Unlike the merged flows, there is no try around
                                                        // each frame here. One failing frame abandons the
                                                        // rest of this drawing through the outer catch; the
                                                        // engine is still ended and the drawing closed.
                                                        if (outline[j].MaxPoint.X - outline[j].MinPoint.X > outline[j].MaxPoint.Y - outline[j].MinPoint.Y)
                                                        {
                                                            if (this.checkBoxHD.Checked == true)
                                                            {
                                                                PlotTools.PrintFrame(pe, "DWG to PDF.pc5", "ISO full bleed A1 (841.00 x 594.00 毫米)", outline[j], PlotRotation.Degrees000, file);
                                                            }
                                                            else
                                                            {
                                                                PlotTools.PrintFrame(pe, "DWG to PDF.pc5", "ISO full bleed A3 (420.00 x 297.00 毫米)", outline[j], PlotRotation.Degrees000, file);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (this.checkBoxHD.Checked == true)
                                                            {
                                                                PlotTools.PrintFrame(pe, "DWG to PDF.pc5", "ISO full bleed A2 (420.00 x 594.00 毫米)", outline[j], PlotRotation.Degrees000, file);
                                                            }
                                                            else
                                                            {
                                                                PlotTools.PrintFrame(pe, "DWG to PDF.pc5", "ISO full bleed A4 (210.00 x 297.00 毫米)", outline[j], PlotRotation.Degrees000, file);
                                                            }
                                                        }
                                                        //处理因为打印而生成的PDF文件
                                                        PDF_File file_pdf = new PDF_File();
                                                        // The per-frame file is listed only after PrintFrame
                                                        // returns, so only frames that were plotted reach
                                                        // the merge.
                                                        file_pdf.FileName = file;
                                                        file_pdf.Outline = StringTools.GetMainName(folder_files[i]);
                                                        pdfList.Add(file_pdf);

                                                    }
                                                }
                                                finally
                                                {
                                                    pe.EndPlot(null);
                                                    pe.Destroy();
                                                }
                                                // Commit is skipped when the frame loop throws,
                                                // since the exception leaves the using block first.
                                                acTrans.Commit();
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        // Runs on both paths, after the lock and transaction are
                                        // disposed; same closing sequence as in the merged folder
                                        // flow.
                                        string pres_key = StringTools.Chr(27);
                                        docTemplate.SendStringToExecute(pres_key + pres_key, true, false, false);
                                        docTemplate.CloseAndDiscard();
                                        docTemplate.Dispose();
                                    }
                                }
                                catch
                                {
                                    // A single failing frame lists the whole drawing, while frames
                                    // plotted before it stay in pdfList and are still merged
                                    // below.
                                    ErrFiles.Add(folder_files[i]);
                                }
                                // Only a drawing with two or more frame files is merged; a single
                                // frame's file already has the final name and is left as it is.
                                if (pdfList.Count > 1)
                                {
                                    //合并到一个PDF文件
                                    //每个PDF文件都放在一个页面里
                                    try
                                    {
                                        // The merged file takes the plain drawing name, for
                                        // example B.pdf joining B_0.pdf and B_1.pdf, so it cannot
                                        // clash with the numbered frame files.
                                        string mergeFile = pdf_dir + StringTools.GetMainName(folder_files[i]) + ".pdf";
                                        iTextSharp.text.Document document = new iTextSharp.text.Document();
                                        // The merge steps match the merged folder flow: page 1 of
                                        // each frame PDF, page size set before NewPage, and one
                                        // bookmark per page.
                                        using (System.IO.FileStream stream = new System.IO.FileStream(mergeFile, System.IO.FileMode.Create))
                                        {
                                            PdfWriter writer = PdfWriter.GetInstance(document, stream);
                                            document.Open();
                                            PdfContentByte cb = writer.DirectContent;
                                            PdfOutline root = writer.RootOutline;
                                            for (int q = 0; q < pdfList.Count; q++)
                                            {
                                                System.IO.FileStream fs = new System.IO.FileStream(pdfList[q].FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                                                byte[] mData = new byte[fs.Length];
                                                fs.Read(mData, 0, mData.Length);
                                                fs.Close();
                                                PdfReader reader = new PdfReader(mData);
                                                PdfDictionary pdfDict = reader.GetPageN(1);
                                                Rectangle pageSize = PdfReader.GetPageSize(pdfDict);
                                                document.SetPageSize(pageSize);
                                                document.NewPage();
                                                PdfImportedPage npage = writer.GetImportedPage(reader, 1);
                                                cb.AddTemplate(npage, 0, 0);
                                                mData = new byte[] { };


                                                //实现大纲功能
                                                PdfAction action = PdfAction.GotoLocalPage(q + 1, new PdfDestination(PdfDestination.FIT), writer);
                                                // Each bookmark carries the drawing name, so every
                                                // page of the merged file gets the same bookmark
                                                // text and pages are told apart only by their order.
                                                new PdfOutline(root, action, pdfList[q].Outline);
                                            }
                                            document.Close();
                                            document.Dispose();
                                        }
                                        //删除临时文件
                                        try
                                        {
                                            // Only the numbered frame files are deleted; the
                                            // output folder stays because it holds the results,
                                            // and delete errors are ignored.
                                            for (int q = 0; q < pdfList.Count; q++)
                                            {
                                                if (System.IO.File.Exists(pdfList[q].FileName))
                                                {
                                                    System.IO.File.Delete(pdfList[q].FileName);
                                                }
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    catch
                                    {
                                        // A failed merge records the drawing, and the numbered
                                        // frame files written before the failure are left in the
                                        // output folder.
                                        ErrFiles.Add(folder_files[i]);
                                    }
                                }
                            }
                            //提示失败的文件
                            if (ErrFiles.Count > 0)
                            {
                                // All failures are shown together once the last drawing is done;
                                // nothing is opened at the end of this flow.
                                MessageBox.Show("以下文件未能正常打印:\n\n" + string.Join("\n", ErrFiles), this.Text);
                            }
                        }
                        catch (Exception exp)
                        {
                            // Only the exception message is shown here; drawings handled before
                            // the error keep their PDFs in the output folder.
                            MessageBox.Show(exp.Message);
                        }
                    }
                }
            }
        }
        #endregion

        #region 结构
        /// <summary>
        /// A value type pairing a per-frame PDF path with the bookmark text for its page; the two
        /// folder flows fill one per plotted frame and read both fields while merging.
        /// </summary>
        public struct PDF_File
        {
            /// <summary>
            /// 文件名
            /// </summary>
            public string FileName;
            /// <summary>
            /// 在大纲中显示的文字
            /// </summary>
            public string Outline;
        }
        #endregion
    }
}
