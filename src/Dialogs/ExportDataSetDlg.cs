/*
 * Exports the project's primary, mask and overlay data sets into a chosen folder, mirroring each
 * source subfolder under Primary, Mask or Overlay. Primary items are converted one at a time by
 * running mconvert.exe next to the assembly. Masks are opened and saved directly as .mcb along
 * with any .txt of the same name. Overlays are written as .ovl XML using the first mask that
 * opened. A progress window shows "n/total" while this form is disabled, and every step or
 * per-item error is appended to export.log in the destination.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using PRITAVIO.Model;

namespace PRITAVIO.Dialogs
{
	/// <summary>
	/// Summary description for ExportDataSetDlg.
	/// </summary>
	public class ExportDataSetDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.TextBox txtFolder;
		private System.ComponentModel.Container components;
		private Project m_Project;

		public ExportDataSetDlg(Project proj)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			m_Project = proj;
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.txtFolder = new System.Windows.Forms.TextBox();
			this.button1 = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(56, 24);
			this.label1.TabIndex = 0;
			this.label1.Text = "Path:";
			// 
			// txtFolder
			// 
			this.txtFolder.Location = new System.Drawing.Point(72, 8);
			this.txtFolder.Name = "txtFolder";
			this.txtFolder.Size = new System.Drawing.Size(320, 20);
			this.txtFolder.TabIndex = 1;
			this.txtFolder.Text = "";
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(392, 8);
			this.button1.Name = "button1";
			this.button1.TabIndex = 2;
			this.button1.Text = "Browse...";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(392, 48);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.Location = new System.Drawing.Point(304, 48);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 4;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// ExportDataSetDlg
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(474, 80);
			this.ControlBox = false;
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.txtFolder);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "ExportDataSetDlg";
			this.ShowInTaskbar = false;
			this.Text = "Export DataSet";
			this.ResumeLayout(false);

		}
		#endregion

		private void button1_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog dlg = new FolderBrowserDialog();
			if (DialogResult.OK == dlg.ShowDialog(this)) {
				txtFolder.Text = dlg.SelectedPath;
			}
		}

		/// <summary>
		/// Places the source's sibling .txt beside destPath under the source's base name. An
		/// existing copy has its read-only flag cleared and is deleted first, because File.Copy
		/// here does not overwrite. If the source has no .txt, the old one is still removed.
		/// </summary>
		private void CopySupportFiles(string sourcePath, string destPath)
		{
			string sourceDir = Path.GetDirectoryName(sourcePath);
			string baseName = Path.GetFileNameWithoutExtension(sourcePath);
			string srcTxt = Path.Combine(sourceDir, baseName + ".txt");
			
			string dstTxt = Path.Combine(Path.GetDirectoryName(destPath), baseName + ".txt");
			if (File.Exists(dstTxt)) {
				// ensure it's not read-only 
				File.SetAttributes(dstTxt, File.GetAttributes(dstTxt) & ~FileAttributes.ReadOnly);
				File.Delete(dstTxt);
			}
			if (File.Exists(srcTxt)) {
				File.Copy(srcTxt, dstTxt);
			}
		}

		/// <summary>
		/// Returns the item's folder relative to parent, or "" when it lies outside parent, which
		/// puts it directly under the category folder. Example: item C:\P\a\b.x with parent C:\P
		/// gives "a". The separator is appended so that C:\P does not also match C:\PX.
		/// </summary>
		private string getRelativeFolder(string item, string parent)
		{
			string dir = Path.GetDirectoryName (item);
			if (!parent.EndsWith(Path.DirectorySeparatorChar.ToString())) {
				parent = parent + Path.DirectorySeparatorChar;
			}
			if (dir.StartsWith(parent)) {
				return dir.Substring(parent.Length);
			}
			return "";
		}

		/// <summary>
		/// Opens, appends one timestamped line and closes on every call; it throws if the folder
		/// does not exist.
		/// </summary>
		private void log (string path, string message) 
		{
			StreamWriter writer = File.AppendText (Path.Combine (path, "export.log"));
			writer.WriteLine (DateTime.Now.ToString() + ": " + message);
			writer.Close();
		}

		/// <summary>
		/// Quotes a path for the command line and escapes inner quotes with a backslash, so a"b
		/// becomes "a\"b".
		/// </summary>
		private string CmdLineArg (string item) 
		{
			return "\"" + item.Replace("\"", "\\\"") + "\"";
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			string destPath = txtFolder.Text;
			// Created first, because log appends into this folder. A folder that can't be made
			// (none given, say) is shown and the dialog stays open.
			try {
				Directory.CreateDirectory(destPath);
			} catch (Exception ex) {
				MessageBox.Show(this, ex.Message);
				return;
			}
			DataSetScanner scanner = new DataSetScanner();
			ArrayList primaryList = scanner.ScanFolder(m_Project.PrimaryFolder);
			ArrayList maskList = scanner.ScanFolder(m_Project.MaskFolder);
			OverlayScanner oscanner = new OverlayScanner();
			ArrayList overlayList = oscanner.ScanFolder(m_Project.OverlayFolder);

			// get a reference to the first mask, which we can use for exporting overlay points
			IntPtr maskPtr = IntPtr.Zero;
			bool getFirstMask = true;

			ProjectLoading dlg = new ProjectLoading();
			dlg.Text = "Exporting";
			dlg.Left = this.Left + (this.Width - dlg.Width) / 2;
			dlg.Top = this.Top + (this.Height - dlg.Height) / 2;
			dlg.Owner = this;
			dlg.Show();
			dlg.Update();
			Enabled = false;			// Dim this form until the export is complete
			log(destPath, "Starting export");
			// locate mconvert.exe
			string ExEnginePath = Path.Combine (Path.GetDirectoryName (typeof (ExportDataSetDlg).Assembly.Location), "mconvert.exe");
			try {
				// count the number of items to convert
				int totalConversions = 0;
				// Only non-folder items are counted, matching the items that increment convCount,
				// so the display reaches total/total.
				foreach (DataSetItem primaryItem in primaryList) {
					if (!primaryItem.IsFolder) {
						totalConversions++;
					}
				}
				foreach (DataSetItem maskItem in maskList) {
					if (!maskItem.IsFolder) {
						totalConversions++;
					}
				}
				foreach (OverlayItem oItem in overlayList) {
					if (!oItem.IsFolder) {
						totalConversions++;
					}
				}
				
				int convCount = 0;
				foreach (DataSetItem item in primaryList) {
					try {
						if (!item.IsFolder) {
							log (destPath, "Exporting " + item.Name );
							try {
								int processerror;
								convCount++;
								string relativeFolder = Path.Combine ("Primary", getRelativeFolder (item.Name, m_Project.PrimaryFolder));
								string mconvFolder = Path.Combine (destPath, relativeFolder);
								Directory.CreateDirectory (mconvFolder);
								string mconvPath = Path.Combine (mconvFolder, Path.GetFileNameWithoutExtension(item.Name) + ".mcb");
								// execute mconvert.exe with the parameters
								string args = CmdLineArg (item.Name) + " " + CmdLineArg (mconvPath);
								// Each conversion is awaited, so only one converter process runs
								// at a time. A nonzero exit code is logged, and the export
								// continues.
								Process proc = Process.Start (new ProcessStartInfo (ExEnginePath, args) {
										WindowStyle = ProcessWindowStyle.Hidden});
								proc.WaitForExit ();
								processerror = proc.ExitCode;
								proc.Dispose ();
								if (processerror != 0) {
									log (destPath, "Exit code " + processerror);
								}
								dlg.UpdateDisplay (convCount + "/" + totalConversions + ": " 
									+ Path.GetFileNameWithoutExtension(item.Name));
							    // Lets the progress window repaint while this loop holds the UI
							    // thread.
							    Application.DoEvents();
							}
							catch (Exception ex) {
								log (destPath, "Exception " + ex.Message);
							}
						}
					} catch (Exception ex) {
						MessageBox.Show(this, ex.Message);
					}
				} // foreach
				// export masks
				foreach (DataSetItem maskItem in maskList) {
					if (!maskItem.IsFolder) {
						convCount++;
						log (destPath, "Exporting " + maskItem.Name );
						IntPtr maskHandle = IntPtr.Zero;
						try {
							maskHandle = DataLayerItem.OpenDataLayer (maskItem.Name);
							if (maskHandle != IntPtr.Zero) {
								dlg.UpdateDisplay (convCount + "/" + totalConversions + ": " 
									+ Path.GetFileNameWithoutExtension(maskItem.Name));
								// Set the output path
								string relativeFolder = Path.Combine ("Mask", getRelativeFolder (maskItem.Name, m_Project.MaskFolder));
								string mconvFolder = Path.Combine (destPath, relativeFolder);
								Directory.CreateDirectory (mconvFolder);
								string mconvPath = Path.Combine (mconvFolder, Path.GetFileNameWithoutExtension(maskItem.Name) + ".mcb");
								CopySupportFiles (maskItem.Name, mconvPath);

								// Save as MCB
								DataLayerItem.LayerSaveFast(maskHandle, mconvPath);
								// The first mask that opens is kept open for overlay export; every
								// later handle is released right after saving.
								if (getFirstMask) {
									maskPtr = maskHandle;
									getFirstMask = false;
								} else {
									DataLayerItem.LayerDispose (maskHandle);
								}
							}
						}
						catch (Exception ex) {
							// The retained handle is skipped here because it is released only
							// after the overlays are exported.
							if (maskHandle != IntPtr.Zero && maskHandle != maskPtr) {
								DataLayerItem.LayerDispose (maskHandle);
							}
							log (destPath, "Exception " + ex.Message);
						}
					}
				}
				// Export overlays
				foreach (OverlayItem overlayItem in overlayList) {
					if (!overlayItem.IsFolder) {
						convCount++;
						log (destPath, "Exporting overlay " + overlayItem.Path);
						dlg.UpdateDisplay (convCount + "/" + totalConversions + ": " 
							+ Path.GetFileNameWithoutExtension(overlayItem.Path));
						try {
							// Set the output path
							string relativeFolder = Path.Combine ("Overlay", getRelativeFolder (overlayItem.Path, m_Project.OverlayFolder));
							string overlayFolder = Path.Combine (destPath, relativeFolder);
							Directory.CreateDirectory (overlayFolder);
							string overlayPath = Path.Combine (overlayFolder, Path.GetFileNameWithoutExtension(overlayItem.Path) + ".ovl");
							IntPtr overlayHandle = DataLayerItem.OpenOverlay (overlayItem.Path);
							if (overlayHandle != IntPtr.Zero) {
								// maskPtr is IntPtr.Zero if no mask could be opened.
								DataLayerItem.ExportOverlayXML (overlayHandle, overlayPath, maskPtr);
							}
						}
						catch (Exception ex) {
							log (destPath, "Exception " + ex.Message);
						}
					}
				}
			if (maskPtr != IntPtr.Zero) {
				DataLayerItem.LayerDispose (maskPtr);
			}
			} finally {
				// Runs on every exit from the export loops, so the form is re-enabled and the
				// progress window closed even after an exception.
				Enabled = true;
				dlg.Close();
			}
			try {
				log (destPath, "Export complete");
			}
			catch (Exception ex) {
				MessageBox.Show(this, ex.Message);
			}
			// btnOK has no DialogResult of its own, so the dialog closes only here, after the
			// export has run.
			DialogResult = DialogResult.OK;
		}
	}
}
